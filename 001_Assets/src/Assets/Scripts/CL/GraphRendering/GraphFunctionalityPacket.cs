/*
 * Drives a graph widget for packet measurements. It keeps its real renderers in a list beside the
 * base class's virtual renderers, and one GraphTimeWindowHolderPacket is shared between them.
 * Renderers are created from prefabs for live data, stored measurements or value pairs, and each
 * gets the shared holder and a colour. While the measurement runs, Update asks the holder for a
 * time range every frame and hands it to every renderer. Once the measurement is stopped,
 * scrolling lets the chosen renderer pick a time and moves all renderers to it.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class GraphFunctionalityPacket : GraphSensorFunctionality
    {
        [SerializeField] private PacketGraphRendererLive packetGraphRendererLivePrefab = null;
        [SerializeField] private PacketGraphRendererLoaded packetGraphRendererLoadedPrefab = null;

        /// <summary>
        /// Width of the visible time window in milliseconds, 2000 by default. The holder receives
        /// this value when InitGraphTimeWindowHolder creates it.
        /// </summary>
        private int currentAbscissaRangeMS = 2000;

        private GraphTimeWindowHolderPacket graphTimeWindowHolder;
        private List<PacketGraphRenderer> packetGraphRenderers = new List<PacketGraphRenderer>();

        public override GraphTimeWindowHolder GraphTimeWindowHolder => graphTimeWindowHolder;
        public override IEnumerable<GraphRendererReal> RealGraphRenderers => packetGraphRenderers;

        protected override void Start()
        {
            base.Start();

            FillHorizontalAxis();
        }

        /// <summary>
        /// Unity calls this every frame. Live updates stop once the measurement is stopped, which
        /// is also the only state in which TryScrollGraph allows scrolling.
        /// </summary>
        private void Update()
        {
            if (!AnyGraphAttached())
                return;

            if (!measurementInWindow.IsStopped)
            {
                // Every renderer receives this pair of times unchanged, so all of them fetch the
                // same range.
                var timeToFetchFrom = graphTimeWindowHolder.ManualUpdatePacket();

                foreach (var renderer in packetGraphRenderers)
                {
                    renderer.TryUpdatePacketByTime(timeToFetchFrom.Item1, timeToFetchFrom.Item2);
                }
            }
        }



        public override void FillHorizontalAxis()
        {
            windowController.FillHorizontalAxis(false);
        }

        protected override void InitGraphTimeWindowHolder(long startTime)
        {
            graphTimeWindowHolder = new GraphTimeWindowHolderPacket(startTime, GetAbscissaLengthMS(), windowController.GetVerticalLineCount());
        }

        public override int GetAbscissaLengthMS()
        {
            return currentAbscissaRangeMS;
        }

        /// <summary>
        /// Only changes the stored value; a holder that already exists was built with the earlier
        /// length.
        /// </summary>
        public void SetAbscissaLengthMS(int timeWindow)
        {
            currentAbscissaRangeMS = timeWindow;
        }

        protected override GraphRendererBase AddLiveRenderer(SensorDataForWidget sensorData)
        {
            var graph = Instantiate(packetGraphRendererLivePrefab, renderersParentObject);
            InsertToRenderers(graph);

            graph.Init(sensorData, measurementInWindow, Bounds, this, ordinataRangeSetter, graphTimeWindowHolder, legendWindow, true);

            graph.SetConnectedColor(colorDispenser.GetColor());

            return graph;
        }

        protected override GraphRendererBase AddLoadedRendererFromMeasurement(ChosenSensorData data)
        {
            var graph = Instantiate(packetGraphRendererLoadedPrefab, renderersParentObject);
            InsertToRenderers(graph);

            graph.Init(data.Session, data.MeasurementIdentifier, 
                measurementInWindow, Bounds, 
                this, ordinataRangeSetter, 
                data.Metadata, false, 
                graphTimeWindowHolder, legendWindow, true);

            graph.SetConnectedColor(colorDispenser.GetColor());

            return graph;
        }

        protected override GraphRendererBase AddLoadedRendererFromPairs(WidgetValuesHolderFromPairs pairsHolder)
        {
            var graph = Instantiate(packetGraphRendererLoadedPrefab, renderersParentObject);
            InsertToRenderers(graph);

            graph.Init(pairsHolder, Bounds, this, ordinataRangeSetter, graphTimeWindowHolder, legendWindow);

            graph.SetConnectedColor(colorDispenser.GetColor());

            return graph;
        }

        protected override GraphRendererBase AddRendererFromReport(string sessionID, string measurementID, MeasurementMetadata metadata)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The newest renderer goes to index 0, so existing indexes shift by one on each insert.
        /// GetIndexOfRenderer and GetRealRendererByIndex rely on this same order.
        /// </summary>
        protected void InsertToRenderers(PacketGraphRenderer rendererToInsert)
        {
            packetGraphRenderers.Insert(0, rendererToInsert);
        }

        /// <summary>
        /// If the chosen renderer is virtual, the base class removes it and the method stops here.
        /// Otherwise every real renderer whose data compares equal to the chosen one is removed,
        /// which can be more than one.
        /// </summary>
        protected override void RemoveChosenFromRenderers()
        {
            if (TryRemoveCurrentFromVirtuals())
                return;

            packetGraphRenderers.RemoveAll(r => r.CompareData(chosenRenderer.Item2));
        }

        public override void CrearAllRenderers()
        {
            base.CrearAllRenderers();

            packetGraphRenderers.Clear();
        }

        /// <summary>
        /// Real renderers take indexes 0 to Count-1 and virtual ones follow them; with 3 real
        /// renderers, virtual index 1 maps to 4. FindIndex returns -1 when no renderer in either
        /// list matches.
        /// </summary>
        protected override int GetIndexOfRenderer(GraphRendererBase graphRenderer)
        {
            if (TryGetIndexOfRendererFromVirtuals(graphRenderer, out var virtualIndex))
                return virtualIndex + packetGraphRenderers.Count;

            return packetGraphRenderers.FindIndex(r => r.CompareData(graphRenderer));
        }

        protected override GraphRendererBase GetRealRendererByIndex(int index)
        {
            return packetGraphRenderers[index];
        }


        protected override void ToPast()
        {
            var scrolledSuccessfully = TryScrollGraph(false);

            graphButtons.OnScrollToPast(scrolledSuccessfully);
        }

        protected override void ToFuture()
        {
            var scrolledSuccessfully = TryScrollGraph(true);

            graphButtons.OnScrollToFuture(scrolledSuccessfully);
        }

        /// <summary>
        /// Scrolling is allowed only when a graph is attached and the measurement is stopped. The
        /// chosen renderer decides whether it can move and to which time. Every real renderer then
        /// jumps to that time so they stay aligned, and the tools are refreshed.
        /// </summary>
        private bool TryScrollGraph(bool toFuture)
        {
            if (!AnyGraphAttached() || !measurementInWindow.IsStopped)
                return false;

            var scrollResult = chosenRenderer.Item2.TryScrollPacketRenderer(toFuture);

            if (!scrollResult.Item1)
                return false;

            foreach (var renderer in packetGraphRenderers)
            {
                renderer.ScrollToTime(scrollResult.Item2);
            }

            toolsController.UpdateTools();

            return true;
        }


        /// <summary>
        /// Ignores relTime and always reports success. The position is the point index divided by
        /// 500, so point 250 gives 0.5 and point 500 gives 1.
        /// </summary>
        public override (bool, float) TryFindRelTimeOnGraph(long relTime, int pointIndex)
        {
            float relPos = pointIndex / 500f;

            return (true, relPos);
        }

    }
}
