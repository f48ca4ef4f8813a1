/*
 * Lays out the rows of a custom table and keeps formula cells pointing at the cells they
 * reference. Row heights come from each row's fraction and the parent's height, with a fixed gap
 * between rows. Resizing a column or row changes the fractions of a neighbouring pair. After every
 * table update, each formula cell is re-linked by coordinates, or its formula is removed with a
 * message when a referenced cell no longer sits where its data says. It also switches all cell
 * data in or out of formula gathering and gives index-based access to cell views, rects and data.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.Blocks.CustomTable;
using UnityEngine;
using ICellInfoGetter = CL.Blocks.CustomTable.ICellInfoGetter;

namespace Assets.Scripts.CL
{
    public class CustomTableView : TableViewGeneric<CustomTableRowData, CustomTableRowGUI, CustomTableRowElementInputFieldData>,
    ICellInfoGetter
    {
        [SerializeField] private RectTransform parentRectTransform;
        
        private const float MAX_ANCHOR_VALUE = 1f;
        private const float MIN_ANCHOR_VALUE = 0f;
        private const string FORMULA_DELETED_MSG_ID = "newcl_label_1617";
        
        public void UpdateSizesAndPositionsOfRowsAndItsElements()
        {
            // Anchors are in parent-relative units. The gap is converted to that unit and
            // subtracted once per gap, and the rest is split evenly before being scaled by each
            // fraction. For example, height 500 and gap 10 give 0.02; three rows leave 0.96, or
            // 0.32 per unit fraction, so the rows span 1 to 0.68, 0.66 to 0.34, and 0.32 to 0.
            var yStepInPercents = TableBlock<CustomTableView, CustomTableRowData, CustomTableRowGUI, CustomTableRowElementInputFieldData>.StepBetweenCells
                                  / parentRectTransform.rect.height;
            var partOfFreeSpaceForCells = MAX_ANCHOR_VALUE - yStepInPercents * (DataElements.Count - 1);
            var partOfFreeSpaceForOneCell = partOfFreeSpaceForCells / DataElements.Count;

            var currentHeight = MAX_ANCHOR_VALUE;
            
            for (var i = 0; i < DataElements.Count; ++i)
            {
                var nextTopHeight = currentHeight - partOfFreeSpaceForOneCell *
                    DataElements[i].Fraction.Value;
                
                // The last row always ends at the bottom edge, absorbing any difference when the
                // fractions do not add up to the row count.
                if (i == DataElements.Count - 1)
                    nextTopHeight = 0;
                
                UpdateSizeAndPositionOfRow(i, currentHeight, nextTopHeight);

                currentHeight = nextTopHeight - yStepInPercents;
                ViewElements[i].UpdateSizesAndPositionsOfRowElements();
            }

            // Zero offsets make each row fill exactly its anchor band and span the whole parent
            // horizontally.
            void UpdateSizeAndPositionOfRow(int index, float anchorMax, float anchorMin)
            {
                ViewElements[index].rectTransform.anchorMax = new Vector2(MAX_ANCHOR_VALUE, anchorMax);
                ViewElements[index].rectTransform.anchorMin = new Vector2(MIN_ANCHOR_VALUE, anchorMin);
                ViewElements[index].rectTransform.offsetMax = Vector2.zero;
                ViewElements[index].rectTransform.offsetMin = Vector2.zero;
            }
        }
        
        /// <summary>
        /// The left index must be below the last column, because the right column is the next one.
        /// Every active row adds one rect to each list, in row order.
        /// </summary>
        public (List<RectTransform>, List<RectTransform>) GetLeftColumnAndRightColumnRects(int leftColumnIndex)
        {
            List<RectTransform> leftColumnRects = new List<RectTransform>();
            List<RectTransform> rightColumnRects = new List<RectTransform>();
            
            var rightColumnIndex = leftColumnIndex + 1;
            foreach (var customTableRowGUI in ActiveRows)
            {
                leftColumnRects.Add(customTableRowGUI.ActiveCells[leftColumnIndex].GetRectTransform());
                rightColumnRects.Add(customTableRowGUI.ActiveCells[rightColumnIndex].GetRectTransform());
            }
            
            return (leftColumnRects, rightColumnRects);
        }

        /// <summary>
        /// Scales the fractions of a row and the row below it, so rowIndex must not be the last
        /// row.
        /// </summary>
        public void UpdateFractionsOfTopAndBottomRowsByIndex(int rowIndex,
            float modifyingCoeffOfTopRow, float modifyingCoeffOfBottomRow)
        {
            DataElements[rowIndex].Fraction.ModifyExistingFraction(modifyingCoeffOfTopRow);
            DataElements[rowIndex + 1].Fraction.ModifyExistingFraction(modifyingCoeffOfBottomRow);
        }

        public void UpdateFractionsOfLeftAndRightColumnsByIndex(int columnIndex,
            float modifyingCoeffOfLeftColumn, float modifyingCoeffOfRightColumn)
        {
            // Column widths live in each cell's fraction, so the pair of cells in every active row
            // is scaled.
            foreach (var customTableRowGUI in ActiveRows)
            {
                var leftCellData = customTableRowGUI.ActiveCells[columnIndex].GetData();
                var rightCellData = customTableRowGUI.ActiveCells[columnIndex + 1].GetData();
                
                leftCellData.RowElementInfo.Fraction.ModifyExistingFraction(modifyingCoeffOfLeftColumn);
                rightCellData.RowElementInfo.Fraction.ModifyExistingFraction(modifyingCoeffOfRightColumn);
            }
        }
        
        protected override void AfterTableUpdated()
        {
            // Runs after the base handling so that formula links see the updated rows and cells.
            base.AfterTableUpdated();
            ForeachAllCellsWithFormulaUpdater();
        }

        private void ForeachAllCellsWithFormulaUpdater()
        {
            foreach (var row in ActiveRows)
            {
                foreach (var cellGui in row.ActiveCells)
                {
                    // If the cell can supply the data of its referenced cells, those are checked
                    // and re-linked by their own current coordinates. If it cannot, the
                    // coordinates stored on the cell are used without checking.
                    if (cellGui.IsFormulaCell() || cellGui.IsNeedToInitFormulaToCell())
                    {
                        var (getTryGetCellsUsingInFormulaDatas, cellsUsingInFormulaDatas) = 
                            cellGui.TryGetCellsUsingInFormulaDatas();

                        if (getTryGetCellsUsingInFormulaDatas)
                        {
                            if (ValidateFormulaCellsCoordinates(cellsUsingInFormulaDatas))
                            {
                                var cellsDatas = cellsUsingInFormulaDatas;
                                var coordinates = new List<CellCoordinates>();
                                foreach (var data in cellsDatas)
                                    coordinates.Add(data.CellCoordinates);
                                UpdateCellFormulaCellsUsings(coordinates,  cellGui);
                                continue;
                            }
                            
                            // A referenced cell has moved or left the table, so the formula is
                            // dropped and a localized notice is shown.
                            cellGui.RemoveFormulaAfterOneOfFormulaCellsDeleted();
                            ConnectionStatus.Instance.ShowMessage(false, LanguageControl.languagecontrol.GetbyIndex(FORMULA_DELETED_MSG_ID));
                            continue;
                        }

                        var cellCoordinates = cellGui.GetCellsUsingInFormulaCoordinates();
                        UpdateCellFormulaCellsUsings(cellCoordinates, cellGui);
                    }
                }
            }
        }

        private void UpdateCellFormulaCellsUsings(List<CellCoordinates> cellCoordinates, CustomRowElementGUI cell)
        {
            var neededCellsList =
                new List<ITableCell>();
            
            foreach (var cellCoordinate in cellCoordinates)
            {
                // Coordinates are stored as X for the column and Y for the row, while GetCellGui
                // takes the row first.
                var desiredCell = GetCellGui(cellCoordinate.Y, cellCoordinate.X);
                neededCellsList.Add(desiredCell);
            }
            
            cell.UpdateCellFormulaCellsUsings(neededCellsList);
        }
         
        private bool ValidateFormulaCellsCoordinates(
            List<CustomTableRowElementInputFieldData> cellsDatas)
        {
            foreach (var customTableRowElementInputFieldGuiData in cellsDatas)
            {
                var cellCoordinates = customTableRowElementInputFieldGuiData.CellCoordinates;

                // A reference passes only if its coordinates lie inside the table and the cell
                // found there still holds that same data object.
                if (cellCoordinates.Y >= AmountOfRows || cellCoordinates.X >= AmountOfColumns 
                || ActiveRows[cellCoordinates.Y].ActiveCells[cellCoordinates.X].GetData().RowElementInfo 
                                      != customTableRowElementInputFieldGuiData)
                    return false;
            }

            return true;
        }

        public void SetCellsToFormulaGatheringState()
        {
            // Works on row data rather than views, flagging every cell of every row.
            foreach (var data in DataElements)
            {
                foreach (var element in data.Columns)
                {
                    element.SetStateGatheringState(true);
                }
            }
        }
        
        public void UnsetCellsFromFormulaGatheringState()
        {
            foreach (var data in DataElements)
            {
                foreach (var element in data.Columns)
                {
                    element.SetStateGatheringState(false);
                }
            }
        }
        
        public RectTransform GetCellGuiRect(int rowIndex, int columnIndex)
        {
            return ViewElements[rowIndex].ActiveCells[columnIndex].GetRectTransform();
        }
        
        public CustomRowElementData GetCellGuiData(int rowIndex, int columnIndex)
        {
            return GetCellGui(rowIndex, columnIndex).GetData();
        }
        
        /// <summary>
        /// Indexes views by row, then column, with no range check of its own.
        /// </summary>
        public CustomRowElementGUI GetCellGui(int rowIndex, int columnIndex)
        {
            return ViewElements[rowIndex].ActiveCells[columnIndex];
        }
    }
}
