/*
 * Exposes a read-only measurement start time as a long value.
 */
namespace CL.GraphRendering
{
    public interface IStartMeasurementTimeHolder
    {
        long MeasurementStartTime { get; }
    }
}
