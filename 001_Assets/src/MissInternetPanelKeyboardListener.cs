/*
 * On Return deactivates the panel's GameObject, which also unregisters this listener through
 * OnDisable.
 */
using UnityEngine;

public class MissInternetPanelKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            gameObject.SetActive(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
