/*
 * On Escape hides the cards view and reports the key as handled; in other frames it reports that
 * nothing was done.
 */
using UnityEngine;

public class CardsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CardsViewController.Instance.Show(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
