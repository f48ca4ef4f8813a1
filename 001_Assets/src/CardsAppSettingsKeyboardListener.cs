/*
 * Closes the options menu on Escape only while the settings window is shown; otherwise the key is
 * left for other listeners.
 */
using UnityEngine;

public class CardsAppSettingsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape) && CardsMainControl.instance.SettingsWindowIsShowed)
        {
            CardsMainControl.instance.ShowOptionsMenu(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
