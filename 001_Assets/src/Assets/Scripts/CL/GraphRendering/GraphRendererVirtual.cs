/*
 * Draws a derived curve, a simple moving average or an integral, computed from another real
 * renderer's values. A WidgetValuesHolderVirtual applies the chosen ITransformation to the
 * parent's data and raises OnValuesUpdated, after which the renderer takes the holder's times and
 * values and redraws in full. Identity, units, scroll limits, sensor ignoring and time conversion
 * are forwarded to the parent, while the visible slice is always the latest valuesOnScreenCount
 * points whatever offset is requested.
 */
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.CL.GraphRendering
{
    public class GraphRendererVirtual : GraphRendererBase
    {

        public enum VirtualGraphType
        {
            SMA,
            Integral
        }

        /// <summary>
        /// The real renderer whose values feed the transformation and to which most queries are
        /// forwarded.
        /// </summary>
        private GraphRendererReal parentRenderer;

        private WidgetValuesHolderVirtual valuesHolder;

        public GraphRendererReal ParentRenderer => parentRenderer;

        public override ValueTypes Type => ValueTypes.Virtual;

        public VirtualGraphType TransformationType { get; private set; }

        /// <summary>
        /// CreateTransformation reads the graphTimeWindowHolder field, so references are set before
        /// it, and the update handler is attached before Launch so updates raised once the holder
        /// runs reach this renderer. parameter is used only by the SMA transformation; the integral
        /// takes MsForPoint instead. The legend entry joins the parent's sensor code and the label
        /// with a space.
        /// </summary>
        public void Init(GraphRendererReal parentRenderer, BoundPositions windowBounds,
                         IRendererSynchronizer synchronizer, OrdinataRangeSetter ordinataRangeSetter,
                         GraphTimeWindowHolder graphTimeWindowHolder,
                         IRendererLegendUpdater legendUpdater, VirtualGraphType transformationType, int parameter)
        {
            this.parentRenderer = parentRenderer;
            TransformationType = transformationType;

            // Passed to MeshLine when InitializeLine runs later in this method.
            isSloped = true;

            this.synchronizer = synchronizer;

            SetInitialReferences(graphTimeWindowHolder, legendUpdater, windowBounds, ordinataRangeSetter);

            var transformation = CreateTransformation(parameter);
            valuesHolder = new WidgetValuesHolderVirtual(parentRenderer, transformation);
            valuesHolder.OnValuesUpdated += OnValuesUpdated;

            InitBaseRenderer(GetLabel(), GetCaption());
            InitializeLine();

            OnMappedFullRedraw = AfterValuesMappedDrawAll;

            valuesHolder.Launch();

            legendUpdater.AddNewRendererLegend(ConnectedColor, ID,
                this.parentRenderer.GetSensorData().Code + " " + GetLabel());
        }

        /// <summary>
        /// Replaces the shown lists with the holder's current ones and redraws everything, with no
        /// scroll offset applied.
        /// </summary>
        private void OnValuesUpdated()
        {
            timesToShow = valuesHolder.Times;
            valuesToShow = valuesHolder.Values;

            FullRedraw();
        }

        /// <summary>
        /// Values outside the enum, e.g. from a cast int, throw.
        /// </summary>
        private string GetLabel()
        {
            switch (TransformationType)
            {
                case VirtualGraphType.SMA:
                    return "SMA";
                case VirtualGraphType.Integral:
                    return "Integral";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private ITransformation CreateTransformation(int parameter)
        {
            switch (TransformationType)
            {
                case VirtualGraphType.SMA:
                     return new TransformationToSMA(parameter);
                case VirtualGraphType.Integral:
                    return new TransformationToIntegral(graphTimeWindowHolder.MsForPoint);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// No-op until Init assigns AfterValuesMappedDrawAll, so a redraw before Init does nothing
        /// after mapping.
        /// </summary>
        private Action OnMappedFullRedraw = () => { }; 
        private void AfterValuesMappedDrawAll()
        {
            UpdatePointsAndDrawLine(false);
        }

        #region Getters

        protected override int TryGetOffsetForStartingIndex()
        {
            return 0;
        }

        /// <summary>
        /// Always the last valuesOnScreenCount times; offsetFromStart is ignored and the relative
        /// start returned is 0.
        /// </summary>
        protected override (int, ListSpan<long>) GetTimesOnScreen(int offsetFromStart)
        {
            var startIndexForScreen = Math.Max(0, timesToShow.Count - valuesOnScreenCount);
            var countInScreen = timesToShow.Count - startIndexForScreen;

            var spanForScreen = new ListSpan<long>(timesToShow, startIndexForScreen, countInScreen);

            return (0, spanForScreen);
        }

        protected override ListSpan<float?> GetValuesOnScreen(int offsetFromStart)
        {
            // список точек с полными значениями машерения
            var listStartForValues = Math.Max(0, valuesToShow.Count - valuesOnScreenCount);
            var countElementsForPrevSensors = valuesToShow.Count - listStartForValues;

            return new ListSpan<float?>(valuesToShow, listStartForValues, countElementsForPrevSensors);
        }

        /// <summary>
        /// Time and first value come from the parent at the same index, the third from this curve;
        /// a null entry here makes .Value throw InvalidOperationException.
        /// </summary>
        public override (long, float, float) GetValueByPointIndex(int pointIndex)
        {
            var pairedInfo = parentRenderer.GetValueByPointIndex(pointIndex);
            return (pairedInfo.Item1, pairedInfo.Item2, valuesToShow[pointIndex].Value);
        }

        /// <summary>
        /// Searches the whole time list, ignoring the arguments; reports failure only when the list
        /// is empty.
        /// </summary>
        protected override (bool, int, int) TryGetIndexesForTimesSearch(float yRatio, List<float> times, List<(float, float)> timeRanges)
        {
            return (timesToShow.Count > 0, 0, timesToShow.Count - 1);
        }

        /// <summary>
        /// Parent ID with the label appended after an underscore, so an SMA and an integral of the
        /// same sensor get distinct IDs.
        /// </summary>
        public override string ID => parentRenderer.ID + "_" + GetLabel();
        public override int Channel => parentRenderer.Channel;
        public override bool IsIgnoringValues => parentRenderer.IsIgnoringValues;

        public override void IgnoreSensorValues()
        {
            parentRenderer.IgnoreSensorValues();
        }

        public override void StopIgnoringSensorValues()
        {
            parentRenderer.StopIgnoringSensorValues();
        }

        public override long MeasurementStartTime => parentRenderer.MeasurementStartTime;

        public override long GetSessionLength()
        {
            return parentRenderer.GetSessionLength();
        }

        protected override float GetEntryTimeInSecByTimeIndex(int timeIndex)
        {
            var timeMs = timesToShow[timeIndex];
            return parentRenderer.AbsTimeToSessionSeconds(timeMs);
        }

        public override float GetDeltaForDragScrolling(float draggedPixels)
        {
            return parentRenderer.GetDeltaForDragScrolling(draggedPixels);
        }

        public override int GetPointsToRightBorderForScrolling(int pointsRequested, long rightRelativeTime)
        {
            return parentRenderer.GetPointsToRightBorderForScrolling(pointsRequested, rightRelativeTime);
        }

        public override string GetCaptionAndUnitsLabel()
        {
            var units = parentRenderer.GetUnits();
            return GetCaption() + ", " + units;
        }

        private string GetCaption()
        {
            var parentCaption = parentRenderer.Caption;
            return GetLabel() + "(" + parentCaption + ")";
        }

        public override string GetUnits()
        {
            return parentRenderer.GetUnits();
        }

        public override bool IsPacket => parentRenderer.IsPacket;

        /// <summary>
        /// Both transformations start from the parent's current range; unknown types throw.
        /// </summary>
        protected override void InitValueRange()
        {
            switch (TransformationType)
            {
                case VirtualGraphType.SMA:
                    valueRange = parentRenderer.GetCurrentValueRangeOfRenderer();
                    break;
                case VirtualGraphType.Integral:
                    valueRange = parentRenderer.GetCurrentValueRangeOfRenderer();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the parent's chosen data with its type set to Virtual.
        /// </summary>
        public override ChosenSensorData GetChosenSensorData()
        {
            var parentData = parentRenderer.GetChosenSensorData();
            parentData.SetType(ValueTypes.Virtual);
            return parentData;
        }
        #endregion

        public override bool IsAbleToBeScrolled()
        {
            return parentRenderer.IsAbleToBeScrolled();
        }

        public override (bool, long) TryScrollPacketRenderer(bool toFuture)
        {
            return parentRenderer.TryScrollPacketRenderer(toFuture);
        }

        public override void StopMeasurement(bool clearAfterStop) { }

        /// <summary>
        /// Ignores its arguments and only tells the holder to start over; StopMeasurement above
        /// does nothing.
        /// </summary>
        public override void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo, GraphTimeWindowHolder graphTimeWindowHolder)
        {
            valuesHolder.OnMeasurementRestarted();
        }

        protected override void ResetValuesToShow(bool afterSwitch) 
        {
            ClearAllValueCollections();
        }

        protected override void ProvokeRedraw()
        {
        }

        protected override void FullRedraw()
        {
            Redraw(true);
        }

        /// <summary>
        /// When mapping fails and no update is forced the line keeps its old points, but
        /// OnMappedFullRedraw still runs in both cases.
        /// </summary>
        private void Redraw(bool forceUpdatePoints)
        {
            var mappingSuccessfull = MapValues();

            if (mappingSuccessfull || forceUpdatePoints)
            {
                line.UpdatePoints(mappedValues);
                line.ResetMeshSize();

                OnMappedFullRedraw();
            }
            else
            {
                OnMappedFullRedraw();
            }
        }

        public override void ManualUpdateInStoppedMeasurement()
        {
        }

        /// <summary>
        /// Matches by type, composite ID, channel and the parent's start time rather than by sensor
        /// data.
        /// </summary>
        public override bool CompareData(GraphRendererBase anotherRenderer)
        {

            if (anotherRenderer.Type != Type)
            {
                return false;
            }

            return ID == anotherRenderer.ID && Channel == anotherRenderer.Channel 
                                            && MeasurementStartTime == anotherRenderer.MeasurementStartTime;
        }

        public override void UpdateTimeRange()
        {
            FullRedraw();
        }

        protected override void InitializeLine()
        {
            line = new MeshLine("Line", mappedValues, thickness * CanvasCL.Instance.CanvasScale, rootElement, ConnectedColor, isSloped);
        }


        /// <summary>
        /// Unity calls this when the object is destroyed; the holder is told the renderer is gone.
        /// </summary>
        protected void OnDestroy()
        {
            valuesHolder.OnRendererRemoved();
        }
    }
}
