/*
 * Edits the column data of one table row and pushes it to that row's view element after every
 * change. Column 0 holds the time text and the later columns hold values.
 */
namespace Assets.Scripts.CL.UI
{
    public class SensorTableRowView : TableRowViewGeneric<SensorTableRowData, SensorTableRowGUI, SensorTableRowElementInputFieldData>
    {
        public void UpdateSensorRow(int rowIndex) {
            ViewElements[rowIndex].SetData(dataElements[rowIndex]);
        }  

        public void ClearValueText(int rowIndex) {
            // Resets every value column to empty data while keeping the time column.
            for (int i = 1; i < amountOfColumns; i++) {
                dataElements[rowIndex].Columns[i] = new SensorTableRowElementInputFieldData();
            }
            ViewElements[rowIndex].SetData(dataElements[rowIndex]);
        }

        public void SetTimeText(int rowIndex, string text) {
            dataElements[rowIndex].Columns[0] = new SensorTableRowElementInputFieldData(text);
            ViewElements[rowIndex].SetData(dataElements[rowIndex]);
        }

        public void SetValueText(int rowIndex, int columnIndex, string text) {
            // Value index 0 maps to column 1, just after the time column.
            columnIndex += 1;
            dataElements[rowIndex].Columns[columnIndex] = new SensorTableRowElementInputFieldData(text);
            ViewElements[rowIndex].SetData(dataElements[rowIndex]);
        }

        public void UpdateAllValueText(int rowIndex, string[] valuesText) {
            // Stops at whichever runs out first: with 4 columns and 5 values, columns 1 to 3 take
            // the first three values.
            for (int i = 1; i <= valuesText.Length && i < amountOfColumns; i++) {
                dataElements[rowIndex].Columns[i] = new SensorTableRowElementInputFieldData(valuesText[i-1]);
            }
            ViewElements[rowIndex].SetData(dataElements[rowIndex]);
        }

        public void UpdateRowText(int rowIndex, string[] rowText) {
            dataElements[rowIndex].Columns[0] = new SensorTableRowElementInputFieldData(rowText[0]);
            // Everything after the first element is passed on as value texts.
            var valuesText = ArrayExtension.SubArray(rowText, 1, rowText.Length - 1);
            UpdateAllValueText(rowIndex, valuesText);
        }
    }
}
