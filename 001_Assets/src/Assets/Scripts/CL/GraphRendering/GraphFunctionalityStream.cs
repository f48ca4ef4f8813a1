/*
 * Drives a stream-style graph window in which a time window on the horizontal axis slides along
 * with live data, or is scrolled by hand once the measurement is stopped. Each frame, Update asks
 * a GraphTimeWindowHolderStream for the aggregated times and the times to load, then passes them
 * to every stream renderer; when stopped, it only refreshes the renderers. The time range comes
 * from an abscissa dropdown, from saved per-sensor preferences, or from session lengths, and each
 * change reaches the window holder, the axis labels and all renderers. One renderer at a time can
 * be bound to the secondary vertical axis, whose labels follow that renderer's rescale events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.Database;
using CL.Blocks.Graph.GraphConfigurations;
using CL.GraphRendering.VisualGraphTools.WindowBackgroundTools;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL.GraphRendering
{
    public class GraphFunctionalityStream : GraphSensorFunctionality
    {
        #region references

        [FormerlySerializedAs("liveGraphRendererPrefab")] [SerializeField]
        private StreamGraphRendererLive streamGraphRendererLivePrefab;

        [FormerlySerializedAs("loadedGraphRendererPrefab")] [SerializeField]
        private StreamLoadedGraphRenderer streamLoadedGraphRendererPrefab;

        [SerializeField] private AbscissaRangeDropdownHandler abscissaRangeSetter;

        #endregion

        /// <summary>
        /// Newest renderers sit at the front, because InsertToRenderers inserts at index 0, so
        /// index 0 is always the most recently added real renderer.
        /// </summary>
        private List<StreamGraphRenderer> streamGraphRenderers = new List<StreamGraphRenderer>();

        /// <summary>
        /// Starts as a no-op so UpdateTimeRange can invoke it without a null check; it holds the
        /// dropdown's callback only while the component is enabled.
        /// </summary>
        private Action<int> OnAbscissaRangeChanged = (a) => { };
        private GraphTimeWindowHolderStream graphTimeWindowHolder;
        /// <summary>
        /// The flag says whether a secondary-axis renderer is bound; (false, null) means none.
        /// </summary>
        private (bool, GraphRendererBase) rendererForSecondAxis = (false, null);

        public override GraphTimeWindowHolder GraphTimeWindowHolder => graphTimeWindowHolder;

        public override IEnumerable<GraphRendererReal> RealGraphRenderers => streamGraphRenderers;

        #region overrides

        protected override void Start()
        {
            base.Start();
            // Passed as a lambda so the dropdown reads the current renderer set each time it asks,
            // not a copy taken at Start.
            windowController.InitSecondAxisDropdown(() => GetAllRenderers());
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Matched by the unsubscription in OnDisable, so handlers are not stacked on repeated
            // enable and disable.
            windowController.SubToSecondAxis(OnSecondAxisRendererSelected, OnSecondAxisRendererDeselected);
            SubscribeToAbscissaRangeSetter();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            windowController.UnsubFromSecondAxis(OnSecondAxisRendererSelected, OnSecondAxisRendererDeselected);
            UnSubscribeFromAbscissaRangeSetter();
        }

        private void SubscribeToAbscissaRangeSetter()
        {
            // Range picks from the dropdown come back here, while range changes from data go the
            // other way through OnAbscissaRangeChanged.
            abscissaRangeSetter.InitOnRangeChosenAction(UpdateTimePeriodSilentAndUpdatePreferences);
            OnAbscissaRangeChanged = abscissaRangeSetter.OnRangeChosenFromData;
        }

        private void UpdateTimePeriodSilentAndUpdatePreferences(int valueInMs)
        {
            // Silent, because the dropdown already shows this value and echoing it back would be
            // redundant.
            UpdateTimeRange(valueInMs, isSilent: true);
            // The preference stores whole seconds by integer division, so 15500 ms is saved as 15.
            LockedPreferencesOnGraph.UpdateTimePeriod(chosenSensorData.Item2.SensorData.Code,
                chosenSensorData.Item2.SensorData.Channel, valueInMs / 1000);
        }

        private void UnSubscribeFromAbscissaRangeSetter()
        {
            abscissaRangeSetter.UnsubscribeFromOnRangeChosenAction();
            OnAbscissaRangeChanged = (a) => { };
        }

        private void Update()
        {
            if (!AnyGraphAttached())
                return;
            // While running, the window advances with incoming data; once stopped, renderers only
            // get a refresh and the window moves only by scrolling.
            if (!measurementInWindow.IsStopped)
            {
                var data = ManualUpdate();
                if (!data.Item1)
                {
                    return;
                }

                // The axis is refilled before the renderers draw, so the labels match the window
                // the points are placed in.
                FillHorizontalAxis();
                foreach (var graphRendererLive in streamGraphRenderers)
                {
                    graphRendererLive.ManualUpdateLiveByTime(data.Item2, data.Item3);
                }
            }
            else
            {
                foreach (var realGraphRenderer in RealGraphRenderers)
                {
                    realGraphRenderer.ManualUpdateInStoppedMeasurement();
                }
            }
        }

        #endregion

        private (bool, List<long>, List<long>) ManualUpdate()
        {
            // Item1 holds the aggregated times, Item2 the times to load, and Item3 says that a
            // rescale is needed in accumulative mode.
            var timesTuple = graphTimeWindowHolder.ManualUpdateStream(abscissaRangeSetter.IsAccumulativeModeEnabled);
            var timesAggregated = timesTuple.Item1;
            var timesToLoad = timesTuple.Item2;
            if (timesTuple.Item3) //because we deactivated points from the right and need to load the rescaled values
            {
                // This frame is skipped, because the rescaled values are loaded through the
                // dropdown's rescaling rather than by this update.
                abscissaRangeSetter.TriggerAccumulativeRescaling();
                return (false, null, null);
            }

            // An empty list means nothing new falls in the window, so Update returns before
            // touching the axis or the renderers.
            if (timesAggregated.Count == 0)
            {
                return (false, null, null);
            }

            return (true, timesAggregated, timesToLoad);
        }

        public override void FillHorizontalAxis()
        {
            // A left relative edge of 0 is treated as the window touching the latest time, which
            // is reported to the axis as a closed right side.
            var isRightClosed = graphTimeWindowHolder.RelTimesEdges.Item1 == 0;
            windowController.FillHorizontalAxis(isRightClosed);
        }


        protected override void InitGraphTimeWindowHolder(long startTime)
        {
            // The initial window length is whatever the dropdown currently holds, so the dropdown
            // must be set up before this runs.
            graphTimeWindowHolder = new GraphTimeWindowHolderStream(startTime, GetAbscissaLengthMS());
        }

        public override int GetAbscissaLengthMS()
        {
            return abscissaRangeSetter.GetCurrentRange();
        }

        private void UpdateTimeRange(int rangeInMS, bool isSilent)
        {
            // A range of 0 falls back to a default of 10000 ms.
            if (rangeInMS == 0)
            {
                rangeInMS = 10000;
            }

            // -1 means fit the longest session across all real renderers.
            if (rangeInMS == -1)
            {
                long maxSessionLength = 0;
                foreach (var graphRenderer in RealGraphRenderers)
                {
                    var sessionLength = graphRenderer.GetSessionLength();
                    if (sessionLength > maxSessionLength)
                    {
                        maxSessionLength = sessionLength;
                    }
                }

                // Lengths above 10000 ms round up to the next multiple of 10000 strictly above
                // them. For 25000, the coef is 25000 / 10000 + 1 = 3, giving 30000; for exactly
                // 20000, it is also 3, giving 30000. Anything up to 10000 gets 10000.
                if (maxSessionLength > 10000)
                {
                    var coef = maxSessionLength / 10000 + 1;
                    rangeInMS = (int) (coef * 10000);
                }
                else
                {
                    rangeInMS = 10000;
                }
            }

            // The stopped state is passed on, so the holder can treat a frozen window differently
            // from a live one.
            graphTimeWindowHolder.UpdateTimeRange(rangeInMS, measurementInWindow.IsStopped);
            FillHorizontalAxis();
            foreach (var realGraphRenderer in RealGraphRenderers)
            {
                realGraphRenderer.UpdateTimeRange();
            }

            // Non-silent calls push the final value back to the dropdown; this includes the values
            // resolved from 0 or -1.
            if (!isSilent)
                OnAbscissaRangeChanged(rangeInMS);
        }

        protected override GraphRendererBase AddLiveRenderer(SensorDataForWidget sensorData)
        {
            var graphRenderer = Instantiate(streamGraphRendererLivePrefab, renderersParentObject);
            // The renderer is listed before Init runs and before it gets a color.
            InsertToRenderers(graphRenderer);
            graphRenderer.Init(sensorData, measurementInWindow, Bounds, this, ordinataRangeSetter,
                graphTimeWindowHolder, legendWindow, true);
            // Every new renderer, whatever its source, takes the next color from the shared
            // dispenser.
            graphRenderer.SetConnectedColor(colorDispenser.GetColor());
            return graphRenderer;
        }

        protected override GraphRendererBase AddLoadedRendererFromMeasurement(ChosenSensorData data)
        {
            var graphRenderer = Instantiate(streamLoadedGraphRendererPrefab, renderersParentObject);

            InsertToRenderers(graphRenderer);
            graphRenderer.Init(data.Session, data.MeasurementIdentifier, measurementInWindow, Bounds, this,
                ordinataRangeSetter, data.Metadata, false,
                graphTimeWindowHolder, legendWindow, true);
            graphRenderer.SetConnectedColor(colorDispenser.GetColor());
            return graphRenderer;
        }

        protected override GraphRendererBase AddLoadedRendererFromPairs(WidgetValuesHolderFromPairs pairsHolder)
        {
            var graphRenderer = Instantiate(streamLoadedGraphRendererPrefab, renderersParentObject);
            InsertToRenderers(graphRenderer);
            graphRenderer.Init(pairsHolder, Bounds, this, ordinataRangeSetter, graphTimeWindowHolder, legendWindow);
            graphRenderer.SetConnectedColor(colorDispenser.GetColor());
            return graphRenderer;
        }

        protected override GraphRendererBase AddRendererFromReport(string sessionID, string measurementID,
            MeasurementMetadata metadata)
        {
            var graphRenderer = Instantiate(streamLoadedGraphRendererPrefab, renderersParentObject);

            InsertToRenderers(graphRenderer);
            DataRepository.DecodeMeasurementIdentifier(metadata.MeasurementIdentifier);
            graphRenderer.Init(sessionID, measurementID, measurementInWindow, Bounds, this, ordinataRangeSetter,
                metadata, true,
                graphTimeWindowHolder, legendWindow, true);
            graphRenderer.SetConnectedColor(colorDispenser.GetColor());
            return graphRenderer;
        }

        /// <summary>
        /// The window controller is told about chosenRenderer before the base detach runs, so it
        /// still sees the renderer being removed.
        /// </summary>
        protected override void OnChosenRendererDetachedManually()
        {
            windowController.OnRendererDetached(chosenRenderer.Item2);
            base.OnChosenRendererDetachedManually();
        }

        protected override void OnRendererDetachedWithOthers(GraphRendererBase rendererToRemove)
        {
            // Here the order is reversed: base handling runs first, then the window controller is
            // notified with the explicitly passed renderer.
            base.OnRendererDetachedWithOthers(rendererToRemove);
            windowController.OnRendererDetached(rendererToRemove);
        }

        protected override void SetThicknessOfAxisLines(float newThickness)
        {
            // This call and the silent variant differ only in the second argument, which is false
            // here and true there.
            windowController.SetThicknessOfAxes(newThickness,false,true);
        }

        protected override void SetThicknessOfAxisLinesSilent(float newThickness)
        {
            windowController.SetThicknessOfAxes(newThickness,true,true);
        }

        protected override void ResetTexts()
        {
            windowController.ResetTexts(true);
        }

        protected override void SetPreferences(SensorPreferenceOnGraph preference)
        {
            // In from-pairs mode, the time range and the secondary-axis placement from preferences
            // are not applied; only the base preferences are.
            if (!fromPairsModeEnabled)
            {
                // The preference holds seconds and is turned into milliseconds; it is non-silent
                // so the dropdown shows the restored range.
                UpdateTimeRange(preference.XTimePeriod * 1000, false);
                UpdateSecondAxis(preference);
            }

            base.SetPreferences(preference);
        }

        private void UpdateSecondAxis(SensorPreferenceOnGraph preference)
        {
            if (preference.IsNeedToPlaceAtSecondaryAxis)
            {
                // The renderer currently chosen is bound to the secondary axis, and the dropdown
                // is then set to match.
                OnSecondAxisRendererSelected(chosenRenderer.Item2);
                windowController.SetChosenRendererForSecondAxis(rendererForSecondAxis.Item2);
            }
        }

        private void OnSecondAxisRendererDeselected()
        {
            // The axis values are switched off even when no renderer was bound.
            windowController.SwitchAxisValues(AxisType.VerticalSecondary,false);
            if (rendererForSecondAxis.Item1)
            {
                // The saved preference is cleared while rendererForSecondAxis still holds the
                // renderer, because TryUpdateSecondAxisPreferences reads its ID and channel;
                // clearing the tuple first would break that lookup.
                TryUpdateSecondAxisPreferences(false);
                rendererForSecondAxis.Item2.GraphRescaled -= OnGraphWithSecondAxisRescaled;
                rendererForSecondAxis = (false, null);
                windowController.SwitchUnitsOnAxis(AxisType.VerticalSecondary,false);
                ordinataRangeSetter.UnsetChosenRenderer(false);
                ordinataRangeSetter.DisableToggleForSecondAxis();
            }
        }

        /// <summary>
        /// Stream graph renderers have to implement this method because they have to scale in only one renderer at a time, but they can scale in either the real or virtual renderer. 
        /// Thus we need to remove the link from the previous renderer, and only then add a new one and update the renderer for the second axis.
        /// </summary>
        /// <param name="graphRenderer">the new renderer to be placed at the second axis</param>
        private void OnSecondAxisRendererSelected(GraphRendererBase graphRenderer)
        {
            // The previous renderer's rescale handler is removed first, so only the newly bound
            // renderer drives the secondary-axis labels.
            if (rendererForSecondAxis.Item1)
            {
                rendererForSecondAxis.Item2.GraphRescaled -= OnGraphWithSecondAxisRescaled;
            }

            rendererForSecondAxis = (true, graphRenderer);
            windowController.SwitchAxisValues(AxisType.VerticalSecondary,true);
            graphRenderer.GraphRescaled += OnGraphWithSecondAxisRescaled;
            // Raised at once so the secondary axis gets labels for the current range without
            // waiting for the next rescale.
            graphRenderer.InvokeGraphRescaled();
            windowController.ShowMeasurementUnits(AxisType.VerticalSecondary, graphRenderer.GetCaptionAndUnitsLabel());
            ordinataRangeSetter.SetChosenRenderer(graphRenderer, false);
            TryUpdateSecondAxisPreferences(true);
        }

        private void TryUpdateSecondAxisPreferences(bool state)
        {
            // The preference is written only when the bound renderer's ID resolves to a known
            // sensor; otherwise nothing is saved.
            if (SensorsController.Instance.TryGetSensor(rendererForSecondAxis.Item2.ID, out var sensorItem))
            {
                LockedPreferencesOnGraph.UpdateStateOfPlacingAtSecondaryAxis(sensorItem.SensorData.sensorName,
                    rendererForSecondAxis.Item2.Channel, state);
            }
        }

        private void OnGraphWithSecondAxisRescaled(Vector2 valueRange)
        {
            windowController.SetAxisValuesByRange(AxisType.VerticalSecondary,valueRange);
        }

        #region scrolling

        public override void DragGraph(float delta)
        {
            TryScrollGraph(false, delta);
        }

        private bool TryScrollGraphByButton(float portion)
        {
            return TryScrollGraph(true, portion);
        }

        private bool TryScrollGraph(bool byButton, float delta)
        {
            // Scrolling needs an attached graph, a stopped measurement and no empty live renderer,
            // and returns false otherwise so the buttons can show that nothing moved.
            if (!AnyGraphAttached()) return false;
            if (!measurementInWindow.IsStopped) return false;
            if (AnyEmptyLiveGraphAttached()) return false;

            if (!byButton)
            {
                // A drag delta is converted by the newest real renderer into the same portion
                // units that the buttons use.
                delta = GetRealRendererByIndex(0).GetDeltaForDragScrolling(delta);
            }

            // The portion is scaled to 501 points and rounded; a button press of 0.1 gives
            // RoundToInt(50.1) = 50 points.
            var pointsToScroll = Mathf.RoundToInt(501f * delta);
            int pointsScrolled;
            if (pointsToScroll < 0) //scrolling to the past
            {
                // Going back is limited by the time window holder, which reports how far it
                // actually moved.
                pointsScrolled = graphTimeWindowHolder.TryScrollToPast(pointsToScroll);
                if (pointsScrolled == 0)
                {
                    return false;
                }
            }
            else //scrolling to the future
            {
                // Going forward, each renderer reports how many points fit before its right
                // border, and the largest count is used, so the renderer with the most data ahead
                // sets the step.
                pointsScrolled = RealGraphRenderers.Select(r => r.GetPointsToRightBorderForScrolling(pointsToScroll,
                    graphTimeWindowHolder.RelTimesEdges.Item2)).Max();
                if (pointsScrolled == 0)
                {
                    return false;
                }

                //here I need to update the timewindow
                graphTimeWindowHolder.ScrollToFuture(pointsScrolled);
            }

            // Every real renderer shifts by the same amount in the opposite sign, keeping all
            // series aligned with the window.
            foreach (var graphRenderer in RealGraphRenderers)
            {
                graphRenderer.ScrollGraph(-pointsScrolled);
            }

            FillHorizontalAxis();
            // Tools are refreshed after the axis, because they depend on the new visible range.
            toolsController.UpdateTools();
            return true;
        }

        private bool AnyEmptyLiveGraphAttached()
        {
            // A live renderer with no points would have nothing to scroll through, so its presence
            // blocks scrolling.
            return RealGraphRenderers.Any(r => r.Type == ValueTypes.Live && r.IsEmpty);
        }

        protected override void ToPast()
        {
            var scrolled = TryScrollGraphByButton(-SCROLL_PORTION_BY_BUTTON);
            // The button is told whether the scroll happened, so its state can reflect reaching an
            // edge.
            graphButtons.OnScrollToPast(scrolled);
        }

        protected override void ToFuture()
        {
            var scrolled = TryScrollGraphByButton(SCROLL_PORTION_BY_BUTTON);
            graphButtons.OnScrollToFuture(scrolled);
        }

        #endregion

        #region renderer manipulation

        /// <summary>
        /// Button scrolls move a tenth of the window's point span.
        /// </summary>
        const float SCROLL_PORTION_BY_BUTTON = 0.1f;

        protected void InsertToRenderers(StreamGraphRenderer rendererToInsert)
        {
            streamGraphRenderers.Insert(0, rendererToInsert);
        }

        protected override void RemoveChosenFromRenderers()
        {
            // Virtual renderers are checked first; a real renderer is removed only when the chosen
            // one is not virtual.
            if (TryRemoveCurrentFromVirtuals())
            {
                return;
            }

            // Matching uses CompareData rather than reference equality, and every matching entry
            // is removed.
            streamGraphRenderers.RemoveAll(r => r.CompareData(chosenRenderer.Item2));
        }

        public override void CrearAllRenderers()
        {
            base.CrearAllRenderers();
            streamGraphRenderers.Clear();
        }

        protected override int GetIndexOfRenderer(GraphRendererBase graphRenderer)
        {
            if (TryGetIndexOfRendererFromVirtuals(graphRenderer, out var index))
            {
                // Virtual renderers are indexed after all real ones. With 3 real renderers,
                // virtual index 1 maps to 4.
                return index + streamGraphRenderers.Count;
            }

            // Returns -1 when no real renderer matches.
            return streamGraphRenderers.FindIndex(r => r.CompareData(graphRenderer));
        }


        protected override GraphRendererBase GetRealRendererByIndex(int index)
        {
            // Index 0 is the most recently inserted renderer, and an out-of-range index throws.
            return streamGraphRenderers[index];
        }


        #endregion

        public void SetAbscissaLength(int timeWindow)
        {
            // Only the dropdown is updated here; the time window and the axis are not touched by
            // this call.
            abscissaRangeSetter.SetAbscissaLengthSilently(timeWindow);
        }
    }
}
