/*
 * Holds a graph's time axis as two parallel lists of 501 millisecond timestamps, spaced msForPoint
 * apart. One list is absolute and the other is relative to the measurement start. The constructor
 * fixes the start time and the on-screen span, derives msForPoint as one five-hundredth of the
 * span, and fills the window from the start. Subclasses rebuild or slide these lists and fire
 * OnTimeRangeUpdated or OnTimeWindowUpdated through the protected invokers. GetTimeByXRatio maps a
 * horizontal position onto a point index and its time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.CL
{
    public abstract class GraphTimeWindowHolder
    {
        /// <summary>
        /// Both events start with empty handlers, so invoking them never needs a null check.
        /// </summary>
        public event Action<int> OnTimeRangeUpdated = _ => { };
        public event Action OnTimeWindowUpdated = () => { };

        public long MeasurementStartTime => measurementStartTime;
        public long MeasurementStopTime { get; private set; }

        public int MsForPoint => msForPoint;
        public int MsOnScreen => msOnScreen;
        public long PointsSinceStart => pointsSinceStart;
        public long CurrentRelativeTime { get; protected set; }

        public List<long> RelTimesMS => relTimesMS;
        public List<long> AbsTimesMS => absTimesMS;
        /// <summary>
        /// First and Last throw on empty lists; after SetVisibleWindowData the lists hold 501
        /// entries.
        /// </summary>
        public (long, long) AbsTimesEdges => (absTimesMS.First(), absTimesMS.Last());
        public (long start, long end) RelTimesEdges => (relTimesMS.First(), relTimesMS.Last());

        protected long measurementStartTime;
        protected long lastUpdateTime;

        protected const float MS_TO_SEC = 0.001f;

        protected int msForPoint;
        protected int msOnScreen;

        //Index of the starting point in Measurements history
        protected long startingPoint;

        protected long pointsSinceStart;

        //Time data in MS
        protected List<long> absTimesMS;
        protected List<long> relTimesMS;

        protected GraphTimeWindowHolder(long measurementStartTime, int msOnScreen)
        {
            this.measurementStartTime = measurementStartTime;
            lastUpdateTime = measurementStartTime;

            this.msOnScreen = msOnScreen;
            // Uses integer division: 10000 ms on screen gives 20 ms per point, and any span under
            // 500 gives 0.
            msForPoint = this.msOnScreen / 500;

            var startTime = measurementStartTime;

            absTimesMS = new List<long>();
            relTimesMS = new List<long>();

            // CurrentRelativeTime starts at -1 until a caller sets it.
            SetCurrentRelativeTime(-1L);
            SetVisibleWindowData(startTime);
        }

        public void SetCurrentRelativeTime(long value)
        {
            CurrentRelativeTime = value;
        }

        /// <summary>
        /// Rebuilds both lists with i running from 0 to 500 inclusive. Example: with startTime
        /// 1000, measurement start 1000 and 20 ms per point, relative times are 0 to 10000 and
        /// absolute times are 1000 to 11000.
        /// </summary>
        protected void SetVisibleWindowData(long startTime)
        {
            absTimesMS.Clear();
            relTimesMS.Clear();

            for (var i = 0; i <= 500; i++)
            {
                var localTime = i * msForPoint;

                relTimesMS.Add(localTime + startTime - measurementStartTime);
                absTimesMS.Add(localTime + startTime);
            }
        }

        public (long timeMS, float timeSec, int foundIndex) GetTimeByXRatio(float xRatio)
        {
            // Ratio 0 maps to index 0 and ratio 1 to index 500, so 0.25 gives 125. A ratio outside
            // 0..1 gives an index outside the lists.
            var pointIndex = UnityEngine.Mathf.RoundToInt(xRatio * 500);

            var timeMS = GetRelTimeMSByIndex(pointIndex);
            var timeSec = GetRelTimeInSecondsByIndex(pointIndex);

            return ( timeMS, timeSec, pointIndex );
        }

        /// <summary>
        /// Virtual so that a subclass can derive times from the span instead of reading the stored
        /// list.
        /// </summary>
        protected virtual long GetRelTimeMSByIndex(int index)
        {
            return relTimesMS[index];
        }

        protected virtual float GetRelTimeInSecondsByIndex(int timeIndex)
        {
            return relTimesMS[timeIndex] * MS_TO_SEC;
        }

        protected void InvokeTimeRangeUpdated()
        {
            OnTimeRangeUpdated(MsOnScreen);
        }

        protected void InvokeTimeWindowUpdated()
        {
            OnTimeWindowUpdated();
        }

        /// <summary>
        /// Return time step for each point on the full screen.
        /// </summary>
        public abstract float[] GetTimesForAxis(int lineCount);

        /// <summary>
        /// Only records the stop time; the window itself is left unchanged.
        /// </summary>
        public void OnMeasurementStopped(long stopTime)
        {
            MeasurementStopTime = stopTime;
        }
    }
}
