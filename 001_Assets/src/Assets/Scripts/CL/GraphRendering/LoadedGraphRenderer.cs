/*
 * Draws a stored measurement read back from the database rather than live data. Init decodes the
 * measurement identifier and builds the values holder and line. It then fetches the maximum
 * available time, followed by a chunk of values around the current time window. The chunk handler
 * discretizes that chunk into point steps, stores the bucket borders and draws it. The initialized
 * flag is set only after the first non-empty chunk and gates scrolling; pause, scaling and
 * connection events are ignored, and UpdateTimeRange rebuilds everything by calling Init again.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.UI;
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class LoadedGraphRenderer : GraphRendererBase
    {
        private MeasurementMetadata metadata;
        private const string LOADED_POSTFIX = "[L]";

        private string measurementIdentifier;
        private string SessionID { get; set; }
        public override bool IsLive => false;
        protected override bool IsShowingLoadedValues => true;
        public override string GetSessionID()
        {
            return SessionID;
        }

        /// <summary>
        /// A stored measurement is never detached, so assignments are ignored.
        /// </summary>
        public override bool IsDetached { get => false; set { } }

        private bool isForReport;
        private bool initialized;

        protected override bool IsForReport => isForReport;
        
        /// <summary>
        /// metadata is stored before GetDefaultValueRangeFromSensor reads its min and max. The
        /// holder gets no sensor object, and the sensor type comes from the decoded sensor code.
        /// Each call adds a legend entry keyed by session ID.
        /// </summary>
        public void Init(string sessionID, string fullMeasurementIdentifier, MeasurementInWindowInfo measurementInWindowInfo, BoundPositions windowBounds,
            OrdinataRangeSetter ordinataRangeSetter, MeasurementMetadata metadata, bool isForReport, GraphTimeWindowHolder graphTimeWindowHolder, 
            IRendererLegendUpdater legendUpdater)
        {
            var (index, sensorData, startTime) = DataRepository.DecodeMeasurementIdentifier(fullMeasurementIdentifier);
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            SetRendererLegendUpdater(legendUpdater);

            this.isForReport = isForReport;
            
            SessionID = sessionID;

            valuesHolder = new WidgetValuesHolder(sensorData, index, startTime, true, null, measurementInWindowInfo);

            sensorType = SensorData.GetSensorType(valuesHolder.SensorData.Code);

            measurementIdentifier = fullMeasurementIdentifier;

            this.metadata = metadata;
            Label = metadata.SensorLabel;

            SetCountOfPointsToStoreForScrolling();

            valuesToShow = new List<float?>();
            timesToShow = new List<long>();

            SetWindowBounds(windowBounds);

            ConnectedColor = defaultConnectedColor;

            boundValues = GetDefaultValueRangeFromSensor();

            this.ordinataRangeSetter = ordinataRangeSetter;
            ordinataRangeSetter.Init(GetCurrentValueRangeOfRenderer(), this);

            PrepareInitialValues();
            InitializeLine();

            GetValuesFromDatabaseByTimestampsAsync();

            legendUpdater.AddNewRendererLegend(ConnectedColor, SessionID, Label, false);
        }

        protected override void InitializeLine()
        {
            // Line thickness is scaled by the canvas scale.
            line = new MeshLine("Line", mappedValues, thickness * CanvasCL.Instance.CanvasScale, rootElement, ConnectedColor);
        }

        /// <summary>
        /// Starts one screen before the window's left edge in absolute time. If that lies past the
        /// recorded end, it moves to one screen before the end, is then clamped to the recorded
        /// start, and the range spans up to four screens. For example, a start of 1000, a left edge
        /// of 20000 and 5000 ms on screen give 16000 to 36000, cut at the recorded maximum.
        /// </summary>
        private async void GetValuesFromDatabaseByTimestampsAsync()
        {
            await DataRepository.Instance.GetMaxAvailableTimeInSession(SessionID, measurementIdentifier, OnGotAvailableMaxTime);

            long relStartTime = graphTimeWindowHolder.RelTimesEdges.Item1;

            long startTime = MeasurementStartTime + relStartTime - graphTimeWindowHolder.MsOnScreen;

            if (startTime > savedMeasurementData.MaxTimeTotal)
            {
                startTime = savedMeasurementData.MaxTimeTotal - graphTimeWindowHolder.MsOnScreen;
            }

            long actualStartTime = Math.Max(savedMeasurementData.MinTimeTotal, startTime);
            long actualLastTime = Math.Min(savedMeasurementData.MaxTimeTotal, actualStartTime + graphTimeWindowHolder.MsOnScreen * 4);

            DataRepository.Instance.GetValuesForMeasurementAsync(SessionID, measurementIdentifier, 
                OnGotDataForScrollingWithDiscretization, actualStartTime, actualLastTime, IsForReport);
        }

        private void OnGotDataForScrollingWithDiscretization(List<long> times, List<float> values, List<long> uniqueTimes, long firstRequestedTime, long lastRequestedTime)
        {
            long lastTimeToSeek = lastRequestedTime;

            // The number of spans is the requested duration in point steps; 20000 ms at 100 ms per
            // point gives 200.
            long neededCountOfTimespans = (lastRequestedTime - firstRequestedTime) / graphTimeWindowHolder.MsForPoint;

            List<long> remappedTimes;
            List<float?> remappedValues;

            (remappedTimes, remappedValues) = DiscretizeValuesByTimestamps(times, values
                , neededCountOfTimespans, lastTimeToSeek);

            // An empty result logs an error and leaves initialized unchanged, so scrolling stays
            // disabled.
            if (remappedTimes.Count == 0)
            {
                Debug.LogError("Discretized zero values");
                return;
            }

            savedMeasurementData.SetBucketBorders(remappedTimes[0], remappedTimes.Last());

            // important to know position of last point on current chunk
            // we want to know how much points at proper quantum scale are there between 
            // last request end time and last bucket border
            // comparing them in stage of timestamps
            // neccesseraly - in relative, not absolute coordinates
            int newBucketRelOffset = (int) (remappedTimes.Last() - (MeasurementStartTime + (graphTimeWindowHolder.RelTimesEdges.Item2))) / graphTimeWindowHolder.MsForPoint;
            // The cast applies to the difference before the division, giving a whole count of
            // point steps between the last bucket time and the window's right edge; it is negative
            // when the bucket ends before that edge.
            savedMeasurementData.OffsetFromLastPointInCurrentChunk = newBucketRelOffset;
            
            // From here on, ManualUpdateByTime may scroll the graph.
            initialized = true;

            SetDataAndRedraw(remappedTimes, remappedValues);
        }

        public override string GetCaptionAndUnitsLabel()
        {
            return metadata.Caption + ", " + metadata.Units;
        }

        protected override void ResetValuesToShow(bool afterSwitch)
        {
        }
        public override void ClearScaleEvents()
        {
        }

        protected override Vector2 GetDefaultValueRangeFromSensor()
        {
            return new Vector2(metadata.MinValue, metadata.MaxValue);
        }

        /// <summary>
        /// Does not call the base version. It only creates new mapped value and on-screen index
        /// lists, then recomputes the scale factor and field width.
        /// </summary>
        protected override void PrepareInitialValues()
        {
            mappedValues = new List<NullableTimedValue>();
            indexesOnScreen = new List<int>();

            GetScaleFactor();
            SetGraphFieldWidth();
        }

        protected override void GetScaleFactor()
        {
            GetScaleFactor(boundValues.x, boundValues.y);
        }

        public MeasurementMetadata GetMetadata()
        {
            return metadata;
        }

        public override string GetMeasurementIdentifier()
        {
            return measurementIdentifier;
        }

        public override void SetConnectedColor(Color color)
        {
            base.SetConnectedColor(color);
            rendererLegendUpdater.UpdateColorOfRenderer(ConnectedColor, SessionID, false);
            ForceSetConnectedColor();
        }
        protected override long GetLastTimeToSeek(long totalLenghtInQuantums)
        {
            // Caps the seek at the scrolling capacity, counted in point steps from the measurement
            // start; 50 quantums at 100 ms with a larger capacity gives the start plus 5000.
            long lastQuantumToSeek = totalLenghtInQuantums < valuesToStoreForScrolling ? totalLenghtInQuantums : valuesToStoreForScrolling;
            return valuesHolder.MeasurementStartTime + graphTimeWindowHolder.MsForPoint * lastQuantumToSeek;
        }

        /// <summary>
        /// Unlike the live renderer, which only marks points for redraw, this scales and redraws
        /// the whole line at once.
        /// </summary>
        protected override void ProvokeRedraw()
        {
            ScaleValues();
            line.UpdatePoints(mappedValues);
            line.ResetMeshSize();
            line.Draw(false);
        }

        protected override void RedrawAfterBoundsChanged()
        {
            base.RedrawAfterBoundsChanged();
            ProvokeRedraw();
        }

        public override (string, string) GetMeasurementFile()
        {
            return DataRepository.Instance.CreateMeasurementFile(SessionID, measurementIdentifier);
        }

        public override long MeasurementStartTime => valuesHolder.MeasurementStartTime;
        /// <summary>
        /// Destroys the current line and re-runs Init with the stored arguments, which creates a
        /// new values holder and line and fetches the data again.
        /// </summary>
        public override void UpdateTimeRange()
        {
            line.DestroyMeshLineObj();
            Init(SessionID, measurementIdentifier, valuesHolder.MeasurementInWindow, bounds, ordinataRangeSetter, metadata, isForReport, graphTimeWindowHolder, rendererLegendUpdater);
        }

        /// <summary>
        /// Once the last relative time passes one screen and data has arrived, scrolls by one step
        /// per new time, with a negative sign.
        /// </summary>
        public override void ManualUpdateByTime(List<long> absTimes, List<long> relTimes)
        {
            if (relTimes.Last() > graphTimeWindowHolder.MsOnScreen && initialized)
            {
                ScrollGraph(-absTimes.Count);
            }
        }

        public override void ManualUpdateInStoppedMeasurement()
        {
        }

        public override void OnScalingStarted()
        {
        }

        public override void OnScalingEnded()
        {
        }

        /// <summary>
        /// The duration between the earliest and latest recorded times.
        /// </summary>
        public override long GetSessionLength()
        {
            return savedMeasurementData.MaxTimeTotal - savedMeasurementData.MinTimeTotal;
        }

        public override void OnSensorChangedConnectionState(bool state)
        {
        }

        /// <summary>
        /// Replaces only the window holder and measurement info; no data is reloaded.
        /// </summary>
        public override void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo, GraphTimeWindowHolder graphTimeWindowHolder, long newLastUpdateTime)
        {
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            valuesHolder.SetMeasurementInWindow(measurementInWindowInfo);
        }

        public override ChosenSensorData GetChosenSensorData()
        {
            // The false argument marks the renderer as not live, matching IsLive.
            return new ChosenSensorData(false, SessionID, valuesHolder.SensorData, valuesHolder.MeasurementIndex, measurementIdentifier, metadata);
        }

        /// <summary>
        /// There is nothing to stop, so the callback runs immediately.
        /// </summary>
        public override void StopOnGettingReport(Action action)
        {
            action();
        }

        public override void StopMeasurement(bool clearAfterStop)
        {
        }

        /// <summary>
        /// Removes the legend entry keyed by session ID.
        /// </summary>
        protected void OnDestroy()
        {
            rendererLegendUpdater.RemoveRendererLegend(SessionID, false);
        }
    }
}
