/*
 * Turns a renderer's plotted series into its running integral using the trapezoid rule. The
 * results are cached, and as the visible window moves, only the newly visible points are
 * integrated, forward or backward. Visible points are assumed to be a fixed msForPoint
 * milliseconds apart rather than using their real time gaps. When the parent shows at least 501
 * non-packet points, Init saves the values and then loads earlier stored values asynchronously.
 * Until OnInitialDataReceived turns those values into a starting offset, Transform returns the
 * cache unchanged. In packet mode, the cache is rebuilt from zero on every call.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class TransformationToIntegral : ITransformation
    {
        /// <summary>
        /// Zero because the output has one point for every parent point, starting at the first.
        /// </summary>
        public int OffsetFromStart => 0;

        private bool initialized;

        /// <summary>
        /// Set true in the constructor, so Transform returns the empty cache until Init clears this
        /// flag or the historical load finishes.
        /// </summary>
        private bool awaitingHistoricalValues;
        private List<long> cachedTimes;
        private List<float?> cachedValues;
        /// <summary>
        /// Seconds per point; for example, 20 ms becomes 0.02 s.
        /// </summary>
        private float sForPoint;
        private GraphRendererReal parentRenderer;

        public TransformationToIntegral(float msForPoint)
        {
            sForPoint = msForPoint * 0.001f;
            awaitingHistoricalValues = true;
            Reset();
        }

        /// <summary>
        /// New lists are assigned rather than cleared, so lists handed out earlier by Transform
        /// keep their contents. awaitingHistoricalValues is left as it is.
        /// </summary>
        public void Reset()
        {
            initialized = false;
            cachedTimes = new List<long>();
            cachedValues = new List<float?>();
        }

        public void Init(GraphRendererReal parentRenderer)
        {
            this.parentRenderer = parentRenderer;
            var parentPoints = parentRenderer.GetPointsOnScreen(0);
            // Below the threshold or in packet mode, integration simply starts from zero at the
            // first visible point.
            if (parentPoints.times.Count < 501 || parentRenderer.IsPacket)
            {
                awaitingHistoricalValues = false;
                return;
            }

            awaitingHistoricalValues = true;
            Debug.Log("Need historical data for transformation init");
            var sessionID = parentRenderer.GetSessionID();
            var measurement = parentRenderer.GetMeasurementIdentifier();
            // The request is built only inside the save callback. It uses the points captured when
            // Init ran, with a bound one past the last time visible then.
            parentRenderer.ForceSaveValues(() =>
            {
                DataRepository.LoadValuesRequestInfo requestInfo = new DataRepository.LoadValuesRequestInfo(true, parentPoints.times[^1] + 1,
                    measurement, parentRenderer.IsForReport);

                DataRepository.Instance.GetValuesForMeasurementWithConditionAsync(sessionID, requestInfo, OnInitialDataReceived, -1);
            });
        }

        /// <summary>
        /// Integrates the loaded samples up to the parent's first visible time, then seeds the
        /// cache with that sum. If nothing arrives, or the data ends before that time, the flag is
        /// cleared with the cache still uninitialized, and the next Transform integrates from zero.
        /// </summary>
        private void OnInitialDataReceived(List<long> times, List<float> values, List<long> uniqueTimes, long firstRequestedTime, long lastRequestedTime)
        {
            Debug.Log($"got {times.Count} times, first requested: {firstRequestedTime}, last requested: {lastRequestedTime}");
            if (times.Count == 0)
            {
                Debug.LogError("Got no times for transformation");
                awaitingHistoricalValues = false;
                return;
            }
            var parentPoints = parentRenderer.GetPointsOnScreen(0);
            // Despite its name, this holds the first visible parent time, which is where the
            // historical sum stops.
            var maxTimeForParent = parentPoints.times[0];
            if (times[^1] < maxTimeForParent)
            {
                Debug.LogError("Can't sync current and previous values");
                awaitingHistoricalValues = false;
                return;
            }

            List<long> updatedTimes;
            List<float> updatedValues;

            // Duplicate timestamps are collapsed into one averaged point each before integrating.
            if (times.Count != uniqueTimes.Count)
            {
                (updatedTimes, updatedValues) = GetAveragesFromPairs(times, values, uniqueTimes);
            }
            else
            {
                updatedTimes = times;
                updatedValues = values;
            }


            float initialValue = 0f;
            // Unlike the cached path, this uses the real gaps between loaded points. For example,
            // times 1000 and 1500 with values 2 and 4 add (2+4)*0.5*0.5 = 1.5.
            for (int i = 1; i < updatedTimes.Count; i++)
            {
                // An interval ending exactly at the first visible time is still included.
                if (updatedTimes[i] > maxTimeForParent)
                    break;

                float intervalSec = (updatedTimes[i] - updatedTimes[i - 1]) * 0.001f;
                float trapezoidArea = (updatedValues[i - 1] + updatedValues[i]) * 0.5f * intervalSec;
                initialValue += trapezoidArea;
            }

            PerformInitialCalculation(parentPoints.times, parentPoints.values, initialValue);
            awaitingHistoricalValues = false;
        }

        /// <summary>
        /// Expects equal times to sit next to each other and times to be non-empty. For example,
        /// times [10,10,20] with values [1,3,5] give ([10,20], [2,5]): the pair at 10 averages
        /// (1+3)/2 and 20 stays 5.
        /// </summary>
        private (List<long> updatedTimes, List<float> updatedValues) GetAveragesFromPairs(List<long> times, List<float> values, List<long> uniqueTimes)
        {
            float sum = 0f;
            int count = 0;
            List<long> updatedTimes = new List<long>();
            List<float> updatedValues = new List<float>();
            for (int i = 0; i < times.Count - 1; i++)
            {
                if (times[i] != times[i + 1])
                {
                    updatedTimes.Add(times[i]);
                    if (count == 0)
                    {
                        updatedValues.Add(values[i]);
                    }
                    else
                    {
                        sum += values[i];
                        count++;
                        updatedValues.Add(sum / count);
                    }
                    sum = 0f;
                    count = 0;
                }
                else
                {
                    sum += values[i];
                    count++;
                }
            }

            updatedTimes.Add(times[^1]);
            if (count == 0)
            {
                updatedValues.Add(values[^1]);
            }
            else
            {
                sum += values[^1];
                count++;
                updatedValues.Add(sum / count);
            }

            return (updatedTimes, updatedValues);
        }

        /// <summary>
        /// Always returns the cached list instances themselves, so callers see them change on later
        /// calls. Nothing is computed while historical data is awaited, on an empty window, or on a
        /// first call with fewer than two values.
        /// </summary>
        public (List<long>, List<float?>) Transform(ListSpan<long> parentTimes, ListSpan<float?> parentValues, int offsetFromStart, bool isPacket)
        {
            if (offsetFromStart != 0)
            {
                Debug.LogError("offsetFromStart is somehow not 0!");
            }
            if (parentTimes.Count == 0 || (!initialized && parentValues.Count < 2) || awaitingHistoricalValues)
            {
                return (cachedTimes, cachedValues);
            }

            // Packet data never extends the cache: it is discarded, and the whole window is
            // integrated again from zero.
            if (isPacket)
            {
                Reset();
            }
            
            if (!initialized)
            {
                PerformInitialCalculation(parentTimes, parentValues);
                return (cachedTimes, cachedValues);
            }
            
            // The window moved forward, so new points are appended and leading ones trimmed.
            if (parentTimes[^1] > cachedTimes[^1])
            {
                CalculateNewerValues(parentTimes, parentValues);
                return (cachedTimes, cachedValues);
            }
            
            // The window moved back, so earlier points are prepended by subtraction and trailing
            // ones trimmed.
            if (parentTimes[0] < cachedTimes[0])
            {
                CalculateOlderValues(parentTimes, parentValues);
                
                return (cachedTimes, cachedValues);
            }
            
            if (parentTimes[0] == cachedTimes[0] && parentTimes[^1] == cachedTimes[^1])
            {
                return (cachedTimes, cachedValues);
            }

            // Any other case, such as a window lying strictly inside the cache, leaves the cache
            // as it was.
            Debug.LogError("UNDEFINED CONDITION! PLEASE FIX ALGORITHM!");
            return (cachedTimes, cachedValues);
        }
        

        /// <summary>
        /// Expects cachedValues to be empty. Each value adds the average of two neighbours times
        /// sForPoint to the previous one. For example, with sForPoint 0.1, values 2 and 4 give 0
        /// then 0.3. Once a null appears, every later cumulative value is null, because float?
        /// arithmetic propagates null.
        /// </summary>
        private void PerformInitialCalculation(ListSpan<long> parentTimes, ListSpan<float?> parentValues, float initialValue = 0f)
        {
            cachedTimes = parentTimes.ToList();
            cachedValues.Add(initialValue);
            for (int i = 1; i < parentValues.Count; i++)
            {
                float? newValue = cachedValues[i - 1] + ((parentValues[i] + parentValues[i - 1]) * 0.5f * sForPoint);
                cachedValues.Add(newValue);
            }

            initialized = true;
        }

        private void CalculateNewerValues(ListSpan<long> parentTimes, ListSpan<float?> parentValues)
        {
            if (parentTimes[^1] < cachedTimes[^1])
            {
                throw new Exception("CalculateNewerValues: parentTimes[^1] < cachedTimes[^1]");
            }
            // The last cached time must appear in the new window so the running sum can continue
            // from it; otherwise this throws.
            int prevIndex = parentTimes.IndexOf(cachedTimes[^1]);
            if (prevIndex == -1)
            {
                throw new Exception("CalculateNewerValues failed to merge with calculated values");
            }
            // Tracks the index of the last cached value as new ones are appended.
            int valuesCount = cachedValues.Count - 1;
            for (int i = prevIndex + 1; i < parentTimes.Count; i++)
            {
                cachedTimes.Add(parentTimes[i]);
                float? newValue = cachedValues[valuesCount] + ((parentValues[i] + parentValues[i - 1]) * 0.5f * sForPoint);
                valuesCount++;
                cachedValues.Add(newValue);
            }
            
            // Dropping the leading points keeps the cache aligned with the window, and the
            // remaining values keep their accumulated offset.
            while (cachedTimes[0] < parentTimes[0])
            {
                cachedTimes.RemoveAt(0);
                cachedValues.RemoveAt(0);
            }
        }

        /// <summary>
        /// Walks backward from the first cached time, subtracting each trapezoid. For example, a
        /// first cached value of 5 with neighbours 2 and 4 and sForPoint 0.1 gives 5 - 0.3 = 4.7
        /// for the earlier point.
        /// </summary>
        private void CalculateOlderValues(ListSpan<long> parentTimes, ListSpan<float?> parentValues)
        {
            if (parentTimes[^1] > cachedTimes[^1])
            {
                throw new Exception("CalculateNewerValues: parentTimes[^1] > cachedTimes[^1]");
            }

            int prevIndex = parentTimes.IndexOf(cachedTimes[0]);
            if (prevIndex == -1)
            {
                throw new Exception("CalculateNewerValues failed to merge with calculated values");
            }
            for (int i = prevIndex - 1; i >= 0; i--)
            {
                cachedTimes.Insert(0, parentTimes[i]);
                float? newValue = cachedValues[0] - ((parentValues[i] + parentValues[i + 1]) * 0.5f * sForPoint);
                cachedValues.Insert(0, newValue);
            }

            // Trims cached points later than the window's end so both lists match the parent's
            // range.
            while (cachedTimes[^1] > parentTimes[^1])
            {
                int lastIndex = cachedTimes.Count - 1;
                cachedTimes.RemoveAt(lastIndex);
                cachedValues.RemoveAt(lastIndex);
            }
        }
    }
}
