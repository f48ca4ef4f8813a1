/*
 * Handles Escape on the main screen by checking states in order. When a level map exists, the key
 * is left unconsumed. An open license agreement or a blocked main control swallows it. An open
 * verification window is closed. Otherwise the options menu flips between shown and hidden, and
 * any of these last four cases consumes the key.
 */
using UnityEngine;

/// <summary>
/// Обработчик нажатий клавиатуры на главном экране
/// </summary>
public class MainControlKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (LevelMap.Instance != null)
            {
                actionDone = false;
            }
            else if (LicenseAgreement.Instance.showed)
            {
                actionDone = true;
            }
            else if (SignUpInternational.Instance.VerificationShowed)
            {
                SignUpInternational.Instance.StateVerificationWindows(false);
                actionDone = true;
            }
            else if(MainControl.maincontrol.blocked==true)
            {
                actionDone = true;
            }
            else
            {
                ObolochkaMainControl.instance.ShowOptionsMenu(!ObolochkaMainControl.instance.SettingsWindowIsShowed);
                actionDone = true;
            }
        }
        else
        {
            actionDone = false;
        }
    }
}
