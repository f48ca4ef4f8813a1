/*
 * Maps the Return key to one action on the authorization screen: Send while the restore-key window
 * is open, otherwise OK.
 */
using UnityEngine;

public class AuthorizationKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (SignUpWithKeyOnly.Instance.RestoreKeyWindowActive)
            {
                SignUpWithKeyOnly.Instance.PressSend();
                actionDone = true;
                return;
            }

            SignUpWithKeyOnly.Instance.PressOk();
            actionDone = true;
            return;
        }
        
        // No action is reported when Return was not pressed this frame.
        actionDone = false;
    }
}
