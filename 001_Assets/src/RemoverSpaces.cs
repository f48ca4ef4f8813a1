/*
 * Rewrites the text of a legacy or TextMeshPro input field on the same object on every change,
 * passing it through RemoveMultiplyWhiteSpaces and then TrimSpaces with the Start option.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RemoverSpaces : MonoBehaviour
{
    private InputField inputField;
    private TMPro.TMP_InputField tmpInputField;

    private void Awake()
    {
        inputField = GetComponent<InputField>();
        tmpInputField = GetComponent<TMPro.TMP_InputField>();
        
        // Either field type may be absent; only the ones found get a listener, and both are wired
        // if both exist.
        if (inputField != null)
            inputField.onValueChanged.AddListener(RemoveSpacesInputField);

        if (tmpInputField != null)
            tmpInputField.onValueChanged.AddListener(RemoveSpacesTMPInputField);
    }

    private void RemoveSpacesInputField(string str)
    {
        // The callback argument is ignored, and the field's current text is read again.
        inputField.text = inputField.text.RemoveMultiplyWhiteSpaces().TrimSpaces(StringExtension.TrimOptions.Start);
    }

    private void RemoveSpacesTMPInputField(string str)
    {
        tmpInputField.text = tmpInputField.text.RemoveMultiplyWhiteSpaces().TrimSpaces(StringExtension.TrimOptions.Start);
    }
}
