/*
 * Marks a band between two value levels on the graphs and lists, per renderer, where its on-screen
 * points fall inside it. Init sorts the two borders, fixes the minimum resize size and then calls
 * UpdateData. UpdateData's CollectData takes each renderer's on-screen times and values and the
 * borders the renderer returns for this band. It then scans for runs of consecutive in-range
 * points and converts their indices to seconds. Stream mode uses the points' own timestamps;
 * otherwise a fixed 500-step screen scale is used. Each renderer becomes one
 * ValueAreaInfoSectionData row shown by a ValueAreaInfoSectionGUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.GraphRendering;
using CL.UI.Resizers;
using CL.UI.UIMechanics;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL {
    
    public class ValueArea : FlexibleSizeDataView<ValueAreaInfoSectionData, ValueAreaInfoSectionGUI> {
        [SerializeField] private RectTransform rectTransform;
        [FormerlySerializedAs("parentRectTransform")]
        [SerializeField] private RectTransform contentHolderRectTransform;
        [SerializeField] private ResizersHolder resizersHolder;
        [SerializeField] private GameObject maximizeButton;
        private bool isStream;
        public float UpperBorder { get; private set; }
        public float LowerBorder { get; private set; }
        /// <summary>
        /// The no-op default lets Remove run harmlessly before Init sets a real callback.
        /// </summary>
        private Action<ValueArea> removeAction = delegate(ValueArea a) { return; };

        public RectTransform GetRectTransform() {
            return rectTransform;
        }
        
        public void Init(float firstBorder, float secondBorder, IEnumerable<GraphRendererBase> renderers, Action<ValueArea> removeAction,
            RectTransform allowedRectTransform, bool isStream) {
            // The base Init runs first, then the data list is emptied before the first UpdateData
            // fills it.
            Init();
            dataElements = new List<ValueAreaInfoSectionData>();
            this.removeAction = removeAction;
            this.isStream = isStream;
            InitResizersHolder(allowedRectTransform);

            // Equal borders produce a zero-height band with both borders set to the same value.
            if (firstBorder < secondBorder) {
                LowerBorder = firstBorder;
                UpperBorder = secondBorder;
            } else {
                LowerBorder = secondBorder;
                UpperBorder = firstBorder;
            }
            
            UpdateData(renderers);
        }

        private void InitResizersHolder(RectTransform allowingResizingRect) {
            float minWidth = contentHolderRectTransform.rect.width;
            float minHeight = contentHolderRectTransform.rect.height;
            
            // The third argument hands the resizers a callback that re-fits the name and border
            // texts of every row.
            resizersHolder.Init(allowingResizingRect,
                () => new Vector2(minWidth, minHeight),
                UpdateTextFillingsAtViewElements);
        }
        
        private void UpdateTextFillingsAtViewElements() {
            foreach (var element in ViewElements) {
                element.UpdateTextOffsets();
            }
        }

        public void ShowPanel() {
            maximizeButton.SetActive(false);
            contentHolderRectTransform.gameObject.SetActive(true);
        }

        public void HidePanel() {
            maximizeButton.SetActive(true);
            contentHolderRectTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rebuilds every row from the given renderers; ValueAreaTool calls this again on each tool
        /// update.
        /// </summary>
        public void UpdateData(IEnumerable<GraphRendererBase> renderers) {
            var newData = CollectData(renderers, isStream);
            DataElements = newData;
        }

        private List<ValueAreaInfoSectionData> CollectData(IEnumerable<GraphRendererBase> renderers, bool isStream) {
            List<ValueAreaInfoSectionData> data = new List<ValueAreaInfoSectionData>();
            foreach (var renderer in renderers) {
                var valueRange = renderer.GetPointsOnScreen();
                // The stored band is whatever GetValueBorders returns for the area's borders, and
                // that pair is what the row displays.
                var valueArea = new ValueAreaRendererData(renderer.GetValueBorders(LowerBorder, UpperBorder), valueRange, renderer.MeasurementStartTime);
                var ranges = GetRangesInsideArea(valueArea, renderer.MsOnScreen, isStream);
                // The total is the sum of the run lengths, so zero-length runs add nothing.
                float totalTime = ranges.Sum(range => range.Length);
                
                var infoData = new ValueAreaInfoSectionData(GraphDataDisplay.RendererToLabel(renderer), GraphDataDisplay.RendererToCaption(renderer), renderer.ConnectedColor,
                    valueArea.LowerBorder, valueArea.UpperBorder, totalTime, ranges);
                data.Add(infoData);
            }

            return data;
        }

        /// <summary>
        /// Scans for runs of consecutive in-range points. A run starts at its first in-range index
        /// and closes at the first out-of-range index after it. For example, in-range flags [F, T,
        /// T, F, T] give the run (1, 3), then the trailing run (4, 4) with length 0.
        /// </summary>
        private List<(float LowerTimeBorder, float UpperTimeBorder, float Length)> GetRangesInsideArea(ValueAreaRendererData data, long abscissaRangeMS, bool isStream) {
            var result = new List<(float LowerTimeBorder, float UpperTimeBorder, float Length)>();

            void AddRange(int startIndex, int endIndex) {
                if (isStream) {
                    float startTimeS = data.GetSessionSecondsByTimeIndex(startIndex);
                    float endTimeS = data.GetSessionSecondsByTimeIndex(endIndex);
                    result.Add((startTimeS, endTimeS, endTimeS - startTimeS));
                } else {
                    // Non-stream times count from the first on-screen point. For example, 10000 ms
                    // on screen gives 20 ms per point, so indices 5 to 10 map to 0.1 s to 0.2 s, a
                    // length of 0.1.
                    float msPerPoint = abscissaRangeMS / 500f;
                    float startTimeMS = msPerPoint * startIndex;
                    float endTimeMS = msPerPoint * endIndex;
                    float startTimeS = startTimeMS * 0.001f;
                    float endTimeS = endTimeMS * 0.001f;
                    result.Add((startTimeS, endTimeS, endTimeS - startTimeS));
                }
            }
            
            // With no points on screen the renderer gets an empty range list and a total of zero.
            if (data.Values.IsEmpty) {
                return result;
            }
            
            int startIndex = -1;
            // Index 0 is checked before the loop so that the loop can start at 1.
            if (data.InRange(0)) {
                startIndex = 0;
            }

            for (int i = 1; i < data.Values.Count; i++) {
                if (data.InRange(i)) {
                    if (startIndex == -1) {
                        startIndex = i;
                    }
                } else {
                    if (startIndex > -1) {
                        AddRange(startIndex, i);
                        startIndex = -1;
                    }
                }
            }

            // A run still open at the end closes at the last index, so a single in-range last
            // point yields a zero-length range.
            if (startIndex > -1) {
                AddRange(startIndex, data.Values.Count - 1);
            }

            return result;
        }

        public void Remove() {
            removeAction.Invoke(this);
        }
    }

    public class ValueAreaInfoSectionData {
        public string SensorName;
        public string Caption;
        public Color RendererColor;
        public float LowerValueBorder;
        public float UpperValueBorder;
        public float TimeInAreaTotal;
        /// <summary>
        /// The tuples from GetRangesInsideArea convert by position: the lower time border becomes
        /// TimeFrom, the upper becomes TimeTo, and Length becomes Total.
        /// </summary>
        public List<(float TimeFrom, float TimeTo, float Total)> TimeRangesInArea;

        public ValueAreaInfoSectionData(string sensorName, string caption, Color rendererColor, float lowerValueBorder,
            float upperValueBorder, float totalTimeInArea, List<(float TimeFrom, float TimeTo, float Total)> timeRangesInArea) {
            SensorName = sensorName;
            Caption = caption;
            RendererColor = rendererColor;
            LowerValueBorder = lowerValueBorder;
            UpperValueBorder = upperValueBorder;
            TimeInAreaTotal = totalTimeInArea;
            TimeRangesInArea = timeRangesInArea;
        }
    }

    public class ValueAreaInfoSectionGUI: DataHolderGUI<ValueAreaInfoSectionData> {
        [SerializeField] private CardToolTipHolder labelToolTip;
        [SerializeField]private UnityEngine.UI.Image toolTipGraphColor;
        [SerializeField]private TMPro.TMP_Text nameText;
        [SerializeField]private TMPro.TMP_Text timeBordersText;
        [SerializeField]private RectTransform nameRect;
        [SerializeField]private RectTransform timeBordersRect;
        [SerializeField]private TMPro.TMP_Text rangesText;
        [SerializeField]private RectTransform rectTransform;
        private const float MIN_WIDTH_FOR_NAME_TEXT = 100;

        private void Start() {
            // Turns off text resizing in the tooltip handler once the component starts.
            labelToolTip.SetResizeTextStateToHandler(false);
        }

        public override void SetData(ValueAreaInfoSectionData newData) {
            base.SetData(newData);

            if (newData != null) {
                UpdateGUI();
                UpdateTextOffsets();
                ShowModel(true);
            } else {
                ShowModel(false);
            }
        }

        private void UpdateGUI() {
            string lowerBorderString = FloatShortener.GetShortStringFromFloat(data.LowerValueBorder, 3);
            string upperBorderString = FloatShortener.GetShortStringFromFloat(data.UpperValueBorder, 3);
            string valueDelta = FloatShortener.GetShortStringFromFloat(data.UpperValueBorder - data.LowerValueBorder, 3);
            string totalTime = FloatShortener.GetShortStringFromFloat(data.TimeInAreaTotal, 3);

            nameText.text = data.Caption + ": ";
            // The borders text shows the lower and upper values, their difference in parentheses,
            // and the summed in-band time in seconds.
            timeBordersText.text = lowerBorderString + " - " + upperBorderString + " (" + valueDelta + ") [Σ t = " + totalTime + "s]";

            string cardName = data.SensorName + ", " + data.Caption;
            labelToolTip.SetCardNameToToolTip(cardName);
            toolTipGraphColor.color = data.RendererColor;

            string rangesString = "";
            foreach (var range in data.TimeRangesInArea) {
                string tFromString = FloatShortener.GetShortStringFromFloat(range.TimeFrom, 3);
                string tToString = FloatShortener.GetShortStringFromFloat(range.TimeTo, 3);
                string tTotalString = FloatShortener.GetShortStringFromFloat(range.Total, 3);
                rangesString += "[" + tFromString + " - " + tToString + "], " + tTotalString + "s | ";
            }

            // Each range appends " | ", so the last three characters are cut off; with no ranges
            // the text stays empty.
            if (!string.IsNullOrEmpty(rangesString)) {
                rangesString = rangesString.Substring(0, rangesString.Length - 3);
            }
            
            rangesText.text = rangesString;
        }

        /// <summary>
        /// Splits the row width between the name and border texts through PrioritizingEllipsis,
        /// with 100 as the minimum width passed for the name text.
        /// </summary>
        public void UpdateTextOffsets() {
            PrioritizingEllipsis.UpdateTextOffsets(rectTransform, timeBordersText,
                nameText, timeBordersRect, nameRect, MIN_WIDTH_FOR_NAME_TEXT);
        }
    }
}
