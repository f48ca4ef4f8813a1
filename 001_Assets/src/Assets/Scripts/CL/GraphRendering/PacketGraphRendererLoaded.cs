/*
 * Draws a stored measurement as a line instead of a live stream, so the live-control overrides do
 * nothing or return right away. There are two Init paths. The database path decodes the
 * measurement identifier, builds a loaded values holder, asks the repository asynchronously for
 * the time range and entry count, then loads packets and shows the one at the current relative
 * time. The pairs path takes a prepared packet and resampled values from a pairs holder.
 * fromPairsModeEnabled selects between them for start time, caption, comparison and legend
 * removal. RestartMeasurement re-runs the database path with the stored state.
 */
using Assets.Scripts.CL.UI;
using Assets.Scripts.CL.GraphRendering;
using Assets.Scripts.CL.Database;
using System;
using System.Linq;
using UnityEngine;
using UniRx.Async;
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;

namespace Assets.Scripts.CL.GraphRendering
{
    public class PacketGraphRendererLoaded : PacketGraphRenderer
    {
        private MeasurementMetadata metadata;
        private string measurementIdentifier;
        private bool isForReport;
        private bool initialized;
        /// <summary>
        /// Session ID under which the pairs-mode legend was added, kept so OnDestroy can remove the
        /// same entry.
        /// </summary>
        private string pairsLegendSessionID;

        private string SessionID { get; set; }

        public override ValueTypes Type => ValueTypes.Loaded;
        public override bool IsShowingLoadedValues => true;


        public override string GetSessionID()
        {
            return SessionID;
        }
        
        public override MeasurementMetadata GetMeasurementMetadata()
        {
            return metadata;
        }

        public override bool IsForReport => isForReport;

        public override (string, string, bool) GetMeasurementFile()
        {
            return DataRepository.Instance.CreateMeasurementFile(SessionID, measurementIdentifier);
        }

        /// <summary>
        /// The stored time span, as for a loaded stream.
        /// </summary>
        public override long GetSessionLength()
        {
            // Example: with a MaxTimeTotal of 9000 and a MinTimeTotal of 4000 the length is 5000.
            return savedMeasurementData.MaxTimeTotal - savedMeasurementData.MinTimeTotal;
        }


        public override string GetMeasurementIdentifier()
        {
            return measurementIdentifier;
        }

        public override string GetUnits()
        {
            return metadata.Units;
        }

        protected override Vector2 GetDefaultValueRangeFromSensor()
        {
            return new Vector2(metadata.MinValue, metadata.MaxValue);
        }

        public override void OnSensorChangedConnectionState(bool state)
        {
            // no need for this function in Loaded mode, we get data only from DB/file
        }

        public override void StopOnGettingReport(Action action)
        {
            // Nothing has to be stopped for stored data, so the continuation runs at once.
            action.Invoke();
        }

