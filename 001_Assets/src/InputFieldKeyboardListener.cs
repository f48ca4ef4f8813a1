/*
 * On Escape cancels the current quest input through QuestGUI and reports the key as handled.
 */
using UnityEngine;

public class InputFieldKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            QuestGUI.Instance.CancelInput();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
