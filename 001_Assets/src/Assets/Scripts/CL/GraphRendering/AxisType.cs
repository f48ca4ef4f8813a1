/*
 * Declares where graph values come from, and which axis a setting applies to: horizontal or one of
 * two vertical axes.
 */
namespace Assets.Scripts.CL.GraphRendering
{
    public enum ValueTypes
    {
        Live,
        Loaded,
        Virtual,
        LoadedFromSlices,
        LoadedFromTable
    }

    public enum AxisType
    {
        Horizontal,
        VerticalMain,
        VerticalSecondary
    }
}
