/*
 * Collects table cells the user toggles into a list. Each added cell is marked with the variable
 * name set through InitVariableName, and toggling the same cell again unmarks it and removes it.
 */
using Assets.Scripts.CL.UI;
using System.Collections.Generic;
using UnityEngine;

namespace CL.Blocks.CustomTable.FromTableToGraph
{
    public class AxisCellsGatherer : AxisInfoGatherer<List<ITableCell>>
    {
        private List<ITableCell> gatheredTableCells = new();
        private string variableName;

        public void InitVariableName(string variableName)
        {
            this.variableName = variableName;
        }

        /// <summary>
        /// The new keyword hides the base StartGathering instead of overriding it, so a call
        /// through an AxisInfoGatherer reference runs the base body. Both bodies only show
        /// messageInfo.
        /// </summary>
        public new void StartGathering()
        {
            messageInfo.SetActive(true);
        }

        public override void ResetGatherer()
        {
            foreach (var cell in gatheredTableCells)
            {
                cell.DeactivateGatheredState();
            }
            // The list is replaced rather than cleared, so a list returned earlier by
            // GetGatheredInfo still holds the old cells.
            gatheredTableCells = new List<ITableCell>();
        }

        public bool ContainsCell(ITableCell cell)
        {
            return gatheredTableCells.Contains(cell);
        }

        public void AddOrRemoveCell(ITableCell cell)
        {
            if (gatheredTableCells.Contains(cell))
            {
                cell.DeactivateGatheredState();
                gatheredTableCells.Remove(cell);
            }
            else
            {
                // If InitVariableName has not been called, the name passed here is null.
                cell.ActivateGatheredStateAndSetVariableName(variableName);
                gatheredTableCells.Add(cell);
            } 
        }

        #region Get interface

        public override List<ITableCell> GetGatheredInfo()
        {
            // Returns the live list, not a copy, so later toggles show up in it.
            return gatheredTableCells;
        }

        #endregion
    }
}
