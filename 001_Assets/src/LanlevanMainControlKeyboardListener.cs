/*
 * On Escape triggers the school back button only when no listener that is not undying is
 * registered, so open windows handle the key first; otherwise the key passes on.
 */
using UnityEngine;

public class LanlevanMainControlKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (KeyboardListenerController.Instance.DyingKeyBoardListenerCount > 0)
            {
                actionDone = false;
                return;
            }
            
            CardsAppSchoolController.Instance.BackButtonOnClick();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
