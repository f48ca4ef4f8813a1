/*
 * Drives a sensor graph widget that runs in one of two exclusive modes, stream or packet, each
 * backed by its own functionality object. CurrentMode starts Unset and is picked by the first
 * attach. Oscilloscopes become packet and sound sensors stream or packet after their config
 * windows. Other live sensors become stream, and loaded measurements and sensor lists decide from
 * their packet flag. EnableFunctionality then activates and initialises the matching
 * functionality. Most later calls reach it through GetSensorFunctionality, which throws while
 * Unset. Removing the last graph returns the mode to Unset and marks the block not initialized.
 */
using CL.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using UnityEngine;
using Assets.Scripts.CL.UI;
using Assets.Scripts.CL.GraphRendering;
using Newtonsoft.Json;

namespace Assets.Scripts.CL
{
    public class GraphComponents : SensorWidgetComponents<GraphBlock, GraphSensorFunctionality>, IScaling, IResizing
    {
        /// <summary>
        /// Unset means no functionality is chosen yet; Stream and Packet select
        /// graphFunctionalityStream or graphFunctionalityPacket.
        /// </summary>
        public enum Mode
        {
            Unset,
            Stream,
            Packet
        }

        [Header("Логика сенсорного графика потоковая")]
        [SerializeField] private GraphFunctionalityStream graphFunctionalityStream;

        [Header("Логика сенсорного графика пакетная")]
        [SerializeField] private GraphFunctionalityPacket graphFunctionalityPacket;

        [SerializeField] private OscillographConfigWindow oscillographConfigWindow;
        [SerializeField] private SoundSensorConfigWindow soundSensorConfigWindow;

        [SerializeField] private GraphToolsController graphToolsController;

        [SerializeField] private GraphWindowController windowController;

        /// <summary>
        /// Holds the view only when Init runs before a mode is chosen; EnableFunctionality passes
        /// it to the functionality later.
        /// </summary>
        private GraphSensorView graphView;

        private Mode CurrentMode { get; set; }

        /// <summary>
        /// Localization label keys for the red messages shown through LoadingProgress when an
        /// action cannot proceed.
        /// </summary>
        private const string CANT_MIX_SENSOR_TYPES_LABEL = "newcl_label_1581";
        private const string NO_ACTIVE_RENDERERS_LABEL = "newcl_label_1643";
        private const string NO_ACTIVE_MARKS_LABEL = "newcl_label_1644";
        private const string NO_VALID_VALUES_LABEL = "newcl_label_1645";
        private const string NO_DATA_FOR_EXPORT_LABEL = "newcl_label_1656";

        /// <summary>
        /// Created in Awake so EnableFunctionality always has an object to pass. It is replaced
        /// wholesale by TrySetLockedPreferencesOnGraph.
        /// </summary>
        private LockedPreferencesOnGraph lockedPreferences;

        protected override void Awake()
        {
            base.Awake();

            // Both functionalities get the window controller and the block id getter here, before
            // either is enabled. Whichever mode is picked later already has them.
            EarlyReferenceSettings();
            lockedPreferences = new LockedPreferencesOnGraph();
        }

        private void OnEnable()
        {
            // Subscriptions are undone in OnDisable, so a disabled graph ignores dropdown changes
            // and sensor connections.
            SubscribeToDropdownHandlers();
            SensorsController.Instance.OnSensorStateChanged += OnSensorStateChanged;
        }

        private void OnDisable()
        {
            UnSubscribeFromDropdownHandlers();
            SensorsController.Instance.OnSensorStateChanged -= OnSensorStateChanged;
        }

        private void OnSensorStateChanged(ISensor sensor, bool state)
        {
            // Only a graph with no mode yet tries to attach a locked sensor by name when a
            // sensor's state changes.
            if (CurrentMode == Mode.Unset)
                TryAttachLockedSensorOnConnection(sensor.SensorData.sensorName);
        }

