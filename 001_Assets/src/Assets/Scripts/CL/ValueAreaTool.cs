/*
 * Creates value areas in two clicks. The first click places a fixed display as a provisional
 * border. The second click builds a ValueArea from that display's YMaskRatio and the clicked y,
 * sizes it in the tool zone, and removes the provisional border. isFirstBorderSet tracks the
 * pending click; the TryRemoveFixedDisplay override clears it whenever a fixed display is removed.
 * ValueAreaRendererData carries one renderer's band and on-screen points for ValueArea's range
 * scan.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;

namespace Assets.Scripts.CL {
    public class ValueAreaTool : TimeDisplaySpawner {
        [SerializeField] private ValueArea areaPrefab;
        private List<ValueArea> areas = new List<ValueArea>();
        private bool isFirstBorderSet;
        private TimeDisplay firstBorder;

        public override void DisableTool() {
            base.DisableTool();
            if (isFirstBorderSet) {
                DestroyFirstBorder();
            }
        }

        /// <summary>
        /// Areas are positioned once at creation, so a position reset does nothing here.
        /// </summary>
        public override void ResetPositions() { }

        private void DestroyFirstBorder() {
            TryRemoveFixedDisplay(firstBorder);
        }

        /// <summary>
        /// The x ratio only matters for the first click; the second border is a value level and
        /// uses y alone.
        /// </summary>
        protected override void OnClickedWithinZone(float xMaskRatio, float yMaskRatio) {
            if (isFirstBorderSet) {
                TrySetSecondBorder(yMaskRatio);
            } else {
                TrySetFirstBorder(xMaskRatio, yMaskRatio);
            }
        }
        
        private void TrySetFirstBorder(float xMaskRatio, float yMaskRatio) {
            var current = TryCreateFixedTimeDisplay(xMaskRatio, yMaskRatio);
            // If the display cannot be created, the tool stays waiting for a first border.
            if (current.CanBeCreated) {
                isFirstBorderSet = true;
                firstBorder = current.Display;
            }
        }
        
        private void TrySetSecondBorder(float yMaskRatio) {
            var newArea = Instantiate(areaPrefab, parentForToolIndicators);
            // The area orders the two y ratios itself, so clicking above or below the first border
            // both work.
            newArea.Init(firstBorder.YMaskRatio, yMaskRatio, graphComponents.GetSensorFunctionality().GetAllRenderers(), RemoveArea,
                allowedResizingRect, isStream);
            toolZone.SetValueAreaOffsets(newArea.GetRectTransform(), newArea.LowerBorder, newArea.UpperBorder);
            areas.Add(newArea);
            // Removing the provisional border also clears isFirstBorderSet through the override,
            // so the next click starts a new area.
            DestroyFirstBorder();
        }
        
        private void RemoveArea(ValueArea area) {
            areas.Remove(area);
            Destroy(area.gameObject);
        }
        
        /// <summary>
        /// The flag is cleared before the base removal, whichever display is being removed.
        /// </summary>
        protected override void TryRemoveFixedDisplay(TimeDisplay display) {
            isFirstBorderSet = false;
            base.TryRemoveFixedDisplay(display);
        }

        public override void UpdateTool() {
            foreach (var area in areas) {
                area.UpdateData(graphComponents.GetSensorFunctionality().GetAllRenderers());
            }
        }

        public override void DestroyAllDisplays() {
            foreach (var area in areas) {
                // Unity's Destroy is deferred to the end of the frame; the list is cleared right
                // away so no later update touches these areas.
                Destroy(area.gameObject);
            }
            
            areas.Clear();
            
            if (isFirstBorderSet) {
                DestroyFirstBorder();
            }
        }

        public override int GetSpawnedToolsCount() {
            int total = areas.Count;
            // A pending first border counts as one spawned tool alongside the finished areas.
            if (isFirstBorderSet) {
                total++;
            }
            return total;
        }
    }
    
    /// <summary>
    /// Links a renderer to a fixed value and its time data; its getters read the label, caption and
    /// color straight from the renderer.
    /// </summary>
    public class ValueSliceData {
        public float FixedValue;
        public List<float> Times;
        public List<(float, float)> TimeRanges;
        public GraphRendererBase GraphRenderer;

        public ValueSliceData(GraphRendererBase graphRenderer, float fixedValue, List<float> times, List<(float, float)> timeRanges) {
            GraphRenderer = graphRenderer;
            FixedValue = fixedValue;
            Times = times;
            TimeRanges = timeRanges;
        }

        public string GetSensorString() {
            return GraphRenderer.Label;
        }

        public string GetSensorCaption() {
            return GraphRenderer.Caption;
        }

        public Color GetSensorRendererColor() {
            return GraphRenderer.ConnectedColor;
        }
    }

    public class ValueAreaRendererData {
        public float LowerBorder;
        public float UpperBorder;
        public ListSpan<float?> Values;
        public ListSpan<long> Times;
        public long SessionStartTime;

        /// <summary>
        /// Item1 of borders is taken as the lower border and Item2 as the upper. Item1 of
        /// pointsOnScreen supplies the times and Item2 the values.
        /// </summary>
        public ValueAreaRendererData((float Item1, float Item2) borders, (ListSpan<long>, ListSpan<float?>) pointsOnScreen, long sessionStartTime) {
            LowerBorder = borders.Item1;
            UpperBorder = borders.Item2;
            Values = pointsOnScreen.Item2;
            Times = pointsOnScreen.Item1;
            SessionStartTime = sessionStartTime;
        }

        /// <summary>
        /// Both borders are inclusive. A null value makes both lifted comparisons false, so that
        /// point counts as outside the band.
        /// </summary>
        public bool InRange(int valueIndex) {
            return Values[valueIndex] >= LowerBorder && Values[valueIndex] <= UpperBorder;
        }

        /// <summary>
        /// Converts the point's absolute timestamp into seconds relative to the measurement start
        /// passed in.
        /// </summary>
        public float GetSessionSecondsByTimeIndex(int index) {
            return GraphRendererBase.AbsTimeToSessionSeconds(Times[index], SessionStartTime);
        }
    }
}
