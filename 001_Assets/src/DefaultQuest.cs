/*
 * Quest that does nothing on start, completion or failure. Its priority preparation only applies
 * the quantity of the first Delay condition, if there is one, as the NPC's idle delay.
 */
using System.Linq;

public class DefaultQuest : Quest
{
    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();

        if (Data.conditions.Count <= 0)
        {
            return;
        }
        
        var delayCondition = Data.conditions.Find(cond => cond.type == "Delay");
        if (delayCondition != null)
        {
            Npc.SetIdleDelay(delayCondition.quantity);
        }
    }

    public override void Start(){}
    protected override void CompletePriorityQuest(object result){}
    protected override void FailPriorityQuest(){}
}
