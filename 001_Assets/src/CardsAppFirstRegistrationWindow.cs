/*
 * Escape hides the change-login-with-password window and reports the key as handled; any other
 * input reports no action.
 */
using UnityEngine;

public class CardsAppFirstRegistrationWindow : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SignUpInternational.Instance.HideChangeLoginWithPasswordWindow();
            actionDone = true;
            return;
        }

        actionDone = false;
    }
}
