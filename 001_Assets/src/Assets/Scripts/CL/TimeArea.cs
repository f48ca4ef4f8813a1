/*
 * Builds the statistics panel for the stretch of graph between two time slices. Init puts the two
 * slices in time order, passes the rounded midpoint index and the callbacks to the info panel, and
 * shows the time range. It then fills the panel with one data row per renderer. For each renderer,
 * the values between the borders are fetched by slice timestamps in stream mode and by point
 * indices otherwise. Min, average, max, the two border values and a trapezoid integral are derived
 * from that range. Init must run before UpdateData or UpdatePositions, because both read the
 * slices and the panel state set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;

namespace Assets.Scripts.CL {
    
    public class TimeArea : MonoBehaviour {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private RectTransform maskRect;
        /// <summary>
        /// The same list instance is cleared and returned by every CollectData call, so its
        /// contents only reflect the latest refresh.
        /// </summary>
        private List<TimeAreaInfoData> dataToSet = new List<TimeAreaInfoData>();
        [SerializeField] private TimeAreaInfoPanel infoPanel;
        public TimeSliceData LeftTimeSlice { get; private set; }
        public TimeSliceData RightTimeSlice { get; private set; }

        public RectTransform GetRectTransform() {
            return rectTransform;
        }

        public TimeAreaInfoPanel GetInfoPanel() {
            return infoPanel;
        }
        
        public void Init(TimeSliceData firstSlice, TimeSliceData secondSlice, long relTime, Action destroyAction,
            RectTransform allowedResizingRect, bool isStream) {
            // The panel's index is the rounded midpoint of the two slice indices, e.g. indices 10
            // and 13 give 11.5, which rounds to 12.
            int pointIndex = Mathf.RoundToInt((firstSlice.PointIndex + secondSlice.PointIndex) / 2f);
            infoPanel.Init(relTime, pointIndex, destroyAction, allowedResizingRect);
            
            // Equal times fall to the else branch, which makes the second slice the left one.
            if (firstSlice.RelativeTime < secondSlice.RelativeTime) {
                LeftTimeSlice = firstSlice;
                RightTimeSlice = secondSlice;
            } else {
                LeftTimeSlice = secondSlice;
                RightTimeSlice = firstSlice;
            }
            
            FillTexts(isStream);
        }

        public void UpdatePositions(RectTransform toolZoneRect) {
            // The left gap is the center x minus half the width, and the right gap is the zone
            // width minus the center minus half the width. For example, zone width 1000, x 300 and
            // width 200 give 200 and 600. The mask's edges are then pushed outward by these gaps.
            float left = rectTransform.anchoredPosition.x - rectTransform.rect.width * 0.5f;
            float right = toolZoneRect.rect.width - rectTransform.anchoredPosition.x - rectTransform.rect.width * 0.5f;
            maskRect.offsetMin = new Vector2(-left, maskRect.offsetMin.y);
            maskRect.offsetMax = new Vector2(right, maskRect.offsetMax.y);
            
            infoPanel.UpdatePosition(toolZoneRect);
        }

        /// <summary>
        /// Rebuilds every row from the renderers' current values; it can be called again after the
        /// graph data changes.
        /// </summary>
        public void UpdateData(bool isStream) {
            infoPanel.UpdateData(CollectData(isStream));
        }

        private void FillTexts(bool isStream) {
            // The time texts are set once from the slices; UpdateData afterwards only refreshes
            // the per-renderer rows.
            infoPanel.SetTimes(LeftTimeSlice.TimeInSec, RightTimeSlice.TimeInSec);
            UpdateData(isStream);
        }

        private List<TimeAreaInfoData> CollectData(bool isStream) {
            dataToSet.Clear();

            // One row is produced per renderer in the left slice's Values, in that order.
            foreach ((GraphRendererBase renderer, List<float?> range) range in GetValueRange(isStream)) {
                var stats = GetStats(range.range);
                
                string rendererLabel = GraphDataDisplay.RendererToLabel(range.renderer);
                string rendererCaption = GraphDataDisplay.RendererToCaption(range.renderer);
                Color color = range.renderer.ConnectedColor;
                float leftBordeValue; 
                float rightBordeValue;
                if (isStream) {
                    // In stream mode both slices must hold a pair for this renderer, or First
                    // throws InvalidOperationException.
                    var leftPair = LeftTimeSlice.Values.First(pair => pair.renderer == range.renderer);
                    leftBordeValue = leftPair.Value.Value.Value;
                } else {
                    leftBordeValue = range.renderer.GetValueByPointIndex(LeftTimeSlice.PointIndex).value;
                }
                
                if (isStream) {
                    var rightPair = RightTimeSlice.Values.First(pair => pair.renderer == range.renderer);
                    rightBordeValue = rightPair.Value.Value.Value;
                } else {
                    rightBordeValue = range.renderer.GetValueByPointIndex(RightTimeSlice.PointIndex).value;
                }
                
                float? integral = GetIntegral(range.renderer, range.range);

                TimeAreaInfoData data = new TimeAreaInfoData(rendererLabel, rendererCaption, color,
                    leftBordeValue, rightBordeValue, stats.Min, stats.Average, stats.Max, integral);

                dataToSet.Add(data);
            }

            return dataToSet;
        }

        private List<(GraphRendererBase renderer, List<float?> range)> GetValueRange(bool isStream) {
            var valueBorders = new List<(GraphRendererBase renderer, List<float?> range)>();
            foreach (var rendererValue in LeftTimeSlice.Values) {
                List<float?> range;
                if (isStream) {
                    var rightRendererValue = RightTimeSlice.Values.First(sd => sd.renderer == rendererValue.renderer);
                    range = rendererValue.renderer.GetValueRange(rendererValue.time, rightRendererValue.time);
                } else {
                    range = rendererValue.renderer.GetValueRangeByIndexes(LeftTimeSlice.PointIndex, RightTimeSlice.PointIndex);
                }

                valueBorders.Add((rendererValue.renderer, range));
            }

            return valueBorders;
        }

        /// <summary>
        /// Null entries are skipped; an empty list or an all-null list yields three nulls. For
        /// example, [2, null, 4, 3] gives min 2, average 3 and max 4.
        /// </summary>
        private (float? Min, float? Average, float? Max) GetStats(List<float?> valueRange) {
            if (valueRange.Count < 1) {
                return (null, null, null);
            }
            
            float? min = null;
            float? max = null;
            int validValues = 0;
            float valueSum = 0;
            
            foreach (var value in valueRange) {
                if (value != null) {
                    if (min == null || min > value) {
                        min = value.Value;
                    }
                    
                    if (max == null || max < value) {
                        max = value.Value;
                    }

                    valueSum += value.Value;
                    validValues++;
                }
            }

            float? average = validValues > 0 ? valueSum / validValues : (float?)null;
            
            return (min, average, max);
        }

        /// <summary>
        /// Applies the trapezoid rule: each adjacent pair where both values are non-null adds its
        /// mean, and pairs containing a null add nothing. If fewer than two values exist or no such
        /// pair exists, the result is null. For example, [2, 4, null, 6] sums only (2+4)/2 = 3.
        /// </summary>
        private float? GetIntegral(GraphRendererBase renderer, List<float?> valueRange) {
            float valueSum = 0;
            bool isFound = false;

            for (int i = 1; i < valueRange.Count; i++) {
                var first = valueRange[i];
                var previous = valueRange[i - 1];
                
                if (first != null && previous != null) {
                    valueSum += (first.Value + previous.Value) * 0.5f;
                    isFound = true;
                }
            }

            if (!isFound) {
                return null;
            }

            // The visible span is treated as 500 point steps. For example, MsOnScreen 10000 gives
            // 20 ms, or 0.02 s, per step, so a sum of 3 becomes 0.06.
            float secondsPerPoint = renderer.MsOnScreen / 500f * 0.001f;

            return valueSum * secondsPerPoint;
        }
        
        /// <summary>
        /// Unity's Destroy takes effect at the end of the current frame, so both objects remain
        /// reachable until then.
        /// </summary>
        public void Destroy() {
            Destroy(infoPanel.gameObject);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// One renderer's row for the info panel; Min, Average, Max and Integral are null when the
    /// range held no usable values.
    /// </summary>
    public class TimeAreaInfoData {
        public string Label;
        public string Caption;
        public Color RendererColor;
        public float LeftBorder;
        public float RightBorder;
        public float? Min;
        public float? Average;
        public float? Max;
        public float? Integral;
        public TimeAreaInfoData(string label, string caption, Color rendererColor, float leftBorder, float rightBorder, float? min, float? average, float? max, float? integral) {
            Label = label;
            Caption = caption;
            RendererColor = rendererColor;
            LeftBorder = leftBorder;
            RightBorder = rightBorder;
            Min = min;
            Average = average;
            Max = max;
            Integral = integral;
        }
    }
}
