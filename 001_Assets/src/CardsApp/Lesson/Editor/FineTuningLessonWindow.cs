/*
 * Edits a lesson element by element before generation. Open sets the single listener, creates a
 * fresh FineTuningElements builder and shows the panel; each add creates an EditorLessonElement
 * row numbered from 1. On create, the row SettingsElements, in the order they were added, are
 * combined with the required facts and tests and passed to the listener. Rows live in the elements
 * list and survive Close and a later Open; only the remove-all button clears them.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CardsApp.Lesson.Editor
{
    public class FineTuningLessonWindow : MonoBehaviour
    {
        /// <summary>
        /// Private, so the only listener is the one Open installs.
        /// </summary>
        private UnityEvent<DataForGenerateLesson> OnFinishCreatLesson { get; set; } = new UnityEvent<DataForGenerateLesson>();

        [SerializeField] private GameObject settingsContent = default;
        [SerializeField] private Transform elementsContent = default;
        [SerializeField] private EditorLessonElement elementPrefab = default;
        [Header("Required Elements"), SerializeField] private TMP_InputField factsRequiredInputField = default;
        [SerializeField] private TMP_InputField testsRequiredInputField = default;

        private EditorLessonBuilder lessonBuilder;
        /// <summary>
        /// Keeps the order rows were added, which is the order of the built elements.
        /// </summary>
        private List<EditorLessonElement> elements = new List<EditorLessonElement>();

        public void Open(UnityAction<DataForGenerateLesson> onCreateLesson)
        {
            OnFinishCreatLesson.RemoveAllListeners();
            OnFinishCreatLesson.AddListener(onCreateLesson);
            lessonBuilder = new EditorLessonBuilder().GeneratedType(GeneratedTypes.FineTuningElements);
            settingsContent.SetActive(true);
        }

        public void Close()
        {
            settingsContent.SetActive(false);
        }

        public void OnClickCreateLesson()
        {
            OnFinishCreatLesson.Invoke(BuildData());
        }

        /// <summary>
        /// Collects the Build result of every row into an array, so an empty list gives an empty
        /// array.
        /// </summary>
        private DataForGenerateLesson BuildData()
        {
            var factsWithoutPunctuation = factsRequiredInputField.text.RemoveAllPunctuationMarks();
            var testsWithoutPunctuation = testsRequiredInputField.text.RemoveAllPunctuationMarks();

            string[] requiredFacts = factsWithoutPunctuation.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            string[] requiredTests = testsWithoutPunctuation.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            SettingsElement[] requiredElements = elements.Select(element => element.Build()).ToArray();

            return lessonBuilder.RequiredFacts(requiredFacts).RequiredTests(requiredTests).RequiredElements(requiredElements).Build();
        }

        public void OnClickAddElement()
        {
            CreateElement();
        }

        /// <summary>
        /// For example, with two rows and one trailing child there are three children: the index is
        /// 2, the new row lands there and the trailing child moves to 3.
        /// </summary>
        private void CreateElement()
        {
            // The new row goes just before the last existing child, which keeps that trailing
            // child at the end of the container; with no children the index is negative.
            var indexForLast = elementsContent.childCount - 1;
            var element = Instantiate(elementPrefab, elementsContent);
            // The object name counts from 0, while SetData below gives the title a number counting
            // from 1.
            element.name = $"Element_{elements.Count}";
            element.transform.SetSiblingIndex(indexForLast);
            element.SetData(elements.Count + 1);
            elements.Add(element);
        }

        public void OnClickRemoveAllElements()
        {
            RemoveElementsAll();
        }

        /// <summary>
        /// The count is cached before the loop. Destroy takes effect at the end of the frame, and
        /// after Clear the numbering of new rows starts again at 1.
        /// </summary>
        private void RemoveElementsAll()
        {
            int elementsCount = elements.Count;

            for (int i = 0; i < elementsCount; i++)
            {
                Destroy(elements[i].gameObject);
            }

            elements.Clear();
        }
    }
}
