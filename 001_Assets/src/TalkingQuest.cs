/*
 * Completion and priority failure first play an NPC reaction, and the base step runs only inside
 * the reaction callback. Reaction ids default to 0.
 */
using UnityEngine;

public abstract class TalkingQuest : Quest {

    protected virtual int GetReaction(object result) {
        return 0;
    }

    protected virtual int FailReaction => 0;

    protected override void CompletePriorityQuest(object result) {
        Npc.React(GetReaction(result),   () => { base.CompletePriorityQuest(result); });
    }

    protected override void CompleteQuest(object result) {
        Npc.React(GetReaction(result),   () => { base.CompleteQuest(result); });
    }

    /// <summary>
    /// Side failure (FailQuest) is not overridden, so it runs without a reaction.
    /// </summary>
    protected override void FailPriorityQuest() {
        Npc.React(FailReaction, () => { base.FailPriorityQuest(); });
    }
}
