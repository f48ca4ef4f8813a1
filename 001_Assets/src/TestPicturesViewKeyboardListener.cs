/*
 * Escape closes the test pictures view and reports the action as done; any other frame reports
 * nothing done.
 */
using UnityEngine;

public class TestPicturesViewKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TestRequestManager.Instance.HidePicturesView();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
