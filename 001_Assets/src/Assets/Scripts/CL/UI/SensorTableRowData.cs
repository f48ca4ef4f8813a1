/*
 * A sensor table row; the column list passes straight to TableRowData.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableRowData : TableRowData<SensorTableRowElementInputFieldData>
    {
        public SensorTableRowData(List<SensorTableRowElementInputFieldData> columns) : base(columns) { }
    }
}
