/*
 * Binds a SpeechData row to a label and a text field. EditData copies the typed text into the row,
 * and SetId replaces the row's id and text with a localised entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeechEditGUI : DataBinded {

    [SerializeField] Text label;
    [SerializeField] public InputField _inputField;

    public SpeechData _speechData;

    public class SpeechData
    {
        internal string label;
        internal string value;
        internal string id;
    }

    public override void SetData(object data) {
        _speechData = data as SpeechData;
        base.SetData (_speechData);

        if (_speechData == null) return;

        label.text = _speechData.label;
        // A value equal to the literal "key not found" is shown as an empty field.
        _inputField.text = _speechData.value == "key not found" ? "" : _speechData.value;
    }

    public override object GetData() {
        return _speechData;
    }

    public override void EditData() {
        _speechData.value = _inputField.text;
    }

    public void SetId(string id){
        _speechData.id = id;
        // Choosing an id overwrites any text typed before.
        _speechData.value = LanguageControl.languagecontrol.GetbyIndex(id);
        _inputField.text = _speechData.value;
        TaskEditor.Instance.SetSpeech(true);
    }
}
