/*
 * Draws a live line for a packet-style sensor measurement and tracks whether that line is running
 * or paused. Init sets the references, creates a live values holder, a RunningState and a
 * MeshLine, and only then launches the holder. Full redraws after mapping go through
 * OnMappedFullRedraw, which scaling turns into a no-op and later restores. Stopping swaps in a
 * PausedState, whose SwitchPauseState resumes by resizing horizontally and launching the holder
 * again. Every stop uses the last shown time, or the current time minus 300 ms when no time is
 * shown yet.
 */
using System;
using System.Linq;
using Assets.Scripts.CL.Database;
using CL.GraphRendering.VisualGraphTools;
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class PacketGraphRendererLive : PacketGraphRenderer
    {
        /// <summary>
        /// Current running or paused state; each switch assigns a new state object rather than
        /// changing the old one.
        /// </summary>
        private IGraphState graphState;

        public override bool IsForReport
        {
            get { return false; }
        }

        public override string GetMeasurementIdentifier()
        {
            return DataRepository.GetMeasurementIdentifier(valuesHolder);
        }

        public override long MeasurementStartTime
        {
            get { return graphTimeWindowHolder.MeasurementStartTime; }
        }

        public override string GetCaptionAndUnitsLabel()
        {
            return valuesHolder.MeasurementMetadata.GetCaptionAndUnits();
        }

        public override string GetUnits()
        {
            return valuesHolder.MeasurementMetadata.GetUnits();
        }

        public override ValueTypes Type
        {
            get { return ValueTypes.Live; }
        }

        public override string GetSessionID()
        {
            return DataRepository.Instance.CurrentSessionID;
        }

        public override MeasurementMetadata GetMeasurementMetadata()
        {
            return valuesHolder.MeasurementMetadata;
        }

        public override ChosenSensorData GetChosenSensorData()
        {
            return new ChosenSensorData(ValueTypes.Live, GetSessionID(), valuesHolder.SensorData,
                valuesHolder.MeasurementInWindow,
                valuesHolder.MeasurementMetadata);
        }

        /// <summary>
        /// True shows the line in ConnectedColor, false shows it in red.
        /// </summary>
        public override void OnSensorChangedConnectionState(bool state)
        {
            if (state)
            {
                OnSensorConnected();
                return;
            }

            OnSensorDisconnected();
        }

        private void OnSensorDisconnected()
        {
            line.LineColor = Color.red;
        }

        private void OnSensorConnected()
        {
            line.LineColor = ConnectedColor;
        }

        /// <summary>
        /// Wall-clock milliseconds since the start held by the window holder; a start 1,500 ms ago
        /// gives 1500, so graphTimeWindowHolder must be set first.
        /// </summary>
        public override long GetSessionLength()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds() - MeasurementStartTime;
        }

        /// <summary>
        /// Looks the sensor up by the holder's sensor ID and asks it for the range of this
        /// renderer's channel.
        /// </summary>
        protected override Vector2 GetDefaultValueRangeFromSensor()
        {
            return SensorsController.Instance.GetSensor(valuesHolder.SensorData.ID).GetValueRange(Channel);
        }

        /// <summary>
        /// Builds the mesh over the current mappedValues with the thickness scaled to the canvas,
        /// then draws it once.
        /// </summary>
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
        /// Stores the new window holder, rebuilds the values holder for the new measurement,
        /// empties the shown collections, marks the graph running and restarts the line, in that
        /// order.
        /// </summary>
        public override void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo,
            GraphTimeWindowHolder graphTimeWindowHolder)
        {
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            ResetValuesHolder(measurementInWindowInfo);
            ClearAllValueCollections();
            SetRunningState();
            RestartRendererLine();
        }

        public override void StopMeasurement(bool clearAfterStop)
        {
            // Example: if the last shown time is 5,000, the holder stops at 5,000; with nothing
            // shown it stops at now minus 300 ms.
            long stopTime = timesToShow.Count > 0 ? timesToShow.Last() : DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            // Without clearing, the holder is stopped with an empty callback and the shown values
            // stay on screen; with clearing, the holder is terminated, the collections are emptied
            // and the line is fully redrawn.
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

        public override bool IsShowingLoadedValues
        {
            get { return false; }
        }

        public override (string, string, bool) GetMeasurementFile()
        {
            return DataRepository.Instance.CreateMeasurementFile(GetSessionID(), GetMeasurementIdentifier());
        }

        /// <summary>
        /// Stops at the last shown time, as StopMeasurement does, and answers once the values are
        /// saved.
        /// </summary>
        public override void StopOnGettingReport(Action callback)
        {
            // The caller's callback goes straight to the holder's OnStop, so it runs whenever the
            // holder invokes it.
            long stopTime = timesToShow.Count > 0 ? timesToShow.Last() : DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            valuesHolder.OnStop(callback, stopTime);
            SwitchPause(new PausedState(this));
        }

        /// <summary>
        /// A paused packet graph loads nothing, so only the shown packet is drawn again.
        /// </summary>
        public override void ManualUpdateInStoppedMeasurement()
        {
            Redraw(false);
        }

        protected override void ProvokeRedraw()
        {
            Redraw(true);
        }

        /// <summary>
        /// Packet graphs ignore afterSwitch and always start from empty collections.
        /// </summary>
        protected override void ResetValuesToShow(bool afterSwitch)
        {
            ClearAllValueCollections();
        }

        /// <summary>
        /// Recomputes the initial values, then destroys the old mesh object before building a new
        /// one over them, so only one mesh exists.
        /// </summary>
        public override void UpdateTimeRange()
        {
            PrepareInitialValues();
            line.DestroyMeshLineObj();
            InitializeLine();
        }

        /// <summary>
        /// Order matters: the references come first because the holder, the line and the legend use
        /// them, and the holder is launched only after the line and the redraw callback exist.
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
            InitializeLine();
            // Until scaling changes it, every full redraw after mapping draws all points.
            OnMappedFullRedraw = AfterValuesMappedDrawAll;
            valuesHolder.Launch();

            legendUpdater.AddNewRendererLegend(ConnectedColor, sensorData.ID, sensorObject.GetSensorName());
        }

        #region ScalingGraph

        /// <summary>
        /// While scaling runs, mapping causes no drawing.
        /// </summary>
        public override void OnScalingStarted()
        {
            base.OnScalingStarted();
            OnMappedFullRedraw = () => { };
        }

        public override void OnScalingEnded()
        {
            // Restores the full-draw callback and redraws at once, so the line catches up with the
            // final scale.
            base.OnScalingEnded();
            OnMappedFullRedraw = AfterValuesMappedDrawAll;
            ProvokeRedraw();
        }

        #endregion


        #region StatesSwitch

        /// <summary>
        /// Stops the holder at the given time with an empty callback; nothing is loaded afterwards.
        /// </summary>
        private void OnPause(long stopTime)
        {
            valuesHolder.OnStop(() => { }, stopTime);
        }

        private void SwitchPause(IGraphState newPauseState)
        {
            graphState = newPauseState;
        }

        public void SetRunningState()
        {
            graphState = new RunningState(this);
        }

        /// <summary>
        /// Paused state: resuming resizes horizontally, launches the holder and hands back a
        /// running state.
        /// </summary>
        private class PausedState : IGraphState
        {
            private PacketGraphRendererLive rendererInstance;

            public PausedState(PacketGraphRendererLive instance)
            {
                rendererInstance = instance;
            }

            public IGraphState SwitchPauseState()
            {
                rendererInstance.HorizontalResize(true);
                rendererInstance.valuesHolder.Launch();
                return new RunningState(rendererInstance);
            }

            public void RunIfPaused()
            {
                // Installs the state that SwitchPauseState returns, so calling Run while paused
                // resumes the graph.
                rendererInstance.SwitchPause(SwitchPauseState());
            }

            public bool InPause
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Running state: pausing stops the holder at now minus 360 ms and returns a paused state;
        /// RunIfPaused does nothing.
        /// </summary>
        private class RunningState : IGraphState
        {
            private readonly PacketGraphRendererLive rendererInstance;
            public RunningState(PacketGraphRendererLive instance)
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

            public void RunIfPaused()
            {
                return;
            }

            public bool InPause
            {
                get { return false; }
            }
        }

        /// <summary>
        /// The pair of states this renderer switches between; InPause tells which one is active.
        /// </summary>
        protected interface IGraphState
        {
            IGraphState SwitchPauseState();
            void RunIfPaused();
            bool InPause { get; }
        }

        #endregion
    }
}
