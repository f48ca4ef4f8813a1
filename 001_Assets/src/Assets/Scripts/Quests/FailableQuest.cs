/*
 * Quest subclass where both the priority and the default failure path raise OnFailQuest; only the
 * priority path first resets the current quest label.
 */
using UnityEngine;

namespace Assets.Scripts.Quests
{
    public class FailableQuest : Quest
    {
        protected override void FailPriorityQuest()
        {
            QuestGUI.Instance.SetCurrentQuestLabel();
            OnFailQuest(null, this);
        }

        /*      default checker   */
        protected override void FailQuest()
        {
            OnFailQuest(null, this);
        }
    }
}
