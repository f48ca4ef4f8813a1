
/*
 * Counts artefacts toward a target from the "Artefact" condition and completes through an NPC
 * reaction when none remain.
 */
namespace Assets.Scripts.Quests
{
    public class ArtefactQuest : Quest
    {
        private const string ARTEFACT = "Artefact";

        public override int MainCollectCondition()
        {
            // A negative cached index triggers a search. An index of -1 from a missing condition
            // is searched for again on every call.
            if (mainCollectCondition < 0)
            {
                mainCollectCondition = Data.conditions.FindIndex(cond => cond.type == ARTEFACT);
            }
            return mainCollectCondition;
        }

        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            SetRemainingQuantity();
            SetCollectGUI();
        }

        public System.Action GetArtefact(QuestController.ArtifactType type, int count)
        {
            RemainCollectQuantity -= count;
            SetCollectGUI();
            // The count may go below zero and still completes. The caller must invoke the returned
            // action; null means more are needed.
            if (RemainCollectQuantity <= 0)
            {
                return () => Npc.React(0, () => CompletePriorityQuest(null));
            }

            return null;
        }

    }
}
