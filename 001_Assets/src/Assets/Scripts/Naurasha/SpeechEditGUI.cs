/*
 * Binds a SpeechData record's label and value to a text label and an input field, sharing the
 * record itself through GetData so edits land on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.Naurasha
{
    public class SpeechEditGUI : DataBinded
    {
        [SerializeField] private Text label;
        [SerializeField] private TMP_InputField _inputField;
        
        public SpeechData _speechData;

        public class SpeechData
        {
            internal string label;
            internal string value;
            internal string id;
        }

        public override void SetData(object data)
        {
            _speechData = data as SpeechData;
            base.SetData(_speechData);
            if (_speechData == null)
            {
                return;
            }
            
            label.text = _speechData.label;
            // The lookup's not-found marker is shown as an empty field instead of the raw text.
            _inputField.text = _speechData.value == "key not found" ? "" : _speechData.value;
            
        }

        public override object GetData()
        {
            return _speechData;
        }

        public override void EditData()
        {
            _speechData.value = _inputField.text;
        }

        public void SetId(string id)
        {
            // SetId overwrites the typed value with the looked-up text for the new id before
            // notifying the editor.
            _speechData.id = id;
            _speechData.value = LanguageControl.languagecontrol.GetCustomByIndex(id);
            _inputField.text = _speechData.value;
            
            TaskEditor.Instance.SetSpeech(true);
        }
    }
}
