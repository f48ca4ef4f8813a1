/// <summary>
/// Freezes NPCs, records the quest speech (which starts the event record) and completes once the
/// NPC finishes speaking.
/// </summary>
public class SayQuest : Quest {

    protected override void PreparePriorityQuest() {
        QuestController.Instance.FreezingNpc(Data);
        Npc.SetNpcQuest(this);

        AddOccasion("Say: " + Data.speeches.quest);
        
        ExecuteMoveNPCCondition();
        Npc.SayQuest(() => {
            CompletePriorityQuest(null);
        });
    }
}
