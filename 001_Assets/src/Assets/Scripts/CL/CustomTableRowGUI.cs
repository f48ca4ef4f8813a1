/*
 * Displays a custom table row and fills its elements view with one element per column, stamping
 * each cell's data with its coordinates.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class CustomTableRowGUI : TableRowGUI<CustomTableRowData, CustomTableRowElementInputFieldData>
    {
        [SerializeField] private CustomTableRowElementsView customTableRowElementsView;

        public List<CustomRowElementGUI> ActiveCells => customTableRowElementsView.ActiveCells;

        public void UpdateSizesAndPositionsOfRowElements()
        {
            customTableRowElementsView.UpdateSizesAndPositionsOfRowElements();
        }
        
        public override float GetWidthOfTableElement()
        {
            return customTableRowElementsView.GetWidthOfTableElement();
        }

        public override int GetColumnsCount()
        {
            return ActiveCells.Count;
        }

        protected override void SetRowElements()
        {
            // The element list is replaced before adding, so repeated calls rebuild the row
            // instead of appending to it.
            customTableRowElementsView.DataElements = 
                new List<CustomRowElementData>();
          
            // The row index comes from the row's sibling position in the hierarchy. For example,
            // column 2 of the fourth child row gets X 2, Y 3.
            var rowIndex = transform.GetSiblingIndex();
            
            for(int i = 0; i < data.Columns.Count; ++i)
            {
                var cellCoordinates = new CellCoordinates(i, rowIndex);
                data.Columns[i].SetCellCoordinates(cellCoordinates);
                customTableRowElementsView.Add(new CustomRowElementData(data.Columns[i], data.CellActions));
            }

            customTableRowElementsView.UpdateData();
        }
    }
}
