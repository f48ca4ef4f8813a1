using TMPro;
using UnityEngine;

namespace CL.UI
{
    public class ActiveStudyNameController : MonoBehaviour
    {
        [SerializeField] private TMP_InputField[] studyNameInputFields;
        private string nameOfCurrentStudy;
        private string defaultNameOfStudy = "";
        public string NameOfCurrentStudy
        {
            get
            {
                // Reading the name has a side effect. A null or empty name is replaced with the
                // current local date and time, which is also written into every field.
                if (string.IsNullOrEmpty(nameOfCurrentStudy))
                {
                    System.DateTime current = System.DateTime.Now;
                    SetNameTexts(current.ToString());
                }
                return nameOfCurrentStudy;
            }
        }

        private void OnEnable()
        {
            foreach (var inputField in studyNameInputFields)
            {
                // Typing in any field copies the text into all the other fields.
                inputField.onValueChanged.AddListener(UpdateNameOnInputFieldChanged);
            }
        }

        private void UpdateNameOnInputFieldChanged(string newName)
        {
            SetNameTexts(newName);
        }
        private void Awake()
        {
            SetDefaultName();
        }

        private void OnDisable()
        {
            foreach (var inputField in studyNameInputFields)
            {
                // This clears every listener on these fields, not only the one added in OnEnable.
                inputField.onValueChanged.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Applies the default name to all input fields.
        /// </summary>
        public void SetDefaultName()
        {
            SetNameTexts(defaultNameOfStudy);
        }

        /// <summary>
        /// Applies new name to all inputs fields.
        /// Can be used when creating new study itself or 
        ///  when applying name, which was set in different place of application.
        /// </summary>
        public void SetNewName(string newName)
        {
            SetNameTexts(newName);
        }

        private void SetNameTexts(string newName)
        {
            nameOfCurrentStudy = newName;
            foreach (var inputField in studyNameInputFields)
            {
                // This must not raise onValueChanged. If it did, each field would call
                // SetNameTexts again for every other field.
                inputField.SetTextWithoutNotify(nameOfCurrentStudy);
            }
        }
    }
}
