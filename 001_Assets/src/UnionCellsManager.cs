/*
 * Keeps the table's merged regions ("unions") as rectangles of cell coordinates, each with an
 * optional GUI object laid over the table. Cells are picked two at a time through NewCellSelected,
 * which grows a bounding box over any union it touches and draws its border. UnionCells turns that
 * box into a new union and removes unions lying inside it. Row and column changes go through the
 * TryShift methods, which move or resize each union and re-lay it from the table's current cell
 * rects. Every table lookup uses the ICellInfoGetter set by InitCellInfoGetter, so that call must
 * come first.
 */
using System.Collections.Generic;
using System.Linq;
using CL.Blocks.CustomTable;
using UnityEngine;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

public class UnionCellsManager : MonoBehaviour, IResizing
{
    [SerializeField] private Transform rowsHolderTransform;

    /// <summary>
    /// Prefab cloned once per union GUI; each clone is parented to unionCellsTransform.
    /// </summary>
    [SerializeField] private CustomRowElementGUI rectOfUnionCellPrefab;

    [SerializeField] private RectTransform unionCellsTransform;

    /// <summary>
    /// Receives the three corner rects of the current selection box and is hidden again by
    /// UnselectAllCells.
    /// </summary>
    [SerializeField] private SelectionLineDrawer selectionLineDrawer;

    /// <summary>
    /// Unions in creation order, so the newest is last, which DeleteAllUnionsUnderLastAddedUnion
    /// relies on. Entries loaded from cache have no GUI until
    /// InstantiateUnionCellsByCachedUnionData runs.
    /// </summary>
    private List<UnionCell> unionCellDatas = new List<UnionCell>();

    /// <summary>
    /// Returns the list itself, not a copy, so changes made by callers change this manager's state.
    /// </summary>
    public List<UnionCell> UnionCellDatas => unionCellDatas;

    /// <summary>
    /// содержит ячейки, которые нужно объединить
    /// </summary>
    private List<ITableCell> selectedCells = new List<ITableCell>();

    /// <summary>
    /// верхняя граничная ячейка под выборку, из которой далее формируется объединённая ячейка
    /// </summary>
    private CellCoordinates leftTopCellCoordinatesLimit;

    /// <summary>
    /// нижняя граничная ячейка под выборку, из которой далее формируется объединённая ячейка
    /// </summary>
    private CellCoordinates rightBottomCellCoordinatesLimit;

    /// <summary>
    /// Step for every row/column change: one index per added, inserted or deleted line.
    /// </summary>
    private const int DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS = 1;

    /// <summary>
    /// A union is formed from exactly two picked cells, which serve as corners of the box.
    /// </summary>
    private const int AMOUNT_OF_SELECTED_CELLS_REQUIRED_FOR_UNION = 2;

    /// <summary>
    /// Source of cell rects and data by (row, column); null until InitCellInfoGetter is called.
    /// </summary>
    private ICellInfoGetter cellInfoGetter;

    public void InitCellInfoGetter(ICellInfoGetter cellInfoGetter)
    {
        this.cellInfoGetter = cellInfoGetter;
    }

    /// <summary>
    /// True once two cells are picked; NewCellSelected then replaces the second pick instead of
    /// adding a third.
    /// </summary>
    public bool IsUnionAvailable()
    {
        return selectedCells.Count == AMOUNT_OF_SELECTED_CELLS_REQUIRED_FOR_UNION;
    }

    /// <summary>
    /// True as soon as one cell is picked.
    /// </summary>
    public bool IsSomeCellSelectedAlready()
    {
        return selectedCells.Count > 0;
    }

    /// <summary>
    /// Counts every union, with or without GUI.
    /// </summary>
    private bool IsCachedUnionsDataAvailable() => unionCellDatas.Count > 0;

