/*
 * Registers with the controller but never handles any key.
 */
using UnityEngine;

public class EmptyKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        actionDone = false;
    }
}
