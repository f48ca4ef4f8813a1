/*
 * Keeps the table's merged cells (unions) and the selection that is used to create them. Cells
 * report clicks through NewCellSelected, which keeps the selection's bounding rectangle in two
 * CellData corners and draws its border; UnionCells turns that rectangle into a UnionCell with an
 * overlay instantiated from a prefab. When rows or columns are added or removed, the TryShift...
 * methods move or resize each stored union's corners and re-place its overlay. Resize events
 * rebuild the row layout before every overlay is re-measured against its corner cells.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using CL.UI.Extensions;

namespace Assets.Scripts.CL.UI
{
    public class CellsSelectionManager : MonoBehaviour ,IResizing
    {
        [SerializeField] private Transform tableTransform;
        [SerializeField] private CustomRowElementGUI rectOfUnionCellPrefab;
        [SerializeField] private RectTransform unionCellsTransform;
        [SerializeField] private SelectionLineDrawer selectionLineDrawer;
        [SerializeField] private RectTransform rowsRect;
        [SerializeField] private LayoutGroup layoutGroupOfRows;

        /// <summary>
        /// Holds every union created or loaded; the UnionCellDatas property returns this same list
        /// object.
        /// </summary>
        private List<UnionCell> unionCellDatas = new();
        /// <summary>
        /// Holds at most two entries: the first selected cell and the latest one.
        /// </summary>
        private List<ISelectableCell> selectedCells = new();

        /// <summary>
        /// The corners of the current selection, with X as the column and Y as the row, recomputed
        /// by CalculateSizeOfUnion.
        /// </summary>
        private CellData mostLeftTopCellData;
        private CellData mostRightBottomCellData;

        private const int DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS = 1;
        /// <summary>
        /// Also serves as the cap on selectedCells in NewCellSelected.
        /// </summary>
        private const int AMOUNT_OF_SELECTED_CELLS_REQUIRED_FOR_UNION = 2;

        private bool isSelectingActive = false;

        public List<UnionCell> UnionCellDatas { get { return unionCellDatas;} }

        public bool IsSelectingActive()
        {
            return isSelectingActive;
        }

        /// <summary>
        /// Each inner list gives the top-left corner at [0] and the bottom-right corner at [1],
        /// with x as the column and y as the row. For example, [(1,0),(2,3)] merges columns 1 to 2
        /// over rows 0 to 3.
        /// </summary>
        public void SetUnions(List<List<Vector2Int>> unionCellsCoordinates)
        {
            for(int i = 0; i< unionCellsCoordinates.Count;i++)
            {
                CustomRowElementGUI newRect = Instantiate(rectOfUnionCellPrefab, unionCellsTransform);
                CellData minCellCoord = new CellData(unionCellsCoordinates[i][0].x, unionCellsCoordinates[i][0].y);
                CellData maxCellCoord = new CellData(unionCellsCoordinates[i][1].x, unionCellsCoordinates[i][1].y);
                UnionCell unionCellData = new UnionCell(minCellCoord, maxCellCoord, newRect, rowsRect.offsetMin.x, rowsRect.offsetMin.y);

                // GetCellRectFromTable takes the row first, so Y is passed before X.
                RectTransform leftTopCell = GetCellRectFromTable(minCellCoord.Y, minCellCoord.X);
                RectTransform rightBottomCell = GetCellRectFromTable(maxCellCoord.Y, maxCellCoord.X);
                unionCellData.UpdateUnionCellRect(rightBottomCell, leftTopCell);

                // The overlay shows the data of the top-left cell of the merged area.
                CustomRowElementGUI cellTextData = leftTopCell.gameObject.GetComponent<CustomRowElementGUI>();
                newRect.SetData(cellTextData.GetData());

                unionCellDatas.Add(unionCellData);
            }
        }

        /// <summary>
        /// Both edges use a delta of +1, so an added column either widens a union or shifts it
        /// right.
        /// </summary>
        public void TryShiftOrIncreaseUnionsByColumn( int index,AddToTableStates addState)
        {
            int deltaForMin = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
            int deltaForMax = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

            ChangeUnionsByColumn(index, deltaForMin, deltaForMax, addState);
        }

        public void TryShiftOrIncreaseUnionsByRow(int index, AddToTableStates addState)
        {
            int deltaForMin = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
            int deltaForMax = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

            ChangeUnionsByRow(index, deltaForMin, deltaForMax, addState);
        }

        public void TryShiftOrDecreaseUnionsByColumn(int index, AddToTableStates addState)
        {
            int deltaForMin = - DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
            int deltaForMax = - DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

            // Delete leaves a union starting at the index in place; only Append at index 0 would
            // move xMin below zero, so xMin stays put there. Example: union 0..2, deleting column 0
            // gives 0..1.
            if (index == 0 && addState == AddToTableStates.Append) //при удалении самой x левой колонки или row min координата не изменится
                deltaForMin = 0;

            ChangeUnionsByColumn(index, deltaForMin, deltaForMax, addState);
        }

        public void TryShiftOrDecreaseUnionsByRow(int index, AddToTableStates addState)
        {
            int deltaForMin = - DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
            int deltaForMax = -DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

            // Delete leaves a union starting at the index in place; only Append at index 0 would
            // move yMin below zero, so yMin stays put there. Example: union 0..2, deleting row 0
            // gives 0..1.
            if (index == 0 && addState == AddToTableStates.Append) //при удалении самой верхней строки col min координата не изменится
                deltaForMin = 0;

            ChangeUnionsByRow(index, deltaForMin, deltaForMax, addState);
        }

        /// <summary>
        /// Applies one column change to every union. With Insert at column 2, a union over 1..3
        /// keeps xMin 1 and grows to 1..4, while a union over 3..5 moves to 4..6. With Delete at
        /// column 2, a union over 1..3 shrinks to 1..2.
        /// </summary>
        private void ChangeUnionsByColumn(int index, int deltaForMin, int deltaForMax, AddToTableStates addState)
        {
            for (int i = 0; i < unionCellDatas.Count; i++)
            {
                
                int xMax = unionCellDatas[i].BottomRightCell.X; 
                int xMin = unionCellDatas[i].TopLeftCell.X;

                // Deletion is detected from the sign of the delta, not from addState, so Append
                // passed through the decrease methods also counts as deletion.
                bool isDeletionState = deltaForMax < 0;


                // A union one column wide whose column is deleted is dropped. i is stepped back
                // because RemoveAt shifts the next union into slot i.
                if (index == xMin && index == xMax && isDeletionState)
                {
                    UnionCell unionCell = unionCellDatas[i];
                    unionCellDatas.RemoveAt(i);
                    unionCell.DisableUnionCell();
                    Debug.Log("deleted union");
                    i--;
                    continue;
                }

                // Any change at or to the left of the right edge moves that edge.
                if (index <= xMax) //границы от 0 до xMax - обработка 
                {
                    xMax += deltaForMax;
                    unionCellDatas[i].UpdateBottomRightCell(xMax, unionCellDatas[i].BottomRightCell.Y);
                }

                bool needsToMove = false;

                // Append also moves the left edge when the index equals it. Insert and Delete move
                // it only for changes strictly to its left, so inserting at xMin widens the union
                // instead of shifting it.
                if (addState == AddToTableStates.Append)
                {
                    needsToMove = index <= xMin;
                }
                if (addState == AddToTableStates.Insert || addState == AddToTableStates.Delete)
                {
                    needsToMove = index < xMin;
                }
                if (needsToMove)
                {
                    xMin += deltaForMin;
                    unionCellDatas[i].UpdateTopLeftCell(xMin, unionCellDatas[i].TopLeftCell.Y);
                    // Once the left edge has moved, the overlay takes the data of the cell that is
                    // now at the top-left corner.
                    CustomRowElementGUI cell = GetCellRectFromTable(unionCellDatas[i].TopLeftCell.Y, unionCellDatas[i].TopLeftCell.X).GetComponent<CustomRowElementGUI>();
                    unionCellDatas[i].UpdateCellGUI(cell.GetData());
                }

                // Every union is re-placed after each change, whether or not its corners moved.
                ShiftUnionCellInstance(unionCellDatas[i]);
            }
        }

        /// <summary>
        /// Follows the same rules as ChangeUnionsByColumn, applied to Y. For example, Delete at row
        /// 1 turns a union over rows 0..2 into 0..1 and removes a union that covers only row 1.
        /// </summary>
        private void ChangeUnionsByRow(int index, int deltaForMin, int deltaForMax, AddToTableStates addState)
        {
            for (int i = 0; i < unionCellDatas.Count; i++)
            {

                int yMax = unionCellDatas[i].BottomRightCell.Y;
                int yMin = unionCellDatas[i].TopLeftCell.Y;

                bool isDeletionState = deltaForMax < 0;

                if (index == yMin && index == yMax && isDeletionState)
                {
                    UnionCell unionCell = unionCellDatas[i];
                    unionCellDatas.RemoveAt(i);
                    unionCell.DisableUnionCell();
                    Debug.Log("deleted union");
                    i--;
                    continue;
                }

                if (index <= yMax) //границы от 0  до yMax - обработка 
                {
                    yMax += deltaForMax;
                    unionCellDatas[i].UpdateBottomRightCell(unionCellDatas[i].BottomRightCell.X, yMax);
                }


                bool needsToMove = false;
                if (addState == AddToTableStates.Append)
                {
                    needsToMove = index <= yMin;
                }
                if (addState == AddToTableStates.Insert || addState == AddToTableStates.Delete)
                {
                    needsToMove = index < yMin;
                }

                if (needsToMove)
                {
                    yMin += deltaForMin;
                    unionCellDatas[i].UpdateTopLeftCell(unionCellDatas[i].TopLeftCell.X, yMin);

                    CustomRowElementGUI cell = GetCellRectFromTable(unionCellDatas[i].TopLeftCell.Y, unionCellDatas[i].TopLeftCell.X).GetComponent<CustomRowElementGUI>();
                    unionCellDatas[i].UpdateCellGUI(cell.GetData());
                }
           
                ShiftUnionCellInstance(unionCellDatas[i]);
            }
        }

        /// <summary>
        /// Measures the overlay from the current corner cells, so it must run after both the
        /// corners and the table itself have been updated.
        /// </summary>
        private void ShiftUnionCellInstance(UnionCell unionCellData)
        {
            RectTransform rightBottomCell = GetCellRectFromTable(unionCellData.BottomRightCell.Y, unionCellData.BottomRightCell.X);
            RectTransform leftTopCell = GetCellRectFromTable(unionCellData.TopLeftCell.Y, unionCellData.TopLeftCell.X);

            unionCellData.UpdateUnionCellRect(rightBottomCell, leftTopCell);
        }

        /// <summary>
        /// Selecting A, then B, then C leaves [A, C], so the first cell stays as the anchor that
        /// the bounding rectangle is measured from.
        /// </summary>
        public void NewCellSelected(ISelectableCell selectableCell)
        {
            if (selectedCells.Count == AMOUNT_OF_SELECTED_CELLS_REQUIRED_FOR_UNION)
                selectedCells.RemoveAt(selectedCells.Count - 1);

            selectedCells.Add(selectableCell);
            CalculateSizeOfUnion();
            DrawSelectionBorders();
            isSelectingActive = true;
        }

        private void DrawSelectionBorders()
        {
            RectTransform leftTopCell = GetCellRectFromTable(mostLeftTopCellData.Y, mostLeftTopCellData.X);
            RectTransform rightBottomCell = GetCellRectFromTable(mostRightBottomCellData.Y, mostRightBottomCellData.X);
            // The top-right corner combines the top row with the right column; the drawer receives
            // three corners.
            RectTransform rightTopCell = GetCellRectFromTable(mostLeftTopCellData.Y, mostRightBottomCellData.X);

            selectionLineDrawer.SetSelectionBorders(leftTopCell, rightTopCell, rightBottomCell);
        }

        /// <summary>
        /// Takes the minimum and maximum column and row over the selected cells. For example, cells
        /// at column 3 row 1 and column 1 row 4 give a top-left of (1, 1) and a bottom-right of (3,
        /// 4).
        /// </summary>
        private void CalculateSizeOfUnion()
        {
            //найти самый левый и верхний в бесформенной паре - левый верхний угол юниона
            //найти самый правый и нижний в бесформенной паре - правый нижний угол юниона
            for (int i = 0; i < selectedCells.Count; i++)
            {
                int columnIndex = selectedCells[i].GetColumnIndex();
                int rowIndex = selectedCells[i].GetRowIndex();

                // The first cell seeds both corners, so later cells can only widen them.
                if (i == 0) //assignation first-element-data to limit almost all cells 
                {
                    mostLeftTopCellData = new CellData(columnIndex, rowIndex);
                    mostRightBottomCellData = new CellData(columnIndex, rowIndex);
                }
                else
                {
                    if (columnIndex < mostLeftTopCellData.X)
                    {
                        mostLeftTopCellData = new CellData(columnIndex, mostLeftTopCellData.Y);
                    }

                    if (rowIndex <= mostLeftTopCellData.Y)
                    {
                        mostLeftTopCellData = new CellData(mostLeftTopCellData.X,rowIndex);
                    }
                    if (columnIndex > mostRightBottomCellData.X)
                    {
                        mostRightBottomCellData = new CellData(columnIndex, mostRightBottomCellData.Y);
                    }

                    if (rowIndex > mostRightBottomCellData.Y)
                    {
                        mostRightBottomCellData = new CellData(mostRightBottomCellData.X, rowIndex);
                    }
                }

            }
               
        }

        public void UnselectAllCells()
        {
            // Each cell is told to deselect before the list is cleared, and then the border is
            // hidden.
            for (int i = 0; i < selectedCells.Count; i++)
                selectedCells[i].Deselect();

            selectedCells.Clear();

            selectionLineDrawer.ChangeStateOfSelectionBorders(false);

            isSelectingActive = false;
        }

        public void UnionCells()
        {
            // A single-cell selection cannot be merged; nothing changes and the selection stays as
            // it is.
            if (selectedCells.Count < AMOUNT_OF_SELECTED_CELLS_REQUIRED_FOR_UNION)
            {
                Debug.Log("Not enough selected cells for union");
                return;
            }

            // The corners are recomputed so they match the current selection before the union is
            // built from them.
            CalculateSizeOfUnion();
            CreateNewUnionCell();
            UnselectAllCells();
        }

        private void CreateNewUnionCell()
        {
            CustomRowElementGUI newRect = Instantiate(rectOfUnionCellPrefab, unionCellsTransform);

            CellData minCellCoord = new CellData(mostLeftTopCellData.X, mostLeftTopCellData.Y);
            CellData maxCellCoord = new CellData(mostRightBottomCellData.X, mostRightBottomCellData.Y);

            UnionCell unionCellData = new UnionCell(minCellCoord, maxCellCoord, newRect, rowsRect.offsetMin.x, rowsRect.offsetMin.y);

            RectTransform leftTopCell = GetCellRectFromTable(mostLeftTopCellData.Y, mostLeftTopCellData.X);
            RectTransform rightBottomCell = GetCellRectFromTable(mostRightBottomCellData.Y, mostRightBottomCellData.X);
            unionCellData.UpdateUnionCellRect(rightBottomCell, leftTopCell);

            CustomRowElementGUI cellTextData = leftTopCell.gameObject.GetComponent<CustomRowElementGUI>();
            newRect.SetData(cellTextData.GetData());
            newRect.Select();

            unionCellDatas.Add(unionCellData);
        }

        /// <summary>
        /// Finds the union whose overlay has this RectTransform, removes it from the list and
        /// disables it.
        /// </summary>
        public void DivisionCells(RectTransform rectUnion)
        {
            for (int i = 0; i < unionCellDatas.Count; i++)
            {
                if (unionCellDatas[i].CellGUI.rectTransform == rectUnion)
                {
                    UnionCell unionCell = unionCellDatas[i];
                    unionCellDatas.RemoveAt(i);
                    unionCell.DisableUnionCell();
                }
            }
        }

        /// <summary>
        /// The row index picks a child of tableTransform, and the column index picks a child of
        /// that row.
        /// </summary>
        private RectTransform GetCellRectFromTable(int rowIndex,int columnIndex)
        {
            return tableTransform.GetChild(rowIndex).GetChild(columnIndex).GetComponent<RectTransform>();
        }

        /// <summary>
        /// Re-places every overlay against its corner cells without changing any coordinates.
        /// </summary>
        public void ResizeUnionCells()
        {
            for (int i = 0; i < unionCellDatas.Count; i++)
            {
                RectTransform leftTopCell = GetCellRectFromTable(unionCellDatas[i].TopLeftCell.Y, unionCellDatas[i].TopLeftCell.X);
                RectTransform rightBottomCell = GetCellRectFromTable(unionCellDatas[i].BottomRightCell.Y, unionCellDatas[i].BottomRightCell.X);
                unionCellDatas[i].UpdateUnionCellRect(rightBottomCell, leftTopCell);
            }
        }

        public void OnWindowResized(Vector2 change)
        {
            // The layout rebuild runs first, so the cell rects read by ResizeUnionCells already
            // have their new sizes; a zero change skips the rebuild.
            if (change != Vector2.zero)
                layoutGroupOfRows.FindAndRebuildLayoutGroupsImmediate();

            ResizeUnionCells();
        }

        /// <summary>
        /// A resize of the widget: the change is not known, so the layouts are always rebuilt.
        /// </summary>
        public void OnWindowResized()
        {
            layoutGroupOfRows.FindAndRebuildLayoutGroupsImmediate();
            ResizeUnionCells();
        }



    }

}
