/*
 * Collects lesson-generation settings from toggles and input fields into an EditorLessonBuilder
 * and raises OnFinishCreatLesson with the built data. Show must be called before any handler,
 * since it creates the builder that they all write to; Awake only wires the size field. Full
 * random and elements-only random both use the ElementsRandom type and differ in whether the size
 * is randomised. Fine tuning hands control to FineTuningLessonWindow, whose own result is raised
 * through this same event. UpdateGUI recomputes which panels are visible from the toggle states
 * after most changes.
 */
using CardsApp.Configs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace CardsApp.Lesson.Editor
{
    public class EditorLessonWindow : MonoBehaviour, IEditorLessonWindow
    {
        /// <summary>
        /// EditorLessonManager listens here. Both this window's create button and the fine-tuning
        /// window's create button raise it.
        /// </summary>
        public UnityEvent<DataForGenerateLesson> OnFinishCreatLesson { get; private set; } = new UnityEvent<DataForGenerateLesson>();

        [SerializeField] private CardsAppConfig config = default;
        [SerializeField] private Canvas canvas = default;
        [Header("Types Choose"), SerializeField] private Toggle fullRandomToggle = default;
        [SerializeField] private Toggle onlyElementsRandomToggle = default;
        [SerializeField] private Toggle fineTuningElementsToggle = default;
        [SerializeField] private TMP_Text currentTypeText = default;
        [SerializeField] private GameObject typesContainer = default;
        [SerializeField] private GameObject randomSettingsContent = default;
        [Header("Lesson Size"), SerializeField] private IntPropertyInputField sizeInputField = default;
        [SerializeField] private GameObject sizePanel = default;
        [Header("Required Elements"), SerializeField] private TMP_InputField factsRequiredInputField = default;
        [SerializeField] private TMP_InputField testsRequiredInputField = default;
        [Header("Custom Elements"), SerializeField] private Toggle factsCustomToggle = default;
        [SerializeField] private Toggle testsCustomToggle = default;
        [SerializeField] private GameObject customPicturesRequiredPanel = default;
        [SerializeField] private GameObject customPicturesRequiredFactContainer = default;
        [SerializeField] private GameObject customPicturesRequiredTestContainer = default;
        [SerializeField] private Toggle factsCustomPicturesToggle = default;
        [SerializeField] private Toggle testsCustomPicturesToggle = default;
        [SerializeField] private TMP_InputField factsCustomPicturesRequiredInputField = default;
        [SerializeField] private TMP_InputField testsCustomPicturesRequiredInputField = default;
        [Header("Test types Required"), SerializeField] private GameObject testsTypesRequiredPanel = default;
        [SerializeField] private Toggle[] testTypesToggles = default;
        [SerializeField] private FineTuningLessonWindow fineTuningLessonWindow = default;
        [Header("Custom speeches for elements"), SerializeField] private GameObject speechesPanel = default;
        [SerializeField] private Toggle librarySpeechToggle = default;
        [SerializeField] private Toggle microLibrarySpeechToggle = default;
        [SerializeField] private Toggle roboLibrarySpeechToggle = default;
        [SerializeField] private Toggle microSpeechToggle = default;
        [SerializeField] private Toggle roboSpeechToggle = default;

        /// <summary>
        /// Replaced on each Show, so settings from an earlier session are dropped.
        /// </summary>
        private EditorLessonBuilder lessonBuilder;

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            SizeFieldInit();
        }

        public void Show()
        {
            // RangeInt takes a start and a length. With LessonElementsCountMax of 20 this gives
            // start 1, length 19 and end 20, while the size field accepts 1 to 20.
            var rangeSize = new RangeInt(1, config.LessonElementsCountMax - 1);
            lessonBuilder = new EditorLessonBuilder().SizeRange(rangeSize);

            ResetConfiguration();

            canvas.gameObject.SetActive(true);
        }

        public void Hide()
        {
            typesContainer.SetActive(false);
            fineTuningLessonWindow.Close();
            canvas.gameObject.SetActive(false);
        }

        public void OnClickCreateLesson()
        {
            OnFinishCreatLesson.Invoke(lessonBuilder.Build());
        }

        /// <summary>
        /// ResetGUI turns the full-random toggle on first, so the OnClickFullRandom call that
        /// follows passes its guard. Index 0 then selects the first player type.
        /// </summary>
        private void ResetConfiguration()
        {
            ResetGUI();

            OnClickFullRandom();
            OnClickChoosedType(0);
        }

        /// <summary>
        /// Acts only when its toggle turns on; an off event leaves the builder unchanged.
        /// </summary>
        public void OnClickFullRandom()
        {
            if (fullRandomToggle.isOn == false)
            {
                return;
            }

            // The only difference from elements-only random is the RandomSize call.
            lessonBuilder.GeneratedType(GeneratedTypes.ElementsRandom).RandomSize();
            UpdateGUI();
        }

        public void OnClickOnlyElementsRandom()
        {
            if (onlyElementsRandomToggle.isOn == false)
            {
                return;
            }

            lessonBuilder.GeneratedType(GeneratedTypes.ElementsRandom);
            UpdateGUI();
        }

        /// <summary>
        /// The fine-tuning window builds its own data, so this window's builder is not used on that
        /// path. Each Open replaces the listener it had before.
        /// </summary>
        public void OnClickFineTuningElements()
        {
            if (fineTuningElementsToggle.isOn == false)
            {
                return;
            }

            fineTuningLessonWindow.Open(data =>
            {
                OnFinishCreatLesson.Invoke(data);
            });
            UpdateGUI();
        }

        public void OnClickType()
        {
            typesContainer.SetActive(true);
        }

        /// <summary>
        /// Maps the index to a player type, shows its translated name, stores it in the builder and
        /// closes the type list.
        /// </summary>
        public void OnClickChoosedType(int typeIndex)
        {
            LessonPlayerController.LessonPlayerType lessonType = CardsAppSchoolController.TypeByInt(typeIndex);
            currentTypeText.text = CardsAppLessonData.TranslatePlayerType(lessonType);
            lessonBuilder.ChooseType(lessonType);
            typesContainer.SetActive(false);
        }

        public void OnEnterSize(int size)
        {
            lessonBuilder.Size(size);
        }

        /// <summary>
        /// The field accepts 1 to LessonElementsCountMax. The value reaches the builder only when
        /// editing ends.
        /// </summary>
        private void SizeFieldInit()
        {
            sizeInputField.OnEndEdit.AddListener(OnEnterSize);
            sizeInputField.SetRange(1, config.LessonElementsCountMax);
        }

        /// <summary>
        /// Both fields are re-parsed on every change. Text is split on spaces with empty entries
        /// dropped.
        /// </summary>
        public void OnRequiredElementsChanges()
        {
            var factsWithoutPunctuation = factsRequiredInputField.text.RemoveAllPunctuationMarks();
            var testsWithoutPunctuation = testsRequiredInputField.text.RemoveAllPunctuationMarks();

            string[] requiredFacts = factsWithoutPunctuation.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            string[] requiredTests = testsWithoutPunctuation.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);

            lessonBuilder.RequiredFacts(requiredFacts).RequiredTests(requiredTests);
        }

        public void OnClickCustomFacts()
        {
            lessonBuilder.IncludeCustomFacts(factsCustomToggle.isOn);

            UpdateGUI();
        }

        public void OnClickCustomTests()
        {
            lessonBuilder.IncludeCustomTests(testsCustomToggle.isOn);

            UpdateGUI();
        }

        public void OnClickCustomPicturesFacts()
        {
            lessonBuilder.IncludeCustomPicturesFacts(factsCustomPicturesToggle.isOn);
            UpdateGUI();
        }

        public void OnClickCustomPicturesTests()
        {
            lessonBuilder.IncludeCustomPicturesTests(testsCustomPicturesToggle.isOn);
            UpdateGUI();
        }

        public void OnChangesRequiredPictures()
        {
            var picturesIDFacts = PickPicturesID(factsCustomPicturesRequiredInputField.text);
            var picturesIDTests = PickPicturesID(testsCustomPicturesRequiredInputField.text);

            lessonBuilder.RequiredCustomPicturesFacts(picturesIDFacts).RequiredCustomPicturesTests(picturesIDTests);
        }

        /// <summary>
        /// Shared by the facts and tests picture fields, with '.', '_' and '-' passed to
        /// RemoveAllPunctuationMarks.
        /// </summary>
        private string[] PickPicturesID(string text)
        {
            var textWithoutPunctuation = text.RemoveAllPunctuationMarks(new char[] { '.', '_', '-' });
            return textWithoutPunctuation.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// typeID is 1-based and indexes testTypesToggles at typeID - 1.
        /// </summary>
        public void OnChooseTypeTest(int typeID)
        {
            var type = TestRequestManager.TestTypeByInt(typeID);

            if (testTypesToggles[typeID - 1].isOn)
            {
                lessonBuilder.RequiredTestType(type);
            }
            else
            {
                lessonBuilder.RemoveTestType(type);
            }
        }

        /// <summary>
        /// The library toggle only shows or hides its two sub-toggles. Hiding them leaves their
        /// earlier values in the builder.
        /// </summary>
        public void OnClickLibrarySpeeches()
        {
            UpdateGUI();
        }

        public void OnClickMicroLibrarySpeeches()
        {
            lessonBuilder.IncludeLibraryMicroSpeeches(microLibrarySpeechToggle.isOn);
        }

        public void OnClickRoboLibrarySpeeches()
        {
            lessonBuilder.IncludeLibraryRoboSpeeches(roboLibrarySpeechToggle.isOn);
        }

        public void OnClickMicroSpeeches()
        {
            lessonBuilder.IncludeMicroSpeeches(microSpeechToggle.isOn);
        }

        public void OnClickRoboSpeeches()
        {
            lessonBuilder.IncludeRoboSpeeches(roboSpeechToggle.isOn);
        }

        /// <summary>
        /// Custom pictures and speeches panels appear when either custom toggle is on. The
        /// test-types panel follows only the tests toggle, and the size panel only the
        /// elements-only toggle.
        /// </summary>
        private void UpdateGUI()
        {
            sizePanel.SetActive(onlyElementsRandomToggle.isOn);

            var hasCustom = factsCustomToggle.isOn || testsCustomToggle.isOn;
            customPicturesRequiredPanel.SetActive(hasCustom);

            customPicturesRequiredFactContainer.SetActive(factsCustomToggle.isOn);
            customPicturesRequiredTestContainer.SetActive(testsCustomToggle.isOn);
            testsTypesRequiredPanel.SetActive(testsCustomToggle.isOn);
            speechesPanel.SetActive(hasCustom);

            var isLibrarySpeech = librarySpeechToggle.isOn;
            microLibrarySpeechToggle.gameObject.SetActive(isLibrarySpeech);
            roboLibrarySpeechToggle.gameObject.SetActive(isLibrarySpeech);
            
            // The fine-tuning panel is closed only when a random mode is active; choosing fine
            // tuning does not hide it here.
            var isRandomType = fullRandomToggle.isOn || onlyElementsRandomToggle.isOn;
            randomSettingsContent.SetActive(isRandomType);
            if (isRandomType)
            {
                fineTuningLessonWindow.Close();
            }
        }

        /// <summary>
        /// Sets widgets back to their defaults. The builder is updated afterwards by
        /// ResetConfiguration's explicit calls.
        /// </summary>
        private void ResetGUI()
        {
            sizeInputField.SetDefaultValue();
            fullRandomToggle.isOn = true;
            factsRequiredInputField.text = string.Empty;
            testsRequiredInputField.text = string.Empty;
            factsCustomToggle.isOn = false;
            testsCustomToggle.isOn = false;
            factsCustomPicturesToggle.isOn = false;
            testsCustomPicturesToggle.isOn = false;
            factsCustomPicturesRequiredInputField.text = string.Empty;
            testsCustomPicturesRequiredInputField.text = string.Empty;

            foreach (var toggle in testTypesToggles)
            {
                toggle.isOn = false;
            }

            librarySpeechToggle.isOn = false;
            microLibrarySpeechToggle.isOn = false;
            roboLibrarySpeechToggle.isOn = false;
            microSpeechToggle.isOn = false;
            roboSpeechToggle.isOn = false;
        }
    }
}
