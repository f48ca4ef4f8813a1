/*
 * Turns a set of time slices into one graph renderer's time and value lists, so the pair-based
 * holder API can be served from slices. Almost every getter forwards straight to the parent
 * renderer. The constructor stores the slices and extracts this renderer's entries. For packet
 * renderers, resampling rebuilds a full row of values by linear interpolation between the slice
 * point indexes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL
{
    public class WidgetValuesHolderBasedOnSlices : WidgetValuesHolderFromPairs
    {
        /// <summary>
        /// Other holders built from the same renderer hold this same reference, and CompareParents
        /// relies on that reference identity.
        /// </summary>
        private GraphRendererBase parentRenderer;
        private List<TimeSliceData> slices = new List<TimeSliceData>();

        public override long GetMeasurementStartTime()
        {
            return parentRenderer.MeasurementStartTime;
        }

        public override string GetCaptionAndUnits()
        {
            return parentRenderer.GetCaptionAndUnitsLabel();
        }

        public override string GetLabel()
        {
            return parentRenderer.Label;
        }

        public override string GetCaption()
        {
            return parentRenderer.Caption;
        }

        public override bool IsPacket => parentRenderer.IsPacket;

        public override Vector2 GetValueRange()
        {
            return parentRenderer.GetCurrentValueRangeOfRenderer();
        }

        public override bool IsSloped => parentRenderer.IsSloped;
        public override ChosenSensorData GetChosenSensorData()
        {
            return parentRenderer.GetChosenSensorData();
        }

        /// <summary>
        /// True only when the other holder is also slice-based and points to the very same renderer
        /// object; any other holder type gives false.
        /// </summary>
        public override bool CompareParents(WidgetValuesHolderFromPairs other)
        {
            if (other is WidgetValuesHolderBasedOnSlices otherSliceHolder)
            {
                return parentRenderer == otherSliceHolder.parentRenderer;
            }

            return false;
        }

        public WidgetValuesHolderBasedOnSlices(GraphRendererBase parent, List<TimeSliceData> slices)
        {
            parentRenderer = parent;
            // Must run after parentRenderer is set, because the extraction filters slice entries
            // by that renderer.
            InitCollections(slices);
        }

        private void InitCollections(List<TimeSliceData> slices)
        {
            this.slices = slices;
            times = new List<long>();
            values = new List<float?>();

            foreach (var slice in slices)
            {
                // If no entry belongs to this renderer, FirstOrDefault yields the default tuple,
                // whose Item1 is null, and the next check filters it out.
                var pair = slice.Values.FirstOrDefault(v => v.Item1 == parentRenderer);
                // Slices without this renderer or without a value are skipped, so times and values
                // keep the same length and slice order; Item3 supplies the time.
                if (pair.Item1 != null && pair.Item2.HasValue())
                {
                    times.Add(pair.Item3);
                    values.Add(pair.Item2.Value);
                }
            }
        }

        public override SensorTimedPacket GetPacketFromPairs()
        {
            if (!parentRenderer.IsPacket)
            {
                Debug.LogError("Tried to get packet from slices in stream mode!");
                return null;
            }

            // Returns the packet the renderer is currently displaying rather than building one
            // from the pairs.
            return (parentRenderer as PacketGraphRenderer).GetDisplayingPacket();
        }

        public override (List<long>, List<float?>) GetResampledPacketFromPairs()
        {
            if (!parentRenderer.IsPacket)
            {
                Debug.LogError("Tried to get packet from slices in stream mode!");
                return (null, null);
            }

            var outTimes = new List<long>();
            var outValue = new List<float?>();

            // Point indexes of only those slices that contain this renderer, sorted so the first
            // and last bound the interpolated range.
            var pointIndexes = slices
                .Where(s => s.Values.Any(v => v.Item1 == parentRenderer))
                .Select(s => s.PointIndex).ToList();
            pointIndexes.Sort();

            for (int i = 0; i < 501; i++)
            {
                outTimes.Add(parentRenderer.GetTimesToShow()[i]);
                // Indexes before the first or after the last slice point get null, so values exist
                // only between slices.
                if (i < pointIndexes[0] || i > pointIndexes[pointIndexes.Count - 1])
                {
                    outValue.Add(null);
                    continue;
                }

                if (pointIndexes.Contains(i))
                {
                    outValue.Add(parentRenderer.GetValuesToShow()[i]);
                    continue;
                }

                // Finds the neighbouring slice points that bracket i. Example: anchors 10 and 20
                // with shown values 2 and 6, and i = 15: diff 10, delta 4, stepsTaken 0.5, result
                // 2 + 4 × 0.5 = 4.
                var gapIndex = Enumerable.Range(0, pointIndexes.Count - 1).First(j => pointIndexes[j] < i && i < pointIndexes[j + 1]);
                var leftAnchor = pointIndexes[gapIndex];
                var rightAnchor = pointIndexes[gapIndex + 1];
                var diff = rightAnchor - leftAnchor;

                var delta = parentRenderer.GetValuesToShow()[rightAnchor] - parentRenderer.GetValuesToShow()[leftAnchor];
                // The float cast keeps the fraction from being truncated to 0 by integer division.
                var stepsTaken = (i - leftAnchor) / (float)diff;
                var newValue = parentRenderer.GetValuesToShow()[leftAnchor] + delta * stepsTaken;
                outValue.Add(newValue);
            }

            return new(outTimes, outValue);
        }
    }
}
