/*
 * Base class for stream renderers, the non-packet kind. It makes every subclass supply
 * ManualUpdateLiveByTime, runs UpdateTimeRange again on enable once a window holder exists, and
 * offers helpers that set the scroll offset and fill the shown lists with the newest points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CL.GraphRendering.VisualGraphTools;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public abstract class StreamGraphRenderer : GraphRendererReal
    {
        public override bool IsPacket
        {
            get { return false; }
        }

        public abstract void ManualUpdateLiveByTime(List<long> absTimes, List<long> relTimes);
        
        protected override void OnEnable()
        {
            base.OnEnable();

            // If no window holder has been set yet, there is no range to rebuild, so the update is
            // skipped.
            if (graphTimeWindowHolder != null)
            {
                UpdateTimeRange();
            }
        }

        /// <summary>
        /// The offset is the number of points beyond POINTS_ON_SCREEN_FIXED, or 0; with a fixed
        /// count of 500, 700 points give 200 and 300 points give 0.
        /// </summary>
        protected void SetScrollOffsetWhenStartingFromZeroTime(int pointsCount)
        {
            if (pointsCount > POINTS_ON_SCREEN_FIXED)
            {
                savedMeasurementData.SetOffset(pointsCount - POINTS_ON_SCREEN_FIXED);
                return;
            }

            savedMeasurementData.SetOffset(0);
        }

        /// <summary>
        /// Empties both shown lists, then refills each one separately: beyond valuesOnScreenCount
        /// items it keeps only the newest valuesToStoreForScrolling, otherwise it keeps all; for
        /// example, 1,000 values with 500 on screen and a store of 800 keep the last 800. The
        /// scroll offset then goes back to 0.
        /// </summary>
        protected void ResetStructureForValuesToShow(List<float?> originValues, List<long> originalTimes)
        {
            valuesToShow.Clear();
            timesToShow.Clear();
            if (originValues.Count() > valuesOnScreenCount)
            {
                int startPointsCount = Math.Min(valuesToStoreForScrolling, originValues.Count);
                AddValueRangeToShow(originValues.Skip(originValues.Count - startPointsCount));
            }
            else
            {
                AddValueRangeToShow(originValues);
            }

            if (originalTimes.Count() > valuesOnScreenCount)
            {
                int startPointsCount = Math.Min(valuesToStoreForScrolling, originalTimes.Count);
                AddTimeRangeToShow(originalTimes.Skip(originalTimes.Count - startPointsCount));
            }
            else
            {
                AddTimeRangeToShow(originalTimes);
            }

            savedMeasurementData.SetOffset(0);
        }
    }
}