    /// <summary>
    /// записываем новые объединённые ячейки, если кэш пуст или актуализируем, если данные в нём есть
    /// </summary>
    public void SetOrUpdateCachedUnionsData(List<List<Vector2Int>> unionCellsCoordinates)
    {
        // When any union exists, the passed coordinates are ignored and only the data of unions
        // with GUI is refreshed; the argument is loaded only into an empty list.
        if (IsCachedUnionsDataAvailable())
        {
            UpdateUnionCellsData();
        }
        else
        {
            SetCachedUnionsData(unionCellsCoordinates);
        }
    }

    /// <summary>
    /// обновить существующие данные для всех закэшированных союзов - при обновлении значений активного элемента
    /// </summary>
    private void UpdateUnionCellsData()
    {
        foreach (UnionCell unionCellData in unionCellDatas)
        {
            // Unions without GUI (loaded but not yet instantiated) are skipped, since
            // UpdateCellData works through their GUI.
            if (unionCellData.CellHolder.IsInitialized)
            {
                // A union shows the data of its top-left table cell; the lookup takes (row,
                // column), hence Y before X.
                CustomRowElementData cellGUIData = GetCellDataFromTable(unionCellData.TopLeftCell.Y, unionCellData.TopLeftCell.X);
                unionCellData.UpdateCellData(cellGUIData);
            }
        }
    }

    /// <summary>
    /// загружает в кэш данные из переданного списка - координат
    /// </summary>
    private void SetCachedUnionsData(List<List<Vector2Int>> unionCellsCoordinates)
    {
        // Each inner list is a corner pair: element 0 is top-left, element 1 bottom-right, x as
        // column and y as row. Lists shorter than two throw, extra points are ignored. Example:
        // [(1,2),(3,4)] gives columns 1..3 and rows 2..4.
        foreach (List<Vector2Int> singleUnionCellCoordinates in unionCellsCoordinates)
        {
            var unionTopLeftCell = new CellCoordinates(singleUnionCellCoordinates[0].x, singleUnionCellCoordinates[0].y);
            var unionBottomRightCell = new CellCoordinates(singleUnionCellCoordinates[1].x, singleUnionCellCoordinates[1].y);
            // The two-coordinate constructor leaves the union without GUI.
            var unionCellData = new UnionCell(unionTopLeftCell, unionBottomRightCell);
            unionCellDatas.Add(unionCellData);
        }
    }

    /// <summary>
    /// создание нового объединения ячеек на основании данных полученных из кэша
    /// </summary>
    public void InstantiateUnionCellsByCachedUnionData()
    {
        // Meant to follow SetCachedUnionsData: each cached union gets a new prefab clone, is
        // stretched over its corner cells, then takes its top-left cell's data.
        foreach (UnionCell unionCellData in unionCellDatas)
        {
            var unionCellInstantiatedGUI = Instantiate(rectOfUnionCellPrefab, unionCellsTransform);
            // The GUI is attached first because UpdateUnionCellRect and UpdateCellData both work
            // through it.
            unionCellData.SetCellGUI(unionCellInstantiatedGUI);

            RectTransform mostTopLeftRect = GetCellRectFromTable(unionCellData.TopLeftCell.Y, unionCellData.TopLeftCell.X);
            RectTransform mostRightBottomRect = GetCellRectFromTable(unionCellData.BottomRightCell.Y, unionCellData.BottomRightCell.X);
            unionCellData.UpdateUnionCellRect(mostRightBottomRect, mostTopLeftRect);

            CustomRowElementData cellGUIData = GetCellDataFromTable(unionCellData.TopLeftCell.Y, unionCellData.TopLeftCell.X);
            unionCellData.UpdateCellData(cellGUIData);
        }
    }

    /// <summary>
    /// Growing case: both bounds get +1; ChangeUnionsByColumn decides from index and addState which
    /// of them actually move.
    /// </summary>
    public void TryShiftOrIncreaseUnionsByColumn(int index, ModifyTableStates addState)
    {
        int deltaForMinCoordinates = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
        int deltaForMaxCoordinates = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

        ChangeUnionsByColumn(index, deltaForMinCoordinates, deltaForMaxCoordinates, addState);
    }

