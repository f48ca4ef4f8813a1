/*
 * Base Unity component for a graph widget that draws sensor data through real renderers, which
 * subclasses supply, and virtual SMA or integral renderers derived from them, which this class
 * creates and owns. Sensors arrive live, from saved measurements, from value pairs or from
 * reports; each path computes plot bounds, makes sure a measurement window and time holder exist,
 * adds a renderer and then selects it. Selecting a renderer in ChooseGraph is the central step: it
 * rewires rescale events, axis units, colors and buttons, and applies the per-sensor graph
 * preferences that thickness, slope and fullscreen changes later write back. Start, stop, pause
 * and clear all go through the shared measurementInWindow and GraphTimeWindowHolder before
 * reaching each renderer. EarlyInit and Init must supply the window controller, callbacks and
 * locked preferences before the component is enabled or sensors are assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.GraphRendering;
using CL;
using CL.Blocks.Graph.GraphConfigurations;
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;
using CL.Preferences;
using CL.UI.GraphLineWidthIncreasers;
using UnityEngine;

namespace Assets.Scripts.CL
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class GraphSensorFunctionality : WidgetSensorFunctionality, Assets.Scripts.CL.UI.IResizing, Assets.Scripts.CL.UI.IScaling, IRendererSynchronizer, ISwitchableWithMeasurement, IGraphUILinker
    {
        #region INIT_FIELDS

        [SerializeField] private GraphRendererVirtual virtualGraphRendererPrefab = null;
        [SerializeField] protected RectTransform renderersParentObject = null;
        [SerializeField] protected GraphToolsController toolsController = null;
        [SerializeField] protected OrdinataRangeSetter ordinataRangeSetter = null;
        [SerializeField] private RectTransform graphContentHolder = null;
        [SerializeField] protected LegendWindow legendWindow = null;
        [SerializeField] private GraphLinesThicknessUpdaterWindow lineThicknessUpdaterWindow = null;
        [SerializeField] protected GraphButtons graphButtons = null;
        [SerializeField] private RectTransform panelButtonsHolder = null;
        [SerializeField] private ExtremumsPanel extremumsPanel = null;

        //just returns -1 in prefabs of adaptive graphs
        private System.Func<int> getBlockIdAction = () => -1;

        #endregion

        #region VARIABLES

        private const string EVENT_LOCATION = "GraphSensorFunctionality";

        /// <summary>
        /// Last value range reported by the chosen renderer's GraphRescaled event, read back
        /// through GetChosenValueRange.
        /// </summary>
        private Vector2 chosenValueRange = Vector2.zero;
        
        /// <summary>
        /// Invoked once at the end of Start, so callers can defer work until the graph has started;
        /// the default is a no-op.
        /// </summary>
        public System.Action AfterStart = () => { };

        //data stored for renderers
        protected (int, GraphRendererBase) chosenRenderer = (-1, null);

        /// <summary>
        /// Virtual renderers are inserted at index 0, so the newest one comes first; in the
        /// combined order they follow all real renderers.
        /// </summary>
        private List<GraphRendererVirtual> virtualGraphRenderers = new List<GraphRendererVirtual>();

        /// <summary>
        /// Reference screen size for GetScaleForLines; a screen with exactly this aspect ratio gets
        /// the plain DEFAULT_LINE_SCALE.
        /// </summary>
        private readonly Vector2 DEFAULT_RESOLUTION = new Vector2(1920, 1080);

        /// <summary>
        /// Hands out one color per renderer added; each detach path releases one color per renderer
        /// it destroys so the dispenser count stays in step.
        /// </summary>
        protected ColorDispenser colorDispenser = new ColorDispenser();

        protected LockedPreferencesOnGraph LockedPreferencesOnGraph;
        
        protected GraphWindowController windowController;

        private bool fullscreenMode;

        private const float DEFAULT_LINE_SCALE = 100;

        /// <summary>
        /// Receives the oscilloscope's sensor data from SwitchOscilloscopeSettings; the no-op
        /// default avoids a null call before Init.
        /// </summary>
        private System.Action<SensorDataForWidget> switchOscilloscopeWindowAction = (a) => { };

        /// <summary>
        /// Reused buffer for value lookups at a horizontal ratio; cleared at the start of each
        /// lookup and copied with ToArray before returning, so results never share it.
        /// </summary>
        private List<(GraphRendererBase, NullableTimedValue, long)> valuesByXRatio =
            new List<(GraphRendererBase, NullableTimedValue, long)>();

        #endregion

        #region CALCULATED_PROPERTIES

        public abstract IEnumerable<GraphRendererReal> RealGraphRenderers { get; } 

        public abstract GraphTimeWindowHolder GraphTimeWindowHolder { get; }
        
        protected BoundPositions Bounds { get; set; }

        #endregion

        #region PRIMARY_METHODS

        protected abstract GraphRendererBase AddLiveRenderer(SensorDataForWidget sensorData);

        protected abstract GraphRendererBase AddLoadedRendererFromMeasurement(ChosenSensorData data);

        protected abstract GraphRendererBase AddLoadedRendererFromPairs(WidgetValuesHolderFromPairs pairsHolder);
        
        protected abstract void InitGraphTimeWindowHolder(long startTime);
        
        public abstract int GetAbscissaLengthMS();

        protected abstract GraphRendererBase AddRendererFromReport(string sessionID, string measurementID,
            MeasurementMetadata metadata);

        public abstract void FillHorizontalAxis();

        protected abstract void RemoveChosenFromRenderers();

        protected abstract int GetIndexOfRenderer(GraphRendererBase graphRenderer);

        protected abstract GraphRendererBase GetRealRendererByIndex(int index);

        protected abstract void ToPast();

        protected abstract void ToFuture();

        #endregion

        #region UTILITY_METHODS

        public Vector2 GetChosenValueRange()
        {
            return chosenValueRange;
        }

        private int GetTotalRenderersCount()
        {
            // Total used by SwitchChosenGraph to wrap the index and by ChooseGraph to check that
            // the stored index is still valid.
            return RealGraphRenderers.Count() + virtualGraphRenderers.Count;
        }

        #endregion

        #region INIT_AND_PATHABLES

        public bool Started { get; private set; }
        
        /// <summary>
        /// Needs to run before the component is enabled, since OnEnable subscribes thickness
        /// updates on windowController.
        /// </summary>
        public void EarlyInit(GraphWindowController windowController, Func<int> getBlockIdAction)
        {
            this.windowController = windowController;
            this.getBlockIdAction = getBlockIdAction;
        }

        /// <summary>
        /// Stores the callbacks used on sensor connection and for oscilloscope settings;
        /// LockedPreferencesOnGraph must be set here before any renderer is chosen, because
        /// ChooseGraph reads and writes it.
        /// </summary>
        public void Init(System.Func<string, bool> tryAttachLockedSensorFunc, System.Action<SensorDataForWidget> switchOscilloscopeWindowAction, LockedPreferencesOnGraph lockedPreferencesOnGraph)
        {
            this.tryAttachLockedSensorFunc = tryAttachLockedSensorFunc;
            this.switchOscilloscopeWindowAction = switchOscilloscopeWindowAction;
            
            ordinataRangeSetter.SetToolsController(toolsController);
            graphButtons.Init(this);
            LockedPreferencesOnGraph = lockedPreferencesOnGraph;
        }

        public void InitView(GraphSensorView view)
        {
            // Button actions are wired first so the final TrySetButtonsState acts on a fully
            // initialised view.
            InitDefaultButtonChangeStateAction(view.DefaultButtons);
            InitLockerButtonChangeStateAction(view.SensorLockerButtons);
            graphButtons.InitView(view);
            TrySetButtonsState();
        }

        public override void ResetActions()
        {
            base.ResetActions();
            graphButtons.ResetActions();
        }

        public void SwitchStateOfGUI(bool state)
        {
            // Shows or hides the unit labels on the main vertical and the horizontal axis together
            // with the button visibility updater and the panel.
            windowController.SwitchUnitsOnAxis(AxisType.VerticalMain, state);
            windowController.SwitchUnitsOnAxis(AxisType.Horizontal, state);
            
            graphButtons.SwitchVisibilityUpdater(state);
            // Goes through TrySetButtonsPanelState so that turning the GUI on does not bring the
            // panel back while in fullscreen mode.
            TrySetButtonsPanelState(state);
        }

        #endregion

        #region MONOBEHAVIOUR

        protected override void OnEnable()
        {
            base.OnEnable();
            // The thickness window callbacks are bound only while enabled and released in
            // OnDisable.
            SubscribeThicknessSetters();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UnsubscribeThicknessSetters();
        }

        protected override void Start()
        {
            base.Start();

            // Set before AfterStart runs so callbacks can see the graph as started.
            Started = true;
            // Scroll gestures are routed to the subclass's ToPast and ToFuture.
            graphButtons.InitScrollingWatcher(ToPast, ToFuture);
            AfterStart();
        }
        
        private bool AnyLiveRendererOnGraph()
        {
            return RealGraphRenderers.Any(r => r.Type == ValueTypes.Live);
        }

        #endregion

        #region ASSIGNING

        protected override void AssignSensor(SensorDataForWidget sensorData, MeasurementMetadata measurementMetadata)
        {
            // A sensor already drawn on this graph is only reselected, never added twice.
            if (TryGetLiveRendererByData(sensorData, out var liveRenderer))
            {
                ChooseGraph(liveRenderer);
                return;
            }
            
            DefinePlotFieldBounds();
            // The first live sensor starts a fresh running measurement; later live sensors join
            // the one already running.
            if (!AnyLiveRendererOnGraph())
            {
                RestartMeasurement();
                graphButtons.UpdateOnMeasurementStart();
            }

            // Done after the restart because InitMeasurementInWindow recreates
            // GraphTimeWindowHolder, and the controller has to hold the current instance.
            windowController.InitTimeHolder(GraphTimeWindowHolder);
            var newRenderer = AddLiveRenderer(sensorData);
            ChooseGraph(newRenderer);
        }
        
        protected override async Task AssignLoadedMeasurement(ChosenSensorData data)
        {
            // A measurement is matched by session ID and measurement identifier; a match is only
            // reselected.
            if (TryGetLoadedRendererByData(data, out var loadedRenderer))
            {
                ChooseGraph(loadedRenderer);
                return;
            }

            DefinePlotFieldBounds();
            InitTimeWindowHolderIfNeeded();
            var newRenderer = AddLoadedRendererFromMeasurement(data);
            ChooseGraph(newRenderer);
        }
        
        protected override void AssignMeasurementFromPairsHolder(WidgetValuesHolderFromPairs pairsHolder)
        {
            DefinePlotFieldBounds();
            InitTimeWindowHolderIfNeeded();

            try
            {
                // Exceptions from the subclass are logged and rethrown unchanged so the caller
                // still sees the failure.
                var newRenderer = AddLoadedRendererFromPairs(pairsHolder);
                ChooseGraph(newRenderer);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        private void InitTimeWindowHolderIfNeeded()
        {
            // Only an empty graph gets a new window; it is created stopped, since loaded and
            // report data are not live, and the horizontal axis is filled for it.
            if (!AnyGraphAttached())
            {
                InitMeasurementInWindow(true);
                FillHorizontalAxis();
            }
        }

        private void InitMeasurementInWindow(bool isStopped)
        {
            // Each window takes the next index from WidgetValuesHolder, and its start time is the
            // current Unix time in milliseconds minus 360.
            var index = WidgetValuesHolder.GetNextMeasurementIndex();
            var startTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 360;

            measurementInWindow = new MeasurementInWindowInfo(startTime, index, isStopped);

            InitGraphTimeWindowHolder(startTime);
            // The controller is told after the subclass rebuilds the time holder, so it never
            // keeps the previous instance.
            windowController.OnTimeHolderRecreated(GraphTimeWindowHolder);
        }

        public override HashSet<string> GetSessionMeasurementIDs()
        {
            var result = new HashSet<string>();
            foreach (var renderer in RealGraphRenderers)
            {
                // Session ID and measurement identifier are joined with no separator; renderers
                // that produce the same string collapse into one entry.
                result.Add(renderer.GetSessionID() + renderer.GetMeasurementIdentifier());
            }

            return result;
        }

        public override async Task AddMeasurementFromReportSpecific(string sessionID, string measurementID,
            MeasurementMetadata metadata)
        {
            // Follows the same bounds, window and choose sequence as the other loaded-data paths.
            DefinePlotFieldBounds();
            InitTimeWindowHolderIfNeeded();
            var newRenderer = AddRendererFromReport(sessionID, measurementID, metadata);
            ChooseGraph(newRenderer);
        }

        #endregion

        #region DETACHING

        public override void DetachSensor()
        {
            // Tools are disabled first; displays are destroyed only when this detach left no real
            // renderer.
            toolsController.DisableAllTools();

            OnChosenRendererDetachedManually();
            // Releases the color of the chosen renderer; virtual renderers linked to it release
            // their own colors during removal.
            colorDispenser.ReleaseColor();

            if (!AnyGraphAttached())
            {
                toolsController.DestroyAllDisplays();
            }
        }

        protected virtual void OnChosenRendererDetachedManually()
        {
            // The game object is captured first because removal may choose another renderer or
            // reset chosenRenderer to (-1, null).
            var chosenRendererObject = chosenRenderer.Item2.gameObject;
            RemoveChosenRendererAndTrySwitchToAnother();
            Destroy(chosenRendererObject);
        }

        private void RemoveChosenRendererAndTrySwitchToAnother()
        {
            // Order matters: virtual children are found by comparing with chosenRenderer.Item2,
            // which must still be the removed renderer, before SwitchGraphAfterDetach changes the
            // selection.
            RemoveChosenFromRenderers();
            TryDetachVirtualRenderersLinkedToChosen();
            SwitchGraphAfterDetach();
            TrySetButtonsState();
        }

        #endregion
        
        #region DETACHING_ALL

        //this function deletes all sensors from graph, at least their renderers
        //we can't detach sensors by their ids because there can be same sensors, like on
        //graphs with two oscilloscopes, so all renderers are deleted
        public void DetachAllSensors()
        {
            SendEvent(UserEventType.EventType.DetachAllSensors, "Detach all sensors");
            // One color is released for each real and each virtual renderer destroyed here,
            // matching the one taken when each was added.
            foreach (var rendererToRemove in RealGraphRenderers)
            {
                OnRendererDetachedWithOthers(rendererToRemove);
                colorDispenser.ReleaseColor();
            }
        
            foreach (var virtualRenderer in virtualGraphRenderers)
            {
                Destroy(virtualRenderer.gameObject);
                colorDispenser.ReleaseColor();
            }
        
            toolsController.DestroyAllDisplays();
        
            // The base clears only the virtual list; overrides are expected to clear real
            // renderers as well. The chosen renderer is reset afterwards, so its action is
            // unsubscribed while the object still exists, since Unity destroys objects at the end
            // of the frame.
            CrearAllRenderers();
            ResetChosenRenderer();
            ResetChosenSensorDatas();
            TrySetButtonsState();
            
            ResetTexts();
        }
        
        /// <summary>
        /// Subclasses can override this to do extra per-renderer cleanup before destruction.
        /// </summary>
        protected virtual void OnRendererDetachedWithOthers(GraphRendererBase rendererToRemove)
        {
            Destroy(rendererToRemove.gameObject);
        }

        #endregion

        #region CHECKING

        public void UpdateTools()
        {
            toolsController.UpdateTools();
        }

        public override bool IsEmpty()
        {
            // Counts real renderers only; virtual renderers do not make a graph non-empty.
            return !AnyGraphAttached();
        }

        public override bool IsSensorAttached(SensorDataForWidget sensorData)
        {
            return RealGraphRenderers.Any(r => r.CompareData(sensorData));
        }

        private bool TryGetLiveRendererByData(SensorDataForWidget sensorData, out GraphRendererBase liveRenderer)
        {
            // Returns the first real renderer whose CompareData matches, whatever its value type,
            // despite the "live" in the name.
            foreach (var r in RealGraphRenderers)
            {
                if (r.CompareData(sensorData))
                {
                    liveRenderer = r;
                    return true;
                }
            }

            liveRenderer = null;
            
            return false;
        }

        private bool TryGetLoadedRendererByData(ChosenSensorData sensorData, out GraphRendererBase loadedRenderer)
        {
            foreach (var r in RealGraphRenderers)
            {
                if (r.GetSessionID() == sensorData.Session && r.GetMeasurementIdentifier() == sensorData.MeasurementIdentifier)
                {
                    loadedRenderer = r;
                    return true;
                }
            }

            loadedRenderer = null;

            return false;
        }
        
        #endregion

        #region CHOSING

        private void ChooseGraph(GraphRendererBase graphRenderer)
        {
            // The old renderer is unsubscribed only when the stored index is not -1 and still
            // below the current renderer count, so a stale selection left after removal is
            // skipped.
            if (chosenRenderer.Item1 > -1 && chosenRenderer.Item1 < GetTotalRenderersCount())
            {
                chosenRenderer.Item2.GraphRescaled -= OnChosenGraphRescaled;
            }

            // The subclass maps the renderer to its place in the combined order that
            // SwitchChosenGraph steps through.
            var indexOfRenderer = GetIndexOfRenderer(graphRenderer);
            SetNewChosenRenderer(indexOfRenderer, graphRenderer);
            var sensorData = graphRenderer.GetChosenSensorData();
            // Set before the buttons and preferences are updated below, since both read
            // chosenSensorData.Item2.
            chosenSensorData = (true, sensorData);
            
            windowController.ShowMeasurementUnits(AxisType.VerticalMain, graphRenderer.GetCaptionAndUnitsLabel());
            
            graphRenderer.GraphRescaled += OnChosenGraphRescaled;
            // Fired right after subscribing so chosenValueRange and the vertical axis reflect the
            // new renderer at once.
            graphRenderer.InvokeGraphRescaled();

            var isChosenRendererIgnoringValues = graphRenderer.IsIgnoringValues;
            // The button is given the opposite of the renderer's ignoring state.
            graphButtons.UpdateSwitchIgnoringSensorValuesButton(!isChosenRendererIgnoringValues);

            TrySetButtonsState();
            OnChosenSensorColorChose(graphRenderer.ConnectedColor);
            windowController.SetAxisColors(graphRenderer.ConnectedColor);
            
            ordinataRangeSetter.SetChosenRenderer(graphRenderer, true);
            TrySetPreferences();
        }

        private void SetNewChosenRenderer(int index, GraphRendererBase graphRenderer)
        {
            // Only a previously chosen renderer is unsubscribed; the new one is bound to the
            // thickness window so its own thickness changes reach the sliders.
            if (chosenRenderer.Item1 != -1)
            {
                chosenRenderer.Item2.UnsubscribeFromAction();
            }

            chosenRenderer = (index, graphRenderer);
            chosenRenderer.Item2.InitAction(lineThicknessUpdaterWindow.OnRenderThicknessUpdatedFromData);
        }
        
        private void ResetChosenRenderer()
        {
            // Mirrors SetNewChosenRenderer: the renderer's action is released before the selection
            // is cleared.
            if (chosenRenderer.Item1 != -1)
            {
                chosenRenderer.Item2.UnsubscribeFromAction();
            }
            chosenRenderer = (-1, null);
        }

        #endregion

        #region PREFERENCES

        private void TrySetPreferences()
        {
            // Page-level digitization is updated first, then the graph-level line and slope
            // preferences.
            TrySetSensorPreferencesOnPage();
            TrySetSensorPreferencesOnGraph();
        }

        private void TrySetSensorPreferencesOnPage()
        {
            var chosenID = chosenSensorData.Item2.SensorData.ID;
            // The delegate is called twice here; when it returns a negative ID, as the default
            // does, nothing is updated.
            if (getBlockIdAction() >= 0)
            {
                LockedDigitizationPreferencesOnPages.Instance.TryUpdateDigitizationBySensorId(getBlockIdAction(), chosenID);
            }
        }
        
        private void TrySetSensorPreferencesOnGraph()
        {
            var chosenCode = chosenSensorData.Item2.SensorData.Code;
            // A preference already locked for this code and channel takes priority; otherwise one
            // is taken from the standard holder or created, and then locked.
            var preferencesFromLockHolderOnGraph = LockedPreferencesOnGraph.TryGetPreference(chosenSensorData.Item2.SensorData.Code, chosenSensorData.Item2.SensorData.Channel);
            if (preferencesFromLockHolderOnGraph.Item1)
            {
                SetPreferences(preferencesFromLockHolderOnGraph.Item2);
            }
            else
            {
                TrySetPreferencesFromStandardHolder(chosenCode); //this method will try to update lock holder
            }

            // Fullscreen comes from the graph-wide preference rather than the sensor one, so it is
            // applied on every selection.
            SetFullScreenStateAndUpdateGUI(LockedPreferencesOnGraph.GraphPreference.IsFullscreen);
        }
        
        private void TrySetPreferencesFromStandardHolder(string code)
        {
            var standardPreference = GraphStandardPreferencesHolder.Instance.TryGetPreferencesBySensorCode(code);
            // Without a standard preference for the code, a new default preference is created;
            // either way, the channel and slope are then overwritten for this sensor.
            var newPreference = standardPreference.Item1 ? standardPreference.Item2 : new SensorPreferenceOnGraph(code, chosenSensorData.Item2.SensorData.Channel);
            newPreference.Channel = chosenSensorData.Item2.SensorData.Channel;
            // A sensor put on a graph starts with the slope chosen in the settings panel.
            newPreference.IsSloped = SettingsNCL.Instance.IsSloped;
            // Locked so that the next selection of the same code and channel takes the first
            // branch of TrySetSensorPreferencesOnGraph.
            LockedPreferencesOnGraph.TryAddLockedPreference(newPreference);
            SetPreferences(newPreference);
        }
        
        protected virtual void SetPreferences(SensorPreferenceOnGraph preference)
        {
            // FrequencyX sets the vertical line count and FrequencyY the horizontal one.
            InitDashCountsForBothAxis(preference.FrequencyX, preference.FrequencyY);
            SetThicknessOfAxisLines(preference.WidthAxis);
            SetThicknessOfChosenRenderer(preference.WidthRenderer);
            windowController.SetThicknessOfLines(preference.WidthDashedLines, false);
            SetChosenRendererSlopeType(preference.IsSloped);
        }

        private void InitDashCountsForBothAxis(int verticalLinesAmount, int horizontalLinesAmount)
        {
            // The controller takes the horizontal count before the vertical, the reverse of this
            // method's parameters.
            windowController.InitDashLineCounts(Bounds, horizontalLinesAmount, verticalLinesAmount);
        }

        #endregion

        #region UPDATING_BY_USER

        public void SwitchChosenGraph()
        {
            var totalCount = GetTotalRenderersCount();
            // Steps through real renderers, then virtual ones, and wraps around: with 2 real and 1
            // virtual, index 1 goes to 2, which is virtual[0], and index 2 goes back to 0; a -1
            // selection goes to 0.
            var nextIndex = (chosenRenderer.Item1 + 1) % totalCount;

            GraphRendererBase rendererToChoose;
            if (nextIndex < RealGraphRenderers.Count())
            {
                rendererToChoose = GetRealRendererByIndex(nextIndex); 
            }
            else
            {
                rendererToChoose = virtualGraphRenderers[nextIndex - RealGraphRenderers.Count()];
            }
            ChooseGraph(rendererToChoose);
        }

        private void TryDetachVirtualRenderersLinkedToChosen()
        {
            // Children are collected before RemoveAll so they can still be destroyed and have
            // their colors released after leaving the list.
            var virtualsToDestroy = virtualGraphRenderers.Where(r => r.ParentRenderer == chosenRenderer.Item2).ToList();
            virtualGraphRenderers.RemoveAll(r => r.ParentRenderer == chosenRenderer.Item2);
            foreach (var virtualRenderer in virtualsToDestroy)
            {
                colorDispenser.ReleaseColor();
                Destroy(virtualRenderer.gameObject);
            }
        }

        private void SwitchGraphAfterDetach()
        {
            if (AnyGraphAttached())
            {
                // After a detach, the first real renderer is chosen, or all selection and text
                // state is cleared when none remains.
                var renderer = GetRealRendererByIndex(0);
                ChooseGraph(renderer);
            }
            else
            {
                ResetChosenRenderer();
                ResetChosenSensorDatas();
                ResetTexts();
            }
        }
        
        private void DefinePlotFieldBounds(bool silently = false)
        {
            // The bounds are the renderer parent's rect height and width multiplied by the canvas
            // scale, with a zero origin.
            Bounds = new BoundPositions(renderersParentObject.rect.height * CanvasCL.Instance.CanvasScale,
                renderersParentObject.rect.width * CanvasCL.Instance.CanvasScale, 0, 0);
            
            // Silent mode only recomputes Bounds; OnWindowResized passes them on through
            // OnBoundsChanged instead of re-initialising the controller.
            if (!silently)
            {
                windowController.Init(Bounds);
            }
        }

        protected virtual void ResetTexts()
        {
            windowController.ResetTexts(false);
        }
        
        #endregion

        #region BUTTONS

        protected override BlockType blockType => BlockType.Graph;

        protected override void SetButtonsState()
        {
            base.SetButtonsState();
            
            var anyLiveRendererOnGraph = AnyLiveRendererOnGraph();
            var graphAttached = AnyGraphAttached();
            // Evaluated only when a graph is attached, because chosenSensorData is only valid
            // then.
            var chosenSensorAttached = graphAttached &&
                                       SensorsController.Instance.HasSensor(chosenSensorData.Item2.SensorData.ID);
            // True when there is more than one renderer in total, real and virtual, so there is
            // something to switch to.
            var anyGraphOnChosenBlock = GetTotalRenderersCount() > 1;
            var anyScrollableRenderer = graphAttached && chosenRenderer.Item2.IsAbleToBeScrolled();
            var oscAttached = RealGraphRenderers.Any(r => r.GetSensorData().Code == SensorData.CODE_OSCILLOSCOPE);
            
            graphButtons.SetButtonsState(graphAttached, anyLiveRendererOnGraph, chosenSensorAttached,
                anyGraphOnChosenBlock, anyScrollableRenderer, oscAttached);
        }

        void IGraphUILinker.UpdateFullscreenModeState()
        {
            // Each call toggles the mode, then stores the new state in the graph preferences.
            SetFullscreenMode(!fullscreenMode);
            UpdateFullscreenModePreferences();
        }
        
        private void UpdateFullscreenModePreferences()
        {
            LockedPreferencesOnGraph.UpdateStateOfFullscreenMode(fullscreenMode);
        }

        private void SetFullscreenMode(bool state)
        {
            fullscreenMode = state;
            SetButtonsPanelState(!fullscreenMode);
            graphButtons.SetButtonsVisibility(fullscreenMode);

            // In fullscreen the content holder's lower offset becomes 0; otherwise it is set to
            // the button panel's anchored y position, and the plot is then resized to the new
            // area.
            var newLeftSide = fullscreenMode ? 0 : panelButtonsHolder.anchoredPosition.y;
            graphContentHolder.offsetMin = new Vector2(graphContentHolder.offsetMin.x, newLeftSide);
            OnWindowResized();
        }

        public void SwitchOscilloscopeSettings()
        {
            // Uses the first real renderer with the oscilloscope code; SetButtonsState reports
            // whether such a renderer exists.
            var oscSensorData = RealGraphRenderers
                .First(r => r.GetSensorData().Code == SensorData.CODE_OSCILLOSCOPE).GetSensorData();
            switchOscilloscopeWindowAction(oscSensorData);
        }
        
        private void TrySetButtonsPanelState(bool state)
        {
            // Turning the panel on is ignored in fullscreen; turning it off always applies.
            if (state)
            {
                if (!fullscreenMode)
                {
                    SetButtonsPanelState(true);
                }
            }
            else
            {
                SetButtonsPanelState(false);
            }
        }

        private void SetButtonsPanelState(bool state)
        {
            panelButtonsHolder.gameObject.SetActive(state);
        }

        #endregion
        
        #region SENSOR_STATE

        public override (bool, bool) OnSensorStateChanged(ISensor sensor, bool state)
        {
            // On an empty graph a newly connected sensor may be attached from the locked sensors
            // by name; that result is returned with true, while any other case only updates
            // matching renderers and returns (false, false).
            if (RealGraphRenderers.Any() == false && state)
            {
                return (TryAttachLockedSensorOnConnection(sensor.SensorData.sensorName), true);
            }
            
            foreach (var rendererToUpdate in RealGraphRenderers.Where(r => r.ID == sensor.ID))
            {
                rendererToUpdate.OnSensorChangedConnectionState(state);
            }

            TrySetButtonsState();
            return (false, false);
        }
        
        public override void OnSensorPortSwitched(ISensor sensor, int port, bool state)
        {
            // Only renderers matching both the sensor ID and the switched channel are updated.
            foreach (var rendererToUpdate in RealGraphRenderers.Where(r => r.ID == sensor.ID && r.Channel == port))
            {
                rendererToUpdate.OnSensorChangedConnectionState(state);
            }
        }

        #endregion
        
        #region MEASUREMENT
        
        public void RestartMeasurement()
        {
            // Opens a new running window and passes it and the rebuilt time holder to every real
            // and virtual renderer.
            InitMeasurementInWindow(false);
            IterateAllRenderers(r => r.RestartMeasurement(measurementInWindow, GraphTimeWindowHolder));
            toolsController.DestroyAllDisplays();
            graphButtons.UpdateOnMeasurementStart();
            graphButtons.UpdateSwitchIgnoringSensorValuesButton(true);
        }

        public override void StopMeasurement()
        {
            StopMeasurement(false);
        }
        
        private void StopMeasurement(bool clearAfterStop)
        {
            measurementInWindow.Stop();
            // The time holder is given the stop time minus pauses, so paused spans are not counted
            // on the axis.
            GraphTimeWindowHolder.OnMeasurementStopped(measurementInWindow.GetStopTimeMinusPauses());
            graphButtons.UpdateOnMeasurementStop();
            foreach (var renderer in RealGraphRenderers)
            {
                renderer.StopMeasurement(clearAfterStop);
            }

            // When clearing, displays are removed and a fresh stopped window with a filled
            // horizontal axis replaces the finished one.
            if (clearAfterStop)
            {
                toolsController.DestroyAllDisplays();
                InitMeasurementInWindow(true);
                FillHorizontalAxis();
            }
        }

        protected override bool BeforeComponentsStopped()
        {
            // Returns true when the measurement was already stopped; otherwise it stops it,
            // updates the buttons and returns false.
            if (measurementInWindow.IsStopped)
            {
                Debug.Log("Measurement was already stopped");
                return true;
            }
            
            measurementInWindow.Stop();
            graphButtons.UpdateOnMeasurementStop();
            return false;
        }

        protected override void AfterComponentsStopped()
        {
            graphButtons.OnBackAndForwardButtonHolderStateChanged(true);
        }

        public override void StartMeasurement()
        {
            // RestartMeasurement already calls UpdateOnMeasurementStart; the back and forward
            // holder is switched off while measuring, and AfterComponentsStopped switches it back
            // on.
            RestartMeasurement();
            graphButtons.OnBackAndForwardButtonHolderStateChanged(false);
            graphButtons.UpdateOnMeasurementStart();
        }

        void IGraphUILinker.IgnoreCurrentSensorValues()
        {
            chosenRenderer.Item2.IgnoreSensorValues();
        }

        void IGraphUILinker.StopIgnoringCurrentSensorValues()
        {
            chosenRenderer.Item2.StopIgnoringSensorValues();
        }

        void IGraphUILinker.PauseMeasurement()
        {
            // Uses the same window and time holder steps as stopping, but renderers pause instead
            // of stopping and the buttons show the paused state.
            measurementInWindow.Stop();
            GraphTimeWindowHolder.OnMeasurementStopped(measurementInWindow.GetStopTimeMinusPauses());
            graphButtons.UpdateOnMeasurementPaused();
            foreach (var renderer in RealGraphRenderers)
            {
                renderer.PauseMeasurement();
            }
        }

        void IGraphUILinker.ContinueMeasurement()
        {
            
        }

        #endregion
        
        #region TOOLS
        
        public void SwitchSlopeType()
        {
            if (!AnyGraphAttached())
            {
                Debug.LogError("Tried to switch slope type, but there is no active renderer");
                return;
            }

            // The renderer reports its new slope state, which is saved for this sensor's code and
            // channel.
            var currentState = chosenRenderer.Item2.SwitchSlopeType();
            LockedPreferencesOnGraph.UpdateRendererSloping(chosenSensorData.Item2.SensorData.Code,
                chosenSensorData.Item2.SensorData.Channel, currentState);
        }

        public void AddSMA(int windowSize)
        {
            AddVirtualRendererToCurrent(GraphRendererVirtual.VirtualGraphType.SMA, windowSize);
        }

        public void AddIntegralRenderer(int parameter)
        {
            AddVirtualRendererToCurrent(GraphRendererVirtual.VirtualGraphType.Integral, parameter);
        }

        private void AddVirtualRendererToCurrent(GraphRendererVirtual.VirtualGraphType type, int parameter)
        {
            if (!AnyGraphAttached())
            {
                Debug.LogError("Can't add VirtualRenderer when no real graph attached");
                return;
            }

            if (chosenRenderer.Item2.Type == ValueTypes.Virtual)
            {
                Debug.LogError("Can't add VirtualRenderer to virtual renderer");
                return;
            }
            var realRenderer = chosenRenderer.Item2 as GraphRendererReal;
            // Each real renderer can have at most one virtual renderer of each type.
            if (virtualGraphRenderers.Any(r => r.ParentRenderer == realRenderer && r.TransformationType == type))
            {
                Debug.LogError("This renderer has already been added to graph");
                return;
            }

            var virtualRenderer = Instantiate(virtualGraphRendererPrefab, renderersParentObject);
            // Inserted at the front, so in the combined order it follows the real renderers
            // directly and comes before older virtual ones.
            virtualGraphRenderers.Insert(0, virtualRenderer);
            
            // The color is set and then forced, and the new renderer becomes the chosen one, which
            // also applies preferences to it.
            virtualRenderer.Init(realRenderer, Bounds, this, ordinataRangeSetter, GraphTimeWindowHolder, legendWindow, type, parameter);
            virtualRenderer.SetConnectedColor(colorDispenser.GetColor());
            virtualRenderer.ForceSetConnectedColor();
            ChooseGraph(virtualRenderer); //choose new virtual renderers on adding
        }

        public void OnChosenSensorColorChose(Color color)
        {
            SendEvent(UserEventType.EventType.ChooseSensorColor, $"Choose {color} as sensor color");
            // The event is logged and tools refreshed even when nothing is attached; only the
            // renderer and axis colors need a graph.
            if (AnyGraphAttached())
            {
                chosenRenderer.Item2.SetConnectedColor(color);
                windowController.SetAxisColors(color);
            }
            
            toolsController.UpdateTools();
        }
        
        public void StopMeasurementAndClearAllGraphs()
        {
            StopMeasurement(true);
        }

        private void OnChosenGraphRescaled(Vector2 valueRange)
        {
            // Kept so GetChosenValueRange reflects the range shown on the main vertical axis.
            chosenValueRange = valueRange;
            windowController.SetAxisValuesByRange(AxisType.VerticalMain, valueRange);
        }

        #endregion

        #region RESIZING
        
        //also resize the plot view
        public void OnWindowResized()
        {
            // Silent recompute, since OnBoundsChanged passes the new bounds to the controller.
            DefinePlotFieldBounds(true);
            windowController.OnBoundsChanged(Bounds);
            
            IterateAllRenderers(r => r.OnWindowResized(Bounds));
            toolsController.OnWindowResized();
        }
        
        public void OnScalingStarted()
        {
            // The scale is computed before the bounds are redefined and applied to every renderer
            // and to the controller.
            var newScale = GetScaleForLines();
            DefinePlotFieldBounds();
            
            IterateAllRenderers(r =>
            {
                r.OnScalingStarted();
                r.SetScale(newScale);
            });

            windowController.SetScale(newScale);
        }

        private float GetScaleForLines()
        {
            // The height-to-width ratio is compared with 1080 by 1920: a 1920x1080 screen gives 1,
            // so the scale is 100; a 1280x1024 screen gives 1966080 / 1382400, about 1.42, so the
            // scale is about 142.
            var multiplier = (Screen.height * DEFAULT_RESOLUTION.x) / (Screen.width * DEFAULT_RESOLUTION.y);
            return DEFAULT_LINE_SCALE * multiplier;
        }

        public void OnScalingEnded()
        {
            IterateAllRenderers(r =>
            {
                r.OnScalingEnded();
            });
        }
        
#endregion

        #region VALUE_VIEWING

        public (TimeSliceData, SpecialPointSearchResult) GetValuesByXRatio(float xRatio)
        {
            // With clamping enabled, the chosen renderer can move the lookup point onto a special
            // point, and all other renderers use that moved position.
            if (extremumsPanel.ClampingToPointsEnabled)
            {
                return GetValuesByXRatioWithExtremums(xRatio);
            }
            else
            {
                return (GetValuesByXRatioRaw(xRatio), SpecialPointSearchResult.GetEmpty());
            }
        }

        private (TimeSliceData, SpecialPointSearchResult) GetValuesByXRatioWithExtremums(float xRatio)
        {
            valuesByXRatio.Clear();
            
            // The chosen renderer is queried first and goes first in the result; it is only added
            // if a value was found and is present.
            var fromChosen = chosenRenderer.Item2
                .TryGetValueByXRatioWithSpecialPoints(xRatio, extremumsPanel.GetClampingParams());
            if (fromChosen.Item1.Found && fromChosen.Item1.TimedValue.HasValue())
            {
                valuesByXRatio.Add((chosenRenderer.Item2, fromChosen.Item1.TimedValue, fromChosen.Item1.AbsTime));
            }

            // Time is taken at the ratio returned by the chosen renderer, not at the one passed
            // in.
            var chosenTimeData = GraphTimeWindowHolder.GetTimeByXRatio(fromChosen.Item2.XRatio);

            // With a single renderer there is nobody else to query, so the result is returned
            // early.
            if (GetTotalRenderersCount() == 1)
            {
                return (new TimeSliceData(chosenTimeData.timeSec, chosenTimeData.timeMS, chosenTimeData.foundIndex,
                        valuesByXRatio.ToArray()),
                    fromChosen.Item2);
            }

            IterateAllRenderers(r =>
            {
                if (r != chosenRenderer.Item2)
                {
                    // The other renderers are queried at the chosen renderer's returned ratio, so
                    // every value in the slice shares one time.
                    var valueData = r.TryGetValueByXRatio(fromChosen.Item2.XRatio);
                    if (valueData.Found && valueData.TimedValue.HasValue())
                    {
                        valuesByXRatio.Add((r, valueData.TimedValue, valueData.AbsTime));
                    }
                }
            });
            
            return (new TimeSliceData(chosenTimeData.timeSec, chosenTimeData.timeMS, chosenTimeData.foundIndex,
                    valuesByXRatio.ToArray()),
                fromChosen.Item2);
        }
        
        private TimeSliceData GetValuesByXRatioRaw(float xRatio)
        {
            valuesByXRatio.Clear();
            
            // The raw lookup uses the given ratio for the time and for every renderer, real ones
            // first, then virtual.
            var timeData = GraphTimeWindowHolder.GetTimeByXRatio(xRatio);
            
            //at least we are inside chosen graph
            IterateAllRenderers(r =>
            {
                var value = r.TryGetValueByXRatio(xRatio);
                if (value.Found && value.TimedValue.HasValue())
                {
                    valuesByXRatio.Add((r, value.TimedValue, value.AbsTime));
                }
            });
            
            return new TimeSliceData(timeData.timeSec, timeData.timeMS, timeData.foundIndex, valuesByXRatio.ToArray());
        }
        
        public virtual (bool, float) TryFindRelTimeOnGraph(long relTime, int pointIndex)
        {
            var relTimes = GraphTimeWindowHolder.RelTimesMS;
            // Only times within the first and last entries of the window are found; outside that
            // range the result is (false, 0).
            if (relTime >= relTimes.First() && relTime <= relTimes.Last())
            {
                // Without an exact match, the nearer neighbour is taken, and a tie goes to the
                // lower index: for times [0, 10, 20], 15 gives index 1 and 16 gives index 2.
                var initIndex = relTimes.IndexOf(relTime);
                if (initIndex < 0)
                {
                    for (int i = 0; i < relTimes.Count - 1; i++)
                    {
                        if (relTime > relTimes[i] && relTime < relTimes[i + 1])
                        {
                            var diffFromPrev = relTime - relTimes[i];
                            if (relTimes[i + 1] - relTime < diffFromPrev)
                            {
                                initIndex = i + 1;
                            }
                            else
                            {
                                initIndex = i;
                            }

                            break;
                        }
                    }
                }

                var screenSize = relTimes.Count;
                // The index is shifted by 501 minus the count and divided by 500, so the last
                // entry always maps to 1: with 500 times, index 0 gives 0.002 and index 499 gives
                // 1.
                var offsetToMove = 501 - screenSize;
                var xRatio = (initIndex + offsetToMove) / 500f;
                return (true, xRatio);
            }

            return (false, 0);
        }

        public List<ValueSliceData> GetTimesByYRatio(float yRatio)
        {
            var result = new List<ValueSliceData>();
            // Adds one slice per renderer, real then virtual, with no filtering of empty results.
            IterateAllRenderers((r) =>
            {
                var sliceData = r.GetTimesByYRatio(yRatio);
                result.Add(sliceData);
            });

            return result;
        }
        
        public bool AnyGraphAttached()
        {
            return RealGraphRenderers.Count() > 0;
        }

        public virtual void CrearAllRenderers()
        {
            virtualGraphRenderers.Clear();
        }

        protected bool TryGetIndexOfRendererFromVirtuals(GraphRendererBase graphRenderer, out int index)
        { 
            // Returns the position in the virtual list using CompareData, or -1 with false when no
            // virtual renderer matches.
            index = virtualGraphRenderers.FindIndex(r => r.CompareData(graphRenderer));
            return index > -1;
        }

        #endregion

        #region WIDGET_TO_WIDGET
        
        protected override IEnumerable<IReportableWidgetComponent> GetReportableComponents()
        {
            return RealGraphRenderers;
        }
        
        #endregion
        
        #region THICKNESS_SETTING

        private void SubscribeThicknessSetters()
        {
            // Each slider callback applies the value silently and then saves it for the chosen
            // sensor's code and channel.
            lineThicknessUpdaterWindow.InitActions(
                UpdateThicknessOfAxisLinesSilentAndUpdatePreferences,
                UpdateThicknessOfDashLinesSilentAndUpdatePreferences,
                UpdateThicknessOfRendererSilentAndUpdatePreferences
            );
            windowController.SubToThicknessUpdates(lineThicknessUpdaterWindow);
            
            // When a renderer is already chosen, it is bound again to the thickness window on
            // re-enable.
            if (chosenRenderer.Item1 != -1)
            {
                chosenRenderer.Item2.InitAction(lineThicknessUpdaterWindow.OnRenderThicknessUpdatedFromData);
            }
        }
        
        private void UpdateThicknessOfAxisLinesSilentAndUpdatePreferences(float value)
        {
            SetThicknessOfAxisLinesSilent(value);
            // Saved under the chosen sensor's code and channel, so the value comes back the next
            // time that sensor is selected.
            LockedPreferencesOnGraph.UpdateThicknessAxisLine(chosenSensorData.Item2.SensorData.Code, chosenSensorData.Item2.SensorData.Channel, value);
        }

        private void UpdateThicknessOfDashLinesSilentAndUpdatePreferences(float value)
        {
            windowController.SetThicknessOfLines(value, true);
            LockedPreferencesOnGraph.UpdateThicknessDashLine(chosenSensorData.Item2.SensorData.Code, chosenSensorData.Item2.SensorData.Channel, value);
        }

        private void UpdateThicknessOfRendererSilentAndUpdatePreferences(float value)
        {
            SetThicknessOfChosenRendererSilent(value);
            LockedPreferencesOnGraph.UpdateThicknessRender(chosenSensorData.Item2.SensorData.Code, chosenSensorData.Item2.SensorData.Channel, value);
        }
        
        private void UnsubscribeThicknessSetters()
        {
            lineThicknessUpdaterWindow.UnsubscribeSlidersFromActions();
            windowController.UnsubscribeFromThickness();
        }

        protected virtual void SetThicknessOfAxisLines(float newThickness)
        {
            // The non-silent setters are used when applying stored preferences; the silent ones
            // are used from slider callbacks.
            windowController.SetThicknessOfAxes(newThickness, isSilent: false, affectSecondAxis: false);
        }
        protected virtual void SetThicknessOfAxisLinesSilent(float newThickness)
        {
            windowController.SetThicknessOfAxes(newThickness, isSilent: true, affectSecondAxis: false);
        }

        private void SetThicknessOfChosenRenderer(float newThickness)
        {
            chosenRenderer.Item2.SetThicknessOfRenderer(newThickness, false);
        }

        private void SetThicknessOfChosenRendererSilent(float newThickness)
        {
            chosenRenderer.Item2.SetThicknessOfRenderer(newThickness, isSilent: true);
        }

        private void SetChosenRendererSlopeType(bool isSloped)
        {
            chosenRenderer.Item2.SetSlopeType(isSloped);
        }
        
        private void SetFullScreenStateAndUpdateGUI(bool isFullscreen)
        {
            SetFullscreenMode(isFullscreen);
            graphButtons.SetButtonsVisibility(isFullscreen);
        }
        
        #endregion
        
        #region WIDGET_LOADING_EXTENDED
        
        public override bool TryStart()
        {
            // Starts only a stopped measurement that has at least one live renderer; returns
            // whether it started.
            if (measurementInWindow.IsStopped && AnyLiveRendererOnGraph())
            {
                StartMeasurement();
                return true;
            }

            return false;
        }

        public override bool TryStop()
        {
            // Returns true only when a running measurement was stopped here.
            if (!measurementInWindow.IsStopped)
            {
                StopMeasurement();
                return true;
            }

            return false;
        }

        #endregion

        #region SHOWING_TABLE

        void IGraphUILinker.ShowCurrentMeasurementOnTable()
        {
            if (!AnyGraphAttached())
            {
                Debug.LogError("Nothing to show");
                return;
            }

            SendEvent(UserEventType.EventType.ShowMeasurementOnTable, "Show current measurement on table");
            var chosenRendererData = chosenRenderer.Item2;
            // A virtual renderer as the chosen one opens no table.
            if (chosenRendererData.Type != ValueTypes.Virtual)
            {
                var chosenRealRendererData = chosenRendererData as GraphRendererReal;
                // A real renderer with loaded values opens the table with its metadata, session
                // and identifier; otherwise it opens with the live sensor data.
                if (chosenRealRendererData.IsShowingLoadedValues)
                {
                    var id = chosenRealRendererData.GetMeasurementIdentifier();
                    var sessionID = chosenRealRendererData.GetSessionID();
                    
                    var loadedData = new Assets.Scripts.CL.UI.LoadedMeasurementInfoData(chosenRealRendererData.GetMeasurementMetadata(),
                        sessionID, id);
                    BlockDisplay.Instance.ShowSensorBlockLoaded("table", loadedData);
                }
                else
                {
                    var chosenSensorData = chosenRealRendererData.GetSensorData();
                    BlockDisplay.Instance.ShowSensorBlockLive("table", chosenSensorData);
                }
            }
        }

        #endregion

        #region BLOCK_HANDLING

        public override void OnMovedToBlockDisplay()
        {
            base.OnMovedToBlockDisplay();
            
            // Bounds are recomputed non-silently so the controller is re-initialised for the new
            // display, then every renderer is resized and its time range updated.
            DefinePlotFieldBounds();
            windowController.RedrawBackground();
            IterateAllRenderers(r =>
            {
                r.OnWindowResized(Bounds);
                r.UpdateTimeRange();
            });
            toolsController.OnWindowResized();
        }

        public override (bool, ChosenSensorData, List<int>) GetChosenSensorData()
        {
            if (!AnyGraphAttached())
            {
                return (false, null, null);
            }
            
            // Collects the channels of all live renderers that share the chosen renderer's sensor
            // code: two live renderers of that code on channels 0 and 2, plus a loaded one, give
            // [0, 2].
            var chosenActiveChannelsList = new List<int>();
            var chosenCode = chosenRenderer.Item2.GetChosenSensorData().SensorData.Code;
            foreach (var renderer in RealGraphRenderers)
            {
                if (renderer.Type == ValueTypes.Live && renderer.GetSensorData().Code == chosenCode)
                {
                    chosenActiveChannelsList.Add(renderer.GetSensorData().Channel);
                }
            }

            return (true, chosenSensorData.Item2, chosenActiveChannelsList);
        }
        
        #endregion

        #region EVENTS

        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            // Every event from this class is tagged with the same location constant.
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
        
        #endregion
        
        protected bool TryRemoveCurrentFromVirtuals()
        {
            // Removes every virtual renderer that matches the chosen one by CompareData and
            // reports whether any was removed.
            if (virtualGraphRenderers.Any(r => r.CompareData(chosenRenderer.Item2)))
            {
                virtualGraphRenderers.RemoveAll(r => r.CompareData(chosenRenderer.Item2));
                return true;
            }

            return false;
        }

        public virtual void DragGraph(float delta)
        {
            Debug.LogError("DragGraph: Not implemented yet");
        }

        private void IterateAllRenderers(Action<GraphRendererBase> action)
        {
            // Real renderers are always visited before virtual ones; value lookups and slices keep
            // this order.
            foreach (var renderer in RealGraphRenderers)
            {
                action(renderer);
            }

            foreach (var renderer in virtualGraphRenderers)
            {
                action(renderer);
            }
        }

        public IEnumerable<GraphRendererBase> GetAllRenderers()
        {
            // Same real-then-virtual order as IterateAllRenderers.
            return RealGraphRenderers.Concat(virtualGraphRenderers.Cast<GraphRendererBase>());
        }

        public override Dictionary<ChosenSensorData, List<int>>
            GetAllAttachedLiveSensorsWithActiveChannels()
        {
            Dictionary<ChosenSensorData, List<int>> result = new Dictionary<ChosenSensorData, List<int>>();
            foreach (var r in RealGraphRenderers)
            {
                if (r.Type == ValueTypes.Live)
                {
                    var data = r.GetChosenSensorData();
                    var channel = data.SensorData.Channel;
                    // Live renderers are grouped by sensor code, and channels are added once each:
                    // codes A on channels 1, 1 and 3 plus B on 0 give {A: [1, 3], B: [0]}.
                    var matched = GetMatchedSensorDataAndAddIfNecessary(result, data);
                    if (!result[matched].Contains(channel))
                    {
                        result[matched].Add(channel);
                    }
                }
            }
            
            return result;

            ChosenSensorData GetMatchedSensorDataAndAddIfNecessary(Dictionary<ChosenSensorData, List<int>> attachedLiveSensorsDict,
                ChosenSensorData sensorData)
            {
                foreach (var s in attachedLiveSensorsDict.Keys)
                {
                    if (s.SensorData.Code == sensorData.SensorData.Code)
                    {
                        // The first sensor data seen for a code becomes the key for all later
                        // renderers with that code.
                        return s; //this data could be different while channels are same
                    }
                }
                
                attachedLiveSensorsDict.Add(sensorData, new List<int>());
                return sensorData;
            }
        }
        
        public void OnValueRangeDynamicallyUpdated(GraphRendererBase renderer)
        {
            // Tools are refreshed before the range setter gets the renderer whose range changed.
            toolsController.UpdateTools();
            ordinataRangeSetter.OnRangeDynamicallyUpdated(renderer);
        }
    }
}
