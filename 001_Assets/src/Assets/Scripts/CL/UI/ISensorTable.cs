/*
 * Table of sensor readings addressed by row and column index. It has a time text per row, value
 * texts per cell and columns named by header. It reports counts of total rows, filling rows and
 * columns.
 */
namespace Assets.Scripts.CL.UI
{
    public interface ISensorTable
    {
        void AddColumnWithHeaderName(string headerName);
        void ClearValueTexts(int rowIndex);
        void SetTimeText(int rowIndex, string text);
        void SetValueText(int rowIndex, int columnIndex, string text);
        void SetTimeAndValueTexts(int rowIndex, string timeText, string valueText);
        int TotalCountOfRows { get; }
        int CountOfFillingRows { get; }
        int TotalCountOfColumns { get; }
    }
}
