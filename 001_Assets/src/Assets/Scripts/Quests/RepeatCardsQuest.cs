
/*
 * A listen-cards quest that counts a heard card only if it is Forgotten; a missing fact or any
 * other state resets the remaining quantity to full.
 */
namespace Assets.Scripts.Quests
{
    public class RepeatCardsQuest : ListenCardsQuest
    {
        protected override bool CardQuestComplete(FactGUI.FactListenData factListenData)
        {
            if (factListenData.fact == null || CardsViewBase.Instance.StateById(factListenData.fact._id) != CardsState.Forgotten)
            {
                SetRemainingQuantity();
                return false;
            }

            return base.CardQuestComplete(factListenData);
        }
    }
}
