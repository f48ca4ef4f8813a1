/*
 * Draws a live stream sensor line that appends points as times arrive and can be paused for
 * scrolling. While running, ManualUpdateLiveByTime looks up a value for each new time, trims the
 * lists to the scroll store and redraws either the whole line or only the new points. Pausing
 * stops the values holder, which then starts an async load from DataRepository; the loaded values
 * are snapped to the window's point grid, the bucket borders are set and the line is redrawn.
 * valuesAddedToRedraw counts points waiting to be drawn, and ProvokeRedraw pushes it past the
 * on-screen count so the next draw is a full one. Only the paused state allows scrolling, and
 * scaling turns both after-mapping callbacks into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.Database;
using CL.GraphRendering.VisualGraphTools;
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class StreamGraphRendererLive : StreamGraphRenderer
    {
        #region IGraphRenderer

        public override ValueTypes Type
        {
            get { return ValueTypes.Live; }
        }

        public override bool IsShowingLoadedValues
        {
            // True while paused, because the paused line shows values loaded from the database.
            get { return graphState.InPause; }
        }

        public override string GetSessionID()
        {
            return DataRepository.Instance.CurrentSessionID;
        }

        public override MeasurementMetadata GetMeasurementMetadata()
        {
            return valuesHolder.MeasurementMetadata;
        }
        
        protected override Vector2 GetDefaultValueRangeFromSensor()
        {
            return SensorsController.Instance.GetSensor(valuesHolder.SensorData.ID).GetValueRange(Channel);
        }

        #endregion

        /// <summary>
        /// Extra milliseconds subtracted from the lowest timestamp requested after a pause.
        /// </summary>
        public const long DELAY_COMPENSATOR = 3 * 1000;
        /// <summary>
        /// Points added since the last draw; both after-mapping draws reset it to 0, and
        /// ProvokeRedraw sets it to valuesOnScreenCount + 1.
        /// </summary>
        private int valuesAddedToRedraw;
        private IGraphState graphState;
        /// <summary>
        /// Absolute time of the last point appended by ManualUpdateLiveByTime.
        /// </summary>
        private long lastShowTime;
        /// <summary>
        /// On-screen point count at the last full redraw; when it changes, RedrawPoints forces a
        /// full update.
        /// </summary>
        private int previousPointsCount;

        public override bool IsAbleToBeScrolled()
        {
            return graphState.IsAbleToBeScrolled();
        }
        
        /// <summary>
        /// An empty batch is ignored. Each time gets the holder's value for it, which may be null,
        /// and the tools are updated before both lists are cut back to valuesToStoreForScrolling
        /// from the front.
        /// </summary>
        public override void ManualUpdateLiveByTime(List<long> absTimes, List<long> relTimes)
        {
            if (absTimes.Count == 0)
            {
                return;
            }

            foreach (var time in absTimes)
            {
                var value = valuesHolder.TryGetValueByTime(time);
                AddPointToShow(time, value);
            }

            lastShowTime = absTimes[absTimes.Count - 1];

            synchronizer.UpdateTools();
            RemoveExtraTimes();
            RemoveExtraValues();

            RedrawPoints();
        }

        public override void ManualUpdateInStoppedMeasurement()
        {
            TryRedrawPointsInPause();
        }

        /// <summary>
        /// Draws in pause only when points are waiting, and reports whether it drew.
        /// </summary>
        private bool TryRedrawPointsInPause()
        {
            if (valuesAddedToRedraw > 0)
            {
                RedrawPoints();
                return true;
            }

            return false;
        }

        /// <summary>
        /// While the list is still filling up to POINTS_ON_SCREEN_FIXED, the count changes on each
        /// call and forces a full redraw. Once it stays the same, a batch of, say, 3 points with
        /// 500 on screen draws only the new points, while a counter raised by ProvokeRedraw to 501
        /// leads to a full draw.
        /// </summary>
        protected void RedrawPoints()
        {
            int pointsCount = Mathf.Min(POINTS_ON_SCREEN_FIXED, valuesToShow.Count);
            if (previousPointsCount != pointsCount)
            {
                Redraw(true);
                previousPointsCount = pointsCount;
                return;
            }

            Redraw(false, valuesAddedToRedraw < valuesOnScreenCount);
        }

        /// <summary>
        /// Times and values are added as a pair, so the two lists stay the same length.
        /// </summary>
        protected void AddPointToShow(long time, float? value)
        {
            timesToShow.Add(time);
            valuesToShow.Add(value);
            valuesAddedToRedraw++;
        }

        /// <summary>
        /// For a stopped measurement, the range runs from the left edge to four screens later,
        /// capped at the saved maximum; for example, an edge of 10,000 with 5,000 ms on screen asks
        /// up to 30,000. If there is no saved data, nothing happens. A running measurement uses the
        /// window's own edges.
        /// </summary>
        public override void UpdateTimeRange()
        {
            var timeRange = graphTimeWindowHolder.AbsTimesEdges;

            if (valuesHolder.MeasurementInWindow.IsStopped)
            {
                if (savedMeasurementData != null)
                {
                    long lastTimeNeeded = timeRange.Item1 + graphTimeWindowHolder.MsOnScreen * 4;
                    if (lastTimeNeeded > savedMeasurementData.MaxTimeTotal)
                    {
                        lastTimeNeeded = savedMeasurementData.MaxTimeTotal;
                    }

                    RestartLineAfterTimeRangeUpdate(timeRange.Item1, lastTimeNeeded);
                }

                return;
            }

            long endTime = timeRange.Item2;
            RestartLineAfterTimeRangeUpdate(timeRange.Item1, endTime);
        }

        /// <summary>
        /// Once the values arrive, the initial values are prepared again and the mesh is rebuilt.
        /// previousPointsCount is then updated so the next RedrawPoints does not force a full
        /// update merely because the count changed.
        /// </summary>
        private void RestartLineAfterTimeRangeUpdate(long startTime, long lastTimeNeeded)
        {
            SetTimesAndValuesAfterTimeRangeUpdated(() =>
            {
                base.PrepareInitialValues();
                line.DestroyMeshLineObj();
                InitializeLine();
                previousPointsCount = Mathf.Min(POINTS_ON_SCREEN_FIXED, valuesToShow.Count);
            }, startTime, lastTimeNeeded);
        }

        private void SetTimesAndValuesAfterTimeRangeUpdated(Action afterValuesSet,
            long startTime, long lastTimeNeeded)
        {
            // A running measurement passes -1 as its last available time; a stopped one passes the
            // saved maximum.
            long lastAvailableTime = valuesHolder.MeasurementInWindow.IsStopped
                ? savedMeasurementData.MaxTimeTotal
                : -1;
            valuesHolder.GetValuesInTimeRange(startTime, lastTimeNeeded, lastAvailableTime,
                graphTimeWindowHolder.MsForPoint, points =>
                {
                    // The callback replaces the shown lists completely, so only points inside the
                    // requested range remain.
                    valuesToShow.Clear();
                    timesToShow.Clear();
                    foreach (var point in points)
                    {
                        AddPointToShow(point.Item1, point.Item2);
                    }

                    synchronizer.UpdateTools();
                    // The stopped branch reads timesToShow[0], so it relies on the callback
                    // delivering at least one point.
                    if (valuesHolder.MeasurementInWindow.IsStopped)
                    {
                        savedMeasurementData.SetBucketBorders(timesToShow[0], timesToShow.Last());
                        SetScrollOffsetWhenStartingFromZeroTime(points.Count);
                    }

                    // ProvokeRedraw only raises the counter, so the line is actually drawn by the
                    // next RedrawPoints; the rebuild in afterValuesSet runs after this.
                    ProvokeRedraw();
                    afterValuesSet();
                });
        }

        #region Initialize

        /// <summary>
        /// Same set-up as the packet renderer, with two differences: the lists are prefilled before
        /// the line is created, and both redraw callbacks are assigned before the holder is
        /// launched.
        /// </summary>
        public void Init(SensorDataForWidget sensorData, MeasurementInWindowInfo measurementInWindow,
            BoundPositions windowBounds, IRendererSynchronizer synchronizer,
            OrdinataRangeSetter ordinataRangeSetter,
            GraphTimeWindowHolder graphTimeWindowHolder, IRendererLegendUpdater legendUpdater, bool isSloped)
        {
            Debug.Log(sensorData.ToString());

            this.isSloped = isSloped;
            this.synchronizer = synchronizer;
            SetInitialReferences(graphTimeWindowHolder, legendUpdater, windowBounds, ordinataRangeSetter);
            var sensorObject = SensorsController.Instance.GetSensor(sensorData.ID);
            valuesHolder =
                WidgetValuesHolderReal.CreateLive(sensorData, measurementInWindow.Index, measurementInWindow.StartTime,
                    measurementInWindow, sensorObject);
            graphState = new RunningState(this);
            SetCountOfPointsToStoreForScrolling();
            InitBaseRenderer(sensorObject.GetSensorName(), sensorObject.GetCaption(sensorData.Channel));
            FillListsIfNeeded();
            InitializeLine();
            OnMappedRedrawNew = AfterValuesMappedDrawOnlyNew;
            OnMappedFullRedraw = AfterValuesMappedDrawAll;
            valuesHolder.Launch();

            legendUpdater.AddNewRendererLegend(ConnectedColor, sensorData.ID, sensorObject.GetSensorName());
        }

        /// <summary>
        /// When the window has already advanced, it prefills with the newest absolute times and
        /// null values, then maps them. The count is PointsSinceStart, for example 120 times and
        /// 120 nulls; from 501 on it becomes POINTS_ON_SCREEN_FIXED, and below 1 nothing is added.
        /// </summary>
        private void FillListsIfNeeded()
        {
            if (graphTimeWindowHolder.PointsSinceStart < 1)
            {
                return;
            }

            int pointsInTheEnd;
            if (graphTimeWindowHolder.PointsSinceStart >= 501)
            {
                pointsInTheEnd = POINTS_ON_SCREEN_FIXED;
            }
            else
            {
                pointsInTheEnd = (int) graphTimeWindowHolder.PointsSinceStart;
            }

            timesToShow.AddRange(graphTimeWindowHolder.AbsTimesMS.TakeLast(pointsInTheEnd));
            valuesToShow.AddRange(Enumerable.Repeat<float?>(null, pointsInTheEnd));
            MapValues();
        }

        /// <summary>
        /// Unregisters from the range setter, terminates the holder at the last shown time or at
        /// now minus 300 ms, and removes this sensor's legend entry.
        /// </summary>
        protected void OnDestroy()
        {
            ordinataRangeSetter.OnRendererDestroyed(this);
            long stopTime = timesToShow.Count > 0 ? timesToShow.Last() : DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            valuesHolder.Terminate(null, stopTime);
            rendererLegendUpdater.RemoveRendererLegend(valuesHolder.SensorData.ID);
        }

        protected override void PrepareInitialValues()
        {
            // Empties the collections before the base class prepares its initial values.
            ClearAllValueCollections();
            base.PrepareInitialValues();
        }

        protected override void InitializeLine()
        {
            line = new MeshLine("Line",
                mappedValues, thickness * CanvasCL.Instance.CanvasScale,
                rootElement,
                ConnectedColor,
                sloped: isSloped);
            line.Draw(false);
        }

        /// <summary>
        /// Remaps after the bounds change; this forces a point update only when MapValues reports a
        /// change.
        /// </summary>
        protected override void RedrawAfterBoundsChanged()
        {
            base.RedrawAfterBoundsChanged();
            Redraw(false);
        }

        #endregion

        /// <summary>
        /// Drops the oldest values first; 850 values with a store of 800 lose the first 50.
        /// </summary>
        protected void RemoveExtraValues()
        {
            int extraValuesCount = valuesToShow.Count - valuesToStoreForScrolling;
            if (extraValuesCount > 0)
            {
                valuesToShow.RemoveRange(0,
                    extraValuesCount);
            }
        }

        protected void RemoveExtraTimes()
        {
            int extraValuesCount = timesToShow.Count - valuesToStoreForScrolling;
            if (extraValuesCount > 0)
            {
                timesToShow.RemoveRange(0, extraValuesCount);
            }
        }

        #region Label

        public override string GetCaptionAndUnitsLabel()
        {
            return valuesHolder.MeasurementMetadata.GetCaptionAndUnits();
        }

        public override string GetUnits()
        {
            return valuesHolder.MeasurementMetadata.GetUnits();
        }

        #endregion

        #region ValuesAdd_Draw

        /// <summary>
        /// After a switch the lists start empty; otherwise the current shown lists are passed in as
        /// the source.
        /// </summary>
        protected override void ResetValuesToShow(bool afterSwitch)
        {
            if (afterSwitch)
            {
                ResetStructureForValuesToShow(new List<float?>(), new List<long>());
                return;
            }

            ResetStructureForValuesToShow(valuesToShow, timesToShow);
        }

        // force full redraw even when scrolling
        protected override void FullRedraw()
        {
            Redraw(true);
        }

        /// <summary>
        /// MapValues is checked before forceUpdatePoints, so the values are always remapped even
        /// when the update is forced. A change or a forced update pushes all the points to the mesh
        /// and resizes it before the full callback runs. Otherwise drawOnlyNew chooses between the
        /// new-only and the full callback.
        /// </summary>
        private void Redraw(bool forceUpdatePoints = false, bool drawOnlyNew = false)
        {
            if (MapValues() || forceUpdatePoints)
            {
                line.UpdatePoints(mappedValues);
                line.ResetMeshSize();
                OnMappedFullRedraw();
                return;
            }

            if (drawOnlyNew)
            {
                OnMappedRedrawNew();
                return;
            }

            OnMappedFullRedraw();
        }

        /// <summary>
        /// Draws nothing itself; the raised counter makes the next RedrawPoints do a full draw and
        /// makes a paused update draw at all.
        /// </summary>
        protected override void ProvokeRedraw()
        {
            valuesAddedToRedraw = valuesOnScreenCount + 1;
        }

        #endregion

        #region RedrawPoint

        /// <summary>
        /// Both callbacks are no-ops until Init assigns them; scaling swaps them out and back
        /// again.
        /// </summary>
        private System.Action OnMappedRedrawNew = () => { };
        private System.Action OnMappedFullRedraw = () => { };

        private void AfterValuesMappedDrawOnlyNew()
        {
            line.UpdatePoints(mappedValues);
            // Passes the number of waiting points so the line draws only those, then clears the
            // count.
            line.DrawOnlyNew(valuesAddedToRedraw);
            valuesAddedToRedraw = 0;
            OnValuesRedrawn();
        }

        /// <summary>
        /// Both after-mapping paths reset the waiting count, because after either one every point
        /// has been drawn.
        /// </summary>
        private void AfterValuesMappedDrawAll()
        {
            UpdatePointsAndDrawLine(false);
            valuesAddedToRedraw = 0;
        }

        #endregion

        #region ScalingGraph

        public override void OnScalingStarted()
        {
            base.OnScalingStarted();
            OnMappedRedrawNew = () => { };
            OnMappedFullRedraw = () => { };
        }

        public override void OnScalingEnded()
        {
            base.OnScalingEnded();
            OnMappedRedrawNew = AfterValuesMappedDrawOnlyNew;
            OnMappedFullRedraw = AfterValuesMappedDrawAll;
            // Restores both callbacks and asks for a full redraw on the next update.
            ProvokeRedraw();
        }

        #endregion

        #region WindowStates_Pause/Run

        public override long GetSessionLength()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds() - MeasurementStartTime;
        }

        /// <summary>
        /// Resumes only from the paused state; the running state ignores this call.
        /// </summary>
        public void Run()
        {
            graphState.RunIfPaused();
        }

        /// <summary>
        /// Works like the packet renderer's stop, except that a stop without clearing loads the
        /// stored values from the database once the holder has stopped.
        /// </summary>
        public override void StopMeasurement(bool clearAfterStop)
        {
            long stopTime = timesToShow.Count > 0 ? timesToShow.Last() : DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            if (!clearAfterStop)
            {
                OnPause(stopTime);
                SwitchPause(new PausedState(this));
                return;
            }

            valuesHolder.Terminate(null, stopTime);
            ClearAllValueCollections();
            SwitchPause(new PausedState(this));
            Redraw(true);
        }

        /// <summary>
        /// The database load is an async void method, so the callback runs right after the load has
        /// started, without waiting for it to finish.
        /// </summary>
        public override void StopOnGettingReport(Action callback)
        {
            long stopTime = timesToShow.Count > 0 ? timesToShow.Last() : DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            OnPause(callback, stopTime);
            SwitchPause(new PausedState(this));
        }

        private void SwitchPause(IGraphState newPauseState)
        {
            graphState = newPauseState;
        }

        #endregion

        protected override DataRepository.LoadValuesRequestInfo CreateLoadValuesRequestForFutureValues(string sensorID)
        {
            // Live graphs request no future values, so an empty request is returned.
            return new DataRepository.LoadValuesRequestInfo();
        }

        public override bool IsForReport
        {
            get { return false; }
        }

        public override string GetMeasurementIdentifier()
        {
            return DataRepository.GetMeasurementIdentifier(valuesHolder);
        }

        public override void OnSensorChangedConnectionState(bool state)
        {
            if (state)
            {
                OnSensorConnected();
                return;
            }

            OnSensorDisconnected();
        }

        public override void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo,
            GraphTimeWindowHolder graphTimeWindowHolder)
        {
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            ResetValuesHolder(measurementInWindowInfo);
            ClearAllValueCollections();
            SetRunningState();
            RestartRendererLine();
        }


        public override ChosenSensorData GetChosenSensorData()
        {
            return new ChosenSensorData(ValueTypes.Live, GetSessionID(), valuesHolder.SensorData,
                valuesHolder.MeasurementInWindow,
                valuesHolder.MeasurementMetadata);
        }

        private void OnSensorDisconnected()
        {
            line.LineColor = Color.red;
        }

        private void OnSensorConnected()
        {
            line.LineColor = ConnectedColor;
        }

        public override void SetConnectedColor(Color color)
        {
            // The legend colour is always updated, but the line colour is forced only while the
            // controller still knows the sensor.
            base.SetConnectedColor(color);
            rendererLegendUpdater.UpdateColorOfRenderer(ConnectedColor, valuesHolder.SensorData.ID);
            if (SensorsController.Instance.HasSensor(valuesHolder.SensorData.ID))
            {
                ForceSetConnectedColor();
            }
        }

        public override (string, string, bool) GetMeasurementFile()
        {
            return DataRepository.Instance.CreateMeasurementFile(GetSessionID(),
                DataRepository.GetMeasurementIdentifier(valuesHolder));
        }

        public override long MeasurementStartTime
        {
            get { return graphTimeWindowHolder.MeasurementStartTime; }
        }

        #region GraphStates

        private void OnPause(long stopTime)
        {
            // Once the holder has stopped, the recent values are loaded from the database to fill
            // the paused, scrollable line.
            valuesHolder.OnStop(GetValuesFromDatabaseByTimestampsAsync, stopTime);
        }

        private void OnPause(Action callback, long stopTime)
        {
            valuesHolder.OnStop(() =>
            {
                GetValuesFromDatabaseByTimestampsAsync();
                callback();
            }, stopTime);
        }

        /// <summary>
        /// Example: now 100,000 with 5,000 ms on screen gives 100,000 - 20,000 - 3,000 = 77,000,
        /// but never less than the start minus 360. The maximum available time is awaited and
        /// stored first; the values are then requested from one millisecond before that lower
        /// bound.
        /// </summary>
        private async void GetValuesFromDatabaseByTimestampsAsync()
        {
            long timestampOfStopping = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            long lowestTimestamp = timestampOfStopping - graphTimeWindowHolder.MsOnScreen * 4 - DELAY_COMPENSATOR;
            long earliestTime = MeasurementStartTime - 360;
            if (lowestTimestamp < earliestTime)
            {
                lowestTimestamp = earliestTime;
            }

            string identifier = DataRepository.GetMeasurementIdentifier(this.valuesHolder);
            long maxTime = await DataRepository.Instance.GetMaxAvailableTimeInCurrentSession(identifier);
            SetMaxAvailableTime(maxTime);
            DataRepository.Instance.GetLastValuesForMeasurementInCurrentSessionAsync(identifier,
                OnGotDataForScrollingWithDiscretization, lowestTimestamp - 1, IsForReport, -1);
        }

        private void OnGotDataForScrollingWithDiscretization(List<long> times, List<float> values,
            List<long> uniqueTimes, long firstRequestedTime, long lastRequestedTime)
        {
            // Uses the last shown time as the end, or the discretized saved maximum when nothing
            // is shown.
            long recalculatedMaxTime = timesToShow.Count > 0 ? timesToShow.Last() : savedMeasurementData.GetMaxTimeTotalDiscretized(graphTimeWindowHolder, true);
            savedMeasurementData.SetCalculatedMaxTotalDiscretizedTime(recalculatedMaxTime);
            // Example: with 10,000 ms since the start and 10 ms per point, the result is min(999,
            // store) + 1, so a store of 800 gives 801 points and a store of 2,000 gives 1,000.
            long pointsToStore = Math.Min(
                (recalculatedMaxTime - MeasurementStartTime) / graphTimeWindowHolder.MsForPoint - 1,
                valuesToStoreForScrolling) + 1;

            // With no data, the window length is compared with MsForPoint times 2003. If it is
            // longer, only that last span gets bucket borders. If it is shorter, the buckets run
            // from the start to the window end and are filled with nulls on the point grid. If the
            // two are equal, nothing is set.
            if (times.Count == 0)
            {
                Debug.LogError("has no value in this time window");

                long firstDiscretizedTime = GetDiscretizedTimestamp(firstRequestedTime);
                int pointsOnScreenCount = graphTimeWindowHolder.MsForPoint * 2003;
                long offsetEndInMs = graphTimeWindowHolder.AbsTimesEdges.Item2 - firstDiscretizedTime;
                if (offsetEndInMs > pointsOnScreenCount)
                {
                    long lastDiscretizedTime = graphTimeWindowHolder.AbsTimesEdges.Item2 - pointsOnScreenCount;
                    savedMeasurementData.SetBucketBorders(lastDiscretizedTime, graphTimeWindowHolder.AbsTimesEdges.Item2);
                }
                else if (offsetEndInMs < pointsOnScreenCount)
                {
                    long lastDiscretizedTime = MeasurementStartTime;
                    savedMeasurementData.SetBucketBorders(lastDiscretizedTime, graphTimeWindowHolder.AbsTimesEdges.Item2);
                    List<long> remappedTimes = new List<long>();
                    List<float?> remappedValues = new List<float?>();
                    // One null per grid step plus one; a 5,000 ms bucket at 10 ms per point gives
                    // 501 points, starting at the measurement start.
                    long totalLength = savedMeasurementData.BucketLengthInMS / graphTimeWindowHolder.MsForPoint + 1;
                    long incrementalTime = MeasurementStartTime;
                    for (int i = 0; i < totalLength; i++)
                    {
                        remappedTimes.Add(incrementalTime);
                        incrementalTime += graphTimeWindowHolder.MsForPoint;
                        remappedValues.Add(null);
                    }

                    SetDataAndRedraw(remappedTimes, remappedValues);
                }

                return;
            }

            // The loaded samples are snapped to grid times that end at recalculatedMaxTime, with
            // at most pointsToStore points.
            var mappedData = DiscretizeValuesByTimestamps(times, values,
                pointsToStore, recalculatedMaxTime, true, null);
            var remappedTimesN = mappedData.Item1;
            var remappedValuesN = mappedData.Item2;

            if (remappedTimesN.Count == 0)
            {
                Debug.LogError("remapped zero values");
                return;
            }

            // The bucket borders follow the first and last discretized times before the line is
            // redrawn.
            savedMeasurementData.SetBucketBorders(remappedTimesN[0], remappedTimesN.Last());

            SetDataAndRedraw(remappedTimesN, remappedValuesN);
        }

        /// <summary>
        /// Rounds up to the next grid time from the start: with a start of 1,000 and 10 ms per
        /// point, 1,025 becomes 1,030, and anything at or below the start returns the start.
        /// MsForPoint must be positive, or the loop never ends.
        /// </summary>
        private long GetDiscretizedTimestamp(long timestamp)
        {
            long time = MeasurementStartTime;
            while (timestamp > time)
            {
                time += graphTimeWindowHolder.MsForPoint;
            }

            return time;
        }
        /// <summary>
        /// The states also decide whether the user may scroll the line.
        /// </summary>
        protected interface IGraphState
        {
            IGraphState SwitchPauseState();
            void RunIfPaused();
            bool IsAbleToBeScrolled();
            bool InPause { get; }
        }

        public void SetRunningState()
        {
            graphState = new RunningState(this);
        }

        /// <summary>
        /// Paused state: scrolling is allowed, and Run resumes by resizing horizontally and
        /// relaunching the holder.
        /// </summary>
        private class PausedState : IGraphState
        {
            private StreamGraphRendererLive rendererInstance;

            public PausedState(StreamGraphRendererLive instance)
            {
                rendererInstance = instance;
            }

            public IGraphState SwitchPauseState()
            {
                rendererInstance.HorizontalResize(true);
                rendererInstance.valuesHolder.Launch();
                return new RunningState(rendererInstance);
            }

            public bool IsAbleToBeScrolled()
            {
                return true;
            }

            public void RunIfPaused()
            {
                rendererInstance.SwitchPause(SwitchPauseState());
            }

            public bool InPause
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Running state: scrolling is off, and pausing stops at now minus 360 ms, which also
        /// starts the database load through OnPause.
        /// </summary>
        private class RunningState : IGraphState
        {
            private readonly StreamGraphRendererLive rendererInstance;

            public RunningState(StreamGraphRendererLive instance)
            {
                rendererInstance = instance;
            }

            public IGraphState SwitchPauseState()
            {
                const long DelayCompensator = 360;
                long stopTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - DelayCompensator;
                rendererInstance.OnPause(stopTime);
                return new PausedState(rendererInstance);
            }

            public bool IsAbleToBeScrolled()
            {
                return false;
            }

            public void RunIfPaused()
            {
                return;
            }

            public bool InPause
            {
                get { return false; }
            }
        }

        #endregion
    }
}
