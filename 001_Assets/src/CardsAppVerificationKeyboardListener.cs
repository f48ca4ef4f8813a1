/*
 * Escape hides the verification windows, plays a click and reports the key as handled; any other
 * input reports no action.
 */
using UnityEngine;

public class CardsAppVerificationKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SignUpInternational.Instance.StateVerificationWindows(false);
            SignUpInternational.Instance.ClickSound();
            actionDone = true;
            return;
        }
        
        actionDone = false;
    }
}
