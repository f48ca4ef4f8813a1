/*
 * On Escape calls FactGUI.Instance.OnClickHide and reports the key as handled.
 */
using UnityEngine;

public class FactGuiKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            FactGUI.Instance.OnClickHide();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
