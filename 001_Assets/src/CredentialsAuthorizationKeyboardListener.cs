/*
 * On Return submits the credentials form through SignUpWithCredentials.PressOk and reports the key
 * as handled.
 */
using UnityEngine;

public class CredentialsAuthorizationKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            SignUpWithCredentials.Instance.PressOk();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
