/*
 * Scrolling time axis for live data. ManualUpdateStream turns the time elapsed since the last
 * update into whole new points, advancing lastUpdateTime by msForPoint for each one. Once more
 * than 500 points exist it also slides the 501-point window, and it can stop early to signal that
 * a rescale is due. UpdateTimeRange rebuilds the window for a new span, either from the
 * measurement start or ending at the latest time. TryScrollToPast and ScrollToFuture move the
 * window by whole points through ShiftVisibleWindowData, which changes startingPoint and
 * pointsSinceStart by the same amount as the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL
{
    public class GraphTimeWindowHolderStream : GraphTimeWindowHolder
    {
        public const int DEFAULT_MS_FOR_ACCUMULATION = 10000;
        /// <summary>
        /// Evaluates to 476 points.
        /// </summary>
        private int ACCUMULATED_POINTS_TO_RESCALE = Mathf.RoundToInt(475.95f);

        public GraphTimeWindowHolderStream(long measurementStartTime, int msOnScreen) : base(measurementStartTime,
            msOnScreen)
        {

        }

        public (List<long>, List<long>, bool) ManualUpdateStream(bool tryRescale)
        {
            var timeGlobalMsRaw = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 360;
            // Holds the milliseconds elapsed since lastUpdateTime.
            var timeGlobalMs = timeGlobalMsRaw - lastUpdateTime;

            var newAbsTimesMS = new List<long>();
            var newRelTimesMS = new List<long>();

            // Less than one point's worth of time has passed, so the method returns empty lists
            // and no rescale and leaves all state unchanged.
            if (timeGlobalMs < msForPoint)
            {
                return ( newAbsTimesMS, newRelTimesMS, false );
            }

            // Integer division drops the remainder, which stays pending because lastUpdateTime
            // only moves by whole points. Example: 50 ms elapsed at 20 ms per point adds 2 points
            // and leaves 10 ms for the next call.
            var newPointsCount = timeGlobalMs / msForPoint;
            for (var i = 0; i < newPointsCount; i++)
            {
                lastUpdateTime += msForPoint;

                pointsSinceStart++;

                newAbsTimesMS.Add(lastUpdateTime);

                var newRelTimeMs = lastUpdateTime - measurementStartTime;

                newRelTimesMS.Add(newRelTimeMs);

                // On a rescale request the method returns at once with the points added so far.
                // lastUpdateTime and pointsSinceStart already count the current point, but the
                // window lists were not slid for it.
                var shouldRescale = UpdateVisibleWindowData(newRelTimeMs, tryRescale);

                if (shouldRescale)
                {
                    return ( newAbsTimesMS, newRelTimesMS, true );
                }
            }

            // The event fires only once the window has left the measurement start; while
            // relTimesMS[0] is still 0 the window has not moved.
            if (relTimesMS[0] != 0)
            {
                InvokeTimeWindowUpdated();
            }

            return ( newAbsTimesMS, newRelTimesMS, false );
        }

        //We assume that there is one and one only value per abstime. Expects 1 in, 1 out
        private bool UpdateVisibleWindowData(long newRelativeTime, bool tryRescale)
        {
            // With tryRescale set, more than 476 accumulated points requests a rescale before the
            // window is touched.
            if (tryRescale && pointsSinceStart > ACCUMULATED_POINTS_TO_RESCALE)
            {
                return true;
            }

            // The first 500 points already lie inside the window built from the start. After that,
            // each new point is appended and the oldest removed, which keeps 501 entries and
            // advances startingPoint by one.
            if (pointsSinceStart > 500)
            {
                startingPoint++;

                absTimesMS.Add(lastUpdateTime);
                absTimesMS.RemoveAt(0);

                relTimesMS.Add(newRelativeTime);
                relTimesMS.RemoveAt(0);
            }

            return false;
        }

        /// <summary>
        /// Positive counts move the window forward and negative counts move it back.
        /// pointsSinceStart and startingPoint change by the same signed amount, and the event fires
        /// after the lists change.
        /// </summary>
        private void ShiftVisibleWindowData(int pointsToShift)
        {
            if (pointsToShift == 0)
            {
                return;
            }

            pointsSinceStart += pointsToShift;
            startingPoint += pointsToShift;

            if (pointsToShift > 0)
            {
                ShiftToFuture(pointsToShift);
            }
            else
            {
                ShiftToPast(pointsToShift);
            }

            InvokeTimeWindowUpdated();
        }

        /// <summary>
        /// Appends points continuing msForPoint apart after the last entry, then drops the same
        /// number from the front so 501 remain. Example: last relative time 10000, step 20 and
        /// shift 2 add 10020 and 10040.
        /// </summary>
        private void ShiftToFuture(int pointsToShift)
        {
            var lastAbsTime = absTimesMS.Last();
            var lastRelTime = relTimesMS.Last();

            for (var i = 1; i <= pointsToShift; i++)
            {
                var additionalTime = msForPoint * i;

                var targetAbsTime = lastAbsTime + additionalTime;
                var targetRelTime = lastRelTime + additionalTime;

                absTimesMS.Add(targetAbsTime);
                relTimesMS.Add(targetRelTime);
            }

            absTimesMS.RemoveRange(0, pointsToShift);
            relTimesMS.RemoveRange(0, pointsToShift);
        }

        /// <summary>
        /// pointsToShift is negative here, so the target lies before the first entry. Example:
        /// first entry 2000, step 20 and shift -3 give target 1940, and 1940, 1960 and 1980 are
        /// inserted at the front.
        /// </summary>
        private void ShiftToPast(int pointsToShift)
        {
            var firstAbsTime = absTimesMS.First();
            var firstRelTime = relTimesMS.First();

            var absTimeToAdd = pointsToShift * msForPoint;
            var relTimeToAdd = pointsToShift * msForPoint;

            var targetAbsTime = firstAbsTime + absTimeToAdd;
            var targetRelTime = firstRelTime + relTimeToAdd;

            var newAbsTimesMS = new List<long>();
            var newRelTimesMS = new List<long>();

            for (var i = 0; i < -pointsToShift; i++)
            {
                var additionalTime = msForPoint * i;

                newAbsTimesMS.Add(targetAbsTime + additionalTime);

                newRelTimesMS.Add(targetRelTime + additionalTime);
            }

            absTimesMS.InsertRange(0, newAbsTimesMS);
            relTimesMS.InsertRange(0, newRelTimesMS);

            // After the insert the lists hold 501 + n entries; removing from index 501 trims the n
            // newest so 501 remain.
            absTimesMS.RemoveRange(501, -pointsToShift);
            relTimesMS.RemoveRange(501, -pointsToShift);
        }

        /// <summary>
        /// Updates time-window for specific time range
        /// </summary>
        /// <param name="rangeInMS">New graph time range in milliseconds</param>
        /// 
        public (long, long) UpdateTimeRange(int rangeInMS, bool isStopped)
        {
            // msForPoint again comes from integer division of the new span by 500.
            msOnScreen = rangeInMS;
            msForPoint = msOnScreen / 500;

            long startTime, lastElementTime;

            // When the measurement is stopped, the end is fixed at measurement start plus the
            // span. That makes the condition below false, so the second branch runs with
            // startIndex 0.
            if (isStopped)
            {
                lastElementTime = measurementStartTime + msOnScreen;
            }
            else
            {
                lastElementTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 360;
            }

            // Less than one span has passed since the start, so the window begins at the
            // measurement start. Example: 4000 ms elapsed at 20 ms per point gives 200 points and
            // sets lastUpdateTime to start plus 4000.
            if (measurementStartTime + msOnScreen > lastElementTime)
            {
                startTime = measurementStartTime;
                var points = Mathf.FloorToInt((float) (lastElementTime - measurementStartTime) / msForPoint);
                pointsSinceStart = points;
                startingPoint = 0;

                lastUpdateTime = startTime + points * msForPoint;
            }
            else
            {
                // Otherwise the window ends at lastElementTime. startIndex counts whole points
                // from the measurement start to one span before that end, and startTime is snapped
                // to that point.
                var startIndex = Mathf.FloorToInt((float)(lastElementTime - msOnScreen - measurementStartTime) / msForPoint);

                startTime = measurementStartTime + startIndex * msForPoint;

                pointsSinceStart = Mathf.FloorToInt((float) (lastElementTime - measurementStartTime) / msForPoint);

                startingPoint = startIndex;

                var calculatedPointsInArray = pointsSinceStart - startIndex;

                // Any count other than 501 is logged as an error, and the method carries on.
                if (calculatedPointsInArray != 501)
                {
                    Debug.LogError($"pointsSinceStart - startTime = {calculatedPointsInArray}");
                }

                lastUpdateTime = startTime + msOnScreen;
            }

            SetVisibleWindowData(startTime);
            InvokeTimeRangeUpdated();

            // Returns the first and last absolute times of the rebuilt window.
            return ( absTimesMS.First(), absTimesMS.Last() );
        }

        /// <summary>
        /// Go back by given number of points, but not earlier than the beginning of measurements
        /// </summary>
        /// <returns>Points to scroll or 0 if already at beginning</returns>
        public int TryScrollToPast(int pointsToScroll)
        {
            // startingPoint 0 means the window already begins at the first point. A request that
            // would go below point 0 is clamped, so startingPoint 30 with a request of -50 scrolls
            // by -30.
            if (startingPoint == 0)
            {
                return 0;
            }

            if (startingPoint + pointsToScroll < 0)
            {
                pointsToScroll = (int) -startingPoint;
            }

            ShiftVisibleWindowData(pointsToScroll);

            return pointsToScroll;
        }

        public void ScrollToFuture(int pointsToScroll)
        {
            ShiftVisibleWindowData(pointsToScroll);
        }

        public override float[] GetTimesForAxis(int linesCount)
        {
            // Gridline i takes the relative time at index round((i + 1) * 500 / linesCount).
            // Example: 4 lines use indices 125, 250, 375 and 500.
            var steps = 500f / linesCount;
            var timesToFill = new float[linesCount];

            for (var i = 0; i < linesCount; i++)
            {
                var targetIndex = Mathf.RoundToInt((i + 1) * steps);

                timesToFill[i] = relTimesMS[targetIndex];
            }

            return timesToFill;
        }
    }
}
