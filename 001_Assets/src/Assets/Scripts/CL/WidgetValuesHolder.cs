/*
 * Hands out measurement indices from a static counter shared by all subclasses, starting at 0 and
 * rising by one per call; Launch is left to subclasses.
 */
namespace Assets.Scripts.CL
{
    public abstract class WidgetValuesHolder
    {
        private static int MaxMeasurementIndex { get; set; } = -1;

        public static int GetNextMeasurementIndex()
        {
            return ++MaxMeasurementIndex;
        }

        public abstract void Launch();
    }
}
