/*
 * List row for one task type in the editor. SetData shows the localized label and checked state of
 * a DescriptionData and registers the toggle with the editor's group. Clicks arrive through
 * TypeToggle as Warning, which flips the toggle itself and applies the change with EditData. When
 * changeTypeFlag is set, the flip goes through the editor's change-type confirmation first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class TaskTypeGUI : DataBinded
    {
        [SerializeField]
        private Text _text = null;
        [SerializeField]
        private Toggle _toggle = null;

        public const string ImagePath = "image/description_image/";
        
        public DescriptionData Data { get; private set; }

        
        public override void SetData(object data)
        {
            Data = data as DescriptionData;

            base.SetData(Data);

            // The base binding still receives the null value, but the label, toggle and group are
            // left untouched.
            if (Data == null)
                return;
            
            _text.text = LanguageControl.languagecontrol.GetbyIndex(Data.label);
            _toggle.isOn = Data.isChecked;

            TaskEditor.Instance.SetTaskTypeToggleGroup(_toggle);
        }
        
        public void Warning()
        {
            if(!TaskEditor.Instance.changeTypeFlag)
            {
                _toggle.isOn = !_toggle.isOn;
                EditData();
            }
            else
            {
                // The first callback hides the warning, applies the flip and clears the flag; the
                // second keeps the flag set for the next click.
                TaskEditor.Instance.ChangeType( () =>
                {
                    TaskEditor.Instance.ShowWarningChangeTypePanel(false);
                    _toggle.isOn = !_toggle.isOn;
                    EditData();
                    TaskEditor.Instance.changeTypeFlag = false;
                }, 
                () =>
                {
                    TaskEditor.Instance.changeTypeFlag = true;
                });
            }
        }

        public override void EditData()
        {
            if (_toggle.isOn)
            {
                TaskEditor.Instance.ResetCustomTask();
                TaskEditor.Instance.ClearInputField();
                TaskEditor.Instance.device = this;
                // Stores the toggle state, so a selected type is saved as true here.
                Data.isChecked = _toggle.isOn;
                TaskEditor.Instance.DescriptionData = Data;
                TaskEditor.Instance.TaskTypeChoosen();
                TaskEditor.Instance.SetUpStateObjInWindow3(true, Data.type);
                
            } else {
                TaskEditor.Instance.SetUpStateObjInWindow3(false, Data.type);
            } 
        }

        public void ResetList()
        {
            // With the toggle off, EditData takes its off branch and only updates window 3 for
            // this type.
            _toggle.isOn = false;
            Data.isChecked = _toggle.isOn;
            EditData();
        }
    } 
}
