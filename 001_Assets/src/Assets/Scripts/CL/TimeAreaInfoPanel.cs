/*
 * Info panel for one time area. TimeArea.Init calls its Init with the relative time, the midpoint
 * point index, a removal callback and the rectangle the panel may be resized within. It shows the
 * area's start, end and duration, and receives its rows through UpdateData. It can be collapsed to
 * a maximize button and is clamped horizontally inside the tool zone.
 */
using System;
using System.Collections.Generic;
using CL.UI.Resizers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL {
    public class TimeAreaInfoPanel : FlexibleSizeDataView<TimeAreaInfoData, TimeAreaInfoGUI> {
        public long RelativeTime { get; private set; }
        public int PointIndex { get; private set; }
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private RectTransform rectHolderTransform;
        [SerializeField] private GameObject maximizeButton;
        [SerializeField] private TMPro.TMP_Text timeRange;
        [SerializeField] private TMPro.TMP_Text timeRangeDelta;
        [SerializeField] private ResizersHolder resizersHolder;
        /// <summary>
        /// The no-op default lets RemoveArea run harmlessly before Init sets a real callback.
        /// </summary>
        private Action destroyAction = delegate { return; };

        public void Init(long relTime, int pointIndex, Action destroyAction, RectTransform allowedResizingRect) {
            // The base view's Init runs before the panel's own state and resizers are set up.
            Init();
            RelativeTime = relTime;
            PointIndex = pointIndex;
            this.destroyAction = destroyAction;
            InitResizersHolder(allowedResizingRect);
        }
        
        private void InitResizersHolder(RectTransform allowingResizingRect) {
            // The minimum size is captured once from the panel's size at Init. The lambda returns
            // these fixed numbers, so resizing cannot shrink the panel below its initial size.
            float minWidth = rectTransform.rect.width;
            float minHeight = rectTransform.rect.height;
            
            resizersHolder.Init(allowingResizingRect,
                () => new Vector2(minWidth, minHeight));
        }

        public RectTransform GetRectTransform() {
            return rectTransform;
        }

        public void SetTimes(float start, float end) {
            string startString = FloatShortener.GetShortStringFromFloat(start, 3);
            string endString = FloatShortener.GetShortStringFromFloat(end, 3);
            // The delta is end minus start; TimeArea passes the earlier slice as start, so it is
            // not negative there.
            string deltaString = FloatShortener.GetShortStringFromFloat(end - start, 3);
            // The range text is the start and end joined by a dash with "s" appended, and the
            // delta follows in parentheses.
            timeRange.text = startString + "-" + endString + "s";
            timeRangeDelta.text = " (" + deltaString + "s)";
        }
        
        public void UpdateData(List<TimeAreaInfoData> dataToSet) {
            DataElements = dataToSet;
        }

        public void RemoveArea() {
            destroyAction.Invoke();
        }

        public void ShowPanel() {
            maximizeButton.gameObject.SetActive(false);
            rectHolderTransform.gameObject.SetActive(true);
        }

        public void HidePanel() {
            maximizeButton.gameObject.SetActive(true);
            rectHolderTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only one edge is corrected per call. For example, with zone width 800 and panel width
        /// 200, an x of 700 moves to 600, and a negative x moves to 0.
        /// </summary>
        public void UpdatePosition(RectTransform toolZoneRect) {
            if (rectTransform.anchoredPosition.x < 0) {
                rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            } else if (rectTransform.anchoredPosition.x + rectTransform.rect.width > toolZoneRect.rect.width) {
                rectTransform.anchoredPosition = new Vector2(toolZoneRect.rect.width - rectTransform.rect.width, rectTransform.anchoredPosition.y);
            }
        }
    }
}
