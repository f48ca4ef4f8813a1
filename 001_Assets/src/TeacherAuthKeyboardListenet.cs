/*
 * On Escape, closes the teacher authorization window and reports the key as handled.
 */
using UnityEngine;

public class TeacherAuthKeyboardListenet : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            actionDone = true;
            TeachersController.Instance.CloseAuthorizationWindow();
        }
        else actionDone = false;
    }
}
