/*
 * On Escape closes the school data controller and reports the key as handled.
 */
using UnityEngine;

public class SchoolDataKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SchoolDataController.Instance.Close();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
