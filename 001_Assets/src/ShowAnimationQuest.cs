/// <summary>
/// Freezes the NPC using the first condition's item and quantity, then completes when the freeze
/// callback fires.
/// </summary>
public class ShowAnimationQuest : Quest {
    protected override void PreparePriorityQuest() {        
        Npc.SetNpcQuest(this);
        StartRecordDetails();
        Npc.Freeze(Data.conditions[0].item, Data.conditions[0].quantity, () => { CompletePriorityQuest(null); });
    }
}