    public void TryShiftOrIncreaseUnionsByRow(int index, ModifyTableStates addState)
    {
        int deltaForMinCoordinates = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
        int deltaForMaxCoordinates = DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

        ChangeUnionsByRow(index, deltaForMinCoordinates, deltaForMaxCoordinates, addState);
    }

    public void TryShiftOrDecreaseUnionsByColumn(int index, ModifyTableStates addState)
    {
        int deltaForMinCoordinates = -DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
        int deltaForMaxCoordinates = -DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

        //-- по левому краю с 0 индекса - минимальный минимальная координата индекса на 0, а не на -1
        if (index == 0 && addState == ModifyTableStates.Add)
        {
            // Example: union on columns 0..2, Add at index 0: the right edge drops to 1 and the
            // left edge stays 0 instead of becoming -1.
            deltaForMinCoordinates = 0;
        }

        ChangeUnionsByColumn(index, deltaForMinCoordinates, deltaForMaxCoordinates, addState);
    }

    public void TryShiftOrDecreaseUnionsByRow(int index, ModifyTableStates addState)
    {
        int deltaForMinCoordinates = -DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;
        int deltaForMaxCoordinates = -DEFAULT_AMOUNT_CHANGE_OF_ROWS_COLUMNS;

        //-- по верхнему краю с 0 индекса - минимальный минимальная координата индекса на 0, а не на -1
        if (index == 0 && addState == ModifyTableStates.Add)
        {
            // Same as for columns: a union on rows 0..2 becomes rows 0..1 rather than -1..1.
            deltaForMinCoordinates = 0;
        }

        ChangeUnionsByRow(index, deltaForMinCoordinates, deltaForMaxCoordinates, addState);
    }

    /// <summary>
    /// изменить индекс колонки, в которой находится союз (сдвинуть или увеличить его)
    /// </summary>
    private void ChangeUnionsByColumn(int index, int deltaForMin, int deltaForMax, ModifyTableStates addState)
    {
        // Index-based loop because a union can be removed mid-loop.
        for (int i = 0; i < unionCellDatas.Count; i++)
        {
            int maxIndexX = unionCellDatas[i].BottomRightCell.X;
            int minIndexX = unionCellDatas[i].TopLeftCell.X;

            // Only a shrinking call (negative delta) can remove a union.
            bool isNegative = deltaForMax < 0;
            //-- то значит колонка вычисленная, как удаляемая - находится в начале и конце слияния и удаляем его
            if ((index == minIndexX) && (index == maxIndexX) && isNegative)
            {
                //-- удаляем объединение, тк выполняем удаление колонки
                UnionCell unionCellData = unionCellDatas[i];
                // Removal happens only when the deleted column is the union's single column, e.g.
                // a union on column 3 alone when column 3 goes.
                unionCellDatas.RemoveAt(i);
                unionCellData.DisableUnionCell();

                Debug.Log($"deleted union");
                // Step back so the union that slid into slot i is still visited.
                i--;
                continue;
            }

            // A column at or left of the right edge moves that edge. Example: union 2..4, Insert
            // at 3 (+1): right edge 5, left stays 2, so the union widens to 2..5.
            bool isColumnNotLeftlessThanTopRightColumnOfUnion = index <= maxIndexX;
            if (isColumnNotLeftlessThanTopRightColumnOfUnion)
            {
                //-- изменяем вторую координату
                maxIndexX += deltaForMax;

                unionCellDatas[i].UpdateBottomRightCell(maxIndexX, unionCellDatas[i].BottomRightCell.Y);
            }

            bool isColumnSmallerThanBottonLeftOfUnion = false;
            // Add counts an index equal to the left edge as lying before the union, Insert and
            // Delete do not. With union 2..4 and +1, Add at 2 gives 3..5 (shifted), Insert at 2
            // gives 2..5 (widened).
            if (addState == ModifyTableStates.Add)
            {
                //-- добавляем - не входит ли новый индекс в объединенную область
                isColumnSmallerThanBottonLeftOfUnion = index <= minIndexX;
            }
            else if (addState == ModifyTableStates.Insert || addState == ModifyTableStates.Delete)
            {
                //-- вставляем/удаляем - не входит ли новый индекс в объединенную область
                isColumnSmallerThanBottonLeftOfUnion = index < minIndexX;
            }

            if (isColumnSmallerThanBottonLeftOfUnion)
            {
                //-- изменяем первую координату
                minIndexX += deltaForMin;

                unionCellDatas[i].UpdateTopLeftCell(minIndexX, unionCellDatas[i].TopLeftCell.Y);

                // After the left edge moves, the content is re-read from the GUI now sitting at
                // the new top-left cell; GetComponent expects that rect to carry a
                // CustomRowElementGUI.
                var gui = GetCellRectFromTable(unionCellDatas[i].TopLeftCell.Y, unionCellDatas[i].TopLeftCell.X).GetComponent<CustomRowElementGUI>();
                unionCellDatas[i].UpdateCellData(gui.GetData());
            }

            // Runs for each remaining union, changed or not, so each is re-laid from the table's
            // current rects at its corners.
            ShiftUnionCellInstance(unionCellDatas[i]);
        }
    }

