/*
 * On Escape, closes the teacher login window and reports the key as handled.
 */
using UnityEngine;

public class TeacherLoginKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            actionDone = true;
            TeachersController.Instance.CloseLoginWindow();
        }

        else actionDone = false;
    }
}
