/*
 * A touch quest whose collect GUI tracks the first "Take" condition, searched once and then
 * cached. On termination it takes the sender, runs the base termination and resets all collect
 * GUIs. When an "indicator" condition exists, it refreshes indicators on prepare and on
 * termination.
 */
using System.Linq;

namespace Assets.Scripts.Quests
{
    public class TakeQuest : TouchQuest
    {
        private const string TAKE = "Take";
        /// <summary>
        /// When no "Take" condition exists, FindIndex gives -1, so the search runs again on each
        /// call.
        /// </summary>
        public override int MainCollectCondition()
        {
            if (mainCollectCondition < 0)
            {
                mainCollectCondition = Data.conditions.FindIndex(cond => cond.type == TAKE);
            }
            
            return mainCollectCondition;
        }

        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            SetRemainingQuantity();
            SetCollectGUI();

            if (Data.conditions.Find(condition => condition.type == "indicator") != null)
            {
                QuestController.Instance.UpdateIndicators(Data._id);
            }
        }

        public override bool AttemptToTerminate(Message message)
        {
            // Assumes the message has a sender; an empty Message would throw here.
            message.Sender.Take();
            base.AttemptToTerminate(message);
            
            CollectGUIController.Instance.ResetCollectGUIS();

            if (Data.conditions.Find(condition => condition.type == "indicator") != null)
            {
                QuestController.Instance.UpdateIndicators(Data._id);
            }
            
            return true;
        }
    }
}
