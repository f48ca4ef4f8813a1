/*
 * Keeps the timestamps of the rows a sensor table shows, as parallel lists of absolute times and
 * times relative to the measurement start, plus a scroll position. In live mode, ManualUpdate adds
 * points every msForPoint milliseconds from the clock, and scrolling shifts the times by whole
 * steps. Once InitOnPairsHolderAdded is called, the object switches for good to a merged list of
 * holder timestamps. It then reads the visible rows from that list and replaces the last-time
 * getter. startingPoint is the first visible point, and pointsSinceStart is the total, which caps
 * forward scrolling.
 */
using Assets.Scripts.CL.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Assets.Scripts.CL
{
    public class TableTimeWindowHolder
    {
        long measurementStartTime;
        public long MeasurementStartTime { get { return measurementStartTime; } }
        /// <summary>
        /// Time of the last generated point. OnMeasurementStarted sets it one step before the
        /// start, so with start 10000 and 500 ms the first point is exactly 10000.
        /// </summary>
        long lastUpdateTime;

        int msForPoint;
        public int MsForPoint { get { return msForPoint; } }

        int pointsSinceStart;
        int startingPoint;

        List<long> absTimesMS;

        List<long> relTimesMS;
        public List<long> RelTimesMS { get { return relTimesMS; } }
        public List<long> AbsTimesMS { get { return absTimesMS; } }

        /// <summary>
        /// First() and Last() throw on empty lists, so these need at least one row.
        /// </summary>
        public (long, long) AbsTimesEdges { get { return (absTimesMS.First(), absTimesMS.Last()); } }

        public (long, long) RelTimesEdges { get { return (relTimesMS.First(), relTimesMS.Last()); } } 

        ISensorTable sensorTable;
        /// <summary>
        /// Read from the table on each access, so MsOnScreen follows any change in row count.
        /// </summary>
        public int RowsOnScreen { get { return sensorTable.CountOfFillingRows; } }
        public int MsOnScreen { get { return RowsOnScreen * msForPoint; } }

        Func<long> lastTimeGetter;
        public long LastTime { get { return lastTimeGetter(); } }

        public TableTimeWindowHolder(int msForPoint, ISensorTable sensorTable)
        {
            this.msForPoint = msForPoint;
            this.sensorTable = sensorTable;

            absTimesMS = new List<long>();
            relTimesMS = new List<long>();
            lastTimeGetter = GetLastTime;
        }

        /// <summary>
        /// Example: start 10000, 4 points, 500 ms gives 12000.
        /// </summary>
        long GetLastTime() {
            return measurementStartTime + pointsSinceStart * msForPoint;
        }

        public void OnMeasurementStarted(long newMeasurementStartTime)
        {
            absTimesMS.Clear();

            relTimesMS.Clear();

            Debug.Log($"start: {newMeasurementStartTime}");
            measurementStartTime = newMeasurementStartTime;
            lastUpdateTime = newMeasurementStartTime - msForPoint;
            pointsSinceStart = 0;
            SetStartingPoint(0);
        }

        /// <summary>
        /// Points covered by the loaded range: start 0, max 10000, 500 ms gives 20. With fewer
        /// already counted, the window is rebuilt from measurementStartTime, not from startTime.
        /// pointsSinceStart is raised to at least 20 and at least RowsOnScreen, and startingPoint
        /// stays as it is.
        /// </summary>
        public void InitOnLoadedMeasurementAdded(long startTime, long maxTime)
        {
            var localPointsSinceStart = (int)((maxTime - startTime) / MsForPoint);
            if (localPointsSinceStart - pointsSinceStart <= 0)
                return;

            absTimesMS.Clear();
            relTimesMS.Clear();

            for(int i = 0; i < RowsOnScreen; ++i)
            {
                var localTimeDiff = i * msForPoint;
                var absTime = measurementStartTime + localTimeDiff;
                
                absTimesMS.Add(absTime);
                relTimesMS.Add(localTimeDiff);
            }

            if(pointsSinceStart < localPointsSinceStart)
                pointsSinceStart = localPointsSinceStart;

            if(pointsSinceStart < RowsOnScreen)
                pointsSinceStart = RowsOnScreen;
        }

        /// <summary>
        /// Runs a fixed 360 ms behind the clock. Example: lastUpdateTime 10000, now 11860, 500 ms
        /// gives delta 1500, so points 10500, 11000 and 11500 are added. The oldest row is dropped
        /// once the list exceeds RowsOnScreen, and startingPoint follows the newest rows. Returns
        /// (false, null) when less than one step has passed.
        /// </summary>
        public (bool, List<long>) ManualUpdate()
        {
            var timeNow = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            var deltaTime = timeNow - 360 - lastUpdateTime;
            if (deltaTime < msForPoint)
                return (false, null);

            var count = deltaTime / msForPoint;

            var newPointsTimes = new List<long>();
            for (var i = 0; i < count; ++i)
            {
                ++pointsSinceStart;
                SetStartingPoint(Math.Max(0, pointsSinceStart - RowsOnScreen));

                var pointTime = lastUpdateTime + msForPoint;
                newPointsTimes.Add(pointTime);
                lastUpdateTime = pointTime;

                absTimesMS.Add(pointTime);
                relTimesMS.Add(pointTime - measurementStartTime);

                if (absTimesMS.Count > RowsOnScreen)
                {
                    absTimesMS.RemoveAt(0);
                    relTimesMS.RemoveAt(0);
                }
            }

            return (true, newPointsTimes);
        }

        /// <summary>
        /// Affects only later points and shifts. Times already stored are not recomputed.
        /// </summary>
        public void UpdateMsForPoint(int newUpdatePeriod)
        {
            msForPoint = newUpdatePeriod;
        }

        /// <summary>
        /// Returns the rows actually moved, limited by startingPoint. Example: startingPoint 3 and
        /// offset 5 move 3 and stop at 0.
        /// </summary>
        public int TryScrollToPast(int offset)
        {
            var realOffset = 0;

            if (startingPoint - offset < 0)
            {
                realOffset = startingPoint;
                SetStartingPoint(0);
            }
            else
            {
                SetStartingPoint(startingPoint - offset);
                realOffset = offset;
            }

            if(realOffset != 0)
                ShiftDisplayedTimes(-realOffset);

            return realOffset;
        }

        /// <summary>
        /// The last allowed start is pointsSinceStart - RowsOnScreen. Example: 20 points, 8 rows,
        /// start 10, offset 5 gives 15 &gt; 12, so only 2 rows move. Max keeps the move at zero
        /// when there are fewer points than rows.
        /// </summary>
        public int TryScrollToFuture(int offset)
        {
            var realOffset = 0;

            if (startingPoint + offset > pointsSinceStart - RowsOnScreen)
            {
                realOffset = Math.Max(0, pointsSinceStart - RowsOnScreen - startingPoint);
                SetStartingPoint(startingPoint + realOffset);
            }
            else
            {
                SetStartingPoint(startingPoint + offset);
                realOffset = offset;
            }

            if(realOffset != 0)
                ShiftDisplayedTimes(realOffset);
            
            return realOffset;
        }

        void SetStartingPoint(int newStartPoint)
        {
            startingPoint = newStartPoint;
        }

        /// <summary>
        /// Live mode shifts every row by offset steps. Pairs mode rereads rows from startingPoint
        /// and needs sliceTimesTotal to reach startingPoint + RowsOnScreen.
        /// </summary>
        void ShiftDisplayedTimes(int offset)
        {
            var realOffset = offset * msForPoint;

            if(fromPairsModeEnabled == false)
            {
                for (var i = 0; i < absTimesMS.Count; i++)
                {
                    absTimesMS[i] += realOffset;
                    relTimesMS[i] += realOffset;
                }
            } else
            {
                absTimesMS.Clear();
                relTimesMS.Clear();
                for (var i = startingPoint; i < startingPoint + RowsOnScreen; i++)
                {
                    absTimesMS.Add(sliceTimesTotal[i]);
                    relTimesMS.Add(sliceTimesTotal[i] - measurementStartTime);
                }
            }

        }

        bool fromPairsModeEnabled = false;
        List<WidgetValuesHolderFromPairs> pairsHolders;
        List<long> sliceTimesTotal;

        void InitSliceHoldersMode()
        {
            pairsHolders = new List<WidgetValuesHolderFromPairs>();
            sliceTimesTotal = new List<long>();
            lastTimeGetter = GetLastTimeFromSliceHolders;
            fromPairsModeEnabled = true;
        }

        /// <summary>
        /// Returns 0 before any holder times exist.
        /// </summary>
        long GetLastTimeFromSliceHolders()
        {
            if (sliceTimesTotal.Count <= 0)
                return 0;

            return sliceTimesTotal[sliceTimesTotal.Count - 1];
        }

        /// <summary>
        /// Merges the holder's times into the total, takes the measurement start from the newest
        /// holder and resets the view to the earliest rows. With 5 times and 8 rows, three rows are
        /// filled with -1.
        /// </summary>
        public void InitOnPairsHolderAdded(WidgetValuesHolderFromPairs holder)
        {
            if(fromPairsModeEnabled == false)
            {
                InitSliceHoldersMode();
            }


            pairsHolders.Add(holder);

            if (pairsHolders.Count == 1)
            {
                sliceTimesTotal.AddRange(holder.Times);
            } else
            {
                sliceTimesTotal = MergeUniqueSortedLists(sliceTimesTotal, holder.Times);
            }

            measurementStartTime = holder.GetMeasurementStartTime();

            var count = Mathf.Min(sliceTimesTotal.Count, RowsOnScreen);

            absTimesMS.Clear();
            relTimesMS.Clear();
            for (var i = 0; i < count; ++i)
            {
                absTimesMS.Add(sliceTimesTotal[i]);
                relTimesMS.Add(sliceTimesTotal[i] - measurementStartTime);
            }

            if(count < RowsOnScreen)
            {
                for(var i = 0; i < RowsOnScreen - count; ++i)
                {
                    absTimesMS.Add(-1);
                    relTimesMS.Add(-1);
                }
            }

            startingPoint = 0;
            pointsSinceStart = sliceTimesTotal.Count;
        }

        /// <summary>
        /// Both inputs must be ascending. A value present in both lists is emitted once, so [1,3,5]
        /// and [3,4] give [1,3,4,5]. Repeats within one list are kept.
        /// </summary>
        static List<long> MergeUniqueSortedLists(List<long> list1, List<long> list2)
        {
            List<long> mergedList = new List<long>();
            int index1 = 0, index2 = 0;

            while (index1 < list1.Count && index2 < list2.Count)
            {
                if (list1[index1] < list2[index2])
                {
                    mergedList.Add(list1[index1]);
                    index1++;
                }
                else if (list1[index1] > list2[index2])
                {
                    mergedList.Add(list2[index2]);
                    index2++;
                }
                else
                {
                    mergedList.Add(list1[index1]);
                    index1++;
                    index2++;
                }
            }

            // Добавление оставшихся элементов
            while (index1 < list1.Count)
            {
                mergedList.Add(list1[index1]);
                index1++;
            }

            while (index2 < list2.Count)
            {
                mergedList.Add(list2[index2]);
                index2++;
            }

            return mergedList;
        }

    }
}