        public override void StopMeasurement(bool clearAfterStop)
        {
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

        protected override void ProvokeRedraw()
        {
            // The values are mapped to positions before the line is rebuilt from them.
            MapValues();
            UpdatePointsAndDrawLine(true);
        }

        protected void OnDestroy()
        {
            // Removes the legend entry under SessionID. In pairs mode the legend was added under
            // the repository's session ID captured at Init, while SessionID stays unset.
            rendererLegendUpdater.RemoveRendererLegend(fromPairsModeEnabled ? pairsLegendSessionID : SessionID);
        }

        private void SetupValuesHolderAndMeasurement(string fullMeasurementIdentifier, string sessionID, bool isForReport, MeasurementInWindowInfo measurementInWindowInfo)
        {
            measurementIdentifier = fullMeasurementIdentifier;
            var decodedMeasurementIdentifier = DataRepository.DecodeMeasurementIdentifier(fullMeasurementIdentifier);
            Debug.Log(decodedMeasurementIdentifier.Item2.ToString());
            this.isForReport = isForReport;
            SessionID = sessionID;

            // The three decoded parts are passed to CreateLoaded in the order second, first,
            // third.
            valuesHolder = WidgetValuesHolderReal.CreateLoaded(
                decodedMeasurementIdentifier.Item2,
                decodedMeasurementIdentifier.Item1,
                decodedMeasurementIdentifier.Item3,
                measurementInWindowInfo);
        }

        protected override void InitializeLine()
        {
            // Line thickness is scaled by the canvas; a thickness of 2 at canvas scale 1.5 gives
            // 3.
            line = new MeshLine("Line", mappedValues, thickness * CanvasCL.Instance.CanvasScale,
                rootElement, ConnectedColor, isSloped);
        }

        protected override void ResetValuesToShow(bool afterSwitch)
        {
            ClearAllValueCollections();
        }

        public override void UpdateTimeRange()
        {
            Debug.LogError("You can't update time range in loaded packet mode");
        }

        public override void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo, GraphTimeWindowHolder graphTimeWindowHolder)
        {
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            // Sets the view back to relative time 0 before the holder takes the new window info.
            // The old mesh is destroyed so that Init does not leave a second line behind.
            graphTimeWindowHolder.SetCurrentRelativeTime(0);
            valuesHolder.SetMeasurementInWindow(measurementInWindowInfo);
            line.DestroyMeshLineObj();
            Init(SessionID, measurementIdentifier, valuesHolder.MeasurementInWindow, bounds, synchronizer, ordinataRangeSetter, metadata, 
                isForReport, graphTimeWindowHolder, rendererLegendUpdater, isSloped);
        }

        /// <summary>
        /// The values holder is built before metadata, base labels and the line are set up. Loading
        /// then starts without waiting, so the legend is added while the data may still be
        /// arriving.
        /// </summary>
        public void Init(string sessionID, string fullMeasurementIdentifier, MeasurementInWindowInfo measurementInWindowInfo,
            BoundPositions windowBounds, IRendererSynchronizer synchronizer, OrdinataRangeSetter ordinataRangeSetter, MeasurementMetadata metadata, bool isForReport,
            GraphTimeWindowHolder graphTimeWindowHolder, IRendererLegendUpdater legendUpdater, bool isSloped)
        {
            this.synchronizer = synchronizer;
            this.isSloped = isSloped;
            SetInitialReferences(graphTimeWindowHolder, legendUpdater, windowBounds, ordinataRangeSetter);
            SetupValuesHolderAndMeasurement(fullMeasurementIdentifier, sessionID, isForReport, measurementInWindowInfo);

            this.metadata = metadata;
            OnMappedFullRedraw = AfterValuesMappedDrawAll;
            InitBaseRenderer(metadata.SensorLabel, metadata.Caption);
            InitializeLine();
            LoadValuesFromDatabaseAsync();
            legendUpdater.AddNewRendererLegend(ConnectedColor, SessionID, Label);
        }

        /// <summary>
        /// Takes its sloped flag, labels and data from the pairs holder; no session ID or metadata
        /// is stored in this mode.
        /// </summary>
        public void Init(WidgetValuesHolderFromPairs pairsHolder, BoundPositions windowBounds, 
            IRendererSynchronizer synchronizer, OrdinataRangeSetter ordinataRangeSetter, 
            GraphTimeWindowHolder graphTimeWindowHolder, IRendererLegendUpdater legendUpdater)
        {
            this.synchronizer = synchronizer;
            this.isSloped = pairsHolder.IsSloped;
            SetInitialReferences(graphTimeWindowHolder, legendUpdater, windowBounds, ordinataRangeSetter);

            OnMappedFullRedraw = AfterValuesMappedDrawAll;
            fromPairsModeEnabled = true;
            this.pairsHolder = pairsHolder;
            InitBaseRenderer(pairsHolder.GetLabel(), pairsHolder.GetCaption());
            InitializeLine();
            GetInitialValuesFromSliceHolder();
            pairsLegendSessionID = DataRepository.Instance.CurrentSessionID;
            legendUpdater.AddNewRendererLegend(ConnectedColor, pairsLegendSessionID, Label);
        }

