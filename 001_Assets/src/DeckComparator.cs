/*
 * Orders deck keys: tags of the current quest stage sort first, then keys with more cards; y's
 * count minus x's puts x with 5 cards before y with 2 (2 − 5 = −3).
 */
using System.Collections.Generic;

public sealed class DeckComparator : IComparer<string>
{
    public int Compare(string x, string y)
    {
        if (x == y)
        {
            return 0;
        }

        var isXTag = GameStagesControllersContainer.Instance.CurrentGameStages[QuestController.Instance.Stage].tags.Contains(x);
        var isYTag = GameStagesControllersContainer.Instance.CurrentGameStages[QuestController.Instance.Stage].tags.Contains(y);

        if (isXTag != isYTag)
        {
            if (isXTag == false)
            {
                return 1;
            }

            return -1;
        }

        return SaveController.Instance.GameDataContainer.GetCardsByTag(y).Count -
               SaveController.Instance.GameDataContainer.GetCardsByTag(x).Count;
    }
}
