/*
 * On Return sends the restoration mail through SignUpWithCredentials and reports the key as
 * handled.
 */
using UnityEngine;

public class RestoreKeyKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            SignUpWithCredentials.Instance.PressSendRestorationMail();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
