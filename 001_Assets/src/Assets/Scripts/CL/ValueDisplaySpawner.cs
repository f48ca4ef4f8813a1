/*
 * Shared base for tools that place value displays along the time axis. Pointer movement drives the
 * one default hover display through FindAndShowValuesOnMove, while TryCreateFixedValueDisplay
 * spawns a pinned copy of the prefab for a click. Both read the slice at the pointer's x ratio
 * from the sensor functionality. A pinned display is repositioned later by its stored relative
 * time and point index.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class ValueDisplaySpawner : GraphTool
    {
        [SerializeField] protected ValueDisplay valueDisplayPrefab;
        [SerializeField] private ValueDisplay defaultValueDisplay;
        
        protected override bool ForXAxis => true;

        protected (bool, ValueDisplay) TryCreateFixedValueDisplay(float xMaskRatio, float yMaskRatio)
        {
            TimeSliceData data = graphComponents.GetSensorFunctionality().GetValuesByXRatio(xMaskRatio).Item1;
            // No values at this x ratio means nothing is spawned and the caller gets (false,
            // null).
            if (data.Values.Length > 0)
            {
                ValueDisplay display = CreateFixedValueDisplay(data, xMaskRatio, yMaskRatio);
                return (true, display);
            }

            return (false, null);
        }

        private ValueDisplay CreateFixedValueDisplay(TimeSliceData data, float xMaskRatio, float yMaskRatio)
        {
            ValueDisplay display = Instantiate(valueDisplayPrefab, parentForToolIndicators);
            // Passing the virtual TryRemoveFixedDisplay as the close action lets a subclass
            // override decide what a close click also clears.
            display.InitDisplay(TryRemoveFixedDisplay, allowedResizingRect, xMaskRatio, toolZone.GetYRatio,
                toolZone.SetValueDisplayContentHolderOffsetsWhileDragging);
            toolZone.SetValueDisplayContentHolderOffsetsOnShowing(display.GetContentHolderRectTransform(), yMaskRatio);
            display.gameObject.SetActive(true);

            display.UpdateDataValues(data);
            return display;
        }

        protected virtual void TryRemoveFixedDisplay(ValueDisplay display)
        {
            // The base only destroys the GameObject; the subclasses shown clear their own state
            // before calling it.
            UnityEngine.Object.Destroy(display.gameObject);
        }
        
        protected void UpdateDisplayPositions(List<ValueDisplay> valueDisplays)
        {
            foreach (ValueDisplay display in valueDisplays)
            {
                UpdateDisplayPosition(display);
                display.UpdateColors();
            }
        }

        protected void UpdateDisplayPosition(ValueDisplay display)
        {
            (bool isFound, float offset) = graphComponents.GetSensorFunctionality().TryFindRelTimeOnGraph(display.Data.RelativeTime, display.Data.PointIndex);
            // A time that is not found on the current graph hides the display instead of removing
            // it, so it can reappear on a later update.
            if (isFound)
            {
                toolZone.SetValueDisplayOffsets(display.GetRectTransform(), offset);
                display.UpdateDisplayPosition(toolZone.GetRectTransform());
                display.gameObject.SetActive(true);
            }
            else
            {
                display.gameObject.SetActive(false);
            }
        }

        protected override void FindAndShowValuesOnMove(float xMaskRatio, float yMaskRatio)
        {
            (TimeSliceData data, SpecialPointSearchResult searchResult) = graphComponents.GetSensorFunctionality().GetValuesByXRatio(xMaskRatio);
            if (data.Values.Length > 0)
            {
                if (searchResult.Found)
                {
                    defaultValueDisplay.SetSpecialPointColor();
                    // Clamping is reported to the tool zone only when the search moved the point
                    // index, not on every move over the same point.
                    if (searchResult.IndexChanged)
                    {
                        toolZone.OnClampedToPoint(searchResult.NewPointIndex);
                    }
                }
                else
                {
                    defaultValueDisplay.SetNormalColor();
                }

                defaultValueDisplay.UpdateDataValues(data);
                defaultValueDisplay.UpdateDisplayPosition(toolZone.GetRectTransform());
                
                toolZone.SetValueDisplayContentHolderOffsetsOnShowing(
                    defaultValueDisplay.GetContentHolderRectTransform(), 
                    yMaskRatio);
            }
            else
            {
                // When the x ratio has no values, only the hover display is hidden; pinned
                // displays are untouched.
                defaultValueDisplay.Hide();
            }
        }
    }
}
