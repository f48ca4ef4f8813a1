/*
 * Time axis that computes a point's time from msOnScreen alone, not from the stored lists, and
 * splits the span evenly for gridline times. The constructor fills the gridline times once, and
 * GetTimesForAxis(int) refills them for a new count. ManualUpdatePacket reports the current time
 * both as a global value and relative to the measurement start.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class GraphTimeWindowHolderPacket : GraphTimeWindowHolder
    {
        private float[] timesForAxis;

        public GraphTimeWindowHolderPacket(long measurementStartTime, int msOnScreen, int linesCount) : base(
            measurementStartTime, msOnScreen)
        {
            FillTimesForAxis(linesCount);
        }

        public (long, long) ManualUpdatePacket()
        {
            // Takes 360 ms off the current Unix time, the same offset the stream holder uses.
            var timeGlobalMs = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 360;
            var timeMs = timeGlobalMs - measurementStartTime;

            return ( timeGlobalMs, timeMs );
        }

        public void FillTimesForAxis(int linesCount)
        {
            timesForAxis = new float[linesCount];
            // Dividing by linesCount + 1 keeps the lines strictly inside the span: 10000 ms with 4
            // lines gives 2000, 4000, 6000 and 8000.
            var step = (float) msOnScreen / (linesCount + 1);

            for (var i = 0; i < linesCount; i++)
            {
                timesForAxis[i] = (i + 1) * step;
            }
        }

        public float[] GetTimesForAxis()
        {
            return timesForAxis;
        }

        public override float[] GetTimesForAxis(int lineCount)
        {
            FillTimesForAxis(lineCount);
            return timesForAxis;
        }

        protected override float GetRelTimeInSecondsByIndex(int timeIndex)
        {
            // Example: with 10000 ms on screen, index 250 gives 5 seconds.
            return MsOnScreen / 500f * MS_TO_SEC * timeIndex;
        }

        protected override long GetRelTimeMSByIndex(int index)
        {
            return UnityEngine.Mathf.RoundToInt(MsOnScreen / 500f * index);
        }
    }
}
