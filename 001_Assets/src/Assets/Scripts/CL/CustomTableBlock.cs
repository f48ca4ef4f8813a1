/*
 * Implements an editable table block whose grid of input-field cells can be resized, merged into
 * union cells, extended or shrunk, and saved to or restored from a flat list of strings. The
 * border builder and the toolbar both call the same AddRow, DeleteRow, AddColumn and DeleteColumn
 * methods. Border drags run as begin, drag and end callbacks that share captured rects and the
 * anchor spans taken before the drag. The chosen cell is tracked in one shared tuple that drives
 * the text editor, the formula manager and the toolbar. On restore, union coordinates are parsed
 * into a cache that the union manager turns into union cells once the rows exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.UI;
using static Assets.Scripts.CL.CanvasCL;
using CL;
using CL.Blocks.CustomTable;
using CL.Blocks.CustomTable.FromTableToGraph;
using UnityEngine;
using UtilityClass;

namespace Assets.Scripts.CL
{
    public class CustomTableBlock : TableBlock<CustomTableView, CustomTableRowData, CustomTableRowGUI,
        CustomTableRowElementInputFieldData>, IResizing
    {
        [SerializeField] private CustomTableBorderBuilder customTableBorderBuilder;
        [SerializeField] private UnionCellsManager unionCellsManager;
        [SerializeField] private RectTransform rowsHolderRectTransform;
        /// <summary>
        /// The flag is the source of truth: when isChosen is false, the cell part may still hold
        /// the previously chosen cell and must not be used.
        /// </summary>
        private (bool isChosen, ITableCell cell) currentCell;
        /// <summary>
        /// The callbacks default to empty delegates, so invoking any of them before InitActions is
        /// a no-op and not a null dereference.
        /// </summary>
        private Action onNewCellChosen = delegate {};
        private Action<bool> onTextFieldChosen = delegate(bool a) {};
        private Action onCellUnchosen = delegate {};
        private Action onNewCellSelected = delegate {};
        private Action onAllCellsUnselect = delegate {};
        private bool shouldSpawnBorders = true;
        private const string DELETE_CUSTOM_TABLE_CONFIRMATION_LABEL = "newcl_label_1301";
        private const int DEFAULT_AMOUNT_OF_ROWS = 2;
        private const int DEFAULT_AMOUNT_OF_COLUMNS = 2;
        private const string EVENT_LOCATION = "CustomTableBlock";
        /// <summary>
        /// This field has no default and is only set by InitActions, so InitActions must run before
        /// a cell is chosen or clicked, because OnCellChosen and the click handlers call it
        /// directly.
        /// </summary>
        private TextEditor textEditor;
        /// <summary>
        /// Each entry is a two-element list holding a union's top-left and bottom-right cell.
        /// SetMyData fills it, and SetMyDataToBlock hands it to the union manager.
        /// </summary>
        private List<List<Vector2Int>> dataForUnions = new();


        public void InitActions(Action onNewCellChosen, Action<bool> onTextFieldChosen, Action onCellUnchosen,
            Action onNewCellSelected, Action onAllCellsUnselect, TextEditor textEditor)
        {
            // Replaces the empty defaults with the host's callbacks. Stored references are invoked
            // later from OnCellChosen, OnTextFieldChosen, UnchooseCell, NewCellSelected and
            // UnselectAllCells.
            this.onNewCellChosen = onNewCellChosen;
            this.onTextFieldChosen = onTextFieldChosen;
            this.onCellUnchosen = onCellUnchosen;
            this.onNewCellSelected = onNewCellSelected;
            this.onAllCellsUnselect = onAllCellsUnselect;
            this.textEditor = textEditor;
        }

        protected override void InitTable()
        {
            base.InitTable();
            // Builds the default 2x2 table of empty cells. Each row is wrapped by GatherDataForRow
            // so its cells receive this block's callbacks.
            for (int i = 0; i < DEFAULT_AMOUNT_OF_ROWS; i++)
            {
                var cellDataList = new List<CustomTableRowElementInputFieldData>();
                for (int j = 0; j < DEFAULT_AMOUNT_OF_COLUMNS; j++)
                {
                    cellDataList.Add(new CustomTableRowElementInputFieldData());
                }

                tableView.DataElements.Add(GatherDataForRow(cellDataList));
            }

            // The view is refreshed once, after all rows have been added, rather than once per
            // row.
            tableView.UpdateDataElements();
        }


        private void InitBorderBuilder()
        {
            // Connects the border handles to this block, so dragging or clicking a border ends up
            // in the same methods the toolbar uses.
            customTableBorderBuilder.SetAddAndRemoveRowBorderActions(AddRow, DeleteRow);
            customTableBorderBuilder.SetAddAndRemoveColumnBorderActions(AddColumn, DeleteColumn);
            customTableBorderBuilder.SetOnRowBorderDragActions(OnRowBorderBeginResize, OnRowBorderResize,
                OnRowBorderEndResize);
            customTableBorderBuilder.SetOnColumnBorderDragActions(OnColumnBorderBeginResize, OnColumnBorderResize,
                OnColumnBorderEndResize);
        }

        protected override void Awake()
        {
            base.Awake();
            InitBorderBuilder();
            // The union manager reads cell information through the table view, so this must happen
            // before any union is created or resized.
            unionCellsManager.InitCellInfoGetter(tableView);
        }

        private void Start()
        {
            // Rows and cells are laid out first, because the borders are positioned from that
            // layout.
            tableView.UpdateSizesAndPositionsOfRowsAndItsElements();
            // This is false when the block was prepared as a copy through
            // PrepareToShowAsCopyOfBlock, which must therefore run before Start.
            if (shouldSpawnBorders)
                customTableBorderBuilder.ResetAndSpawnBordersThroughoutTable();
        }

        #region ResizingTable

        /// <summary>
        /// Holds -1 when no row drag is in progress. Otherwise it holds the index of the row above
        /// the dragged border, set at drag begin and read at drag end.
        /// </summary>
        private int indexOfResizingRow = NOT_RESIZING_STATE_INDEX;
        private const int NOT_RESIZING_STATE_INDEX = -1;

        private RectTransform rectOfResizingTopRow, rectOfResizingBottomRow;
        float anchorDeltaYOfTopRowBeforeResizing, anchorDeltaYOfBottomRowBeforeResizing;

        private void OnRowBorderBeginResize(int rowIndex)
        {
            // Only a border that has a row below it is draggable. For 3 rows, border indices 0 and
            // 1 pass and index 2 does not.
            if (IsNotLastRowIndex(rowIndex))
            {
                indexOfResizingRow = rowIndex;
                rectOfResizingTopRow = tableView.ActiveRows[indexOfResizingRow].rectTransform;
                rectOfResizingBottomRow = tableView.ActiveRows[indexOfResizingRow + 1].rectTransform;
                // The anchor spans before the drag are kept as the denominators for the fractions
                // computed in OnRowBorderEndResize.
                anchorDeltaYOfTopRowBeforeResizing = rectOfResizingTopRow.anchorMax.y - rectOfResizingTopRow.anchorMin.y;
                anchorDeltaYOfBottomRowBeforeResizing = rectOfResizingBottomRow.anchorMax.y -
                                                        rectOfResizingBottomRow.anchorMin.y;
                // Any multi-cell selection is dropped so it does not stay attached to geometry
                // that is about to change.
                unionCellsManager.UnselectAllCells();
            }
        }

        private void OnRowBorderResize(Vector2 delta, int rowBorderIndex)
        {
            if (IsNotLastRowIndex(rowBorderIndex))
            {
                // Multiplying by Vector2.up keeps only the vertical part of the drag.
                Vector2 deltaY = delta * Vector2.up;
                // Example: with both rows 40 tall and delta.y = -10 (dragging down), the top row
                // becomes 50 and the bottom row 30. If either result is below the minimum of 5,
                // the whole step is ignored.
                float sizeY = rectOfResizingTopRow.rect.height - deltaY.y;
                float nextSizeY = rectOfResizingBottomRow.rect.height + deltaY.y;
                float minSizeY = GetMinimalRowHeight();
                if (sizeY >= minSizeY && nextSizeY >= minSizeY)
                {
                    // Moving the top row's lower edge and the bottom row's upper edge by the same
                    // delta keeps the two rows adjacent and the total height unchanged.
                    rectOfResizingTopRow.offsetMin += deltaY;
                    rectOfResizingBottomRow.offsetMax += deltaY;
                    // Runs on every accepted drag step so merged cells and borders follow the rows
                    // live.
                    UpdateUnionCellsAndBordersSizesAndShifting();
                }
            }
        }

        private void OnRowBorderEndResize(int rowBorderIndex)
        {
            if (IsNotLastRowIndex(rowBorderIndex))
            {
                // Pixel offsets from the drag are folded back into anchors relative to the rows
                // holder, so the new sizes survive later relayouts.
                UiUtility.AnchorsToCorners(rectOfResizingTopRow, rowsHolderRectTransform);
                UiUtility.AnchorsToCorners(rectOfResizingBottomRow, rowsHolderRectTransform);
                float anchorDeltaYOfTopRowAfterResizing =
                    (rectOfResizingTopRow.anchorMax.y - rectOfResizingTopRow.anchorMin.y);
                float anchorDeltaYOfBottomRowAfterResizing = (rectOfResizingBottomRow.anchorMax.y -
                                                              rectOfResizingBottomRow.anchorMin.y);
                // Example: a top-row anchor span going from 0.5 to 0.6 gives a fraction of 1.2,
                // which the view applies to its stored size for the row at indexOfResizingRow.
                float topRowFraction = anchorDeltaYOfTopRowAfterResizing / anchorDeltaYOfTopRowBeforeResizing;
                float bottomRowFraction = anchorDeltaYOfBottomRowAfterResizing / anchorDeltaYOfBottomRowBeforeResizing;
                tableView.UpdateFractionsOfTopAndBottomRowsByIndex(indexOfResizingRow, topRowFraction,
                    bottomRowFraction);
                // Marks the row drag as finished.
                indexOfResizingRow = NOT_RESIZING_STATE_INDEX;
            }
        }

        private bool IsNotLastRowIndex(int rowIndex)
        {
            // AmountOfRows - 1 is the last row, whose bottom border has no row below it to trade
            // height with.
            return rowIndex < tableView.AmountOfRows - 1;
        }


        private int indexOfResizingColumn = NOT_RESIZING_STATE_INDEX;

        /// <summary>
        /// One rect per row for the column left of the dragged border and one for the column right
        /// of it. Index i in both lists belongs to row i.
        /// </summary>
        private List<RectTransform> rectsOfResizingLeftColumns, rectsOfResizingRightColumns;
        float anchorDeltaXOfLeftColumnBeforeResizing, anchorDeltaXOfRightColumnBeforeResizing;

        private void OnColumnBorderBeginResize(int columnBorderIndex)
        {
            if (IsNotLastColumnIndex(columnBorderIndex))
            {
                indexOfResizingColumn = columnBorderIndex;
                (var leftColumns, var rightColumns) = tableView.GetLeftColumnAndRightColumnRects(indexOfResizingColumn);
                rectsOfResizingLeftColumns = leftColumns;
                rectsOfResizingRightColumns = rightColumns;
                // Only the first row's cells are measured. The same offsets are applied to every
                // row, so all rows share these spans.
                anchorDeltaXOfLeftColumnBeforeResizing = rectsOfResizingLeftColumns[INDEX_OF_FIRST_ELEMENT].anchorMax.x -
                                                         rectsOfResizingLeftColumns[INDEX_OF_FIRST_ELEMENT].anchorMin
                                                             .x;
                anchorDeltaXOfRightColumnBeforeResizing =
                    rectsOfResizingRightColumns[INDEX_OF_FIRST_ELEMENT].anchorMax.x -
                    rectsOfResizingRightColumns[INDEX_OF_FIRST_ELEMENT].anchorMin.x;
                unionCellsManager.UnselectAllCells();
            }
        }

        private void OnColumnBorderResize(Vector2 delta, int columnBorderIndex)
        {
            if (IsNotLastColumnIndex(columnBorderIndex))
            {
                // Multiplying by Vector2.right keeps only the horizontal part of the drag.
                Vector2 deltaX = delta * Vector2.right;
                // Example: left width 60, right width 60 and delta.x = 15 give 75 and 45. Both are
                // at least 5, so every row shifts its shared edge by 15.
                float sizeX = rectsOfResizingLeftColumns[INDEX_OF_FIRST_ELEMENT].rect.width + deltaX.x;
                float nextSizeX = rectsOfResizingRightColumns[INDEX_OF_FIRST_ELEMENT].rect.width - deltaX.x;
                float minSizeX = GetMinimalColumnWidth();
                if (sizeX >= minSizeX && nextSizeX >= minSizeX)
                {
                    // The shared edge is moved row by row because each row owns its own cell rects
                    // for a given column.
                    for (int i = 0; i < tableView.AmountOfRows; i++)
                    {
                        rectsOfResizingLeftColumns[i].offsetMax += deltaX;
                        rectsOfResizingRightColumns[i].offsetMin += deltaX;
                    }

                    UpdateUnionCellsAndBordersSizesAndShifting();
                }
            }
        }

        private void OnColumnBorderEndResize(int columnBorderIndex)
        {
            if (IsNotLastColumnIndex(columnBorderIndex))
            {
                for (int i = 0; i < tableView.AmountOfRows; i++)
                {
                    var rowTransform = tableView.ActiveRows[i].rectTransform;
                    // Each cell's anchors are recomputed relative to its own row, not to the rows
                    // holder, because cells are children of rows.
                    UiUtility.AnchorsToCorners(rectsOfResizingLeftColumns[i], rowTransform);
                    UiUtility.AnchorsToCorners(rectsOfResizingRightColumns[i], rowTransform);
                }

                float anchorDeltaXOfLeftColumnAfterResizing =
                    rectsOfResizingLeftColumns[INDEX_OF_FIRST_ELEMENT].anchorMax.x -
                    rectsOfResizingLeftColumns[INDEX_OF_FIRST_ELEMENT].anchorMin.x;
                float anchorDeltaXOfRightColumnAfterResizing =
                    rectsOfResizingRightColumns[INDEX_OF_FIRST_ELEMENT].anchorMax.x -
                    rectsOfResizingRightColumns[INDEX_OF_FIRST_ELEMENT].anchorMin.x;
                // The after-to-before span ratio is what the view stores for the two columns
                // beside the border at indexOfResizingColumn.
                float leftColumnFraction = anchorDeltaXOfLeftColumnAfterResizing /
                                           anchorDeltaXOfLeftColumnBeforeResizing;
                float rightColumnFraction = anchorDeltaXOfRightColumnAfterResizing /
                                            anchorDeltaXOfRightColumnBeforeResizing;
                tableView.UpdateFractionsOfLeftAndRightColumnsByIndex(indexOfResizingColumn, leftColumnFraction,
                    rightColumnFraction);
                // Marks the column drag as finished.
                indexOfResizingColumn = NOT_RESIZING_STATE_INDEX;
            }
        }

        private bool IsNotLastColumnIndex(int columnIndex)
        {
            return columnIndex < tableView.AmountOfColumns - 1;
        }

        private const int INDEX_OF_FIRST_ELEMENT = 0;
        private const float TABLE_ELEMENT_MINIMAL_SIZE_COEFF = 5;
        private const float TABLE_ELEMENT_MINIMAL_SIZE = 5;

        private float GetMinimalRowHeight()
        {
            // Row height and column width share the same minimum of 5, which OnRowBorderResize and
            // OnColumnBorderResize use as their lower bound.
            return TABLE_ELEMENT_MINIMAL_SIZE;
        }

        private float GetMinimalColumnWidth()
        {
            return TABLE_ELEMENT_MINIMAL_SIZE;
        }

        private void UpdateUnionCellsAndBordersSizesAndShifting()
        {
            // Union cells are resized before the borders are shifted and resized.
            unionCellsManager.ResizeUnionCells();
            customTableBorderBuilder.UpdateBordersShiftingAndResizing();
        }

        #endregion

        /// <summary>
        /// Set by OpenFormulaManager or OpenFromTableToGraphManager. Until one of them has run it
        /// is null, so gathering-mode cell clicks depend on one of them being opened first.
        /// </summary>
        private ICellGatherer cellGatherer;

        public void SetTableCellsInGatheringCellsMode()
        {
            // Switches every cell into the state where clicks add or remove the cell through
            // AddOrRemoveCellByGatherer instead of editing it.
            tableView.SetCellsToFormulaGatheringState();
        }

        public void UnsetTableCellsInGatheringCellsMode()
        {
            tableView.UnsetCellsFromFormulaGatheringState();
        }

        private void AddOrRemoveCellByGatherer(ITableCell cell)
        {
            cellGatherer.AddOrRemoveCell(cell);
        }

        public void OpenFormulaManager()
        {
            // A formula is attached to the chosen cell, so nothing opens when no cell is chosen.
            if (currentCell.isChosen)
            {
                cellGatherer = TableFormulaManager.Instance;
                TableFormulaManager.Instance.InitAndOpen(currentCell.cell);
            }
        }

        public void OpenFromTableToGraphManager()
        {
            // Unlike the formula manager, this window is opened for the whole table and needs no
            // chosen cell.
            cellGatherer = FromTableToGraphManager.Instance;
            FromTableToGraphManager.Instance.InitAndOpenWindow(this);
        }

        /// <summary>
        /// Возвращает все ячейки таблицы которые находятся слева и сверху от координаты ячейки переданной в параметрах.
        /// </summary>
        public List<ITableCell> GetTableCellsLeftFromXAndUpperFromY(CellCoordinates cellCoordinates)
        {
            // Collects the cells in the same row to the left, then the cells in the same column
            // above, excluding the cell itself. For X=2, Y=1 the result is (row 1, col 0), (row 1,
            // col 1), (row 0, col 2).
            List<ITableCell> cells = new();
            var xCoordinate = cellCoordinates.X;
            var yCoordinate = cellCoordinates.Y;

            for (int i = 0; i < xCoordinate; i++)
            {
                // The lookup takes the row index first, so Y is passed before the column index.
                cells.Add(GetTableCellByCellCoordinates(yCoordinate, i));
            }

            for (int i = 0; i < yCoordinate; i++)
            {
                cells.Add(GetTableCellByCellCoordinates(i, xCoordinate));
            }

            return cells;
        }

        /// <summary>
        /// Возвращает ячейку, если её координаты были переданы в параметрах.
        /// </summary>
        public ITableCell GetTableCellByCellCoordinates(int rowIndex, int columnIndex)
        {
            // Arguments are passed in row, column order; callers holding CellCoordinates must pass
            // Y before X.
            return tableView.GetCellGui(rowIndex, columnIndex);
        }

        protected override CustomTableRowData GatherDataForRow(
            List<CustomTableRowElementInputFieldData> columnList)
        {
            // Every row gets a fresh bundle of this block's handlers, so cells created later by
            // inserts or restores behave like the initial ones.
            CellActions cellActions = new(NewCellSelected, unionCellsManager.IsSomeCellSelectedAlready, OnEndSelecting,
                OnCellChosen, OnTextFieldChosen, UnselectAllCells, OnChosenCellValueChanged, OnChosenCellClicked,
                tableView.GetCellGui, AddOrRemoveCellByGatherer);
            return new CustomTableRowData(columnList, cellActions);
        }

        protected override void SwitchToolbarHandlerByMode()
        {
            // Any mode switch leaves the block in its choosable state, which also clears the
            // chosen cell.
            SetBlockToChoosableState();
        }

        /////////////-------TOOLBAR_BUTTONS-------///////////////

        #region TOOLBAR_BUTTONS

        /// <summary>
        /// Метод для событий кнопок toolbar'а. Вставляет строку рядом с выделенной ячейкой.
        /// </summary>
        public void InsertRowByCurrentIndex()
        {
            // Structure changes are keyed on the chosen cell's coordinates: Y selects the row and
            // X the column.
            if (currentCell.isChosen)
            {
                SendEvent(UserEventType.EventType.InsertRow, EVENT_LOCATION, "Insert row");
                AddRow(currentCell.cell.GetCoordinates().Y);
            }
            else
            {
                Debug.LogError(
                    "WARNING! Cмогли вызвать метод изменения структуры таблицы, когда не была выбрана ячейка");
            }
        }

        /// <summary>
        /// Метод для событий кнопок toolbar'а. Удаляет строку с выделенной ячейкой.
        /// </summary>
        public void DeleteRowByCurrentIndex()
        {
            if (currentCell.isChosen)
            {
                SendEvent(UserEventType.EventType.DeleteRow, EVENT_LOCATION, "Delete row");
                // With only one row left, DeleteRow asks to delete the whole block instead. In
                // either case the chosen cell is cleared afterwards.
                DeleteRow(currentCell.cell.GetCoordinates().Y);
                UnchooseCell();
            }
            else
                Debug.LogError(
                    "WARNING! Cмогли вызвать метод изменения структуры таблицы, когда не была выбрана ячейка");
        }

        /// <summary>
        /// Метод для событий кнопок toolbar'а. Вставляет колонку рядом с выделенной ячейкой.
        /// </summary>
        public void InsertColumnByCurrentIndex()
        {
            if (currentCell.isChosen)
            {
                SendEvent(UserEventType.EventType.InsertColumn, EVENT_LOCATION, "Insert column");
                AddColumn(currentCell.cell.GetCoordinates().X);
            }
            else
            {
                Debug.LogError(
                    "WARNING! Cмогли вызвать метод изменения структуры таблицы, когда не была выбрана ячейка");
            }
        }

        /// <summary>
        /// Метод для событий кнопок toolbar'а. Удаляет колонку с выделенной ячейкой.
        /// </summary>
        public void DeleteColumnByCurrentIndex()
        {
            if (currentCell.isChosen)
            {
                SendEvent(UserEventType.EventType.DeleteColumn, EVENT_LOCATION, "Delete column");
                // Mirrors the row case: with a single column, the table deletion confirmation is
                // shown instead.
                DeleteColumn(currentCell.cell.GetCoordinates().X);
                UnchooseCell();
            }
            else
            {
                Debug.LogError(
                    "WARNING! Cмогли вызвать метод изменения структуры таблицы, когда не была выбрана ячейка");
            }
        }

        public void UnchooseCell()
        {
            // Calling this when nothing is chosen does nothing, so callers may call it
            // unconditionally.
            if (currentCell.isChosen)
            {
                // The cell's interaction watcher is switched back on before the flag is cleared.
                currentCell.cell.TurnOnCellInteractionWatcher();
                currentCell.isChosen = false;
                onCellUnchosen.Invoke();
            }
        }

        public void DivideCurrentCell()
        {
            if (currentCell.isChosen)
            {
                // Splitting acts on the chosen cell, and the union manager decides what that
                // cell's union covers.
                SendEvent(UserEventType.EventType.DivideCell, EVENT_LOCATION, "Divide current cell");
                DivideCurrentUnionCell();
            }
            else
            {
                Debug.LogError(
                    "WARNING! Cмогли вызвать метод изменения структуры таблицы, когда не была выбрана ячейка");
            }
        }

        #endregion

        #region TOOLBAR_DELEGATES

        private void OnCellChosen(ITableCell cell)
        {
            // The previous cell is restored and its formula-linked highlights faded before the new
            // cell's links are highlighted, so only one cell's links stay lit.
            if (currentCell.isChosen)
            {
                currentCell.cell.TurnOnCellInteractionWatcher();
                currentCell.cell.TryFadeCellsAttachedToFormulaCell();
            }

            currentCell = (true, cell);
            currentCell.cell.TryHighlightCellsAttachedToFormulaCell();

            // The editor is given a callback that does nothing. Value changes of the chosen cell
            // reach the editor through OnChosenCellValueChanged instead.
            void StubOnValueChange()
            {
            }

            textEditor.Init(currentCell.cell.GetInputField(), StubOnValueChange);
            onNewCellChosen.Invoke();
        }

        private void OnTextFieldChosen(ITableCell cell)
        {
            // The host is told whether the cell is in pupil-editing mode, not which cell it is.
            onTextFieldChosen.Invoke(cell.IsPupilEditing());
        }

        private void NewCellSelected(ITableCell cell)
        {
            // Every selected cell goes to the union manager, but the host is notified only once
            // the selection can form a union.
            unionCellsManager.NewCellSelected(cell);

            if (unionCellsManager.IsUnionAvailable())
            {
                onNewCellSelected.Invoke();
            }
        }

        private void OnEndSelecting()
        {
            // When a drag selection ends on cells that cannot be merged, the selection is dropped
            // rather than left half-made.
            if (!unionCellsManager.IsUnionAvailable())
            {
                UnselectAllCells();
            }
        }

        private void UnselectAllCells()
        {
            // The host is notified before the union manager clears its selection.
            onAllCellsUnselect.Invoke();
            unionCellsManager.UnselectAllCells();
        }

        private void OnChosenCellValueChanged()
        {
            textEditor.ResetSelectionOnTextChanged();
        }

        private void OnChosenCellClicked()
        {
            textEditor.OnClick();
        }

        #endregion

        public void SwitchModeOfCurrentCell()
        {
            SendEvent(UserEventType.EventType.ChangePupilMode, EVENT_LOCATION, "Change pupil mode of current cell");
            // This reads currentCell.cell without checking isChosen, so it acts on whatever cell
            // the tuple last held.
            currentCell.cell.SwitchTextMode();
        }

        public void UnionSelectedCells()
        {
            SendEvent(UserEventType.EventType.UnionCells, EVENT_LOCATION, "Unioin selected cells");
            // After merging, the selection is cleared through UnselectAllCells, which also
            // notifies the host.
            unionCellsManager.UnionCells();
            UnselectAllCells();
        }

        private void DivideCurrentUnionCell()
        {
            unionCellsManager.DivideUnionCell(currentCell.cell);
        }

        protected override void AddRow(int index)
        {
            // Selection is cleared before the structure changes so it cannot refer to shifted
            // cells.
            unionCellsManager.UnselectAllCells();
            base.AddRow(index);
            // This is measured after base.AddRow, so it already counts the new row.
            var lastRowIndex = tableView.AmountOfRows - 1;
            // The union manager is told which mode applies: Insert when index equals the new last
            // index, otherwise Add. Unions at or past the index are then shifted or grown.
            unionCellsManager.TryShiftOrIncreaseUnionsByRow(index,
                index == lastRowIndex ? ModifyTableStates.Insert : ModifyTableStates.Add);
            // The background grows by one row before cells are laid out, and the border and union
            // sizes are updated after that layout.
            IncreaseBackgroundHeightAndUpdateCellsSizeAndPositions();
            AddRowBorderAndResizeUnionCells();
        }

        protected override void DeleteRow(int index)
        {
            // The last row is never removed on its own. Instead the user is asked to delete the
            // whole block.
            if (tableView.AmountOfRows == 1)
            {
                CallWindowConfirmationForDeletingTable();
            }
            else
            {
                unionCellsManager.UnselectAllCells();
                // Unions are adjusted while the row still exists, unlike AddRow, which adjusts
                // them after the base call.
                unionCellsManager.TryShiftOrDecreaseUnionsByRow(index, ModifyTableStates.Delete);
                base.DeleteRow(index);
                DecreaseBackgroundHeightAndUpdateCellsSizeAndPositions();
                ShiftingAndResizingAfterRowDeleted();
            }
        }

        private void IncreaseBackgroundHeightAndUpdateCellsSizeAndPositions()
        {
            IncreaseBackgroundHeight();
            UpdateTableCellsSizeAndPositions();
        }

        private void AddRowBorderAndResizeUnionCells()
        {
            customTableBorderBuilder.AddNewRowBorder();
            unionCellsManager.ResizeUnionCells();
        }

        private void DecreaseBackgroundHeightAndUpdateCellsSizeAndPositions()
        {
            DecreaseBackgroundHeight();
            UpdateTableCellsSizeAndPositions();
        }


        private void ShiftingAndResizingAfterRowDeleted()
        {
            // Removes the last row border whichever index was deleted, then fits the union cells
            // to the new layout.
            customTableBorderBuilder.DeleteLastRowBorder();
            unionCellsManager.ResizeUnionCells();
        }

        protected override void AddColumn(int index)
        {
            unionCellsManager.UnselectAllCells();

            // If widening would push the widget past its bounds, nothing is added, and the
            // selection has still been cleared.
            if (CheckIsIncreasingWidthEnable())
            {
                base.AddColumn(index);
                // Counted after base.AddColumn, so it includes the new column. The same Insert or
                // Add choice is made as in AddRow.
                var lastColumnIndex = tableView.AmountOfColumns - 1;
                unionCellsManager.TryShiftOrIncreaseUnionsByColumn(index,
                    index == lastColumnIndex ? ModifyTableStates.Insert : ModifyTableStates.Add);
                IncreaseBackgroundWidthAndUpdateCellsSizeAndPositions();
                AddNewColumnBorderAndResizeUnionCells();
            }
        }

        public override void DeleteColumn(int index)
        {
            // Deleting the only column, like deleting the only row, goes through the block
            // deletion confirmation.
            if (tableView.AmountOfColumns == 1)
            {
                CallWindowConfirmationForDeletingTable();
            }
            else
            {
                unionCellsManager.UnselectAllCells();
                // Unions are shifted or shrunk before the column is removed, while its cells are
                // still present.
                unionCellsManager.TryShiftOrDecreaseUnionsByColumn(index, ModifyTableStates.Delete);
                base.DeleteColumn(index);
                DecreaseBackgroundWidthAndUpdateCellsSizeAndPositions();
                ShiftingAndResizingAfterColumnDeleted();
            }
        }

        private void IncreaseBackgroundWidthAndUpdateCellsSizeAndPositions()
        {
            IncreaseBackgroundWidth();
            UpdateTableCellsSizeAndPositions();
        }

        private void AddNewColumnBorderAndResizeUnionCells()
        {
            customTableBorderBuilder.AddNewColumnBorder();
            unionCellsManager.ResizeUnionCells();
        }

        private void DecreaseBackgroundWidthAndUpdateCellsSizeAndPositions()
        {
            DecreaseBackgroundWidth();
            UpdateTableCellsSizeAndPositions();
        }

        private void ShiftingAndResizingAfterColumnDeleted()
        {
            customTableBorderBuilder.DeleteLastColumnBorder();
            unionCellsManager.ResizeUnionCells();
        }

        private void CallWindowConfirmationForDeletingTable()
        {
            // On confirmation the block's whole GameObject is destroyed. The label is looked up by
            // key through the language control.
            WindowConfirmation.Instance.InvokeWindowConfirmation(() =>
                {
                    Destroy(gameObject);
                },
                LanguageControl.languagecontrol.GetbyIndex(DELETE_CUSTOM_TABLE_CONFIRMATION_LABEL));
        }

        private bool CheckIsIncreasingWidthEnable()
        {
            // Only the second item of the returned tuple, the width change in steps, is checked
            // against the widget bounds.
            Vector2Int deltaInSteps = GetWidthDeltaInPixelsAndSteps().Item2;
            return CheckIsWidgetWidthInBoundsIfExpand(deltaInSteps);
        }


        public override string GetBlockType()
        {
            // This type string is also written into report data by GetBlockDataForReport.
            return "custom_table";
        }


        protected override async Task<List<string>> GetMyDataAsync(bool needMeasurements)
        {
            // Produces the data synchronously, and needMeasurements does not change the output.
            return GetTableData();
        }

        private List<string> GetTableData()
        {
            // Output sections, each ended by the delimiter: row count, column count, union count,
            // four coordinates per union, one entry per row, then one entry per cell in row-major
            // order. A 2x2 table with one union gives
            // 2,D,2,D,1,D,x1,y1,x2,y2,D,r0,r1,D,c00,c01,c10,c11,D.
            List<string> dataFromCustomTable = new();

            string amountOfRow = tableView.AmountOfRows.ToString();
            dataFromCustomTable.Add(amountOfRow);
            AddTableDataDelimiterAtTheEndOfList(dataFromCustomTable);
            string amountOfColumn = tableView.AmountOfColumns.ToString();
            dataFromCustomTable.Add(amountOfColumn);
            AddTableDataDelimiterAtTheEndOfList(dataFromCustomTable);
            string amountOfUnions = unionCellsManager.UnionCellDatas.Count.ToString();
            dataFromCustomTable.Add(amountOfUnions);
            AddTableDataDelimiterAtTheEndOfList(dataFromCustomTable);

            // Each union is written as top-left X, Y and then bottom-right X, Y, the same order
            // SetMyData reads back.
            foreach (var unionCellData in unionCellsManager.UnionCellDatas)
            {
                dataFromCustomTable.Add(unionCellData.TopLeftCell.X.ToString());
                dataFromCustomTable.Add(unionCellData.TopLeftCell.Y.ToString());
                dataFromCustomTable.Add(unionCellData.BottomRightCell.X.ToString());
                dataFromCustomTable.Add(unionCellData.BottomRightCell.Y.ToString());
            }

            // With no unions this section is empty, but the delimiter is still written so the
            // section positions stay fixed.
            AddTableDataDelimiterAtTheEndOfList(dataFromCustomTable);

            foreach (CustomTableRowData customTableRowData in tableView.DataElements)
            {
                dataFromCustomTable.Add(customTableRowData.GetData());
            }

            AddTableDataDelimiterAtTheEndOfList(dataFromCustomTable);

            // Cells are written row by row, so cell (row r, column c) sits at position r * columns
            // + c in this section.
            foreach (CustomTableRowData customTableRowData in tableView.DataElements)
            {
                foreach (CustomTableRowElementInputFieldData inputFieldData in customTableRowData.Columns)
                {
                    dataFromCustomTable.Add(inputFieldData.GetData());
                }
            }

            AddTableDataDelimiterAtTheEndOfList(dataFromCustomTable);

            return dataFromCustomTable;
        }

        /// <summary>
        /// SetMyData splits the data on entries equal to this marker, and SetMyDataToBlock uses its
        /// presence to pick the format.
        /// </summary>
        private const string TABLE_DATA_DELIMITER = "TABLE_DELIMITER";

        private void AddTableDataDelimiterAtTheEndOfList(List<string> dataFromCustomTable)
        {
            dataFromCustomTable.Add(TABLE_DATA_DELIMITER);
        }

        protected override Task SetMyDataToBlock(List<string> data, string dlc, long studyID)
        {
            // Data holding the delimiter anywhere is read in the sectioned format. Data without it
            // is read in the older flat layout.
            if (data.Any(entry => entry.Contains(TABLE_DATA_DELIMITER))) SetMyData(data);
            else
            {
                Debug.Log("Using obsolete SetMyData, research needs to be updated");
                SetMyDataObsolete(data);
            }

            // Cells are laid out before union cells are built from the cached coordinates, and
            // borders are updated last.
            UpdateTableCellsSizeAndPositions();
            unionCellsManager.SetOrUpdateCachedUnionsData(dataForUnions);
            unionCellsManager.InstantiateUnionCellsByCachedUnionData();
            customTableBorderBuilder.UpdateBordersShiftingAndResizing();
            return base.SetMyDataToBlock(data, dlc, studyID);
        }

        private const int DATA_INDEX_AMOUNT_OF_ROWS = 0;
        private const int DATA_INDEX_AMOUNT_OF_COLUMNS = 1;
        /// <summary>
        /// These are section indices after splitting on the delimiter, matching the order
        /// GetTableData writes.
        /// </summary>
        private const int DATA_INDEX_AMOUNT_OF_UNION_CELLS_PAIRS = 2;
        private const int DATA_INDEX_WHERE_COORDINATES_OF_UNIONS_START = 3;
        private const int DATA_INDEX_WHERE_ROWS_DATA_START = 4;
        private const int DATA_INDEX_WHERE_COLUMNS_DATA_START = 5;
        /// <summary>
        /// Four entries per union: top-left X, top-left Y, bottom-right X, bottom-right Y.
        /// </summary>
        private const int DATA_AMOUNT_OF_COORDINATES_OF_ONE_UNION = 4;

        private void SetMyData(List<string> data)
        {
            // Rows are rebuilt from scratch, so any existing rows are discarded first.
            tableView.DataElements.Clear();

            List<List<string>> separatedParts = new();
            List<string> currentDataPart = new();

            foreach (string dataEntry in data)
            {
                // Only an exact match closes a section. Entries after the last delimiter are never
                // added to separatedParts.
                if (dataEntry == TABLE_DATA_DELIMITER)
                {
                    separatedParts.Add(currentDataPart);
                    currentDataPart = new List<string>();
                }
                else
                {
                    currentDataPart.Add(dataEntry);
                }
            }

            var amountOfRows = ParseAmountOfRowsFromDataParts();
            var amountOfColumns = ParseAmountOfColumnsFromDataParts();
            var amountOfUnionCellPairs = ParseAmountOfUnionCellPairsFromDataParts();
            var coordinatesOfUnionsFromDataParts = ParseCoordinatesOfUnionsFromDataParts();
            // Union coordinates from an earlier restore are discarded before the new ones are
            // parsed.
            dataForUnions.Clear();

            for (int i = 0; i < amountOfUnionCellPairs; i++)
            {
                // Union i starts at entry i * 4. For i = 1, entries 4 and 5 give the top-left cell
                // and entries 6 and 7 give the bottom-right cell.
                Vector2Int topLeftCell = new(int.Parse(coordinatesOfUnionsFromDataParts[i * DATA_AMOUNT_OF_COORDINATES_OF_ONE_UNION]),
                    int.Parse(coordinatesOfUnionsFromDataParts[i * DATA_AMOUNT_OF_COORDINATES_OF_ONE_UNION + 1]));
                Vector2Int bottomRightCell = new(int.Parse(coordinatesOfUnionsFromDataParts[i * DATA_AMOUNT_OF_COORDINATES_OF_ONE_UNION + 2]),
                    int.Parse(coordinatesOfUnionsFromDataParts[i * DATA_AMOUNT_OF_COORDINATES_OF_ONE_UNION + 3]));
                List<Vector2Int> coordinatesOfUnion = new() { topLeftCell, bottomRightCell };
                dataForUnions.Add(coordinatesOfUnion);
            }

            var rowDataFromParts = ParseRowDataFromDataParts();
            var columnDataFromDataParts = ParseColumnDataFromDataParts();

            for (int i = 0; i < amountOfRows; i++)
            {
                var cellRowDataInputList = new List<CustomTableRowElementInputFieldData>();
                // Row i takes amountOfColumns consecutive cell entries. With 3 columns, row 2 uses
                // entries 6 to 8.
                foreach (string cellData in columnDataFromDataParts.GetRange(i * amountOfColumns, amountOfColumns))
                {
                    CustomTableRowElementInputFieldData inputField = new(cellData);
                    // In report mode every restored cell has pupil editing switched off.
                    if (Mode.Resolve(ModeCheck.IsReport))
                        inputField.SetPupilEditingFlag(false);

                    cellRowDataInputList.Add(inputField);
                }

                CustomTableRowData rowData = GatherDataForRow(cellRowDataInputList);
                // The row's own entry from the row section is applied after its cells have been
                // wired through GatherDataForRow.
                rowData.SetData(rowDataFromParts[i]);
                tableView.DataElements.Add(rowData);
            }

            tableView.UpdateDataElements();

            int ParseAmountOfRowsFromDataParts()
            {
                // Every count section holds a single value, so entry 0 of the section is read.
                return int.Parse(separatedParts[DATA_INDEX_AMOUNT_OF_ROWS][DATA_INDEX_AMOUNT_OF_ROWS]);
            }

            int ParseAmountOfColumnsFromDataParts()
            {
                return int.Parse(separatedParts[DATA_INDEX_AMOUNT_OF_COLUMNS][DATA_INDEX_AMOUNT_OF_ROWS]);
            }

            int ParseAmountOfUnionCellPairsFromDataParts()
            {
                return int.Parse(separatedParts[DATA_INDEX_AMOUNT_OF_UNION_CELLS_PAIRS][DATA_INDEX_AMOUNT_OF_ROWS]);
            }

            List<string> ParseCoordinatesOfUnionsFromDataParts()
            {
                return separatedParts[DATA_INDEX_WHERE_COORDINATES_OF_UNIONS_START];
            }

            List<string> ParseRowDataFromDataParts()
            {
                return separatedParts[DATA_INDEX_WHERE_ROWS_DATA_START];
            }

            List<string> ParseColumnDataFromDataParts()
            {
                return separatedParts[DATA_INDEX_WHERE_COLUMNS_DATA_START];
            }
        }

        private void SetMyDataObsolete(List<string> data)
        {
            tableView.DataElements.Clear();

            // The old layout has no delimiters: row count, column count, union count, 4 * unions
            // coordinates, then all cell texts in row-major order.
            int amountOfRows = int.Parse(data[0]);
            int amountOfColumns = int.Parse(data[1]);

            int amountOfUnionCellPairs = int.Parse(data[2]);
            List<string> coordinatesOfUnionsFromData = data.GetRange(3, amountOfUnionCellPairs * 4);
            for (int i = 0; i < amountOfUnionCellPairs; i++)
            {
                Vector2Int topLeftCell = new(int.Parse(coordinatesOfUnionsFromData[i * 4]),
                    int.Parse(coordinatesOfUnionsFromData[i * 4 + 1]));
                Vector2Int bottomRightCell = new(int.Parse(coordinatesOfUnionsFromData[i * 4 + 2]),
                    int.Parse(coordinatesOfUnionsFromData[i * 4 + 3]));
                List<Vector2Int> coordinatesOfUnion = new() { topLeftCell, bottomRightCell };
                dataForUnions.Add(coordinatesOfUnion);
            }

            // Example: with 2 unions the cell texts start at 3 + 2 * 4 = 11. With none they start
            // at 3.
            int startIndexOfRowsAndColumnsData = 3;
            if (amountOfUnionCellPairs > 0)
                startIndexOfRowsAndColumnsData += amountOfUnionCellPairs * 4;

            List<string> tableData =
                data.GetRange(startIndexOfRowsAndColumnsData, data.Count - startIndexOfRowsAndColumnsData);

            // The old layout has no per-row entries, so rows get their cells but no SetData call.
            for (int i = 0; i < amountOfRows; i++)
            {
                var cellRowDataInputList = new List<CustomTableRowElementInputFieldData>();
                foreach (string cellData in tableData.GetRange(i * amountOfColumns, amountOfColumns))
                {
                    CustomTableRowElementInputFieldData inputField = new(cellData);
                    if (Mode.Resolve(ModeCheck.IsReport))
                        inputField.SetPupilEditingFlag(false);

                    cellRowDataInputList.Add(inputField);
                }

                tableView.DataElements.Add(GatherDataForRow(cellRowDataInputList));
            }

            tableView.UpdateDataElements();
        }

        public override async Task<BlockReportData> GetBlockDataForReport()
        {
            // Report data is built from the same list as the saved data, together with the block's
            // type, location, ID and attachments.
            return new BlockReportData(new BlockData(GetTableData(), GetBlockType(),
                location, GetID(), GetAttachments()));
        }

        public override bool IsSavingToProgress() => true;

        protected override int MinSizeX => 4;

        protected override int MinSizeY => 4;

        protected override void SetBlockToChoosableState()
        {
            base.SetBlockToChoosableState();
            // Leaving the choosable state change with a cell still chosen would keep its watcher
            // off and its formula links highlighted.
            UnchooseCell();
        }

        protected override void SetObjectStatesOnActivation(bool show)
        {
            base.SetObjectStatesOnActivation(show);
            // Border visibility follows the block's activation state.
            customTableBorderBuilder.SetStateForAllBorders(show);
            UpdateLinkingWithTableFormulaManager(show);
        }

        private void UpdateLinkingWithTableFormulaManager(bool show)
        {
            // Registers this block with the shared TableFormulaManager when shown and unregisters
            // it when hidden.
            if (show)
                TableFormulaManager.Instance.SetCustomTableBlock(this);
            else
                TableFormulaManager.Instance.UnsetCustomTableBlock();
        }

        protected override void SwitchUniqueObjectsByMode()
        {
            // Each cell updates its own objects for the new mode.
            ProcessEveryCell(cell => cell.SetObjectStatesOnModeChange());
        }


        public override void PrepareToShowAsCopyOfBlock()
        {
            // Start reads this flag to skip spawning borders, so the copy gets none.
            shouldSpawnBorders = false;
            base.PrepareToShowAsCopyOfBlock();
        }

        private void ProcessEveryCell(Action<CustomRowElementGUI> action)
        {
            foreach (var row in tableView.ActiveRows)
            {
                // The foreach casts every active cell to CustomRowElementGUI.
                foreach (CustomRowElementGUI cell in row.ActiveCells)
                {
                    action.Invoke(cell);
                }
            }
        }

        public void OnWindowResized()
        {
            // When the window is resized, cells are laid out again before the borders are moved to
            // match them.
            UpdateTableCellsSizeAndPositions();
            customTableBorderBuilder.UpdateBordersShiftingAndResizing();
        }

        private void UpdateTableCellsSizeAndPositions()
        {
            tableView.UpdateSizesAndPositionsOfRowsAndItsElements();
        }

        public override void OnScalingStarted()
        {
            base.OnScalingStarted();
            // A selection made before scaling is dropped, the same as before a border drag.
            unionCellsManager.UnselectAllCells();
        }

        public override void OnMovedToOrFromBlockDisplay()
        {
            base.OnMovedToOrFromBlockDisplay();
            // Editor-only objects are hidden both when moving into and out of the block display.
            SwitchOnlyEditorObjects(false);
        }

        public override void OnReturnedFromBlockDisplay()
        {
            base.OnReturnedFromBlockDisplay();
            // On return, editor-only objects are shown again only when the app is in edit mode.
            SwitchOnlyEditorObjects(Mode.Resolve(ModeCheck.IsEdit));
        }
    }
}
