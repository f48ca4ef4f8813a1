/*
 * Base for the components that collect table cells for a formula. Clicked cells are added to or
 * removed from cellsUsingInFormula, and each added cell is highlighted and given a variable name
 * from its list position, such as [cell0] or [cell1]. countOfNewGatheredCells tracks the cells
 * added in the current gathering step; in limited mode it restricts a step to one replaceable
 * cell. Subclasses decide when gathering starts and how the formula is built from the gathered
 * cells.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class FormulaCreator : MonoBehaviour
    {
        protected List<ITableCell> cellsUsingInFormula = new List<ITableCell>();
        protected List<CustomRowElementData> cellsDatasUsingInFormula = new List<CustomRowElementData>();
        
        private int countOfNewGatheredCells;

        private const string CELL_LABEL = "cell";
        private const string BRACKETS_LEFT = "[";
        private const string BRACKETS_RIGHT = "]";

        public abstract (bool res, FormulaManager formulaManager) TryCreateFormula();

        public abstract void StartCreatingFormula();

        protected virtual bool IsLimited => false;
        
        /// <summary>
        /// Every cell added here is counted as new. Once two or more cells have been added this
        /// way, a limited-mode click no longer replaces or removes the last cell, because the count
        /// is no longer one.
        /// </summary>
        public void AddListOfCellsUsingInFormula(List<ITableCell> extraCellsUsingInFormula)
        {
            extraCellsUsingInFormula.ForEach(IncrementCountActivateAndAddCell);
        }

        public virtual void FinishCellsGatheringStep()
        {
            ResetCountOfNewGatheredCells();
            TableFormulaManager.Instance.CreateFormulaAndCloseWindow();
        }

        /// <summary>
        /// Clears the highlight on every gathered cell before dropping the list, then returns to
        /// the main formula window.
        /// </summary>
        public virtual void CancelCellChoosingForCustomFormula()
        {
            ResetCountOfNewGatheredCells();
            foreach (ITableCell cell in cellsUsingInFormula)
            {
                cell.DeactivateGatheredState();
            }
            ResetCellsUsingInFormula();
            TableFormulaManager.Instance.OpenMainWindowAndResetGatheringState();
        }
        
        /// <summary>
        /// Assigns a new list instead of clearing the old one, so any list reference taken earlier
        /// keeps its cells.
        /// </summary>
        public void ResetCellsUsingInFormula()
        {
            cellsUsingInFormula = new List<ITableCell>();
        }

        public void AddOrRemoveCellFromFormula(ITableCell cell)
        {
            if (IsLimited)
            {
                HandleLimitedModeClick(cell);
            }
            else
            {
                HandleUnlimitedModeClick(cell);
            }
        }

        /// <summary>
        /// Limited mode keeps at most one new cell per step. Example: click A, the list becomes [A]
        /// as [cell0] and the count is 1; click B, A is removed and B is added as [cell0]; click B
        /// again, B is removed and the count is 0. Clicking a listed cell that is not the last one,
        /// or clicking while the count is not one, does nothing.
        /// </summary>
        private void HandleLimitedModeClick(ITableCell cell)
        {
            if (cellsUsingInFormula.Contains(cell))
            {
                if (IsLastAddedCellWithSingleNewCell(cell))
                {
                    DecrementCountAndDeactivateAndRemoveCell(cellsUsingInFormula[cellsUsingInFormula.Count - 1]);
                }
            }
            else
            {
                if (ShouldRemoveLastCell())
                {
                    // cell was added as new to the list -> last item of the list will be different
                    DecrementCountAndDeactivateAndRemoveCell(cellsUsingInFormula[cellsUsingInFormula.Count - 1]);
                }
                
                IncrementCountActivateAndAddCell(cell);
            }
        }

        private bool IsLastAddedCellWithSingleNewCell(ITableCell cell)
        {
            return cellsUsingInFormula[cellsUsingInFormula.Count - 1] == cell && countOfNewGatheredCells == 1;
        }

        protected bool ShouldRemoveLastCell() => countOfNewGatheredCells == 1;

        /// <summary>
        /// Example: with [A, B, C], clicking B leaves [A, C] and C is renamed from [cell2] to
        /// [cell1]. Clicking a cell that is not in the list appends it.
        /// </summary>
        private void HandleUnlimitedModeClick(ITableCell cell)
        {
            if (cellsUsingInFormula.Contains(cell))
            {
                // Removing a middle cell renames the later cells so their variable names match
                // their new list positions.
                int removedIndex = cellsUsingInFormula.IndexOf(cell);
                DecrementCountAndDeactivateAndRemoveCell(cell);
                for (int i = removedIndex; i < cellsUsingInFormula.Count; i++)
                {
                    cellsUsingInFormula[i].ActivateGatheredStateAndSetVariableName(BuildCellTextForFormulaWithIndex(i));
                }
            }
            else
            {
                IncrementCountActivateAndAddCell(cell);
            }
        }

        private void IncrementCountActivateAndAddCell(ITableCell cell)
        {
            IncrementCountOfNewGatheredCells();
            ActivateAndAddCell(cell);
        }

        private void ActivateAndAddCell(ITableCell cell)
        {
            cellsUsingInFormula.Add(cell);
            // The name is taken from the index after Add, so a new cell always gets the last
            // index.
            cell.ActivateGatheredStateAndSetVariableName(BuildCellTextForFormulaWithIndex(cellsUsingInFormula.Count - 1));
        }

        protected void DecrementCountAndDeactivateAndRemoveCell(ITableCell cell)
        {
            DecrementCountOfNewGatheredCells();
            DeactivateAndRemoveCell(cell);
        }

        protected void DeactivateAndRemoveCell(ITableCell cell)
        {
            cell.DeactivateGatheredState();
            cellsUsingInFormula.Remove(cell);
        }

        protected void ResetCountOfNewGatheredCells() => countOfNewGatheredCells = 0;

        private void IncrementCountOfNewGatheredCells() => countOfNewGatheredCells++;

        /// <summary>
        /// Going below zero is only logged; the count is not clamped.
        /// </summary>
        private void DecrementCountOfNewGatheredCells()
        {
            countOfNewGatheredCells--;
            if (countOfNewGatheredCells < 0)
            {
                Debug.LogError("Count of new gathered cells is less than 0");
            }
        }

        /// <summary>
        /// Index 2 gives [cell2], the bracketed form shown in formulas and on cells. The bare form
        /// cell2 is the NCalc parameter name that the brackets refer to.
        /// </summary>
        public static string BuildCellTextForFormulaWithIndex(int index)
        {
            return BRACKETS_LEFT + CELL_LABEL + index + BRACKETS_RIGHT;
        }

        public static string BuildCellTextForFormulaWithIndexWithoutBrackets(int index)
        {
            return CELL_LABEL + index;
        }
    }
}
