/*
 * Sorts fact cards with nulls first, then paid-DLC cards, then cards whose DLC is empty or free.
 * Free cards go in descending order of their order value. Any remaining tie puts unlistened cards
 * before listened ones. The subclass changes only the free test.
 */
using System.Collections.Generic;
public class FactCardsComparator : IComparer<FactCard>
{
    public int Compare(FactCard x, FactCard y)
    {
        if (x == null)
        {
            if (y == null)   return 0;
            else return -1;
        }
        if (y == null) return 1;

        if (IsDlcEmptyOrFree(x))
        {
            if (!IsDlcEmptyOrFree(y)) return 1;
            // Two free cards with equal order fall through to the listened check. For example,
            // orders 3 and 5 put 5 first.
            if (x.order != y.order)
            {
                if (x.order < y.order) return 1;
                return -1;
            }
        }
        else if (IsDlcEmptyOrFree(y)) return -1;
       
        if (x.state >= CardsState.Listened)
        {
            if (y.state >= CardsState.Listened) return 0;
            return 1;
        }
        else return y.state >= CardsState.Listened ? -1 : 0;
    }
    protected virtual bool IsDlcEmptyOrFree(FactCard fact) => string.IsNullOrEmpty(fact.dlc);
}

public class SHduchenFactCardsComparator : FactCardsComparator
{
    protected override bool IsDlcEmptyOrFree(FactCard fact) => DLCInfoRepositoryContainer.Instance.mainProductController.IsDlcFree(fact.dlc);
}
