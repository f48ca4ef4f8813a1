/*
 * Immutable holder for the text label that a chosen-tag element displays.
 */
namespace Assets.Scripts.CL.ListViews
{
    public class ChosenTagData
    {
        public readonly string Label;

        public ChosenTagData(string label)
        {
            Label = label;
        }
    }
}
