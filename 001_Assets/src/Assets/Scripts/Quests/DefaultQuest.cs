
/*
 * Quest that only applies an optional "Delay" condition to the NPC's idle delay; starting,
 * completing and failing do nothing.
 */
namespace Assets.Scripts.Quests
{
    public class DefaultQuest : Quest
    {
        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();

            if(Data.conditions.Count > 0)
            {

                // Find returns null when there is no Delay condition, so the idle delay is left as
                // it was.
                var delayCond = Data.conditions.Find(cond => cond.type == "Delay");
                if(delayCond != null)
                {
                    Npc.SetIdleDelay(delayCond.quantity);
                }
                

            }
        }

        public override void Start() { }

        protected override void CompletePriorityQuest(object result) { }

        protected override void FailPriorityQuest() { }
    }
}
