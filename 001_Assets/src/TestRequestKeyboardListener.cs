/*
 * Escape is always consumed, but the request editor is hidden only while the loading flag is off.
 */
using UnityEngine;

public class TestRequestKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			if (!LoadingProgress.isOn)
			{
            	TestRequestManager.Instance.SafetyHideRequestEditor();
            }
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
