
/*
 * Holds completion and failure until the NPC finishes a reaction, chosen by GetReaction or
 * FailReaction, both 0 unless overridden. Side failure is not overridden, so it fails without a
 * reaction.
 */
namespace Assets.Scripts.Quests
{
    public abstract class TalkingQuest : Quest
    {
        protected virtual int GetReaction(object result)
        {
            return 0;
        }

        protected virtual int FailReaction
        {
            get { return 0; }
        }

        /// <summary>
        /// The base completion runs only inside the reaction callback, so nothing finishes until
        /// the NPC's reaction ends.
        /// </summary>
        protected override void CompletePriorityQuest(object result)
        {
            Npc.React(GetReaction(result), ()=>
            {
                base.CompletePriorityQuest(result);
            });
        }

        protected override void CompleteQuest(object result)
        {
            Npc.React(GetReaction(result), ()=>
            {
                base.CompleteQuest(result);
            });
        }

        protected override void FailPriorityQuest()
        {
            Npc.React(FailReaction, () =>
            {
                base.FailPriorityQuest();
            });
        }
    }
}
