/*
 * On Escape hides the rate-us window through CardsMainControl and reports the key as handled.
 */
using UnityEngine;

public class RateUsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CardsMainControl.instance.ShowRateUsWindow(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
