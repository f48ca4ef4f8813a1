/*
 * Observe quest that, on any message, makes the sender Take and stop waiting, then completes
 * through the observe termination.
 */
using System.Linq;
using UnityEngine;


namespace Assets.Scripts.Quests
{
    public class FindQuest : ObserveQuest
    {
        public override bool AttemptToTerminate(Message message)
        {
            message.Sender.Take();
            message.Sender.StopWaiting(this);

            base.AttemptToTerminate(message);
            return true;
        }
    }
}