        /// <summary>
        /// Callers must set CurrentMode first. Any call made while Unset throws, which is why
        /// several public methods check the mode before calling this.
        /// </summary>
        public GraphSensorFunctionality GetSensorFunctionality()
        {
            switch (CurrentMode)
            {
                case Mode.Unset:
                    throw new Exception(
                        "Tried to GetSensorFunctionality() in wrong time (no mode set). Fix calls order");
                case Mode.Stream:
                    return graphFunctionalityStream;
                case Mode.Packet:
                    return graphFunctionalityPacket;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override bool HasSensorLogic()
        {
            // Logic is present exactly when a mode has been chosen.
            return CurrentMode != Mode.Unset;
        }

        public override GraphSensorFunctionality GetConcreteSensorLogic()
        {
            return GetSensorFunctionality();
        }

        private void EarlyReferenceSettings()
        {
            graphFunctionalityStream.EarlyInit(windowController, GetBlockId);
            graphFunctionalityPacket.EarlyInit(windowController, GetBlockId);
        }

        public void Init(GraphSensorView view)
        {
            // With an active functionality the view goes straight to it. Otherwise it is stored in
            // graphView for EnableFunctionality, and the locker buttons are wired in both cases.
            if (!TryInvokeOnSensorLogic(graphFunc =>
                {
                    graphFunc.Init(TryAttachLockedSensorOnConnection, SwitchOscilloscopeWindow, lockedPreferences);
                    graphFunc.InitView(view);
                }))
                graphView = view;

            view.InitLockerButtons(SensorLocker);
        }

        public override (bool found, ChosenSensorData chosenSensorData) TryGetChosenSensorData()
        {
            return TryInvokeOnSensorLogicDefaultResult(graphFunc =>
            {
                // Drops the channel list from the functionality's triple and keeps the found flag
                // and sensor data.
                var (found, chosenSensorData, _) = graphFunc.GetChosenSensorData();
                return (found, chosenSensorData);
            }).Item2;
        }

        public override (bool, ChosenSensorData, List<int>)
            GetChosenSensorData()
        {
            return TryInvokeOnSensorLogicDefaultResult(graphFunc => graphFunc.GetChosenSensorData()).Item2;
        }

        public override Dictionary<ChosenSensorData, List<int>>
            GetAllAttachedLiveSensorsWithActiveChannels()
        {
            return TryInvokeOnSensorLogicNewResult(
                graphFunc => graphFunc.GetAllAttachedLiveSensorsWithActiveChannels()).Item2;
        }

        protected override bool HasAttachedSensor(SensorDataForWidget data)
        {
            return TryInvokeOnSensorLogicDefaultResult(graphFunc => graphFunc.IsSensorAttached(data)).Item2;
        }

        public void DetachSensor()
        {
            // Throws if no mode is set. Once no graph is left, the mode resets, so the next attach
            // may choose the other mode.
            var functionality = GetSensorFunctionality();
            functionality.DetachLastSensorAndUpdateUI();
            if (!functionality.AnyGraphAttached())
                ResetCurrentModeAndBlock();
        }

        public override void TryAttachLiveSensor(SensorDataForWidget sensorData)
        {
            if (CurrentMode == Mode.Unset)
            {
                // Oscilloscopes always use packet mode. Mode, tools, abscissa length and
                // attachment are set only inside the window's confirm callback.
                if (sensorData.Code == SensorData.CODE_OSCILLOSCOPE)
                {
                    oscillographConfigWindow.Open(sensorData, (time, oscillographPreference) =>
                    {
                        CurrentMode = Mode.Packet;
                        // The tools get true for stream and false for packet, the same rule used
                        // at every other Init call here.
                        graphToolsController.Init(false);
                        EnableFunctionality();
                        graphFunctionalityPacket.SetAbscissaLengthMS(time);
                        // Attach comes after EnableFunctionality and the abscissa length, since
                        // GetSensorFunctionality inside it needs the mode already set.
                        Attach(sensorData);
                        LockedOscillographPreferencesOnPages.Instance.FindPageByIdAndUpdateOscillographPreference(
                            GetBlockId(),
                            oscillographPreference);
                    });
                }
                else if (sensorData.Code == SensorData.CODE_SOUND)
                {
                    soundSensorConfigWindow.Open(sensorData,
                        (packetMode, time, soundPreference) =>
                        {
                            // The user's choice is also written into sensorData, so
                            // AttachLiveSensor receives a sensor that carries its mode.
                            CurrentMode = packetMode ? Mode.Packet : Mode.Stream;
                            sensorData.PacketMode = packetMode;
                            graphToolsController.Init(!packetMode);
                            EnableFunctionality();
                            if (packetMode)
                            {
                                graphFunctionalityPacket.SetAbscissaLengthMS(time);
                            }

                            Attach(sensorData);
                            LockedSoundPreferencesOnPages.Instance.FindPageByIdAndUpdateSoundPreference(GetBlockId(),
                                soundPreference);
                        });
                }
                else
                {
                    // Any other sensor picks stream mode at once and is attached by the check
                    // below in this same call.
                    CurrentMode = Mode.Stream;
                }
            }

            // While the mode is Unset, sound is attached by its window's callback, not here. A graph
            // whose mode is set takes a sound sensor in that same mode; a packet-mode graph ignores
            // non-sound live sensors.
            if (CurrentMode == Mode.Stream && (sensorData.Code != SensorData.CODE_SOUND || !sensorData.PacketMode)
                || CurrentMode == Mode.Packet && sensorData.Code == SensorData.CODE_SOUND && sensorData.PacketMode)
            {
                // Tools and functionality are reinitialised on every accepted attach, even when
                // the mode was already set.
                graphToolsController.Init(CurrentMode == Mode.Stream);
                EnableFunctionality();
                Attach(sensorData);
            }
        }

        public override async Task AttachLoadedMeasurement(LoadedMeasurementInfoData loadedMeasurementInfoData)
        {
            if (CurrentMode == Mode.Unset)
            {
                // The mode comes only from the packet flag decoded from the measurement
                // identifier. A graph that already has a mode takes the measurement as it is.
                bool packetMode = DataRepository
                    .DecodeMeasurementIdentifier(loadedMeasurementInfoData.MeasurementIdentifier).Item2.PacketMode;

                if (packetMode)
                {
                    CurrentMode = Mode.Packet;
                    graphToolsController.Init(false);
                    EnableFunctionality();

                    long sensorPeriod = loadedMeasurementInfoData.Metadata.SensorPeriod;
                    int packetSize = loadedMeasurementInfoData.Metadata.PacketSize;
                    // The cast applies to sensorPeriod alone, and integer division truncates.
                    // Period 300 with packet size 5 gives 300*4/1000 = 1200/1000 = 1.
                    int timeWindow = (int)sensorPeriod * (packetSize - 1) / 1000;
                    graphFunctionalityPacket.SetAbscissaLengthMS(timeWindow);
                }
                else
                {
                    CurrentMode = Mode.Stream;
                    graphToolsController.Init(true);
                    EnableFunctionality();
                }
            }

            // Both branches above set a mode, so this call does not throw on a fresh graph.
            await GetSensorFunctionality().AttachLoadedMeasurement(loadedMeasurementInfoData);
            SetNotInitializedStateToBlock(false);
        }

        /// <summary>
        /// Shared by the config-window callbacks and the immediate attach path in
        /// TryAttachLiveSensor.
        /// </summary>
        private void Attach(SensorDataForWidget sensorData)
        {
            GetSensorFunctionality().AttachLiveSensor(sensorData);
            SetNotInitializedStateToBlock(false);
        }

        public override void AttachLiveSensorsList(IEnumerable<SensorDataForWidget> sensorDatas)
        {
            if (CurrentMode == Mode.Unset)
            {
                // An empty list sets neither flag and so selects stream mode.
                bool hasPacket = false, hasStream = false;

                foreach (var data in sensorDatas)
                {
                    if (data.PacketMode)
                        hasPacket = true;
                    else
                        hasStream = true;
                }

                if (hasPacket && hasStream)
                {
                    // A mixed list attaches nothing and leaves the mode Unset.
                    Debug.LogError("Can't attach both packet and stream sensors simultaneously");
                    LoadingProgress.instance.RedProgramMessageShow(CANT_MIX_SENSOR_TYPES_LABEL, null, 2, true);
                    return;
                }

                if (hasPacket)
                    CurrentMode = Mode.Packet;
                else
                    CurrentMode = Mode.Stream;

                graphToolsController.Init(CurrentMode == Mode.Stream);
                EnableFunctionality();
            }

            // With a mode already set, the list goes to the current functionality without any
            // packet/stream check.
            GetSensorFunctionality().AttachLiveSensorsList(sensorDatas);
            SetNotInitializedStateToBlock(false);
        }

        public override async Task TryAddMeasurementFromReport(string sessionID, string measurementID)
        {
            // Needs a mode set, since GetSensorFunctionality throws otherwise. If the
            // functionality has not started, the load is queued on its AfterStart event.
            if (GetSensorFunctionality().Started)
                await AddMeasurementFromReport(sessionID, measurementID);
            else
                GetSensorFunctionality().AfterStart += async () => await AddMeasurementFromReport(sessionID, measurementID);
        }

        public override async Task TryAddMeasurementFromProgress(string sessionID, string measurementID)
        {
            // Short-circuit: an Unset graph loads immediately and lets AttachLoadedMeasurement
            // choose the mode, so GetSensorFunctionality is never reached while Unset.
            if (CurrentMode == Mode.Unset || GetSensorFunctionality().Started)
                await AddMeasurementFromProgress(sessionID, measurementID);
            else
                GetSensorFunctionality().AfterStart += async () => await AddMeasurementFromProgress(sessionID, measurementID);
        }

        private async Task AddMeasurementFromProgress(string sessionID, string measurementID)
        {
            var (found, measurementMetadata) =
                DataRepository.Instance.TryGetMetadataForMeasurement(sessionID, measurementID);

            // A missing measurement only logs an error, and the graph is left unchanged.
            if (found)
            {
                var loadedMeasurementInfoData = new LoadedMeasurementInfoData(measurementMetadata, sessionID);
                await AttachLoadedMeasurement(loadedMeasurementInfoData);
            }
            else
            {
                Debug.LogError("FAILED to load measurement for progress - not found");
            }
        }

        public void DetachAllSensors()
        {
            // Throws if no mode is set; afterwards the graph is back to Unset and not initialized.
            GetSensorFunctionality().DetachAllSensors();
            ResetCurrentModeAndBlock();
        }

        private void EnableFunctionality()
        {
            // The mode must already be set. The GameObject is activated before Init, and the
            // stored view is passed on only if Init ran while the mode was Unset.
            GetSensorFunctionality().gameObject.SetActive(true);
            GetSensorFunctionality().Init(TryAttachLockedSensorOnConnection, SwitchOscilloscopeWindow, lockedPreferences);
            if (graphView != null)
                GetSensorFunctionality().InitView(graphView);
            // Tells the window controller which layout to use, true for packet.
            windowController.OnFunctionalityEnabled(CurrentMode == Mode.Packet);
        }

        private void ResetCurrentModeAndBlock()
        {
            CurrentMode = Mode.Unset;
            SetNotInitializedStateToBlock(true);
        }

        public void ExpandToFullScreen()
        {
            BlockDisplay.Instance.ShowBlockByID(block.GetID(), BlockDisplay.BlockDisplayType.FullScreenExpand);
        }

        #region Convert to table/graph

        private int GetCurrentAbscissaRange()
        {
            return GetSensorFunctionality().GetAbscissaLengthMS();
        }

        private bool PrepareHoldersFromSlices(out List<WidgetValuesHolderBasedOnSlices> holders)
        {
            // Returns false in three cases, each with its own message. holders is null in the
            // first two cases and an empty list in the third.
            if (CurrentMode == Mode.Unset)
            {
                Debug.LogError("No graphs available");
                LoadingProgress.instance.RedProgramMessageShow(NO_ACTIVE_RENDERERS_LABEL, null, 2, true);
                holders = null;
                return false;
            }

            var slices = graphToolsController.GetAllTimeSlices();

            if (slices.Count == 0)
            {
                Debug.LogError("No slices detected");
                LoadingProgress.instance.RedProgramMessageShow(NO_ACTIVE_MARKS_LABEL, null, 2, true);
                holders = null;
                return false;
            }

            holders = new List<WidgetValuesHolderBasedOnSlices>();

            foreach (var renderer in GetSensorFunctionality().GetAllRenderers())
            {
                var holder = new WidgetValuesHolderBasedOnSlices(renderer, slices);
                // Renderers whose slices produce no times are dropped rather than exported as
                // empty columns.
                if (holder.Times.Count > 0)
                {
                    holders.Add(holder);
                }
            }

            if (holders.Count == 0)
            {
                Debug.LogError("No valid values detected");
                LoadingProgress.instance.RedProgramMessageShow(NO_VALID_VALUES_LABEL, null, 2, true);
                return false;
            }

            return true;
        }

        public override async Task AttachPairsHolders(List<WidgetValuesHolderFromPairs> sliceHolders, int timeWindow)
        {
            // The mode comes from the first holder alone and replaces any current mode. An empty
            // list throws from the indexer.
            var mode = sliceHolders[0].IsPacket ? Mode.Packet : Mode.Stream;

            CurrentMode = mode;

            EnableFunctionality();

            // Only stream mode takes timeWindow here; packet keeps its own abscissa length.
            if (CurrentMode == Mode.Stream)
            {
                graphFunctionalityStream.SetAbscissaLength(timeWindow);
            }

            await TryInvokeOnSensorLogicAsync(async sensorFunc =>
            {
                await sensorFunc.AttachLoadedMeasurementFromPairsHolders(sliceHolders);
                SetNotInitializedStateToBlock(false);
            });
        }

        public void SlicesToTable()
        {
            if (PrepareHoldersFromSlices(out var holdersBasedOnSlices))
            {
                Debug.Log($"Slices to table: holders created {holdersBasedOnSlices.Count}.");
                // Holders based on slices are passed on as plain pairs holders.
                var holders = holdersBasedOnSlices.Cast<WidgetValuesHolderFromPairs>().ToList();
                // A table has no time axis, so 0 is passed as the window; the graph variant passes
                // the current abscissa length.
                BlockDisplay.Instance.ShowSensorBlockFromPairsHolders("table", holders, 0);
            }
        }

        public void SlicesToGraph()
        {
            if (PrepareHoldersFromSlices(out var holdersBasedOnSlices))
            {
                Debug.Log($"Slices to graph: holders created {holdersBasedOnSlices.Count}.");
                var holders = holdersBasedOnSlices.Cast<WidgetValuesHolderFromPairs>().ToList();
                BlockDisplay.Instance.ShowSensorBlockFromPairsHolders("graph", holders, GetCurrentAbscissaRange());
            }
        }

        #endregion

        public override void SetNotInitializedStateToBlock(bool state)
        {
            base.SetNotInitializedStateToBlock(state);
            // The GUI flag is the inverse: a not-initialized block hides the functionality's GUI.
            TryInvokeOnSensorLogic(graphFunc => graphFunc.SwitchStateOfGUI(!state));
        }

        public void OnScalingStarted()
        {
            // The block is told first, then the functionality if a mode is set.
            block.OnScalingStarted();
            TryInvokeOnSensorLogic(graphFunc => graphFunc.OnScalingStarted());
        }

        public void OnScalingEnded()
        {
            TryInvokeOnSensorLogic(graphFunc => graphFunc.OnScalingEnded());
        }

        public void OnWindowResized()
        {
            TryInvokeOnSensorLogic(graphFunc => graphFunc.OnWindowResized());
        }

        private void SwitchOscilloscopeWindow(SensorDataForWidget sensorData)
        {
            // Reaches the window through the callback given to the functionality in
            // EnableFunctionality. On confirm it restarts the current functionality's measurement.
            oscillographConfigWindow.Switch(sensorData, GetSensorFunctionality().RestartMeasurement);
        }

        public void ExportToCSV()
        {
            // The Unset check comes first, so GetSensorFunctionality is never called on a graph
            // without a mode.
            if (CurrentMode == Mode.Unset || !GetSensorFunctionality().AnyGraphAttached())
            {
                LoadingProgress.instance.RedProgramMessageShow(NO_DATA_FOR_EXPORT_LABEL, null, 2f, true);
                return;
            }

            GetSensorFunctionality().ExportToCSV();
        }

        public void TrySetLockedPreferencesOnGraph(List<string> data)
        {
            var (isSaveDataFound, preferences) = LockedPreferencesOnGraph.TryGetLockedPreferencesFromData(data);
            // Missing save data gives fresh default preferences instead of keeping the old ones.
            SetLockedPreferencesOnGraph(isSaveDataFound ? preferences : new LockedPreferencesOnGraph());
        }

        private void SetLockedPreferencesOnGraph(LockedPreferencesOnGraph preferences)
        {
            this.lockedPreferences = preferences;
        }

        public void TryAddLockedPreferences(List<string> data)
        {
            // Appends the serialized current preferences to the caller's list rather than
            // replacing it.
            string saveData = LockedPreferencesOnGraph.PrepareAndGetLockedPreferencesForSaving(lockedPreferences);
            data.Add(saveData);
        }

        private void SubscribeToDropdownHandlers()
        {
            // Both dropdown handlers are given to the window controller on enable and cleared on
            // disable.
            windowController.InitCallbacks(
                UpdateMarkingFrequencyForAbscissaSilentAndUpdatePreferences,
                UpdateMarkingFrequencyForOrdinateSilentAndUpdatePreferences
            );
        }

        private void UnSubscribeFromDropdownHandlers()
        {
            windowController.ClearCallbacks();
        }

        private void UpdateMarkingFrequencyForOrdinateSilentAndUpdatePreferences(int frequency)
        {
            SetDashedLineCountForOrdinateSilent(frequency, true);

            // The new frequency is stored under the chosen sensor's code and channel, so each
            // sensor channel keeps its own Y setting.
            var chosenSensorData = TryGetChosenSensorData().chosenSensorData;
            lockedPreferences.UpdateFrequencyY(chosenSensorData.SensorData.Code, chosenSensorData.SensorData.Channel,
                frequency);
        }

        private void UpdateMarkingFrequencyForAbscissaSilentAndUpdatePreferences(int frequency)
        {
            SetDashedLineCountForAbscissa(frequency, true);

            var chosenSensorData = TryGetChosenSensorData().chosenSensorData;
            lockedPreferences.UpdateFrequencyX(chosenSensorData.SensorData.Code, chosenSensorData.SensorData.Channel,
                frequency);
        }

        private void SetDashedLineCountForOrdinateSilent(int horizontalLineCount, bool silently)
        {
            windowController.SetDashLineCount(true, horizontalLineCount, silently);
            // After the line count changes, the vertical axis values are rebuilt from the chosen
            // value range. This needs a mode set.
            windowController.SetAxisValuesByRange(AxisType.VerticalMain, GetSensorFunctionality().GetChosenValueRange());
        }

        private void SetDashedLineCountForAbscissa(int verticalLineCount, bool silently)
        {
            windowController.SetDashLineCount(false, verticalLineCount, silently);

            // The horizontal axis is refilled only when a graph is attached.
            if (GetSensorFunctionality().AnyGraphAttached())
                GetSensorFunctionality().FillHorizontalAxis();
        }
    }
}
