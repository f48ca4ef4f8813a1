/*
 * Counts down the artefacts collected for the quest, caching the index of its Artefact condition
 * once found; preparation sets the remainder and shows the collect GUI.
 */
using System;

public class ArtefactQuest : Quest
{
    private const string ARTEFACT = "Artefact";

    public override int MainCollectCondition()
    {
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
    
    public Action GetArtefact(QuestController.ArtifactType type, int count) {
        RemainCollectQuantity -= count;
        SetCollectGUI();
        // At zero or below, the caller gets an action that makes the NPC react and then completes
        // the quest; otherwise it gets null.
        if (RemainCollectQuantity <= 0)
        {
            return () => {
                Npc.React(0, () => {
                    CompletePriorityQuest(null);
                }
                );
            };
        }
        return null;
    }
}
