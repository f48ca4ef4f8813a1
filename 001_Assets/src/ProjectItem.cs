/*
 * Item picture with a checkbox that marks whether the item is owned and can briefly flash an
 * absence mark.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProjectItem : InitStartResourceImage
{
    [SerializeField] private CheckboxOnOff checkBox;

    private bool _has;

    public bool Has
    {
        get => _has;
        set
        {
            _has = value;
			if (checkBox != null)
				checkBox.SetState(value ? CheckboxState.On : CheckboxState.Unknown);
        }
    }

    protected override string GetPath(string id)
    {
        return "image/items" + SLASH_WIN + id;
    }

    public void ShowAbsence()
    {
        // Cancelling the pending reset first keeps Off visible for a full 2 seconds after the
        // latest call.
        CancelInvoke();
        checkBox.SetState(CheckboxState.Off);
        Invoke(nameof(ClearCheckBox), 2);
	}

    void ClearCheckBox()
    {
        checkBox.SetState(CheckboxState.Unknown);
    }
}
