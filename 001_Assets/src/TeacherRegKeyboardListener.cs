/*
 * On Escape, closes the teacher registration window and reports the key as handled.
 */
using UnityEngine;

public class TeacherRegKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            actionDone = true;
            TeachersController.Instance.CloseRegistrationWindow();
        }
        else actionDone = false;
    }
}
