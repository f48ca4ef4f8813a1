/*
 * Touch quest that completes once every fact in the current stage's filter has a saved card in the
 * Listened state. Prepare completes it at once when this already holds. Otherwise it prepares
 * normally and sets the shared enoughCardsQuantity flag, which a successful termination clears.
 */
using System.Linq;

namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Класс для квеста, который проверяет, достаточно ли игрок уже собрал карточек для того, чтобы пройти стадию. 
    /// </summary>
    public class PreparingForTestsQuest : TouchQuest
    {
        /// <summary>
        /// All over an empty fact set is true, so a stage with no facts counts as ready.
        /// </summary>
        protected bool ReadinessOfUser => 
            FactsController.Instance.Filter(GameStagesControllersContainer.Instance.CurrentGameStages[QuestController.Instance.Stage])
                .All(fact=>SaveController.Instance.GameDataContainer.Cards.Any(card=>card._id == fact.Value._id && card.state == CardsState.Listened));

        protected override void PreparePriorityQuest()
        {
            if (ReadinessOfUser)
            {
                AttemptToTerminate(new Quest.Message());
                return;
            }
            base.PreparePriorityQuest();
            Quest.enoughCardsQuantity = true;
        }

        public override bool AttemptToTerminate(Message message)
        {
            if (ReadinessOfUser)
            {
                QuestController.Instance.StopWaitingTerminators(this);
                CompletePriorityQuest(null);
                Quest.enoughCardsQuantity = false;
                return true;
            }

            // When the player is not ready, the NPC plays reaction 1 and the quest keeps waiting.
            Npc.React(1);
            return false;
        }
    }
}
