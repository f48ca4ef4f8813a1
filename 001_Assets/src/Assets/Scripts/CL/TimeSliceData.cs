/*
 * Values read at one horizontal position of the graph: time in seconds, relative time, point
 * index, and one value-and-time entry per renderer.
 */
using Assets.Scripts.CL.GraphRendering;

namespace Assets.Scripts.CL
{
    public class TimeSliceData
    {
        public float TimeInSec;
        public long RelativeTime;
        public int PointIndex;

        public (GraphRendererBase renderer, NullableTimedValue Value, long time)[] Values;

        public TimeSliceData(float timeInSec, long relativeTime, int pointIndex, (GraphRendererBase, NullableTimedValue, long)[] values)
        {
            this.TimeInSec = timeInSec;
            this.RelativeTime = relativeTime;
            this.Values = values;
            this.PointIndex = pointIndex;
        }

        public override string ToString()
        {
            // Shows the third item of the first entry, or an empty string when Values is empty.
            return $"TimeInSec: {TimeInSec}, RelativeTime: {RelativeTime}, pointIndex: {PointIndex}, abs[0]: {(Values.Length > 0 ? (object)Values[0].Item3 : string.Empty)}";
        }
    }
}
