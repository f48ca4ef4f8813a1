/*
 * Binds one UI input field, either legacy or TextMeshPro, to a value held by SchoolDataController,
 * using the game object's name as the key. SetData loads the stored value, validates it and colors
 * the field. While the user types, OnValueChanged rewrites the text and restarts a 0.2 second
 * realtime delay; after it, the value is revalidated and the controller refreshes its save button.
 * The red color and error label come back only through SetData or OnEndEdit, which paints the
 * result of the latest validation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class SchoolDataField : DataBinded
{
    [SerializeField] private InputField inputField;
    [SerializeField] private TMP_InputField tmp_inputField;
    [SerializeField] private Image inputFieldImage;
    [SerializeField] private GameObject notValidDescription;

    private TextInputField textInputField;

    public string Id => gameObject.name;
    public string Value => textInputField.GetText();
    public bool ValueValid { get; private set; }

    private void Awake()
    {
        TryInitInputField();
    }

    private void TryInitInputField()
    {
        if (textInputField == null)
        {
            // The legacy field wins when both are assigned. SetData repeats this check because
            // Unity skips Awake on an object that starts inactive, so SetData can run first.
            textInputField = inputField != null ? (TextInputField)new LegacyTextInputField(inputField) : new TMPTextInputField(tmp_inputField);
        }
    }

    private bool IsValid()
    {
        return SchoolDataController.Instance.CheckValue(Id, Value);
    }

    public void SetData()
    {
        TryInitInputField();
        textInputField.SetText(SchoolDataController.Instance.GetValue(Id));
        ValueValid = IsValid();
        SetFieldColor(ValueValid);
    }

    public void OnEndEdit()
    {
        SetFieldColor(ValueValid);
    }

    private void SetFieldColor(bool valid)
    {
        inputFieldImage.color = valid ? Color.white : Color.red;
        // Показывать надпись только для не коректных данных
        notValidDescription.SetActive(!valid);
    }

    public void OnValueChanged()
    {
        // StartCoroutine cannot run on an inactive object, so nothing is rewritten or checked
        // while the field is hidden.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        textInputField.SetText(Value.RemoveMultiplyWhiteSpaces().TrimSpaces(StringExtension.TrimOptions.Start));
        inputFieldImage.color = Color.white;

        // Stopping by name before restarting leaves one pending check, so only the last change
        // within 0.2 seconds triggers validation.
        StopCoroutine("CheckValidIE");
        StartCoroutine("CheckValidIE");
    }

    private IEnumerator CheckValidIE()
    {
        yield return new WaitForSecondsRealtime(0.2f);
        CheckValid();
    }

    private void CheckValid()
    {
        ValueValid = IsValid();
        SchoolDataController.Instance.SetupSaveButton();
    }

    private class LegacyTextInputField : TextInputField
    {
        private InputField inputField;

        public LegacyTextInputField(InputField inputField)
        {
            this.inputField = inputField;
        }

        public string GetText()
        {
            return inputField.text;
        }

        public void SetText(string text)
        {
            inputField.text = text;
        }
    }

    private class TMPTextInputField : TextInputField
    {
        private TMP_InputField inputField;

        public TMPTextInputField(TMP_InputField inputField)
        {
            this.inputField = inputField;
        }

        public string GetText()
        {
            return inputField.text;
        }

        public void SetText(string text)
        {
            inputField.text = text;
        }
    }

    private interface TextInputField
    {
        string GetText();
        void SetText(string text);
    }
}
