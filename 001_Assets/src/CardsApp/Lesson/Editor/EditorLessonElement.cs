/*
 * Backs one numbered row of the fine-tuning lesson list. Each UI callback copies the current state
 * of a toggle or input field into a SettingsElement that the row owns. SetData must run first,
 * because it creates that SettingsElement and its two lists; every other handler writes into it.
 * Build hands the same live instance to the caller. As a result, edits made to the row after a
 * lesson is built still change the object that was returned.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CardsApp.Lesson.Editor
{
    public class EditorLessonElement : MonoBehaviour
    {
        [SerializeField] private TMP_Text title = default;
        [SerializeField] private Toggle customElementToggle = default;
        [SerializeField] private TMP_InputField countInputField = default;
        [SerializeField] private GameObject customSettingPanel = default;
        [Header("Custom Pictures"), SerializeField] private Toggle customPicturesToggle = default;
        [SerializeField] private TMP_InputField requiredPicturesInputField = default;
        [Header("Speeches"), SerializeField] private Toggle microLibrarySpeechToggle = default;
        [SerializeField] private Toggle roboLibrarySpeechToggle = default;
        [SerializeField] private Toggle microSpeechToggle = default;
        [SerializeField] private Toggle roboSpeechToggle = default;
        [Header("Test types Required"), SerializeField] private GameObject testsTypesRequiredPanel = default;
        [SerializeField] private Toggle[] testTypesToggles = default;

        /// <summary>
        /// Is null until SetData runs; every handler below reads or writes it.
        /// </summary>
        private SettingsElement settingsElement;

        /// <summary>
        /// Shows the 1-based position as the title. It replaces any earlier SettingsElement with a
        /// fresh one whose two lists start empty and whose flags start false.
        /// </summary>
        public void SetData(int order)
        {
            title.text = $"№ {order}";
            settingsElement = new SettingsElement();
            settingsElement.CustomPicturesRequired = new System.Collections.Generic.List<string>();
            settingsElement.TestTypesRequired = new System.Collections.Generic.List<TestData.TestTypes>();
        }

        /// <summary>
        /// Returns the row's own instance, not a snapshot.
        /// </summary>
        public SettingsElement Build()
        {
            return settingsElement;
        }

        public void OnClickTypeFact()
        {
            settingsElement.IsFact = true;
            testsTypesRequiredPanel.SetActive(false);
        }

        public void OnClickTypeTest()
        {
            settingsElement.IsFact = false;
            testsTypesRequiredPanel.SetActive(true);
        }

        public void OnClickCustomToggle()
        {
            settingsElement.IsCustom = customElementToggle.isOn;
            customSettingPanel.SetActive(customElementToggle.isOn);
        }

        /// <summary>
        /// Trim removes minus signs only at the two ends, so "-12" becomes "12" and "3-" becomes
        /// "3". The trimmed text is written back into the field. When the result is empty, Count
        /// keeps its previous value.
        /// </summary>
        public void HandleChangesCount()
        {
            countInputField.text = countInputField.text.Trim('-');

            if (string.IsNullOrEmpty(countInputField.text))
            {
                return;
            }

            settingsElement.Count = int.Parse(countInputField.text);
        }

        public void OnClickCustomPictures()
        {
            settingsElement.CustomPicturesIncluded = customPicturesToggle.isOn;
        }

        /// <summary>
        /// The whole list is replaced on each change rather than appended to. The text is split on
        /// spaces with empty entries dropped, so "a  b" yields two IDs.
        /// </summary>
        public void HandleChangesRequiredPictures()
        {
            var textWithoutPunctuation = requiredPicturesInputField.text.RemoveAllPunctuationMarks(new char[] { '.', '_', '-' });
            var picturesID = textWithoutPunctuation.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).ToList();
            settingsElement.CustomPicturesRequired = new System.Collections.Generic.List<string>(picturesID);
        }

        public void OnClickMicroLibrarySpeeches()
        {
            settingsElement.LibraryMicroSpeechesIncluded = microLibrarySpeechToggle.isOn;
        }

        public void OnClickRoboLibrarySpeeches()
        {
            settingsElement.LibraryRoboSpeechesIncluded = roboLibrarySpeechToggle.isOn;
        }

        public void OnClickMicroSpeeches()
        {
            settingsElement.MicroSpeechesIncluded = microSpeechToggle.isOn;
        }

        public void OnClickRoboSpeeches()
        {
            settingsElement.RoboSpeechesIncluded = roboSpeechToggle.isOn;
        }

        /// <summary>
        /// typeID is 1-based: ID 1 reads the first toggle. Turning a toggle on appends its type,
        /// and turning it off removes only the first matching entry.
        /// </summary>
        public void OnChooseTypeTest(int typeID)
        {
            var type = TestRequestManager.TestTypeByInt(typeID);

            if (testTypesToggles[typeID - 1].isOn)
            {
                settingsElement.TestTypesRequired.Add(type);
            }
            else
            {
                settingsElement.TestTypesRequired.Remove(type);
            }
        }
    }

    /// <summary>
    /// Plain settings for one lesson element. Its lists are created only by
    /// EditorLessonElement.SetData; an instance made any other way starts with both lists null.
    /// </summary>
    public class SettingsElement
    {
        public bool IsFact;
        public bool IsCustom;
        public int Count;

        public bool CustomPicturesIncluded;
        public System.Collections.Generic.List<string> CustomPicturesRequired;

        public bool LibraryRoboSpeechesIncluded;
        public bool LibraryMicroSpeechesIncluded;
        public bool RoboSpeechesIncluded;
        public bool MicroSpeechesIncluded;

        public System.Collections.Generic.List<TestData.TestTypes> TestTypesRequired;

        /// <summary>
        /// True when at least one of the four speech sources is switched on.
        /// </summary>
        public bool HasSpeech
        {
            get { return LibraryRoboSpeechesIncluded || LibraryMicroSpeechesIncluded || RoboSpeechesIncluded || MicroSpeechesIncluded; }
        }
    }
}
