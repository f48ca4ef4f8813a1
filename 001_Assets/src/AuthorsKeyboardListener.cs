/*
 * When Escape goes down this frame, calls AutorsClose on the shared GameMainControl and sets
 * actionDone to true; otherwise it reports false.
 */
using UnityEngine;

public class AuthorsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GameMainControl.gameMainControl.AutorsClose();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
