/// <summary>
/// Counts a card only when it was fully listened to and is Forgotten; otherwise resets the
/// remaining quantity and returns false.
/// </summary>
public class RepeatCardsQuest : ListenCardsQuest {
    protected override bool CardQuestComplete(FactGUI.FactListenData factListenData) {
        if (!factListenData.fullListen || CardsViewBase.Instance.StateById(factListenData.factId) != CardsState.Forgotten) {
            SetRemainingQuantity();
            return false;
        }
        return base.CardQuestComplete(factListenData);
    }
}
