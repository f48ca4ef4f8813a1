/*
 * On Escape closes the privacy policy window through CardsMainControl and reports the key as
 * handled.
 */
using UnityEngine;

public class PrivacyPolicyKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CardsMainControl.instance.PrivacyPolicyWindowShow(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