    //-- по строкам
    private void ChangeUnionsByRow(int index, int deltaForMin, int deltaForMax, ModifyTableStates addState)
    {
        // Same rules as ChangeUnionsByColumn on Y. Example: union rows 1..3, Delete row 2 (−1)
        // gives rows 1..2; Delete row 0 gives rows 0..2.
        for (int i = 0; i < unionCellDatas.Count; i++)
        {
            int maxIndexY = unionCellDatas[i].BottomRightCell.Y;
            int minIndexY = unionCellDatas[i].TopLeftCell.Y;

            bool isNegative = deltaForMax < 0;
            //-- то значит строка вычисленная, как удаляемая - находится в начале и конце слияния и удаляем его
            if ((index == minIndexY) && (index == maxIndexY) && isNegative)
            {
                //-- удаляем объединение, тк выполняем удаление строки
                UnionCell unionCellData = unionCellDatas[i];
                unionCellDatas.RemoveAt(i);
                unionCellData.DisableUnionCell();

                Debug.Log($"deleted union");
                i--;
                continue;
            }

            bool isRowNotHigherthanBottomRightRowOfUnion = index <= maxIndexY;
            if (isRowNotHigherthanBottomRightRowOfUnion)
            {
                //-- изменяем вторую координату
                maxIndexY += deltaForMax;

                unionCellDatas[i].UpdateBottomRightCell(unionCellDatas[i].BottomRightCell.X, maxIndexY);
            }

            bool isRowLowerThanTopRightOfUnion = false;

            // Same Add versus Insert/Delete split as for columns: Add treats an index equal to the
            // top edge as lying above the union.
            if (addState == ModifyTableStates.Add)
            {
                //-- добавляем - не входит ли новый индекс в объединенную область
                isRowLowerThanTopRightOfUnion = index <= minIndexY;
            }
            else if (addState == ModifyTableStates.Insert || addState == ModifyTableStates.Delete)
            {
                //-- вставляем/удаляем - не входит ли новый индекс в объединенную область
                isRowLowerThanTopRightOfUnion = index < minIndexY;
            }

            if (isRowLowerThanTopRightOfUnion)
            {
                //-- изменяем первую координату
                minIndexY += deltaForMin;

                unionCellDatas[i].UpdateTopLeftCell(unionCellDatas[i].TopLeftCell.X, minIndexY);

                var gui = GetCellRectFromTable(unionCellDatas[i].TopLeftCell.Y, unionCellDatas[i].TopLeftCell.X).GetComponent<CustomRowElementGUI>();
                unionCellDatas[i].UpdateCellData(gui.GetData());
            }

            ShiftUnionCellInstance(unionCellDatas[i]);
        }
    }

