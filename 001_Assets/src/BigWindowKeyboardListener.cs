/*
 * On Escape, unless settings or a blocking window is active, closes the level dropdown, hides the
 * big window and reports the key as handled.
 */
using UnityEngine;
using UnityEngine.UI;

public class BigWindowKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (!Input.GetKeyDown(KeyCode.Escape) || MasterSettings.Instance.IsSettingsOrBlockActive)
        {
            actionDone = false;
        }
        else
        {
            actionDone = true;
            ChooseLevelGUI.Instance.CloseDropdown();
            MasterSettings.Instance.ShowBigWindow(false);
        }
    }
}
