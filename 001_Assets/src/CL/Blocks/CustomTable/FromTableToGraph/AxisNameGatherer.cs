/*
 * Gathers an axis name typed into an input field. Reset empties the field, and the gathered value
 * is the field's current text.
 */
using CL.Blocks.CustomTable;

namespace CL.Blocks.CustomTable.FromTableToGraph
{
    public class AxisNameGatherer : AxisInfoGatherer<string>
    {
        [UnityEngine.SerializeField] private InputFieldHolder inputFieldHolder;

        public override void ResetGatherer()
        {
            inputFieldHolder.SetText(string.Empty);
        }

        public override string GetGatheredInfo()
        {
            return inputFieldHolder.GetText();
        }
    }
}
