/*
 * Adds a table cell to the gathered set or removes it, in one call.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace CL.Blocks.CustomTable
{
    public interface ICellGatherer
    {
        void AddOrRemoveCell(ITableCell cell);
    }
}
