/*
 * Pairs a sensor table cell's field data with its coordinates; the close button reports the X
 * coordinate as a column index.
 */
namespace Assets.Scripts.CL.UI
{
    public class SensorRowElementData
    {
        public SensorTableRowElementInputFieldData RowElementInfo { get; set; }
        public CellCoordinates CellCoordinates { get; set; }

        public SensorRowElementData(SensorTableRowElementInputFieldData info, CellCoordinates cellCoordinates)
        {
            RowElementInfo = info;
            CellCoordinates = cellCoordinates;
        }
    }
}