        private void GetInitialValuesFromSliceHolder()
        {
            displayingPacket = pairsHolder.GetPacketFromPairs();
            (var times, var values) = pairsHolder.GetResampledPacketFromPairs();
            // The displayed packet's single time is used as both the earliest and the latest edge.
            SetEdgeTimesForLoadedMeasurement(displayingPacket.Time, displayingPacket.Time);
            // A negative relative time here means no position has been chosen yet, and it is moved
            // to the left edge.
            if (graphTimeWindowHolder.CurrentRelativeTime < 0)
            {
                graphTimeWindowHolder.SetCurrentRelativeTime(0); // opening at left bound
            }
            // The resampled arrays replace whatever was shown, then tools are updated before the
            // redraw.
            ClearAllValueCollections();
            timesToShow = times;
            valuesToShow = values;
            synchronizer.UpdateTools();
            Redraw(true); // Redraws the main line, also updates Xaxis tools
        }

        /// <summary>
        /// The maximum, minimum and entry count are awaited one after another, and the edge times
        /// are set before the start position is chosen.
        /// </summary>
        private async void LoadValuesFromDatabaseAsync()
        {
            // check DataRepository for min and max
            var maxTime = await DataRepository.Instance.GetMaxAvailableTimeInSession(SessionID, measurementIdentifier);
            var minTime = await DataRepository.Instance.GetMinAvailableTimeInSession(SessionID, measurementIdentifier);
            var entriesCount = await DataRepository.Instance.GetEntryCountInSession(SessionID, measurementIdentifier);
            SetEdgeTimesForLoadedMeasurement(minTime, maxTime);
            if (graphTimeWindowHolder.CurrentRelativeTime < 0)
            {
                // Places the view at the first stored sample: with a minTime of 1500 and a start
                // time of 1000 the relative time becomes 500.
                var zero = minTime - MeasurementStartTime;
                graphTimeWindowHolder.SetCurrentRelativeTime(zero);
            }
            ((WidgetValuesHolderForPackets)valuesHolder).LoadPacketsFromStorage(minTime, maxTime, entriesCount, 
                graphTimeWindowHolder.CurrentRelativeTime, SessionID, measurementIdentifier, () =>
            {
                // Called once the packets are loaded; it shows the packet at the current relative
                // time.
                TryUpdatePacketByTime(-1, graphTimeWindowHolder.CurrentRelativeTime);
            });
        }

        public override long MeasurementStartTime => fromPairsModeEnabled ?
            pairsHolder.GetMeasurementStartTime() :
            valuesHolder.MeasurementStartTime;

        public override string GetCaptionAndUnitsLabel()
        {
            return fromPairsModeEnabled ?
            pairsHolder.GetCaptionAndUnits() :
            metadata.Caption + ", " + metadata.Units;
        }

        /// <summary>
        /// In pairs mode two renderers match only if both are loaded packet renderers whose pairs
        /// holders compare equal by parent; other renderer types never match.
        /// </summary>
        public override bool CompareData(GraphRendererBase anotherRenderer)
        {
            if (!fromPairsModeEnabled)
            {
                return base.CompareData(anotherRenderer);
            }
            if (anotherRenderer is PacketGraphRendererLoaded anotherLoadedPacketRenderer)
            {
                return pairsHolder.CompareParents(anotherLoadedPacketRenderer.pairsHolder);
            }
            return false;
        }

        public override ChosenSensorData GetChosenSensorData()
        {
            return fromPairsModeEnabled ?
            pairsHolder.GetChosenSensorData() :
            new ChosenSensorData(ValueTypes.Loaded, SessionID, valuesHolder.SensorData, valuesHolder.MeasurementIndex, measurementIdentifier, metadata);
        }

        /// <summary>
        /// Pairs data is never treated as ignoring values; the database mode asks its holder.
        /// </summary>
        public override bool IsIgnoringValues => fromPairsModeEnabled ? false : valuesHolder.IsIgnoringValues;
    }
}
