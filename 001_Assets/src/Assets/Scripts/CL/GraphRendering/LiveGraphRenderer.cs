/*
 * Draws a sensor's graph while its measurement is recorded: it appends points by time, drops the
 * oldest ones, and redraws either the whole line or only the new tail. Two states, RunningState
 * and PausedState, decide whether the graph may be scrolled and what pausing or resuming does.
 * Pausing asks the values holder to pause and then reloads recent values from the database;
 * resuming resizes the graph and relaunches the holder. Init must run before any other call,
 * because it builds the values holder, the point lists, the line and the draw callbacks.
 * valuesAddedToRedraw is the shared counter: AddPointToShow raises it, ProvokeRedraw inflates it
 * and the draw callbacks reset it to zero.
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
    public class LiveGraphRenderer : GraphRendererBase
    {
        /// <summary>
        /// Counts the points appended since the last drawing pass and decides between a tail-only
        /// and a full redraw; only AfterValuesScaledDrawOnlyNew and AfterValuesScaledDrawAll reset
        /// it to zero.
        /// </summary>
        private int valuesAddedToRedraw;
        /// <summary>
        /// Holds the current pause state, which starts as RunningState in Init and changes only
        /// through SwitchPause or SetRunningState.
        /// </summary>
        private IGraphState graphState;
        private IRendererSynchronizer synchronizer;
        public override bool IsLive => true;
        public override bool IsDetached { get; set; }
        /// <summary>
        /// Holds the visible point count from the last redraw; a change in it forces a full rebuild
        /// of the line points in RedrawPoints.
        /// </summary>
        private int previousPointsCount = 0;

        /// <summary>
        /// These callbacks start as no-ops, are bound to the real draw methods at the end of Init,
        /// and become no-ops again while scaling is in progress.
        /// </summary>
        private Action OnScaledRedrawNew = () => { };
        private Action OnScaledFullRedraw = () => { };

        /// <summary>
        /// Milliseconds subtracted on top of four screens when recent values are reloaded after a
        /// pause, so the query reaches 3000 ms further back.
        /// </summary>
        public const long DELAY_COMPENSATOR = 3 * 1000;

        /// <summary>
        /// Loaded values are shown exactly while the graph is paused.
        /// </summary>
        protected override bool IsShowingLoadedValues => graphState.InPause;
        public override string GetSessionID()
        {
            return DataRepository.Instance.CurrentSessionID;
        }

        public override void ClearScaleEvents()
        {
            ClearEvents();
        }

        protected override Vector2 GetDefaultValueRangeFromSensor()
        {
            return SensorsController.Instance.GetSensor(valuesHolder.SensorData.ID).GetValueRange(Channel);
        }

        /// <summary>
        /// Contract for the running and paused modes; SwitchPauseState carries out the transition's
        /// side effects and returns the state to store.
        /// </summary>
        protected interface IGraphState
        {
            IGraphState SwitchPauseState();

            void RunIfPaused();

            bool IsAbleToBeScrolled();

            bool InPause { get; }
        }

        public override bool IsAbleToBeScrolled()
        {
            return graphState.IsAbleToBeScrolled();
        }

        private class PausedState : IGraphState
        {
            private LiveGraphRenderer rendererInstance;

            public PausedState(LiveGraphRenderer graphRendererInstance)
            {
                rendererInstance = graphRendererInstance;
            }

            /// <summary>
            /// Resuming resizes the graph horizontally, relaunches the values holder and returns a
            /// running state.
            /// </summary>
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

            /// <summary>
            /// Resumes through SwitchPauseState and stores the running state it returns.
            /// </summary>
            public void RunIfPaused()
            {
                rendererInstance.SwitchPause(SwitchPauseState());
            }

            public bool InPause => true;
        }

        private class RunningState : IGraphState
        {
            private readonly LiveGraphRenderer rendererInstance;

            public RunningState(LiveGraphRenderer graphRendererInstance)
            {
                rendererInstance = graphRendererInstance;
            }

            /// <summary>
            /// Pausing asks the values holder to pause, which then reloads recent values, and
            /// returns a paused state.
            /// </summary>
            public IGraphState SwitchPauseState()
            {
                rendererInstance.OnPause();
                return new PausedState(rendererInstance);
            }

            public bool IsAbleToBeScrolled()
            {
                return false;
            }

            /// <summary>
            /// The graph is already running, so there is nothing to do.
            /// </summary>
            public void RunIfPaused()
            {
            }

            public bool InPause => false;
        }

        /// <summary>
        /// Appends one point per new absolute time with whatever value the holder has for it, which
        /// may be null. It then trims both lists to the scrolling capacity and redraws; an empty
        /// batch changes nothing.
        /// </summary>
        public override void ManualUpdateByTime(List<long> absTimes, List<long> relTimes)
        {
            if (absTimes.Count > 0)
            {
                foreach (var time in absTimes)
                {
                    var value = valuesHolder.TryGetValueByTime(time);
                    AddPointToShow(time, value);
                }

                // Times and values are trimmed by the same rule so their indexes stay paired. For
                // example, with capacity 1000 and 1003 entries, the three oldest entries of each
                // list are removed.
                RemoveExtraTimes();
                RemoveExtraValues();

                RedrawPoints();
            }
        }

        public override void ManualUpdateInStoppedMeasurement()
        {
            TryRedrawPointsInPause();
        }

        /// <summary>
        /// Redraws only when points were added or a redraw was provoked, and reports whether it
        /// redrew.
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
        /// Compares the visible count, capped at POINTS_ON_SCREEN_FIXED, with the count from the
        /// previous pass. A change forces a full rebuild; otherwise only the new tail is drawn when
        /// fewer points were added than fit on screen. For example, if the cap is reached both
        /// times and 3 points were added with 500 on screen, only those 3 are drawn.
        /// </summary>
        private void RedrawPoints()
        {
            var pointsCount = Mathf.Min(POINTS_ON_SCREEN_FIXED, valuesToShow.Count);

            if (previousPointsCount != pointsCount)
            {
                Redraw(true, false);
                previousPointsCount = pointsCount;
            }
            else
            {
                Redraw(false,  valuesAddedToRedraw < valuesOnScreenCount);
            }
        }
        
        /// <summary>
        /// Each added point counts toward the next redraw and is reported to the synchronizer.
        /// </summary>
        private void AddPointToShow(long time, float? value)
        {
            timesToShow.Add(time);
            valuesToShow.Add(value);
            valuesAddedToRedraw++;

            synchronizer.OnValueAddedToGraph();
        }

        /// <summary>
        /// Picks the right end of the loaded range. While recording, it is the window's last data
        /// time. Once stopped, it is four screens past the window start, capped at the recorded
        /// maximum: a start of 0 with 10000 ms on screen gives 40000, which is cut to 25000 if that
        /// is the last recorded time.
        /// </summary>
        public override void UpdateTimeRange()
        {
            (var startTime, var lastDataTime) = graphTimeWindowHolder.AbsTimesEdges;
            long lastTimeNeeded;
            if (valuesHolder.MeasurementInWindow.IsStopped)
            {
                lastTimeNeeded = startTime + (graphTimeWindowHolder.MsOnScreen * 4);

                //Check if we exceeded max recorded value
                if (lastTimeNeeded > savedMeasurementData.MaxTimeTotal)
                {
                    lastTimeNeeded = savedMeasurementData.MaxTimeTotal;
                }
            }
            else
            {
                lastTimeNeeded = lastDataTime;
            }
            RestartLineAfterTimeRangeUpdate(startTime, lastTimeNeeded);
        }

        /// <summary>
        /// Calls base.PrepareInitialValues rather than the override, because the override would
        /// clear the points just loaded. It then rebuilds the line and stores the visible count so
        /// the next RedrawPoints does not force another rebuild.
        /// </summary>
        private void RestartLineAfterTimeRangeUpdate(long startTime, long lastTimeNeeded)
        {
            SetTimesAndValuesAfterTimeRangeUpdated(() =>
                {
                    base.PrepareInitialValues();
                    line.DestroyMeshLineObj();
                    InitializeLine();
                    previousPointsCount = Mathf.Min(POINTS_ON_SCREEN_FIXED, valuesToShow.Count);
                },
                startTime, lastTimeNeeded);
        }

        private void SetTimesAndValuesAfterTimeRangeUpdated(System.Action afterValuesSet, long startTime, long lastTimeNeeded)
        {
            // The last recorded time is -1 while the measurement runs and the saved maximum once
            // it has stopped.
            long lastRecordedTimeInSession = valuesHolder.MeasurementInWindow.IsStopped ? savedMeasurementData.MaxTimeTotal : -1;

            valuesHolder.GetValuesInTimeRange(startTime, lastTimeNeeded, lastRecordedTimeInSession, graphTimeWindowHolder.MsForPoint,
                (List<(long, float?)> points) =>
                {
                    // Replaces the shown points with the loaded ones; re-adding each through
                    // AddPointToShow also counts it for redraw and notifies the synchronizer.
                    valuesToShow.Clear();
                    timesToShow.Clear();

                    foreach ((long time, float? value) in points)
                    {
                        AddPointToShow(time, value);
                    }
                    // For a stopped measurement, the first and last loaded times become the bucket
                    // borders, so this path needs at least one point.
                    if (valuesHolder.MeasurementInWindow.IsStopped)
                    {
                        savedMeasurementData.SetBucketBorders(timesToShow[0], timesToShow.Last());

                        SetScrollOffsetWhenStartingFromZeroTime(points.Count);
                    }

                    // Marks every point for redraw, and only then does afterValuesSet rebuild the
                    // line.
                    ProvokeRedraw();
                    afterValuesSet();
                });
        }

        /// <summary>
        /// The order of steps matters. The point lists exist before PrepareInitialValues clears
        /// them, boundValues is read from the sensor before scale factors are computed, and the
        /// draw callbacks are bound only after the line exists. The values holder is launched after
        /// the ordinate range setter has been initialised.
        /// </summary>
        public void Init(SensorDataForWidget sensorData, MeasurementInWindowInfo measurementInWindow, SensorType type, BoundPositions windowBounds,
            IRendererSynchronizer synchronizer, OrdinataRangeSetter ordinataRangeSetter, GraphTimeWindowHolder graphTimeWindowHolder,
            IRendererLegendUpdater legendUpdater)
        {
            this.synchronizer = synchronizer;
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            SetRendererLegendUpdater(legendUpdater);

            var sensor = SensorsController.Instance.GetSensor(sensorData.ID);

            valuesHolder = new WidgetValuesHolder(sensorData, measurementInWindow.Index, measurementInWindow.StartTime, false, sensor, measurementInWindow);
            SetCountOfPointsToStoreForScrolling();

            sensorType = type;
            Label = sensor.GetSensorName();

            // Every new renderer starts in the running state.
            graphState = new RunningState(this);

            valuesToShow = new List<float?>();
            timesToShow = new List<long>();

            SetWindowBounds(windowBounds);

            ConnectedColor = defaultConnectedColor;

            boundValues = GetDefaultValueRangeFromSensor();

            PrepareInitialValues();
            InitializeLine();

            OnScaledRedrawNew = AfterValuesScaledDrawOnlyNew;
            OnScaledFullRedraw = AfterValuesScaledDrawAll;

            this.ordinataRangeSetter = ordinataRangeSetter;
            ordinataRangeSetter.Init(GetCurrentValueRangeOfRenderer(), this);

            valuesHolder.Launch();

            legendUpdater.AddNewRendererLegend(ConnectedColor, sensorData.ID, sensor.GetSensorName(), true);
        }

        /// <summary>
        /// Releases the chosen renderer, stops the values holder and removes this sensor's live
        /// legend entry.
        /// </summary>
        protected void OnDestroy()
        {
            ordinataRangeSetter.ResetChosenRenderer();

            valuesHolder.Terminate();
            rendererLegendUpdater.RemoveRendererLegend(valuesHolder.SensorData.ID, true);
        }

        /// <summary>
        /// Terminates the old values holder, then launches a new one for the new measurement with
        /// the same sensor data and sensor.
        /// </summary>
        private void ResetValuesHolder(MeasurementInWindowInfo measurementInWindow)
        {
            valuesHolder.Terminate();
            valuesHolder = new WidgetValuesHolder(valuesHolder.SensorData, measurementInWindow.Index, measurementInWindow.StartTime,
                false, valuesHolder.Sensor, measurementInWindow);
            valuesHolder.Launch();
        }

        /// <summary>
        /// Assigns fresh lists instead of clearing the current ones.
        /// </summary>
        public void ClearAllValueCollections()
        {
            valuesToShow = new List<float?>();
            timesToShow = new List<long>();
        }

        protected override void GetScaleFactor()
        {
            GetScaleFactor(boundValues.x, boundValues.y);
        }

        /// <summary>
        /// Clears the shown times and values before the base preparation, so every caller starts
        /// with empty lists.
        /// </summary>
        protected override void PrepareInitialValues()
        {
            valuesToShow.Clear();
            timesToShow.Clear();
            base.PrepareInitialValues();
        }

        protected override void RedrawAfterBoundsChanged()
        {
            base.RedrawAfterBoundsChanged();
            Redraw(false, false);
        }

        private void RemoveExtraValues()
        {
            int exceedingCount = valuesToShow.Count - valuesToStoreForScrolling;

            if (exceedingCount > 0)
            {
                valuesToShow.RemoveRange(0, exceedingCount);
            }
        }

        private void RemoveExtraTimes()
        {
            int exceedingCount = timesToShow.Count - valuesToStoreForScrolling;

            if (exceedingCount > 0)
            {
                timesToShow.RemoveRange(0, exceedingCount);
            }
        }

        public override string GetCaptionAndUnitsLabel()
        {
            return valuesHolder.MeasurementMetadata.Caption + ", " + valuesHolder.MeasurementMetadata.Units;
        }

        /// <summary>
        /// After a switch the structure is reset with empty lists; otherwise it is reset with the
        /// currently shown points.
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

        /// <summary>
        /// A full redraw, including a mesh size reset, happens when scaling changed the mapped
        /// values or the caller forces it. Otherwise drawOnlyNew chooses between drawing the new
        /// tail and drawing everything.
        /// </summary>
        private void Redraw(bool forceUpdatePoints, bool drawOnlyNew)
        {
            if (ScaleValues() || forceUpdatePoints)
            {
                line.UpdatePoints(mappedValues);
                line.ResetMeshSize();
                OnScaledFullRedraw();
            }
            else
            {
                if (drawOnlyNew)
                {
                    OnScaledRedrawNew();
                }
                else
                {
                    OnScaledFullRedraw();
                }
            }
        }
        /// <summary>
        /// Draws the last valuesAddedToRedraw points, then clears the counter.
        /// </summary>
        private void AfterValuesScaledDrawOnlyNew()
        {
            line.UpdatePoints(mappedValues);
            line.DrawOnlyNew(valuesAddedToRedraw);
            valuesAddedToRedraw = 0;
        }

        private void AfterValuesScaledDrawAll()
        {
            line.UpdatePoints(mappedValues);
            line.Draw(false);
            valuesAddedToRedraw = 0;
        }

        /// <summary>
        /// While scaling, the draw callbacks are no-ops, so valuesAddedToRedraw keeps growing until
        /// OnScalingEnded restores them.
        /// </summary>
        public override void OnScalingStarted()
        {
            base.OnScalingStarted();

            OnScaledRedrawNew = () => { };
            OnScaledFullRedraw = () => { };
        }

        public override void OnScalingEnded()
        {
            base.OnScalingEnded();

            OnScaledRedrawNew = AfterValuesScaledDrawOnlyNew;
            OnScaledFullRedraw = AfterValuesScaledDrawAll;
        }

        /// <summary>
        /// Elapsed milliseconds from the measurement start to now.
        /// </summary>
        public override long GetSessionLength()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds() - MeasurementStartTime;
        }

        /// <summary>
        /// Resumes only when paused; in the running state this does nothing.
        /// </summary>
        public void Run()
        {
            graphState.RunIfPaused();
        }

        /// <summary>
        /// Without clearing, values are reloaded through OnPause and the state becomes paused. With
        /// clearing, the holder is terminated, the lists are emptied and a forced redraw draws the
        /// empty line.
        /// </summary>
        public override void StopMeasurement(bool clearAfterStop)
        {
            if (!clearAfterStop)
            {
                OnPause();
                SwitchPause(new PausedState(this));
            }
            else
            {
                valuesHolder.Terminate();
                ClearAllValueCollections();
                SwitchPause(new PausedState(this));
                Redraw(true, false);
            }
        }

        /// <summary>
        /// The callback goes to OnPause, which runs it right after starting the database reload.
        /// </summary>
        public override void StopOnGettingReport(Action callback)
        {
            OnPause(callback);
            SwitchPause(new PausedState(this));
        } 

        /// <summary>
        /// Stores the given state without any transition side effects.
        /// </summary>
        private void SwitchPause(IGraphState newPauseState)
        {
            graphState = newPauseState;
        }

        protected override DataRepository.LoadValuesRequestInfo CreateLoadValuesRequestForFutureValues(string sensorID)
        {
            return default;
        }

        protected override bool IsForReport => false;

        public override string GetMeasurementIdentifier()
        {
            return DataRepository.GetMeasurementIdentifier(valuesHolder);
        }

        public override void OnSensorChangedConnectionState(bool state)
        {
            if (state)
            {
                OnSensorConnected();
            }
            else
            {
                OnSensorDisconnected();
            }
        }

        /// <summary>
        /// Takes the new time window, replaces the values holder, empties the lists, returns to the
        /// running state and restarts the line, in that order.
        /// </summary>
        public override void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo, GraphTimeWindowHolder graphTimeWindowHolder, long newLastUpdateTime)
        {
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            ResetValuesHolder(measurementInWindowInfo);
            ClearAllValueCollections();
            SetRunningState();
            RestartRendererLine();
        }

        public override ChosenSensorData GetChosenSensorData()
        {
            // The first argument is true here, matching IsLive.
            return new ChosenSensorData(true, GetSessionID(), valuesHolder.SensorData, valuesHolder.MeasurementInWindow, valuesHolder.MeasurementMetadata);
        }

        private void OnSensorDisconnected()
        {
            line.LineColor = Color.red;
            IsDetached = true;
        }

        private void OnSensorConnected()
        {
            IsDetached = false;
            line.LineColor = ConnectedColor;
        }

        /// <summary>
        /// The legend always receives the new colour, but the line is recoloured only while the
        /// sensor controller still has this sensor.
        /// </summary>
        public override void SetConnectedColor(Color color)
        {
            base.SetConnectedColor(color);
            rendererLegendUpdater.UpdateColorOfRenderer(ConnectedColor, valuesHolder.SensorData.ID, true);

            if (SensorsController.Instance.HasSensor(valuesHolder.SensorData.ID))
            {
                ForceSetConnectedColor();
            }
        }

        /// <summary>
        /// Below 501 quantums, the end lies that many point steps after the window start: a start
        /// of 10000 with 100 ms per point and 30 quantums gives 13000. Otherwise the end is the
        /// window's right edge.
        /// </summary>
        protected override long GetLastTimeToSeek(long totalLenghtInQuantums)
        {
            long lastTime;

            if (totalLenghtInQuantums < 501)
            {
                lastTime = graphTimeWindowHolder.AbsTimesEdges.Item1 + graphTimeWindowHolder.MsForPoint * totalLenghtInQuantums;
            }
            else
            {
                lastTime = graphTimeWindowHolder.AbsTimesEdges.Item2;
            }

            return lastTime;
        }

        /// <summary>
        /// Pushes the counter past valuesOnScreenCount so the next RedrawPoints draws everything
        /// instead of only new points.
        /// </summary>
        protected override void ProvokeRedraw()
        {
            valuesAddedToRedraw = valuesOnScreenCount + 1;
        }

        public override (string, string) GetMeasurementFile()
        {
            return DataRepository.Instance.CreateMeasurementFile(GetSessionID(), DataRepository.GetMeasurementIdentifier(valuesHolder));
        }

        public override long MeasurementStartTime => graphTimeWindowHolder.MeasurementStartTime;

        private void OnPause()
        {
            valuesHolder.OnPause(GetValuesFromDatabaseByTimestampsAsync);
        }

        /// <summary>
        /// The callback runs as soon as the reload has started; because the reload is async void,
        /// it may run before the data arrives.
        /// </summary>
        private void OnPause(Action callback)
        {
            valuesHolder.OnPause(() =>
            {
                GetValuesFromDatabaseByTimestampsAsync();
                callback();
            });
        }

        /// <summary>
        /// Reloads recent values after a pause. The lowest timestamp is now minus four screens
        /// minus DELAY_COMPENSATOR, so 10000 ms on screen reaches 43000 ms back. The maximum
        /// available time is awaited before the values request is issued.
        /// </summary>
        private async void GetValuesFromDatabaseByTimestampsAsync()
        {
            long lowestTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds() - graphTimeWindowHolder.MsOnScreen * 4 - DELAY_COMPENSATOR;
            var identifier = DataRepository.GetMeasurementIdentifier(valuesHolder);
            await DataRepository.Instance.GetMaxAvailableTimeInCurrentSession(identifier, OnGotAvailableMaxTime);

            DataRepository.Instance.GetLastValuesForMeasurementInCurrentSessionAsync(identifier, OnGotDataForScrollingWithDiscretization, lowestTimestamp,
                IsForReport);
        }

        /// <summary>
        /// Discretizes times and values sorted by time with addition of new point
        /// </summary>
        private void OnGotDataForScrollingWithDiscretization(List<long> times, List<float> values, List<long> uniqueTimes, long firstRequestedTime, long lastRequestedTime)
        {
            // Sizes the discretization to the recorded length in point steps, capped at the
            // scrolling capacity; 300 quantums with a capacity of 2000 gives 300 spans.
            long totalLengthInQuantums = savedMeasurementData.GetTotalLengthInQuantums(graphTimeWindowHolder.MsForPoint);
            long lastTimeToSeek = GetLastTimeToSeek(totalLengthInQuantums);

            int neededCountOfTimespans = (int) Math.Min(valuesToStoreForScrolling, totalLengthInQuantums);

            List<long> remappedTimes;
            List<float?> remappedValues;

            (remappedTimes, remappedValues) = DiscretizeValuesByTimestamps(times, values, neededCountOfTimespans, lastTimeToSeek);

            // When nothing can be shown, the current points are kept and an error is logged.
            if (remappedTimes.Count == 0)
            {
                Debug.LogError("remapped zero values");
                return;
            }

            // The first and last discretized times become the bucket borders before the data is
            // drawn.
            savedMeasurementData.SetBucketBorders(remappedTimes[0], remappedTimes.Last());
            SetDataAndRedraw(remappedTimes, remappedValues);
        }

        /// <summary>
        /// Replaces the state without resuming or relaunching anything.
        /// </summary>
        public void SetRunningState()
        {
            graphState = new RunningState(this);
        }
    }
}
