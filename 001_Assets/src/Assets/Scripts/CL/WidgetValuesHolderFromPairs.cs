/*
 * Abstract base for holders exposing parallel lists of absolute times and nullable values, with
 * lookups over them. Subclasses fill the lists and supply renderer or measurement details such as
 * the start time.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL.GraphRendering;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class WidgetValuesHolderFromPairs : WidgetValuesHolder
    {
        /// <summary>
        /// Parallel to values: index i of each list describes one entry, and the lookups assume
        /// times ascend.
        /// </summary>
        protected List<long> times;
        protected List<float?> values;

        public List<long> Times => times;
        public List<float?> Values => values;

        public abstract long GetMeasurementStartTime();
        public abstract string GetCaptionAndUnits();
        public abstract string GetLabel();
        public abstract string GetCaption();
        public abstract bool IsPacket { get; }
        public abstract Vector2 GetValueRange();

        public abstract bool IsSloped { get; }

        public abstract ChosenSensorData GetChosenSensorData();

        public abstract bool CompareParents(WidgetValuesHolderFromPairs other);

        public override void Launch()
        {
        }

        /// <summary>
        /// Null on empty input, a time after the last entry, or a time before the first entry.
        /// </summary>
        public float? TryGetValueByTime(long timeToFind)
        {
            if (times.Count == 0)
            {
                return null;
            }

            // Times after the last entry give null rather than repeating the last value.
            if (times.Last() < timeToFind)
            {
                return null;
            }

            // Index of the last time not after the target; e.g. times 100, 200, 300 and target 250
            // give index 1.
            var timeIndex = times.FindLastIndex(t => t <= timeToFind);
            if (timeIndex == -1)
            {
                return null;
            }

            return values[timeIndex];
        }

        public List<float?> GetValuesForExactTimes(List<long> timesOnTable)
        {
            var newValues = new List<float?>();
            foreach (var t in timesOnTable)
            {
                // Only exact matches count, and with duplicate times the first one is used.
                var timeIndex = times.IndexOf(t);
                if (timeIndex == -1)
                {
                    newValues.Add(null);
                }
                else
                {
                    newValues.Add(values[timeIndex]);
                }
            }

            return newValues;
        }

        public long GetMaxTimeTotalDiscretized(GraphTimeWindowHolder windowHolder)
        {
            var timeEndAbs = times[^1];
            var measurementStart = GetMeasurementStartTime();

            var timeEndRel = timeEndAbs - measurementStart;

            // Rounds the last time up to the next MsForPoint step counted from measurement start,
            // one full step further when already aligned. Example: start 1000, last 4350, step
            // 500: relative 3350, remainder 350, result 4500; a last time of 4000 also gives 4500.
            var delta = timeEndRel % windowHolder.MsForPoint;

            return timeEndAbs - delta + windowHolder.MsForPoint;
        }

        public abstract SensorTimedPacket GetPacketFromPairs();
        public abstract (List<long>, List<float?>) GetResampledPacketFromPairs();
    }
}