    /// <summary>
    /// сместить объединённые ячейки при изменении индекса и размера
    /// </summary>
    private void ShiftUnionCellInstance(UnionCell unionCellData)
    {
        // Rects are read at the stored corners, so the overlay follows whatever table cells sit at
        // those indices now.
        RectTransform mostRightBottomRect = GetCellRectFromTable(unionCellData.BottomRightCell.Y, unionCellData.BottomRightCell.X);
        RectTransform mostTopLeftRect = GetCellRectFromTable(unionCellData.TopLeftCell.Y, unionCellData.TopLeftCell.X);

        unionCellData.UpdateUnionCellRect(mostRightBottomRect, mostTopLeftRect);
    }

    public void NewCellSelected(ITableCell cell)
    {
        if (IsUnionAvailable())
        {
            // With two cells already picked, the second is dropped and replaced; the first pick
            // stays as the anchor corner.
            selectedCells.RemoveAt(selectedCells.Count - 1);
        }
        selectedCells.Add(cell);

        // The box is rebuilt from scratch before drawing, since the replaced pick may shrink or
        // grow it.
        CalculateTopAndBottomOfUnion();
        DrawSelectionBorders();
    }

    private void DrawSelectionBorders()
    {
        var leftTopCell = GetCellRectFromTable(leftTopCellCoordinatesLimit.Y, leftTopCellCoordinatesLimit.X);
        var rightBottomCell = GetCellRectFromTable(rightBottomCellCoordinatesLimit.Y, rightBottomCellCoordinatesLimit.X);
        // The top-right rect is taken from the box's top row and right column.
        var rightTopCell = GetCellRectFromTable(leftTopCellCoordinatesLimit.Y, rightBottomCellCoordinatesLimit.X);

        selectionLineDrawer.SetSelectionBorders(leftTopCell, rightTopCell, rightBottomCell);
    }

    /// <summary>
    /// рассчитывает координаты верхней левой и нижней правой ячейки для формирования объединения
    /// </summary>
    private void CalculateTopAndBottomOfUnion()
    {
        // Seeds both limits with the first pick, so the box starts as that single cell;
        // selectedCells is never empty here because the only caller adds first.
        int indexColumn = selectedCells[0].GetCoordinates().X;
        int indexRow = selectedCells[0].GetCoordinates().Y;

        leftTopCellCoordinatesLimit = new CellCoordinates(indexColumn, indexRow);
        rightBottomCellCoordinatesLimit = new CellCoordinates(indexColumn, indexRow);

        // Example: picks (1,1) and (2,2) with a union (2,2)-(4,3): after (2,2) the box (1,1)-(2,2)
        // touches the union and grows to (1,1)-(4,3).
        foreach (var cell in selectedCells)
        {
            indexColumn = cell.GetCoordinates().X;
            indexRow = cell.GetCoordinates().Y;

            TryUpdateLimitCoordinates(indexColumn, indexRow);

            foreach (var unionCellData in unionCellDatas)
            {
                bool INTERVALS_AXIS_X_INTERSECTED = rightBottomCellCoordinatesLimit.X >= unionCellData.TopLeftCell.X &&
                                                    rightBottomCellCoordinatesLimit.Y >= unionCellData.TopLeftCell.Y &&
                                                    leftTopCellCoordinatesLimit.X <= unionCellData.BottomRightCell.X;

                bool INTERVALS_AXIS_Y_INTERSECTED = leftTopCellCoordinatesLimit.Y <= unionCellData.BottomRightCell.Y;

                // The four conditions together test whether box and union overlap, edges included:
                // box right ≥ union left, box bottom ≥ union top, box left ≤ union right, box top
                // ≤ union bottom.
                bool HAS_INTERSECTION = INTERVALS_AXIS_X_INTERSECTED && INTERVALS_AXIS_Y_INTERSECTED;

                if (HAS_INTERSECTION)
                {
                    var intersectedUonionTopLeftCell = unionCellData.TopLeftCell;
                    var intersectedUonionBottomRightCell = unionCellData.BottomRightCell;

                    // Passing both union corners stretches the box over the whole union; unions
                    // checked after this one are tested against the enlarged box.
                    TryUpdateLimitCoordinates(intersectedUonionTopLeftCell.X, intersectedUonionTopLeftCell.Y);
                    TryUpdateLimitCoordinates(intersectedUonionBottomRightCell.X, intersectedUonionBottomRightCell.Y);
                }
            }
        }
    }

