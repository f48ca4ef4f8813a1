/*
 * On Escape closes the license contract window through CardsMainControl and reports the key as
 * handled.
 */
using UnityEngine;

public class LicenceContractKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CardsMainControl.instance.LicenseContractWindowShow(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
