/*
 * Escape closes the reward at once, while Space closes it only after Rewards.Instance._time has
 * reached 1500 milliseconds.
 */
using UnityEngine;

public class RewardsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if ((Input.GetKeyDown(KeyCode.Escape) || (Input.GetKeyDown(KeyCode.Space) && Rewards.Instance._time.ElapsedMilliseconds >= 1500)))
        {
            Rewards.Instance.CloseReward();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
