/*
 * Resamples ascending readings onto a grid of measurementStartTime + k·msForPoint up to
 * lastRequestedTime. Each grid time takes the reading that falls exactly on it. Otherwise it takes
 * the latest earlier reading when that is no more than sensorRequestPeriod + 360 ms old, and null
 * when it is older. One index into the readings moves only forward, shared across all grid times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{

    public static class TableValueDiscretizer
    {
        public static (List<long>, List<float?>) DiscretizeLoadedValues(List<long> times, List<float> values, long firstRequestedTime, long lastRequestedTime, long measurementStartTime, long msForPoint, long sensorRequestPeriod)
        {
            var discretizedTimes = new List<long>();
            var discretedValues = new List<float?>();

            if (times.Count == 0)
                return (discretizedTimes, discretedValues);

            var sensorRequestThreshold = sensorRequestPeriod + 360;

            // First grid time at or after the first reading: start 1000, step 500, reading 1700
            // gives 2000.
            var currentTime = GetFirstDiscretizedTime(measurementStartTime, msForPoint, times[0]);
            int i = 0;
            for (; currentTime <= lastRequestedTime; currentTime += msForPoint)
            {
                // Skips readings earlier than the grid time. When readings run out, i equals
                // times.Count and the check after this loop handles the grid time.
                while (i < times.Count)
                {
                    if (times[i] == currentTime)
                    {
                        discretizedTimes.Add(times[i]);
                        discretedValues.Add(values[i]);
                        break;
                    }

                    if (times[i] < currentTime)
                    {
                        ++i;
                        continue;
                    }

                    if(i == 0)
                    {
                        throw new Exception("Mistaken discretization logic");
                    }
                    
                    // Example: period 1000 gives threshold 1360. Grid time 2000 with a previous
                    // reading at 1000 reuses that value.
                    var previousRealTime = times[i - 1];
                    if (currentTime - previousRealTime <= sensorRequestThreshold)
                    {
                        discretizedTimes.Add(currentTime);
                        discretedValues.Add(values[i - 1]);
                        break;
                    }

                    discretizedTimes.Add(currentTime);
                    discretedValues.Add(null);
                    break;
                }

                // Covers grid times after the last reading. With readings ending at 3000 and
                // threshold 1360, 4000 reuses the last value and 5000 gets null.
                if(discretizedTimes.Count == 0 || discretizedTimes.Last() != currentTime)
                {
                    if(times[i - 1] < currentTime)
                    {
                        if (currentTime - times[i - 1] <= sensorRequestThreshold)
                        {
                            discretizedTimes.Add(currentTime);
                            discretedValues.Add(values[i - 1]);
                        }
                        else
                        {
                            discretizedTimes.Add(currentTime);
                            discretedValues.Add(null);
                        }
                    } else
                    {
                        Debug.LogError("mistaken discretization logic");
                    }
                }
            }

            return (discretizedTimes, discretedValues);
        }

        /// <summary>
        /// Throws when the first reading precedes the start. msForPoint must be positive for the
        /// stepping loop to end.
        /// </summary>
        static long GetFirstDiscretizedTime(long measurementStartTime, long msForPoint, long firstRealtime)
        {
            if (firstRealtime == measurementStartTime)
                return measurementStartTime;

            if (firstRealtime < measurementStartTime)
            {
                throw new Exception("Mistaken discretization logic");
            }

            var currentOffset = measurementStartTime;

            while (currentOffset < firstRealtime)
                currentOffset += msForPoint;

            return currentOffset;
        }
    }
}
