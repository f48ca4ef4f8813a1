/*
 * Completes when the player has listened to every fact of the current game stage. This readiness
 * is checked on preparation, completing at once, and again on every terminator message. The
 * enoughCardsQuantity flag is set while the quest waits and cleared on completion.
 */
using System.Linq;

public class PreparingForTestsQuest : TouchQuest
{
    protected bool ReadinessOfUser =>
        FactsController.Instance.Filter(GameStagesControllersContainer.Instance.CurrentGameStages[QuestController.Instance.Stage]).All(fact =>
            SaveController.Instance.GameDataContainer.Cards.Any(card =>
                card._id == fact.Value._id && card.state == CardsState.Listened));

    protected override void PreparePriorityQuest()
    {
        if (ReadinessOfUser)
        {
            // A default message is passed; the method ignores its argument.
            OnTerminate(default);
            return;
        }
        
        base.PreparePriorityQuest();
        enoughCardsQuantity = true;
    }

    public override void OnTerminate(Message message)
    {
        if (ReadinessOfUser)
        {
            QuestController.Instance.StopWaitingTerminators(this);
            CompletePriorityQuest();
            enoughCardsQuantity = false;
        }
        else
            Npc.React(1);
    }
}
