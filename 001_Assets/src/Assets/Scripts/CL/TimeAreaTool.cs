/*
 * Graph tool that marks time intervals with two clicks. The first click inside the zone pins a
 * value display as the first border. The second click builds a TimeArea from that border's slice
 * to the new slice, then removes the border display. isFirstBorderSet and firstBorder hold the
 * pending state between the clicks, and UpdateTool repositions the pending border, every area and
 * its info panel, then refreshes area data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class TimeAreaTool : ValueDisplaySpawner
    {
        [SerializeField] private TimeArea areaPrefab;

        private List<TimeArea> areas = new List<TimeArea>();

        /// <summary>
        /// True only while a first border display exists and waits for the second click; cleared in
        /// TryRemoveFixedDisplay.
        /// </summary>
        private bool isFirstBorderSet = false;
        private ValueDisplay firstBorder;

        public override void DisableTool()
        {
            base.DisableTool();
            if (isFirstBorderSet)
            {
                DestroyFirstBorder();
            }
        }

        public override void ResetPositions()
        {
        }

        private void DestroyFirstBorder()
        {
            TryRemoveFixedDisplay(firstBorder);
        }

        protected override void OnClickedWithinZone(float xMaskRatio, float yMaskRatio)
        {
            if (isFirstBorderSet)
            {
                TrySetSecondBorder(xMaskRatio);
            }
            else
            {
                TrySetFirstBorder(xMaskRatio, yMaskRatio);
            }
        }

        private void TrySetFirstBorder(float xMaskRatio, float yMaskRatio)
        {
            (bool foundValue, ValueDisplay display) = TryCreateFixedValueDisplay(xMaskRatio, yMaskRatio);
            if (foundValue)
            {
                isFirstBorderSet = true;
                firstBorder = display;
                UpdateTool();
            }
        }

        private void TrySetSecondBorder(float xMaskRatio)
        {
            TimeSliceData data = graphComponents.GetSensorFunctionality().GetValuesByXRatio(xMaskRatio).Item1;
            // A click where the graph has no values is ignored, and the first border stays
            // pending.
            if (data.Values.Length > 0)
            {
                TimeArea newArea = Instantiate(areaPrefab, parentForToolIndicators);
                // The focus is the midpoint of the two relative times, so 1000 and 3000 give 2000.
                // It is passed to FindClosestTimeRelative on the renderer of the first border's
                // first value.
                double timeInSecFocus = (data.RelativeTime + firstBorder.Data.RelativeTime) / 2.0;
                newArea.Init(
                    firstBorder.Data,
                    data,
                    firstBorder.Data.Values[0].Item1.FindClosestTimeRelative(timeInSecFocus),
                    () => RemoveArea(newArea),
                    allowedResizingRect,
                    isStream);
                areas.Add(newArea);
                // Destroying the border after the area is built also clears isFirstBorderSet
                // through the overridden TryRemoveFixedDisplay.
                DestroyFirstBorder();
                UpdateTool();
            }
        }

        private void RemoveArea(TimeArea area)
        {
            areas.Remove(area);
            area.Destroy();
        }

        protected override void TryRemoveFixedDisplay(ValueDisplay display)
        {
            // Also reached when the pending border's close button is clicked, because the spawner
            // registers this method as the display's close action. The tool then waits for a first
            // click again.
            isFirstBorderSet = false;
            base.TryRemoveFixedDisplay(display);
        }

        public override void UpdateTool()
        {
            if (isFirstBorderSet)
            {
                UpdateDisplayPosition(firstBorder);
            }

            UpdateAreaPositions();
            UpdateAreasData();
        }

        private void UpdateAreasData()
        {
            foreach (TimeArea area in areas)
            {
                area.UpdateData(isStream);
            }
        }

        public override void DestroyAllDisplays()
        {
            foreach (TimeArea area in areas)
            {
                area.Destroy();
            }

            areas.Clear();
            if (isFirstBorderSet)
            {
                DestroyFirstBorder();
            }
        }

        private void UpdateAreaPositions()
        {
            // In stream mode each edge is looked up on the visible graph and may be missing.
            // Otherwise the offset comes straight from the point index, so index 250 gives 250 /
            // 500 = 0.5.
            foreach (TimeArea area in areas)
            {
                (bool isFoundLeft, float leftOffset) = isStream
                    ? graphComponents.GetSensorFunctionality().TryFindRelTimeOnGraph(area.LeftTimeSlice.RelativeTime, area.LeftTimeSlice.PointIndex)
                    : (true, area.LeftTimeSlice.PointIndex / 500f);
                (bool isFoundRight, float rightOffset) = isStream
                    ? graphComponents.GetSensorFunctionality().TryFindRelTimeOnGraph(area.RightTimeSlice.RelativeTime, area.RightTimeSlice.PointIndex)
                    : (true, area.RightTimeSlice.PointIndex / 500f);
                // The info panel is placed on its own, before and regardless of whether the area
                // itself stays visible.
                UpdateInfoPanelPosition(area.GetInfoPanel());
             
                if (isFoundLeft && isFoundRight)
                {
                    toolZone.SetTimeAreaOffsets(area.GetRectTransform(), leftOffset, rightOffset);
                    area.UpdatePositions(toolZone.GetRectTransform());
                    area.gameObject.SetActive(true);
                }
                else
                {
                    // With one edge missing, the area is stretched to the far edge of the zone:
                    // offset 1 on the right, or 0 on the left when only the right edge is found.
                    // With neither edge found, the area is hidden.
                    if (isFoundLeft)
                    {
                        toolZone.SetTimeAreaOffsets(area.GetRectTransform(), leftOffset, 1);
                        area.UpdatePositions(toolZone.GetRectTransform());
                        area.gameObject.SetActive(true);
                        continue;
                    }

                    if (isFoundRight)
                    {
                        toolZone.SetTimeAreaOffsets(area.GetRectTransform(), 0, rightOffset);
                        area.UpdatePositions(toolZone.GetRectTransform());
                        area.gameObject.SetActive(true);
                        continue;
                    }
                    
                    area.gameObject.SetActive(false);
                }
            }
        }

        private void UpdateInfoPanelPosition(TimeAreaInfoPanel panel)
        {
            (bool isFoundLeft, float leftOffset) = isStream 
                ? graphComponents.GetSensorFunctionality().TryFindRelTimeOnGraph(panel.RelativeTime, panel.PointIndex)
                : (true, panel.PointIndex / 500f);
            
            // The panel follows the time and point index stored in the panel itself, not the
            // area's edges, and is hidden when that time is not on the graph.
            if (isFoundLeft)
            {
                RectTransform rt = panel.GetRectTransform();
                toolZone.SetInfoPanelOffsets(rt, leftOffset, panel.GetRectTransform().sizeDelta.x * 0.5f);
                panel.gameObject.SetActive(true);
            }
            else
            {
                panel.gameObject.SetActive(false);
            }
        }

        public override int GetSpawnedToolsCount()
        {
            int count = areas.Count;
            // A pending first border counts as a spawned tool alongside the finished areas.
            if (isFirstBorderSet)
            {
                count++;
            }

            return count;
        }
    }
}
