/*
 * Hides the theme view on Escape only while its cards window is shown; in every other case it
 * reports no action, so the key reaches other listeners.
 */
using UnityEngine;

public class ThemeKeyBoardListener : KeyboardListener {
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (ThemeViewController.Instance.cardsWindowIsShowed)
            {
                ThemeViewController.Instance.Hide();
                actionDone = true;
            }
            else
            {
                actionDone = false;
            }
        }
        else
        {
            actionDone = false;
        }
    }
}
