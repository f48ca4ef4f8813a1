using System.Collections.Generic;

public class TestsComparatorList : IComparer<TestData>
{
    public int Compare(TestData x, TestData y)
    {
        // Null tests sort before everything else.
        if (x == null)
        {
            if (y == null) return 0;
            return -1;
        }

        if (y == null)
            return 1;

        // Entries with a dlc come first
        if (string.IsNullOrEmpty(x.dlc))
        {
            if (!string.IsNullOrEmpty(y.dlc))
                return 1; // x has no dlc, y has dlc, x > y
        }
        else if (string.IsNullOrEmpty(y.dlc))
        {
            return -1; // x has dlc, y has no dlc, x < y
        }

        // Sort by order (ascending)
        if (x.Order == y.Order) return 0;
        // Equality returned above, so lower Order sorts first, opposite to the dictionary
        // comparer.
        if (x.Order <= y.Order) return -1;
        return 1;
    }
}
