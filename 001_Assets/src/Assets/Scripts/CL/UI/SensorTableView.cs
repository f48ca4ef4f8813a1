/*
 * Grid operations on the sensor table by row and column. Column 0 of each row holds time, and row
 * 0 holds headers. Value columns are counted from 0 and shifted by one. Each write goes through
 * the row GUI, which stores the text in the cell data and redraws.
 */
using System;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableView : TableViewGeneric<SensorTableRowData, SensorTableRowGUI, SensorTableRowElementInputFieldData>
    {
        public void ClearValueText(int rowIndex)
        {
            // Starts at 1 so the time cell keeps its text.
            for (int columnIndex = 1; columnIndex < AmountOfColumns; columnIndex++)
            {
                ViewElements[rowIndex].SetTextAndUpdateData(columnIndex, string.Empty);
            }
        }

        public void SetTimeTextToFirstColumn(int rowIndex, string text)
        {
            ViewElements[rowIndex].SetTextAndUpdateData(0, text);
        }

        public void SetValueText(int rowIndex, int columnIndex, string text)
        {
            // Value column 0 becomes grid column 1; for example, SetValueText(3, 0, text) writes
            // row 3, column 1.
            columnIndex++;
            ViewElements[rowIndex].SetTextAndUpdateData(columnIndex, text);
        }

        public void SetHeaderTextToFirstRowWithChosenColumn(int columnIndex, string text)
        {
            ViewElements[0].SetTextAndUpdateData(columnIndex, text);
        }

        public void SetCloseActionToFirstRowWithChosenColumn(int columnIndex, Action<int> headerCellCloseAction)
        {
            // The action is set on the row data as well as through the view element.
            dataElements[0].Columns[columnIndex].SetCloseCellAction(headerCellCloseAction);
            ViewElements[0].SetCloseActionAndUpdateData(columnIndex, headerCellCloseAction);
        }

        public void SetCellStatesToFirstRowWithChosenColumn(int columnIndex, bool withCloseButton, bool isHeader)
        {
            ViewElements[0].SetCellStateAndUpdateData(columnIndex, withCloseButton, isHeader);
        }
    }
}
