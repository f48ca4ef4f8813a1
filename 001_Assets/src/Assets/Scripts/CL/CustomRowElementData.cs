/*
 * Pairs a table cell's input-field data with its CellActions callbacks. Both are set once in the
 * constructor and exposed read-only.
 */
using Assets.Scripts.CL.UI;
using CL.Blocks.CustomTable;

namespace Assets.Scripts.CL
{
    //данные для ячейки таблицы
    public class CustomRowElementData
    {
        public CustomTableRowElementInputFieldData RowElementInfo { get; private set; }
        public CellActions CellActions { get; private set; }

        public CustomRowElementData(CustomTableRowElementInputFieldData info, CellActions cellActions)
        {
            this.RowElementInfo = info;
            this.CellActions = cellActions;
        }
    }
}
