using UnityEngine;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

/// <summary>
/// A merged rectangle of table cells, given by inclusive corner coordinates. GUI methods need
/// CellHolder to be initialized first.
/// </summary>
public class UnionCell
{
    public CellCoordinates TopLeftCell { get; private set; }

    public CellCoordinates BottomRightCell { get; private set; }

    /// <summary>
    /// A union loaded from saved data has no GUI until SetCellGUI is called. Methods that use
    /// cellGUI will fail until then.
    /// </summary>
    public (bool IsInitialized, CustomRowElementGUI cellGUI) CellHolder { get; private set; } = (false, null);

    /// <summary>
    /// создаёт союз для информации без GUI (з. п. нужен только для сохранения)
    /// </summary>
    public UnionCell(CellCoordinates topLeftCell, CellCoordinates bottomRightCell)
    {
        TopLeftCell = topLeftCell;
        BottomRightCell = bottomRightCell;
    }

    /// <summary>
    /// создаёт союз для GUI вместе с информацией (б. п. задействуется сразу)
    /// </summary>
    public UnionCell(CellCoordinates topLeftCell, CellCoordinates bottomRightCell, CustomRowElementGUI cellGUI)
    {
        TopLeftCell = topLeftCell;
        BottomRightCell = bottomRightCell;
        SetCellGUI(cellGUI);
    }

    /// <summary>
    /// указывается GUI для информации - она становится пригодна для использования (требуется задействование этого метода в случаях, когда UnionCell был сохранён)
    /// </summary>
    public void SetCellGUI(CustomRowElementGUI cellGUI)
    {
        CellHolder = (true, cellGUI);
    }

    public void UpdateBottomRightCell(int x, int y)
    {
        BottomRightCell = new CellCoordinates(x, y);
    }

    public void UpdateTopLeftCell(int x, int y)
    {
        TopLeftCell = new CellCoordinates(x, y);
    }

    /// <summary>
    /// при изменении размеров полей связывающих таблицу - изменяются размеры всех союзов ячеек
    /// </summary>
    public void UpdateUnionCellRect(RectTransform newMostRightBottomRect, RectTransform newMostTopLeftRect)
    {
        // The width runs from the left edge of the top-left cell to the right edge of the
        // bottom-right cell. For example, cells at x=100 and x=300 with width 80 give 280.
        float width = (newMostRightBottomRect.localPosition.x + newMostRightBottomRect.rect.width) - newMostTopLeftRect.localPosition.x;

        var columnsRectTransform = newMostRightBottomRect.parent.GetComponent<RectTransform>();
        var rowsHolderRectTransform = newMostTopLeftRect.parent.GetComponent<RectTransform>();
        // The height adds the bottom-right row's offset and height to the top-left row's position,
        // so it covers every row from top to bottom.
        float height = Mathf.Abs(columnsRectTransform.localPosition.y) + columnsRectTransform.rect.height + rowsHolderRectTransform.localPosition.y;

        RectTransform cellTransform = CellHolder.cellGUI.GetRectTransform();
        cellTransform.anchoredPosition = new Vector3(newMostTopLeftRect.localPosition.x, rowsHolderRectTransform.localPosition.y); //-- меняем глобальная позиция
        cellTransform.sizeDelta = new Vector2(width, height); //-- меняем размер
    }

    public void UpdateCellData(CustomRowElementData cellGUIData)
    {
        CellHolder.cellGUI.SetData(cellGUIData);
        CellHolder.cellGUI.TrySubscribeFormulaCellParticipantsAndSetTooltip();
    }

    /// <summary>
    /// отключает ячейку союза (вместе с ним отключается созданный GUI)
    /// </summary>
    public void DisableUnionCell()
    {
        CellHolder.cellGUI.TurnOffGameObject();
    }

    /// <summary>
    /// Unions are matched by the coordinates of their GUI, not by the TopLeftCell field. An
    /// uninitialized union never matches.
    /// </summary>
    public bool IsSameUnionCell(CellCoordinates cellCoordinates)
    {
        return CellHolder.IsInitialized && CellHolder.cellGUI.GetCoordinates().Equals(cellCoordinates);
    }

    public bool IsSameUnionCell(UnionCell unionCell)
    {
        return unionCell.CellHolder.IsInitialized && IsSameUnionCell(unionCell.CellHolder.cellGUI.GetCoordinates());
    }

    /// <summary>
    /// проверяет содержится ли ячейка в границах союза (включая его углы)
    /// </summary>
    public bool Contains(int indexColumn, int indexRow)
    {
        if ((indexColumn >= TopLeftCell.X) && (indexColumn <= BottomRightCell.X))
            if ((indexRow >= TopLeftCell.Y) && (indexRow <= BottomRightCell.Y))
                return true;

        return false;
    }
}
