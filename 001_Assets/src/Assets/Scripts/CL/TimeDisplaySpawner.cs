/*
 * Base for tools that spawn time displays. It queries the sensor functionality for the value
 * slices at a Y ratio and feeds them to the hover display as the pointer moves. On request it
 * creates fixed displays that use the tool zone for placement and dragging.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class TimeDisplaySpawner : GraphTool
    {
        [SerializeField]
        protected TimeDisplay timeDisplayPrefab;

        [SerializeField]
        private TimeDisplay defaultTimeDisplay;

        protected override bool ForXAxis => false;

        /// <summary>
        /// A fixed display is created only when at least one slice exists at yMaskRatio; otherwise
        /// the method returns false with a null display.
        /// </summary>
        protected (bool CanBeCreated, TimeDisplay Display) TryCreateFixedTimeDisplay(float xMaskRatio, float yMaskRatio)
        {
            List<ValueSliceData> listOfValues = graphComponents.GetSensorFunctionality().GetTimesByYRatio(yMaskRatio);

            if(listOfValues.Count > 0)
            {
                TimeDisplay timeDisplay = CreateFixedTimeDisplay(listOfValues, xMaskRatio, yMaskRatio);
                return new(true, timeDisplay);
            }

            return new(false, null);
        }

        private TimeDisplay CreateFixedTimeDisplay(List<ValueSliceData> data, float xMaskRatio, float yMaskRatio)
        {
            // The close callback is the virtual TryRemoveFixedDisplay, so a derived override runs
            // when close is clicked. Positions are set before activation, and data is filled in
            // last.
            TimeDisplay timeDisplay = Instantiate(timeDisplayPrefab, parentForToolIndicators);

            timeDisplay.InitDisplay(TryRemoveFixedDisplay, xMaskRatio, yMaskRatio, allowedResizingRect, toolZone.GetXRatio, toolZone.SetTimeDisplayContentHolderOffsetsWhileDragging);

            toolZone.SetTimeDisplayOffsets(timeDisplay.GetRectTransform(), yMaskRatio);
            toolZone.SetTimeDisplayContentHolderOffsetsWhileShowing(timeDisplay.GetContentHolderRectTransform(), xMaskRatio);

            timeDisplay.gameObject.SetActive(true);

            timeDisplay.UpdateDataValues(data);

            return timeDisplay;
        }

        protected virtual void TryRemoveFixedDisplay(TimeDisplay display)
        {
            Destroy(display.gameObject);
        }

        protected void UpdateDisplays(List<TimeDisplay> timeDisplays)
        {
            foreach (var display in timeDisplays)
            {
                UpdateDisplay(display);
            }
        }

        /// <summary>
        /// Queries the slices again at the display's stored YMaskRatio, so a fixed display shows
        /// current data without moving.
        /// </summary>
        private void UpdateDisplay(TimeDisplay display)
        {
            List<ValueSliceData> listOfValues = graphComponents.GetSensorFunctionality().GetTimesByYRatio(display.YMaskRatio);

            display.UpdateDataValues(listOfValues);
        }

        protected override void FindAndShowValuesOnMove(float xMaskRatio, float yMaskRatio)
        {
            List<ValueSliceData> listOfValues = graphComponents.GetSensorFunctionality().GetTimesByYRatio(yMaskRatio);

            defaultTimeDisplay.UpdateDataValues(listOfValues);
        }
    }
}
