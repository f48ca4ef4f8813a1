/*
 * Abstract Unity base for graph renderers: it holds a time series of millisecond timestamps and
 * nullable values, maps up to 501 of those samples to pixel positions inside the window bounds,
 * and hands the result to a MeshLine to draw. Derived classes supply data loading, line creation,
 * redraw triggers and the on-screen spans. The shared state (valueRange, scaleFactor,
 * premappedTimes, mappedValues, indexesOnScreen) is rebuilt in a fixed order: scale factor first,
 * then value mapping, then line update and draw. An optional dynamic value range runs inside value
 * mapping and can rescale before points are placed. The class also answers pointer queries: the
 * sample at a horizontal ratio, optionally snapped to a nearby special point, and the times where
 * the signal crosses a level given as a vertical ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering {
    [RequireComponent(typeof(RectTransform))]

    public abstract class GraphRendererBase : MonoBehaviour {
        /// <summary>
        /// Its rect width is cached in graphFieldWidth by SetGraphFieldWidth.
        /// </summary>
        [SerializeField]
        protected RectTransform rootElement;

        /// <summary>
        /// Starts equal to MIN_THICKNESS. It is multiplied by the canvas scale each time it is
        /// passed to the line.
        /// </summary>
        protected float thickness = 2f;
        protected MeshLine line;

        // Точки которые нужно будет показывать  - * 
        protected List<float?> valuesToShow;
        /// <summary>
        /// Absolute timestamps in milliseconds, parallel to valuesToShow by index.
        /// </summary>
        protected List<long> timesToShow;
        /// <summary>
        /// Pixel-space points built by MapValues, one per screen slot, and passed to the line as
        /// they are.
        /// </summary>
        protected List<NullableTimedValue> mappedValues;
        protected bool isSloped;
        /// <summary>
        /// Data index for each screen slot. It can be negative or past the end of the data when
        /// MapValues pads the window, so readers must range-check it.
        /// </summary>
        protected List<int> indexesOnScreen;
        // положения границ
        protected BoundPositions bounds;
        // Опорные числа
        protected Vector3 scaleFactor;
        /// <summary>
        /// x is the lowest and y the highest value shown on the vertical axis.
        /// </summary>
        protected Vector2 valueRange;

        protected GraphTimeWindowHolder graphTimeWindowHolder;

        protected float graphFieldWidth;
        /// <summary>
        /// Horizontal pixel position of each of the 501 screen slots, filled by PremapTimes from
        /// scaleFactor.x.
        /// </summary>
        private float[] premappedTimes = new float[POINTS_ON_SCREEN_FIXED];
        /// <summary>
        /// Divides the horizontal span in GetScaleFactor. With the default 501, the span is split
        /// into 500 gaps.
        /// </summary>
        protected int valuesOnScreenCount = POINTS_ON_SCREEN_FIXED;

        public event Action<Vector2> GraphRescaled = _ => { };
        /// <summary>
        /// Multicast hook run at the start of MapValues. Invoking a multicast Func returns the last
        /// handler's result, so once TryUpdateDynamicValueRange is added, its result replaces the
        /// default false.
        /// </summary>
        private Func<bool> BeforeValueMapping = () => false;
        protected const float MS_TO_SEC = 1e-3f;
        private const float TOLERANCE = 0.0001f;
        public Action OnValuesRedrawn = () => { };
        protected OrdinataRangeSetter ordinataRangeSetter;
        protected IRendererLegendUpdater rendererLegendUpdater;
        protected IRendererSynchronizer synchronizer;

        public const int POINTS_ON_SCREEN_FIXED = 501;

        public abstract ValueTypes Type { get; }

        public abstract int GetPointsToRightBorderForScrolling(int pointsRequested, long rightRelativeTime);

        public abstract float GetDeltaForDragScrolling(float draggedPixels);

        public abstract long GetSessionLength();

        public abstract long MeasurementStartTime { get; }

        public abstract string GetUnits();

        public List<long> GetTimesToShow() => timesToShow;
        public List<float?> GetValuesToShow() => valuesToShow;

        public bool IsSloped => isSloped;

        public bool DynamicValueRangeEnabled { get; private set; }

        public virtual bool IsAbleToBeScrolled() => true;

        private event Action<float> onRendererThicknessUpdated = _ => { };

        public string Label { get; protected set; }
        public string Caption { get; private set; }

        public bool IsEmpty => timesToShow.Count == 0;

        public int MsOnScreen => graphTimeWindowHolder.MsOnScreen;
        public int MsForPoint => graphTimeWindowHolder.MsForPoint;

        public abstract bool IsPacket { get; }

        private const float MIN_THICKNESS = 2f;
        private const float MAX_THICKNESS = 5f;

        public abstract string GetCaptionAndUnitsLabel();

        protected abstract void ResetValuesToShow(bool afterSwitch);

        public abstract bool CompareData(GraphRendererBase anotherRenderer);

        /// <summary>
        /// SetInitialReferences has to run first, because this method reaches bounds through
        /// GetScaleFactor and dereferences ordinataRangeSetter. The lists are created before
        /// PrepareInitialValues because mapping reads valuesToShow.
        /// </summary>
        protected void InitBaseRenderer(string label, string caption) {
            Label = label;
            Caption = caption;

            valuesToShow = new List<float?>();
            timesToShow = new List<long>();
            ConnectedColor = defaultConnectedColor;

            InitValueRange();
            PrepareInitialValues();

            // Registering the renderer happens last, after the value range, scale and mapped
            // points already exist.
            ordinataRangeSetter.SetChosenRenderer(this, true);
        }

        public abstract string ID { get; }
        public abstract int Channel { get; }

        public abstract bool IsIgnoringValues { get; }
        /// <summary>
        /// Stores the collaborators and window bounds that the scaling and mapping methods read
        /// later.
        /// </summary>
        protected void SetInitialReferences(GraphTimeWindowHolder graphTimeWindowHolder,
            IRendererLegendUpdater legendUpdater,
            BoundPositions windowBounds,
            OrdinataRangeSetter ordinataRangeSetter) {
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            this.rendererLegendUpdater = legendUpdater;
            SetWindowBounds(windowBounds);
            this.ordinataRangeSetter = ordinataRangeSetter;
        }

        protected abstract void InitValueRange();
        public abstract void UpdateTimeRange();
        /// <summary>
        /// Sets an explicit axis range and remaps. Drawing the line is left to the caller or to an
        /// override of RedrawAfterBoundsChanged.
        /// </summary>
        public void UpdateValueRange((float min, float max) range) {
            valueRange = new Vector2(range.min, range.max);
            RedrawAfterBoundsChanged();
        }
        /// <summary>
        /// Uses the private scale overload, which does not re-premap times; the horizontal scale
        /// does not depend on the value range. The synchronizer is told so that other renderers can
        /// follow.
        /// </summary>
        private void UpdateValueRangeDynamically((float min, float max) range) {
            valueRange = new Vector2(range.min, range.max);
            GetScaleFactor(valueRange.x, valueRange.y);
            synchronizer.OnValueRangeDynamicallyUpdated(this);
        }
        /// <summary>
        /// Once added to BeforeValueMapping, the range check runs on every MapValues call.
        /// </summary>
        public void EnableDynamicValueRange() {
            DynamicValueRangeEnabled = true;
            BeforeValueMapping += TryUpdateDynamicValueRange;
        }
        public void DisableDynamicValueRange() {
            DynamicValueRangeEnabled = false;
            BeforeValueMapping -= TryUpdateDynamicValueRange;
        }
        /// <summary>
        /// Returns true when the range was reset or changed. Example: range 0..100 and on-screen
        /// values 40..50 give totalRange 10; since 40 − 0 &gt; 5, the new range becomes 38.5..51.5.
        /// With no data, no non-null value or no on-screen slots, the range is re-initialised and
        /// true is returned. When every on-screen value is null, it returns false.
        /// </summary>
        private bool TryUpdateDynamicValueRange() {
            if (valuesToShow.Count == 0 ||
                !valuesToShow.Any(v => v.HasValue) ||
                indexesOnScreen.Count == 0) {
                InitValueRange();
                return true;
            }

            // Only on-screen indexes that fall inside the current data are read; padded or stale
            // indexes are skipped.
            var valuesOnScreen = indexesOnScreen.Where(i => i >= 0 && i < valuesToShow.Count)
                .Select(i => valuesToShow[i]).ToList();
            if (!valuesOnScreen.Any(v => v.HasValue))
                return false;
            // Min and Max over nullable floats ignore nulls. At least one value is known to be
            // non-null here, so .Value does not fail.
            float min = valuesOnScreen.Min().Value;
            float max = valuesOnScreen.Max().Value;

            float totalRange = max - min;
            // A constant signal keeps the current range while it fits; otherwise the current span
            // gives the headroom.
            if (totalRange <= 0f) {
                // Example: a constant 30 inside 0..100 changes nothing. A constant 150 takes
                // totalRange 100, which gives the range 135..165.
                if (min >= valueRange.x && max <= valueRange.y)
                    return false;
                totalRange = valueRange.y - valueRange.x;
            }

            // The range is rebuilt when data leaves it, or when more than half a data span of
            // empty space remains on either side. The new range adds 15% of the span as headroom
            // at each end.
            if (min < valueRange.x ||
                max > valueRange.y ||
                min - valueRange.x > totalRange * 0.5f ||
                valueRange.y - max > totalRange * 0.5f) {
                Debug.Log("new range needed");
                float extendedMin = min - totalRange * 0.15f;
                float extendedMax = max + totalRange * 0.15f;
                UpdateValueRangeDynamically((extendedMin, extendedMax));
                return true;
            }

            return false;
        }
        /// <summary>
        /// Rescales and remaps without touching the line. Overrides decide when to draw.
        /// </summary>
        protected virtual void RedrawAfterBoundsChanged() {
            GetScaleFactor();
            MapValues();
        }

        // Перезапуск линии ренедерера для пачки - иначе без начала координат
        protected void RestartRendererLine() {
            // Creates fresh mappedValues and indexesOnScreen lists before the line is rebuilt, so
            // the new line never receives the old point list.
            PrepareInitialValues();
            line.DestroyMeshLineObj();
            InitializeLine();
        }
        protected abstract void InitializeLine();

        /// <summary>
        /// Builds new point lists, recomputes scale and slot positions, maps values and caches the
        /// field width, in that order.
        /// </summary>
        protected virtual void PrepareInitialValues() {
            mappedValues = new List<NullableTimedValue>();
            indexesOnScreen = new List<int>();

            GetScaleFactor();

            MapValues();

            SetGraphFieldWidth();
        }

        public abstract void StopMeasurement(bool clearAfterStop);
        public void PauseMeasurement() {
        }

        public abstract void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo,
            GraphTimeWindowHolder graphTimeWindowHolder);
        public abstract void IgnoreSensorValues();
        public abstract void StopIgnoringSensorValues();
        public abstract void ManualUpdateInStoppedMeasurement();

        private void InvokeGraphRescaled(Vector2 bounds) {
            GraphRescaled.Invoke(bounds);
        }

        public void InvokeGraphRescaled() {
            InvokeGraphRescaled(valueRange);
        }

        /// <summary>
        /// Full rescale: the value-range scale plus the slot x positions. The private overload
        /// alone leaves premappedTimes unchanged.
        /// </summary>
        protected void GetScaleFactor() {
            GetScaleFactor(valueRange.x, valueRange.y);
            PremapTimes();
        }
        /// <summary>
        /// Replaces all data with the given parallel lists and leaves the redraw to the derived
        /// ProvokeRedraw.
        /// </summary>
        protected void SetDataAndRedraw(List<long> times, List<float?> values) {
            valuesToShow.Clear();
            AddValueRangeToShow(values);
            timesToShow.Clear();
            AddTimeRangeToShow(times);
            ProvokeRedraw();
        }
        public Vector2 GetCurrentValueRangeOfRenderer() {
            return valueRange;
        }
        protected void SetGraphFieldWidth() {
            graphFieldWidth = rootElement.rect.width;
        }

        /// <summary>
        /// Returns true if the dynamic range changed, the window holds fewer than 501 values, or
        /// any slot is empty. The window normally shows the last 501 samples. Example: with 800
        /// values and offset 0, valuesRemoved is 299 and slots 0..500 read indexes 299..799. A
        /// positive offset from TryGetOffsetForStartingIndex moves the window to earlier data.
        /// </summary>
        protected bool MapValues() {
            // This must run before mapping, because a dynamic range change replaces scaleFactor
            // and the points below have to use it.
            bool isResized = BeforeValueMapping();

            mappedValues.Clear();
            indexesOnScreen.Clear();

            int count = Math.Min(valuesToShow.Count, POINTS_ON_SCREEN_FIXED);
            int valuesRemoved = valuesToShow.Count - count;
            valuesRemoved -= TryGetOffsetForStartingIndex();

            int mappedPointsCount = 0;

            // Below 501 values, only that many slots are mapped, from the left, and the result is
            // always reported as resized.
            if (valuesToShow.Count < POINTS_ON_SCREEN_FIXED) {
                mappedPointsCount = valuesToShow.Count;
                isResized = true;
            } else {
                mappedPointsCount = POINTS_ON_SCREEN_FIXED;
            }

            for (int i = 0; i < mappedPointsCount; i++) {
                indexesOnScreen.Add(i + valuesRemoved);
                float x = premappedTimes[i];
                
                // A slot that points outside the data still gets its x position, with no value, so
                // the line keeps one entry per slot.
                if (i + valuesRemoved >= valuesToShow.Count || i + valuesRemoved < 0) {
                    mappedValues.Add(new NullableTimedValue(x, null));
                    isResized = true;
                    continue;
                }
                
                float? value = valuesToShow[i + valuesRemoved];

                // Example: range 0..10, Bottom 0, Top 200 gives scaleY 20, so the value 2.5 maps
                // to y 50. Lifted comparisons are false for null, so null values fall through to
                // the last branch.
                if (value >= valueRange.x && value <= valueRange.y) {
                    mappedValues.Add(new NullableTimedValue(x,
                        (value.Value - scaleFactor.z) * scaleFactor.y + bounds.Bottom));
                } else if (value != null) {
                    // Out-of-range values are drawn pinned to the top or bottom edge rather than
                    // dropped.
                    mappedValues.Add(new NullableTimedValue(x,
                        Mathf.Clamp((value.Value - scaleFactor.z) * scaleFactor.y + bounds.Bottom, bounds.Bottom, bounds.Top)));
                } else {
                    mappedValues.Add(new NullableTimedValue(x, null));
                    isResized = true;
                }
            }

            return isResized;
        }

        protected abstract int TryGetOffsetForStartingIndex();

        /// <summary>
        /// When bounds.Bottom is 0, values from valueRange.x to valueRange.y map linearly onto
        /// −2..2. Values outside the range fall outside that interval.
        /// </summary>
        protected virtual float GetValueToColorate(float value) {
            var colorationValue = ((value - scaleFactor.z) * scaleFactor.y + bounds.Bottom) /
                                    (bounds.Top - bounds.Bottom) * 4.0f - 2.0f;

            return colorationValue;
        }

        /// <summary>
        /// Notifies GraphRescaled before computing. Example: a horizontal span of 1000 px with 501
        /// slots gives 2 px per slot.
        /// </summary>
        private void GetScaleFactor(float minValueToShow, float maxValueToShow) {
            InvokeGraphRescaled(new Vector2(minValueToShow, maxValueToShow));
            var scaleY = (bounds.Top - bounds.Bottom) / (maxValueToShow - minValueToShow);
            var scaleX = (bounds.Right - bounds.Left) / (valuesOnScreenCount - 1);

            scaleFactor = new Vector3(scaleX, scaleY, minValueToShow);
        }
        private void SetWindowBounds(BoundPositions windowBounds) {
            bounds = windowBounds;
        }
        /// <summary>
        /// Recomputes everything that depends on pixel bounds, then pushes the points to the line
        /// without resetting the mesh size.
        /// </summary>
        public void OnWindowResized(BoundPositions windowBounds) {
            SetWindowBounds(windowBounds);
            GetScaleFactor(valueRange.x, valueRange.y);
            PremapTimes();
            MapValues();
            SetGraphFieldWidth();
            UpdatePointsAndDrawLine(false);
        }

        /// <summary>
        /// Slot 0 sits at bounds.Left, and with 501 slots the last slot lands at bounds.Right.
        /// </summary>
        private void PremapTimes() {
            for (int i = 0; i < POINTS_ON_SCREEN_FIXED; i++) {
                premappedTimes[i] = i * scaleFactor.x + bounds.Left;
            }
        }

        /// <summary>
        /// Reloads the visible values from the derived class, then rescales, remaps, rebuilds the
        /// mesh in the line's current color and draws.
        /// </summary>
        protected void HorizontalResize(bool afterSwitch) {
            ResetValuesToShow(afterSwitch);
            GetScaleFactor();
            MapValues();
            line.UpdatePoints(mappedValues);
            line.SetupMeshData((Color)line.LineColor);
            line.Draw(false);
            OnValuesRedrawn();
        }
        public void SetScale(float scale) {
            line.SetScale(scale);
        }

        private static Color defaultConnectedColor = new Color(0.125f, 0.3f, 0f, 255);
        public Color ConnectedColor { get; protected set; }
        // Set Color from select channels
        public virtual void SetConnectedColor(Color color) {
            ConnectedColor = color;
        }
        public void ForceSetConnectedColor() {
            line.LineColor = ConnectedColor;
        }

        /// <summary>
        /// A percent outside the accepted range falls back to the default thickness. Listeners then
        /// receive 0 instead of the percent.
        /// </summary>
        public void SetThicknessOfRenderer(float thicknessPercent, bool isSilent) {
            if (GraphBlockLinesThickness.IsInPercentRange(thicknessPercent)) {
                SetThickness(thicknessPercent);

                if (!isSilent)
                    onRendererThicknessUpdated(thicknessPercent);
            } else {
                SetDefaultThicknessOfRenderer(isSilent);
            }
        }

        /// <summary>
        /// Resets the thickness to MIN_THICKNESS; isSilent suppresses the listener call.
        /// </summary>
        public void SetDefaultThicknessOfRenderer(bool isSilent) {
            thickness = MIN_THICKNESS;

            line.UpdateThickness(thickness * CanvasCL.Instance.CanvasScale);

            if (!isSilent)
                onRendererThicknessUpdated(0);
        }

        /// <summary>
        /// The interpolated thickness is floored at 1 before it is scaled to the canvas.
        /// </summary>
        private void SetThickness(float thicknessPercent) {
            thickness = GraphBlockLinesThickness.GetThicknessByPercent(MIN_THICKNESS, MAX_THICKNESS, thicknessPercent);

            if (thickness < 1)
                thickness = 1;

            line.UpdateThickness(thickness * CanvasCL.Instance.CanvasScale);
        }

        /// <summary>
        /// Replaces the listener rather than adding another one. UnsubscribeFromAction restores a
        /// no-op, so the field never has to be null-checked.
        /// </summary>
        public void InitAction(Action<float> OnAxisThicknessUpdated) {
            onRendererThicknessUpdated = OnAxisThicknessUpdated;
        }

        public void UnsubscribeFromAction() {
            onRendererThicknessUpdated = _ => { };
        }

        /// <summary>
        /// Snaps the pointer to a nearby special point when one is found at a different index. The
        /// slot index is shifted by the same number of samples, and the ratio is recomputed over
        /// the 500 gaps of the 501-slot window. Example: slot 150 at entry 320 and a point at 317
        /// give slot 147 and ratio 0.294.
        /// </summary>
        public (ValueSearchResult, SpecialPointSearchResult) TryGetValueByXRatioWithSpecialPoints(float xRatio, ClampingParams clampingParams) {
            var (foundInRange, entryIndex, timeIndex) = CheckIfxRatioIsWithinGivenRange(xRatio);
            if (!foundInRange) {
                return (new ValueSearchResult(false, NullableTimedValue.GetZero(), -1), new SpecialPointSearchResult(xRatio, false, -1, false));
            }
            
            // With a single sample there is nothing to compare, so the special-point search is
            // skipped.
            if (valuesToShow.Count < 2) {
                return (new ValueSearchResult(true, new NullableTimedValue(GetEntryTimeInSecByTimeIndex(entryIndex), valuesToShow[entryIndex]), timesToShow[entryIndex]), new SpecialPointSearchResult(xRatio, false, timeIndex, false));
            }

            //ищем подходящие особые точки
            var (specPointFound, pointIndex) = TryFindSpecialPointsInWindow( entryIndex, clampingParams);
            if (!specPointFound || pointIndex == entryIndex) {
                return (new ValueSearchResult(true,
                    new NullableTimedValue(GetEntryTimeInSecByTimeIndex(entryIndex), valuesToShow[entryIndex]),
                    timesToShow[entryIndex]), new SpecialPointSearchResult(xRatio, false, timeIndex, specPointFound));
            }
            
            //уже известно, что что-то найдено, и что оно удовлетворяет заданным параметрам; можно вернуть индекс
            var shiftByIndexes = entryIndex - pointIndex;
            var recalcTimeIndex = timeIndex - shiftByIndexes;
            var recalcXRatio = recalcTimeIndex / 500.0f;

            return (
                new ValueSearchResult(true,
                    new NullableTimedValue(GetEntryTimeInSecByTimeIndex(pointIndex),
                        valuesToShow[pointIndex]), timesToShow[pointIndex]),
                new SpecialPointSearchResult(recalcXRatio, true, recalcTimeIndex, true));
        }


        /// <summary>
        /// The search window is ±WindowSize samples around the index, clipped to the data.
        /// </summary>
        private (bool, int) TryFindSpecialPointsInWindow(int index, ClampingParams clampingParams) {
            int firstIndex = Mathf.Max(index - clampingParams.WindowSize, 0);
            int lastIndex = Mathf.Min(index + clampingParams.WindowSize, timesToShow.Count - 1);

            // ищем в этих окнах наиболее подходящие данному row'у особые точки
            var (found, pointIndex) =
                SpecialPointAnalyzer.TryFindSpecialPoint(valuesToShow, index, firstIndex, lastIndex, clampingParams);
            return (found, pointIndex);
        }

        // Используется для быстрого доступа к конкретной точке
        public virtual (long time, float value, float specialValue) GetValueByPointIndex(int pointIndex) {
            Debug.LogError("TRIED TO USE GetValueByPointIndex IN STREAM MODE!!");
            return (-1, 0, 0);
        }

        /// <summary>
        /// Same lookup without special points. The timestamp comes from the virtual
        /// GetEntryTimeMSByTimeIndex, so overrides can change it.
        /// </summary>
        public ValueSearchResult TryGetValueByXRatio(float xRatio) {
            var (foundInRange, entryIndex, timeIndex) = CheckIfxRatioIsWithinGivenRange(xRatio);
            if (!foundInRange) {
                return new ValueSearchResult(false, NullableTimedValue.GetZero(), -1);
            }

            return new ValueSearchResult(true,
                new NullableTimedValue(GetEntryTimeInSecByTimeIndex(entryIndex), valuesToShow[entryIndex]),
                GetEntryTimeMSByTimeIndex(entryIndex));
        }

        protected virtual long GetEntryTimeMSByTimeIndex(int timeIndex) => timesToShow[timeIndex];

        /// <summary>
        /// Example: xRatio 0.3 gives slot 150. With only 200 mapped slots, a ratio of 0.5 (slot
        /// 250) is reported as not found.
        /// </summary>
        private (bool, int entryIndex, int timeIndex) CheckIfxRatioIsWithinGivenRange(float xRatio) {
            int timeIndex = Mathf.CeilToInt(500f * xRatio);
            if (timeIndex > indexesOnScreen.Count - 1) {
                return (false, -1, -1);
            }

            int entryIndex = indexesOnScreen[timeIndex];
            // indexesOnScreen can hold indexes outside the data when MapValues padded the window
            // with empty slots, so such a slot has no sample to report.
            if (entryIndex < 0 || entryIndex >= timesToShow.Count) {
                Debug.LogError(
                    "Partly mistaken logic in getting value from renderer by xRatio");
                return (false, -1, -1);
            }

            return (true, entryIndex, timeIndex);
        }

        /// <summary>
        /// Example: with a start of 1000 ms, an absolute time of 3500 ms gives 2.5 s.
        /// </summary>
        public virtual float AbsTimeToSessionSeconds(long absTime) {
            return (absTime - MeasurementStartTime) * MS_TO_SEC;
        }

        public static float AbsTimeToSessionSeconds(long absTime, long sessionStartTime) {
            return (absTime - sessionStartTime) * MS_TO_SEC;
        }

        /// <summary>
        /// Returns the first timestamp strictly after the requested moment, relative to the
        /// measurement start. If there is none, it falls back to the first sample, so timesToShow
        /// must not be empty.
        /// </summary>
        public long FindClosestTimeRelative(double relTime) {
            double absTimeShot = MeasurementStartTime + relTime;
            foreach (long itemTimeMs in timesToShow) {
                if (itemTimeMs > absTimeShot) {
                    return itemTimeMs - MeasurementStartTime;
                }
            }

            return timesToShow[0] - MeasurementStartTime;
        }

        /// <summary>
        /// Linear scan with both ends inclusive. The timestamps do not need to be sorted.
        /// </summary>
        public List<float?> GetValueRange(long startAbsTime, long endAbsTime) {
            List<float?> valuesInRange = new List<float?>();

            for (int i = 0; i < timesToShow.Count; i++) {
                if (!(timesToShow[i] >= startAbsTime && timesToShow[i] <= endAbsTime)) {
                    continue;
                }

                valuesInRange.Add(valuesToShow[i]);
            }

            return valuesInRange;
        }

        public List<float?> GetValueRangeByIndexes(int startIndex, int endIndex) {
            List<float?> valuesInRange = new List<float?>();
            for (int i = startIndex; i <= endIndex; i++) {
                // Indexes are inclusive at both ends and null values are kept as they are.
                valuesInRange.Add(valuesToShow[i]);
            }

            return valuesInRange;
        }
        /// <summary>
        /// Example: range 0..10 with yRatio 0.25 looks for the level 2.5 inside the visible time
        /// window. Runs of adjacent crossing indexes become time ranges, and isolated crossings
        /// become single times. Crossing indexes [5, 9, 10, 11, 20] give times at samples 5 and 20
        /// and one range from 9 to 11. Both tuple elements hold times in seconds.
        /// </summary>
        public ValueSliceData GetTimesByYRatio(float yRatio) {
            List<int> crosspointsIndexes = new List<int>();
            List<float> times = new List<float>();
            List<(float time, float range)> timesRanges = new List<(float, float)>();

            var valueRangeDelta = valueRange.y - valueRange.x;
            var value = valueRange.x + valueRangeDelta * yRatio;
            
            var (isBoundariesSearchOk, leftTimeBoundIndex, rightTimeBoundIndex) = TryGetIndexesForTimesSearch(yRatio, times, timesRanges);
            if (!isBoundariesSearchOk) {
                return new ValueSliceData(this, value, times, timesRanges);
            }

            //считаем значение последней точки последовательности, потому что для нумерации точек используется нумерация интервалов
            if (valuesToShow[leftTimeBoundIndex] is not null && Math.Abs(valuesToShow[leftTimeBoundIndex].Value - value) < TOLERANCE) {
                crosspointsIndexes.Add(0);
            }

            for (int i = leftTimeBoundIndex + 1; i < rightTimeBoundIndex; i++) {
                //1. Если это пересечение по возрастанию (или прекращение такового), добавляем индекс, чтобы потом выделить с него интервал.
                //2. Если это пересечение по спаду - делаем то же самое.
                //3. Если это пересечение по рельсе - делаем то же самое.
                if (valuesToShow[i] >= value && valuesToShow[i - 1] <= value ||
                    valuesToShow[i] <= value && valuesToShow[i - 1] >= value) {
                    crosspointsIndexes.Add(i);
                }
            }

            // With no crossings, the result carries the level and empty lists.
            if (crosspointsIndexes.Count == 0)
                return new ValueSliceData(this, value, times, timesRanges);

            int rangeStartIndex = -1;
            // The last crossing is never checked against a successor here; the step after the loop
            // handles it.
            for (int i = 0; i < crosspointsIndexes.Count - 1; i++) {
                // Если такой переход - АВА
                // то сохраняем начало интервала
                if (crosspointsIndexes[i] + 1 == crosspointsIndexes[i + 1]) {
                    if (rangeStartIndex < 0)
                        rangeStartIndex = i;
                    continue;
                }

                // Если такой переход - AAВ
                // то добавляем созданный интервал и скидываем стартовый индекс интервала
                if (rangeStartIndex > -1) {
                    var firstBorder = crosspointsIndexes[rangeStartIndex];
                    var lastBorder = crosspointsIndexes[i];

                    timesRanges.Add((GetEntryTimeInSecByTimeIndex(firstBorder),
                        GetEntryTimeInSecByTimeIndex(lastBorder)));

                    rangeStartIndex = -1;
                    continue;
                }

                // Если такой переход - ABC - добавляем Б
                times.Add(GetEntryTimeInSecByTimeIndex(crosspointsIndexes[i]));
            }

            // Если такой переход - ABB, то добавляем индекс С
            if (rangeStartIndex != -1) {
                timesRanges.Add((GetEntryTimeInSecByTimeIndex(crosspointsIndexes[rangeStartIndex]),
                    GetEntryTimeInSecByTimeIndex(crosspointsIndexes.Last())));
            } else {
                // Если такой переход AABB - добавляем последний индекс
                // Если такой переход ABC - добавляем последний индекс (т.к. он C)
                times.Add(GetEntryTimeInSecByTimeIndex(crosspointsIndexes.Last()));
            }

            return new ValueSliceData(this, value, times, timesRanges);
        }

        protected virtual float GetEntryTimeInSecByTimeIndex(int timeIndex) => AbsTimeToSessionSeconds(timesToShow[timeIndex]);

        /// <summary>
        /// Converts the window edges to absolute time. It fails when there is no data or the data
        /// lies entirely outside the window. Otherwise it returns the first sample at or after the
        /// left edge and the last at or before the right edge.
        /// </summary>
        protected virtual (bool, int leftBound, int rightBound) TryGetIndexesForTimesSearch(float yRatio, List<float> times, List<(float time, float range)> timeRanges) {
            (long leftTimeRel, long rightTimeRel) = graphTimeWindowHolder.RelTimesEdges;
            var leftTimeAbs = leftTimeRel + MeasurementStartTime;
            var rightTimeAbs = rightTimeRel + MeasurementStartTime;

            if (timesToShow.Count == 0 || timesToShow[0] > rightTimeAbs || timesToShow.Last() < leftTimeAbs) {
                return (false, -1, -1);
            }
            
            int leftTimeBoundIndex = timesToShow[0] >= leftTimeAbs ? 0 : timesToShow.FindIndex(t => t >= leftTimeAbs);
            int rightTimeBoundIndex =
                timesToShow.Last() <= rightTimeAbs ? timesToShow.Count - 1 : timesToShow.FindLastIndex(t => t <= rightTimeAbs);

            return (true, leftTimeBoundIndex, rightTimeBoundIndex);
        }

        /// <summary>
        /// Offset 0 asks the derived class for the current window without shifting it.
        /// </summary>
        public virtual (ListSpan<long> times, ListSpan<float?> values) GetPointsOnScreen() {
            var (_, times) = GetTimesOnScreen(0);
            var values = GetValuesOnScreen(0);
            return (times, values);
        }

        public (int startIndex, ListSpan<long> times, ListSpan<float?> values, bool isPacket) GetPointsOnScreen(
            int offsetFromStart) {
            var (startIndex, times) = GetTimesOnScreen(offsetFromStart);
            var values = GetValuesOnScreen(offsetFromStart);
            return (startIndex, times, values, IsPacket);
        }
        
        protected abstract (int indexFromBackward, ListSpan<long> list) GetTimesOnScreen(int offsetFromStart);
        
        protected abstract ListSpan<float?> GetValuesOnScreen(int offsetFromStart);

        /// <summary>
        /// Converts axis fractions to values. Example: range 0..10 with ratios 0.2 and 0.9 gives 2
        /// and 9.
        /// </summary>
        public (float minOutputValue, float maxOutputValue) GetValueBorders(
            float lowerValueBorderRatio, float upperValueBorderRatio) {
            float delta = valueRange.y - valueRange.x;
            float minOutputValue = valueRange.x + delta * lowerValueBorderRatio;
            float maxOutputValue = valueRange.x + delta * upperValueBorderRatio;
            return (minOutputValue, maxOutputValue);
        }

        protected abstract void ProvokeRedraw();

        public abstract ChosenSensorData GetChosenSensorData();

        /// <summary>
        /// Sends the mapped points to the line, optionally resets its mesh size, draws and then
        /// notifies listeners.
        /// </summary>
        protected void UpdatePointsAndDrawLine(bool resetMeshSize) {
            line.UpdatePoints(mappedValues);
            if (resetMeshSize)
                line.ResetMeshSize();
            line.Draw(false);
            OnValuesRedrawn();
        }

        protected void AddValueRangeToShow(IEnumerable<float?> values) {
            valuesToShow.AddRange(values);
        }

        /// <summary>
        /// Each float is widened to float? one at a time, so these values are never null.
        /// </summary>
        protected void AddValueRangeToShow(IEnumerable<float> values) {
            foreach (var value in values) {
                valuesToShow.Add(value);
            }
        }

        protected void AddTimeRangeToShow(IEnumerable<long> times) {
            timesToShow.AddRange(times);
        }

        /// <summary>
        /// Line updates are paused during scaling only while the data does not fill the 501-slot
        /// window. OnScalingEnded always resumes them.
        /// </summary>
        public virtual void OnScalingStarted() {
            if (valuesToShow.Count < POINTS_ON_SCREEN_FIXED) {
                SetLineUpdating(false);
            }
        }

        public virtual void OnScalingEnded() {
            SetLineUpdating(true);
        }
        private void SetLineUpdating(bool state) {
            line.SetLineUpdating(state);
        }
        protected void ClearAllValueCollections() {
            valuesToShow.Clear();
            timesToShow.Clear();
        }

        /// <summary>
        /// Set when Unity disables the component and cleared on the next enable.
        /// </summary>
        private bool redrawOnEnable;
        private void OnDisable() {
            redrawOnEnable = true;
        }

        protected virtual void OnEnable() {
            if (!redrawOnEnable)
                return;

            redrawOnEnable = false;
        }

        /// <summary>
        /// Returns the state after the toggle.
        /// </summary>
        public bool SwitchSlopeType() {
            SetSlopeType(!isSloped);
            return isSloped;
        }

        /// <summary>
        /// The slope style needs a new line object, so the line is destroyed, rebuilt and fully
        /// redrawn.
        /// </summary>
        public void SetSlopeType(bool state) {
            isSloped = state;
            line.DestroyMeshLineObj();
            InitializeLine();
            FullRedraw();
        }
        protected abstract void FullRedraw();

        /// <summary>
        /// Packet scrolling is not supported by default: nothing is applied and the returned time
        /// is −1.
        /// </summary>
        public virtual (bool applied, long nextScrollTime) TryScrollPacketRenderer(bool toFuture) {
            return (false, -1L);
        }
    }
}
