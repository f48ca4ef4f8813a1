/*
 * On Escape closes the video help through ObolochkaMissionControl and reports the key as handled.
 */
using UnityEngine;

public class VideoHelpKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ObolochkaMissionControl.instance.VideoHelpClose();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
