/*
 * Holds one table row's input value and its size fraction; GetData serializes both properties to
 * JSON.
 */
using CL.Blocks.CustomTable;
using Newtonsoft.Json;

namespace Assets.Scripts.CL
{
    public class RowElementInputFieldData
    {
        [JsonProperty]
        public string Value { get; protected set; }
        [JsonProperty]
        public FractionOfAverageSizeElement Fraction { get; private set; } = new FractionOfAverageSizeElement();

        public RowElementInputFieldData()
        {
            Value = string.Empty;
        }

        public RowElementInputFieldData(string json)
        {
            // The base SetData stores the string itself as Value. Because it is virtual and runs
            // in the base constructor, an override executes before the subclass constructor body.
            SetData(json);
        }

        public void SetValue(string value)
        {
            Value = value;
        }

        public string GetData()
        {
            return JsonConvert.SerializeObject(this);
        }

        protected virtual void SetData(string json)
        {
            SetValue(json);
        }
    }
}
