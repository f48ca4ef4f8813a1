/*
 * On Escape hides the SpamController window and reports the key as handled.
 */
using UnityEngine;

public class CatalogKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SpamController.Instance.Hide();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
