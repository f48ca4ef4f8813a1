/*
 * View for a placeholder slot: clicking selects it in the editor, and selection is shown by
 * toggling the background object instead of swapping sprites.
 */
using UnityEngine.UI;

public class EmptyMethodGUI : CodeLineGUI
{
    public void Click()
    {
        CodeEditor.Instance.SelectEmptySlot((_data.GetMethod as EmptyMethod));
    }

    public override void SetData(object data)
    {
        _data = data as Method.Data;
        if (_data == null) return;
        _data.view = this;
    }

    public void SetSelection()
    {
        backGround.gameObject.SetActive(true);
    }

    public override void ClearSelection()
    {
        // The background may be unassigned, so it is checked first.
        if (backGround != null)
            backGround.gameObject.SetActive(false);
    }
}