    /// <summary>
    /// обновляет значение координат ячейки-лимита
    /// </summary>
    private void TryUpdateLimitCoordinates(int indexColumn, int indexRow)
    {
        // Each of the four bounds moves on its own and only outward. Example: box (2,2)-(3,3) and
        // point (5,1) give (2,1)-(5,3).
        if (indexColumn <= leftTopCellCoordinatesLimit.X)
        {
            leftTopCellCoordinatesLimit = new CellCoordinates(indexColumn, leftTopCellCoordinatesLimit.Y);
        }

        if (indexRow <= leftTopCellCoordinatesLimit.Y)
        {
            leftTopCellCoordinatesLimit = new CellCoordinates(leftTopCellCoordinatesLimit.X, indexRow);
        }

        if (indexColumn >= rightBottomCellCoordinatesLimit.X)
        {
            rightBottomCellCoordinatesLimit = new CellCoordinates(indexColumn, rightBottomCellCoordinatesLimit.Y);
        }

        if (indexRow >= rightBottomCellCoordinatesLimit.Y)
        {
            rightBottomCellCoordinatesLimit = new CellCoordinates(rightBottomCellCoordinatesLimit.X, indexRow);
        }
    }

    public void UnselectAllCells()
    {
        selectedCells.Clear();
        selectionLineDrawer.ChangeStateOfSelectionBorders(false);
    }

    public void UnionCells()
    {
        // With fewer than two picks this only logs; otherwise the box from the last
        // NewCellSelected becomes the union.
        if (selectedCells.Count < AMOUNT_OF_SELECTED_CELLS_REQUIRED_FOR_UNION)
        {
            Debug.Log("Not enough selected cells for union");
            return;
        }

        // DeleteAllUnionsUnderLastAddedUnion takes the last list entry as the new union, so it
        // must follow CreateNewUnionCell, and UnselectAllCells clears the picks afterwards.
        CreateNewUnionCell();
        DeleteAllUnionsUnderLastAddedUnion();
        UnselectAllCells();
    }

    /// <summary>
    /// создаёт новую объединённую ячейку
    /// </summary>
    private void CreateNewUnionCell()
    {
        // The clone is sized over the box's corner cells, filled with the top-left cell's data and
        // chosen, and only then appended, which makes it the last entry.
        var unionCellInstantiatedGUI = Instantiate(rectOfUnionCellPrefab, unionCellsTransform);

        var unionTopLeftCell = new CellCoordinates(leftTopCellCoordinatesLimit.X, leftTopCellCoordinatesLimit.Y); //-- чтобы отвязаться от ссылок
        var unionBottomRightCell = new CellCoordinates(rightBottomCellCoordinatesLimit.X, rightBottomCellCoordinatesLimit.Y);

        var unionCellData = new UnionCell(unionTopLeftCell, unionBottomRightCell, unionCellInstantiatedGUI);

        RectTransform mostTopLeftRect = GetCellRectFromTable(leftTopCellCoordinatesLimit.Y, leftTopCellCoordinatesLimit.X);
        RectTransform mostRightBottomRect = GetCellRectFromTable(rightBottomCellCoordinatesLimit.Y, rightBottomCellCoordinatesLimit.X);

        unionCellData.UpdateUnionCellRect(mostRightBottomRect, mostTopLeftRect);

        CustomRowElementData cellGUIData = GetCellDataFromTable(leftTopCellCoordinatesLimit.Y, leftTopCellCoordinatesLimit.X);

        unionCellData.UpdateCellData(cellGUIData);

        unionCellInstantiatedGUI.ChooseCell();

        unionCellDatas.Add(unionCellData);
    }

