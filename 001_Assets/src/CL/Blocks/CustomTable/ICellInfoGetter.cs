/*
 * Looks up a table cell by row and column index and returns its GUI component, its row data or its
 * RectTransform.
 */
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.Blocks.CustomTable
{
    public interface ICellInfoGetter
    {
        CustomRowElementGUI GetCellGui (int rowIndex, int columnIndex);
        CustomRowElementData GetCellGuiData (int rowIndex, int columnIndex);
        RectTransform GetCellGuiRect (int rowIndex, int columnIndex);
    }
}
