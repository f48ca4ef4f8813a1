/*
 * Keeps a TextMeshPro input field focused with its caret in place after submit, and can strip
 * carriage returns from its text.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    [RequireComponent(typeof(TMP_InputField))]
    public class TMP_InputFieldHelper : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;
        
        public void RemoveLineSymbols()
        {
            // Only "\r" is removed, so "a\r\nb" becomes "a\nb" and line breaks stay.
            inputField.text = inputField.text.Replace("\r", "");
        }

        private void Awake()
        {
            inputField.onSubmit.AddListener(OnSubmit);
        }

        private void OnSubmit(string text)
        {
            // The caret is read before ActivateInputField and written back to both selection ends
            // afterwards, leaving no selection.
            int caretPosition = inputField.selectionFocusPosition;
            inputField.ActivateInputField();
            //without this we lose caret on end edit only
            inputField.selectionFocusPosition = caretPosition;
            inputField.selectionAnchorPosition = caretPosition;
        }
    }
}
