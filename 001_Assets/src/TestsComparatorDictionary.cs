using System.Collections.Generic;

public class TestsComparatorDictionary : IComparer<KeyValuePair<string, TestData>>
{
    /// <summary>
    /// A null Value sorts before any non-null one, so missing tests lead; two nulls compare equal.
    /// </summary>
    public int Compare(KeyValuePair<string, TestData> x, KeyValuePair<string, TestData> y)
    {
        // Handle null values
        if (x.Value == null)
        {
            if (y.Value == null) return 0;
            return -1;
        }

        if (y.Value == null)
            return 1;

        // Sort by dlc (entries with a dlc come first)
        if (string.IsNullOrEmpty(x.Value.dlc))
        {
            // Only when both sides lack a dlc or both have one does the Order comparison decide.
            if (!string.IsNullOrEmpty(y.Value.dlc))
                return 1; // x has no dlc, y has dlc, x > y
        }
        else if (string.IsNullOrEmpty(y.Value.dlc))
        {
            return -1; // x has dlc, y has no dlc, x < y
        }

        // Sort by order (descending)
        if (x.Value.Order == y.Value.Order) return 0;
        // Equal orders already returned 0 above, so this is strictly greater; higher Order sorts
        // first.
        if (x.Value.Order >= y.Value.Order) return -1;
        return 1;
    }
}
