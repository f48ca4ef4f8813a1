/// <summary>
/// Does nothing if the NPC already holds this quest; otherwise completes after the NPC's idle line.
/// </summary>
public class SayRandomQuest : Quest {

    protected override void PreparePriorityQuest() {
        if (Npc.Quest == this) return;

        StartRecordDetails();
        Npc.SetNpcQuest(this);

        Npc.SayIdle(() => {
            CompletePriorityQuest(null);
        });
    }
}
