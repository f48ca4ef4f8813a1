/*
 * Holds one custom table row: its cell data, cell callbacks kept out of JSON, and a height
 * fraction.
 */
using System.Collections.Generic;
using CL.Blocks.CustomTable;
using Newtonsoft.Json;

namespace Assets.Scripts.CL
{
    public class CustomTableRowData : TableRowData<CustomTableRowElementInputFieldData>
    {
        [JsonIgnore] public CellActions CellActions;
        [JsonProperty]  public FractionOfAverageSizeElement Fraction { get; private set; } = new FractionOfAverageSizeElement();
        
        public CustomTableRowData(List<CustomTableRowElementInputFieldData> columns, CellActions cellActions) :
            base(columns)
        {
            CellActions = cellActions;
        }

        public void SetData(string json)
        {
            // Only the fraction is taken from the parsed row; the columns and callbacks of this
            // instance are left as they are.
            var parsed = JsonConvert.DeserializeObject<CustomTableRowData>(json);
            Fraction.SetNewFraction(parsed.Fraction.Value);
        }

        public string GetData()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
