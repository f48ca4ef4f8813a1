/*
 * Escape is always consumed here, but the send window is closed only if it is showing.
 */
using UnityEngine;

public class SendFeedBackKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            
            if (SendFeedback.Instance.SendMessageShowed)
            {
                SendFeedback.Instance.CloseSendWindow();
            }

            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
