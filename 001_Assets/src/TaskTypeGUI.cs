/*
 * List item for one task type in the editor: it shows the localized label and mirrors isChecked in
 * its toggle. Because TypeToggle suppresses the normal click, it flips the toggle itself in
 * Warning. When changeTypeFlag is set, it asks the editor for confirmation first.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskTypeGUI : DataBinded
{
    public const string ImagePath = "image/description_image/";

    [SerializeField]
    private Text _text = null;

    [SerializeField]
    private Toggle _toggle = null;


    // data
    public DescriptionData Data { get; private set; }

    public override void SetData(object data)
    {
        Data = data as DescriptionData;
        base.SetData(Data);

        if (Data == null)
        {
            // Input that is not DescriptionData leaves the label and toggle untouched.
            return;
        }

        _text.text = LanguageControl.languagecontrol.GetbyIndex(Data.label);
        
        _toggle.isOn = Data.isChecked;

        TaskEditor.Instance.SetTaskTypeToggleGroup(_toggle);
    }

    public void Warning()
    {
        if (!TaskEditor.Instance.changeTypeFlag)
        {
            _toggle.isOn = !_toggle.isOn;
            EditData();
        }
        else
        {
            // The first callback confirms: it hides the warning, flips and applies the toggle, and
            // clears the flag; the second keeps the flag set.
            TaskEditor.Instance.ChangeType(() =>
            {
                TaskEditor.Instance.ShowWarningChangeTypePanel(false);
                _toggle.isOn = !_toggle.isOn;
                EditData();
                TaskEditor.Instance.changeTypeFlag = false;
            },
            () =>
            {
                TaskEditor.Instance.changeTypeFlag = true;
            } );
        }
    }

    public override void EditData()
    {
        if (_toggle.isOn)
        {
            // Selecting a type resets the custom task and input before the new type is registered
            // with the editor.
            TaskEditor.Instance.ResetCustomTask();
            TaskEditor.Instance.ClearInputField();
            TaskEditor.Instance.device = this;
            // isChecked is stored as the on state, so a chosen type is saved as true.
            Data.isChecked = _toggle.isOn;
            TaskEditor.Instance.DescriptionData = Data;
            TaskEditor.Instance.TaskTypeChoosen();
            TaskEditor.Instance.SetUpStateObjInWindow3(true, Data.type);
        }
        else
        {
            TaskEditor.Instance.SetUpStateObjInWindow3(false, Data.type);
        }
    }

    public void ResetList()
    {
        // Clearing goes through EditData's off branch, so the editor window state is updated as
        // well.
        _toggle.isOn = false;
        Data.isChecked = _toggle.isOn;
        EditData();
    }
}
