/*
 * Replaces each parent point with the mean of the non-null values in a trailing window of up to
 * windowSize+1 points. The first points are skipped according to the offset passed in. No state is
 * kept between calls, so Reset and Init do nothing.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class TransformationToSMA : ITransformation
    {
        /// <summary>
        /// Transform skips the first -offsetFromStart parent points; with windowSize 5 and this
        /// offset passed back in, output starts at parent index 5.
        /// </summary>
        public int OffsetFromStart => -windowSize;
        private int windowSize;
        
        public TransformationToSMA(int windowSize)
        {
            this.windowSize = windowSize;
        }
        
        public void Reset()
        {
        }

        public void Init(GraphRendererReal parentRenderer)
        {
        }

        public (List<long>, List<float?>) Transform(ListSpan<long> parentTimes, ListSpan<float?> parentValues, int offsetFromStart, bool isPacket)
        {
            List<long> times = new List<long>();
            List<float?> values = new List<float?>();
            // A positive offset only logs an error and returns empty lists.
            if (offsetFromStart <= 0)
            {
                for (int i = -offsetFromStart; i < parentTimes.Count; i++)
                {
                    times.Add(parentTimes[i]);
                    float? newValue = GetAverageForIndex(i, parentValues);
                    values.Add(newValue);
                }
            }
            else
            {
                Debug.LogError("NOT IMPLEMENTED");
            }
            
            return (times, values);
        }
        
        /// <summary>
        /// Averages from max(index-windowSize, 0) through index inclusive, skipping nulls and
        /// returning null when all of them are null. For example, windowSize 2 and values [1, null,
        /// 3] give (1+3)/2 = 2 at index 2.
        /// </summary>
        private float? GetAverageForIndex(int index, ListSpan<float?> parentValues)
        {
            float sum = 0f;
            int count = 0;
            for (int i = Mathf.Max(index - windowSize, 0); i <= index; i++)
            {
                float? t = parentValues[i];
                if (t != null)
                {
                    sum += t.Value;
                    count++;
                }
            }

            if (count == 0)
                return null;
            return sum / count;
        }
    }
}
