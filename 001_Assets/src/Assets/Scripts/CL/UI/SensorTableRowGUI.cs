/*
 * Fills one sensor table row's cells from its row data and forwards per-column edits to the
 * matching cell GUI. Each cell gets coordinates made of its column index and this row's sibling
 * index in the hierarchy. The row's position among its siblings therefore serves as its row
 * number. The column count reads the data list, while the Set methods index the view elements.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableRowGUI : TableRowGUI<SensorTableRowData, SensorTableRowElementInputFieldData>
    {
        [SerializeField]
        private SensorTableRowElementsView sensorTableRowElementsView;

        public override int GetColumnsCount()
        {
            return sensorTableRowElementsView.DataElements.Count;
        }

        public override float GetWidthOfTableElement()
        {
            return sensorTableRowElementsView.GetWidthOfTableElement();
        }

        protected override void SetRowElements()
        {
            // A fresh list drops cells from an earlier build, and every cell is added before a
            // single UpdateData.
            sensorTableRowElementsView.DataElements = new System.Collections.Generic.List<SensorRowElementData>();
            int indexOfSibling = transform.GetSiblingIndex();
            for (int i = 0; i < data.Columns.Count; i++)
            {
                CellCoordinates cellCoordinates = new CellCoordinates(i, indexOfSibling);
                sensorTableRowElementsView.Add(new SensorRowElementData(data.Columns[i], cellCoordinates));
            }
            sensorTableRowElementsView.UpdateData();
        }

        public void SetTextAndUpdateData(int indexOfColumn, string text)
        {
            // indexOfColumn must be below the number of view elements in this row.
            sensorTableRowElementsView.ViewElements[indexOfColumn].UpdateDataAndSetText(text);
        }

        public void SetCloseActionAndUpdateData(int indexOfColumn, Action<int> headerCellCloseAction)
        {
            sensorTableRowElementsView.ViewElements[indexOfColumn].UpdateDataAndSetCloseAction(headerCellCloseAction);
        }

        public void SetCellStateAndUpdateData(int indexOfColumn, bool isHeader, bool withCloseButton)
        {
            sensorTableRowElementsView.ViewElements[indexOfColumn].UpdateDataAndSetCellStates(isHeader, withCloseButton);
        }

    }
}
