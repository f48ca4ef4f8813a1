/*
 * On Escape, hides the help window, and reports actionDone as false in both branches.
 */
using UnityEngine;

public class TutorHelpKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            TutorHelp.Instance.ShowHelpWindow(false);
            actionDone = false;
        }

        else actionDone = false;
    }
}