    /// <summary>
    /// удаляет все другие объединения, попадающие в ячейку
    /// </summary>
    private void DeleteAllUnionsUnderLastAddedUnion()
    {
        // Relies on CreateNewUnionCell having just appended the new union.
        UnionCell newUnionCell = unionCellDatas[unionCellDatas.Count - 1];

        // Iterates over a copy because DivideUnionCell removes entries from unionCellDatas.
        foreach (UnionCell unionCell in unionCellDatas.ToList())
        {
            // The new union itself, matched by its GUI coordinates, is skipped.
            if (!newUnionCell.IsSameUnionCell(unionCell))
            {
                bool containsTopLeftCell = newUnionCell.Contains(unionCell.TopLeftCell.X, unionCell.TopLeftCell.Y);

                bool containsBottomRightCell = newUnionCell.Contains(unionCell.BottomRightCell.X, unionCell.BottomRightCell.Y);

                //-- если объединение попало в область союза - удаляем его
                if (containsTopLeftCell && containsBottomRightCell)
                {
                    // Both corners inside means the whole rectangle is inside, edges included;
                    // unions that only partly overlap stay. The old union's GUI is passed so
                    // DivideUnionCell matches by its coordinates.
                    DivideUnionCell(unionCell.CellHolder.cellGUI);
                }
            }
        }
    }

    /// <summary>
    /// Removes unions whose GUI reports the same coordinates as the given cell and switches that
    /// GUI off; unions without GUI never match, since IsSameUnionCell checks IsInitialized.
    /// </summary>
    public void DivideUnionCell(ITableCell unionData)
    {
        CellCoordinates topLeftCellCoordinates = unionData.GetCoordinates();

        for (int i = 0; i < unionCellDatas.Count; i++)
        {
            if (unionCellDatas[i].IsSameUnionCell(topLeftCellCoordinates))
            {
                //-- удаляем объединение, тк выполняем удаление его
                UnionCell unionCellData = unionCellDatas[i];
                unionCellDatas.RemoveAt(i);
                unionCellData.DisableUnionCell();
            }
        }
    }

    /// <summary>
    /// All three lookups take (row, column), so callers pass Y before X.
    /// </summary>
    private RectTransform GetCellRectFromTable(int rowIndex, int columnIndex) => cellInfoGetter.GetCellGuiRect(rowIndex, columnIndex);
    private CustomRowElementData GetCellDataFromTable(int rowIndex, int columnIndex) => cellInfoGetter.GetCellGuiData(rowIndex, columnIndex);
    private CustomRowElementGUI GetCellGuiFromTable(int rowIndex, int columnIndex) => cellInfoGetter.GetCellGui(rowIndex, columnIndex);

    /// <summary>
    /// Re-lays each union from its corner cells' current rects without changing coordinates or
    /// data.
    /// </summary>
    public void ResizeUnionCells()
    {
        foreach (UnionCell unionCellData in unionCellDatas)
        {
            RectTransform mostTopLeftRect = GetCellRectFromTable(unionCellData.TopLeftCell.Y, unionCellData.TopLeftCell.X);
            RectTransform mostRightBottomRect = GetCellRectFromTable(unionCellData.BottomRightCell.Y, unionCellData.BottomRightCell.X);
            unionCellData.UpdateUnionCellRect(mostRightBottomRect, mostTopLeftRect);
        }
    }

    /// <summary>
    /// A window resize only needs the overlays re-laid out.
    /// </summary>
    public void OnWindowResized()
    {
        ResizeUnionCells();
    }
}
