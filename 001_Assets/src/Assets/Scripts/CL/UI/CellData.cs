/*
 * An immutable pair of integers; in the table code, X is the column and Y is the row.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public struct CellData
    {
        public int X { get; private set; }
        public int Y { get; private set; }

        public CellData(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
