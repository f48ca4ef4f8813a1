/*
 * Keyboard listener for the fact pictures view: Escape closes the view and reports the key as
 * handled, while any other input reports no action.
 */
using UnityEngine;

public class FactPicturesViewKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            FactRequestManager.Instance.HidePicturesView();
            actionDone = true;
            return;
        }
        actionDone = false;
    }
}
