/*
 * Never consumes a key: both branches report no action, so Escape always passes on to the next
 * listener.
 */
using UnityEngine;

public class CardsMainControlKeyBoardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            actionDone = false;
        }
        else
        {
            actionDone = false;
        }
    }
}
