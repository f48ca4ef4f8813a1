/*
 * Shows no start label and starts the NPC quest silently after WaitOnStart (0.5 s). Completing
 * skips GUI and terminator cleanup, and failing does nothing.
 */
using UnityEngine;

public class StateQuest : Quest {
    public override void Start() { }

    protected override void PreparePriorityQuest() {
        Npc.SetNpcQuest(this);
        StartRecordDetails();
        // Runs the method by name through Unity's Invoke.
        Npc.Invoke("StartQuestSilent", WaitOnStart);
    }

    protected override void CompletePriorityQuest(object result) {
        OnComplete(null, this, Npc);
    }

    protected override void FailPriorityQuest() { }
}
