/*
 * Builds a derived series from another graph's visible points. Launch initialises the
 * transformation with the parent renderer, fills the values once, and refills them after every
 * redraw of the parent. Each fill pulls the on-screen points, replaces times and values with the
 * transformed result, pads the front with null gaps and raises OnValuesUpdated.
 */
using Assets.Scripts.CL.GraphRendering;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.CL
{
    public class WidgetValuesHolderVirtual: WidgetValuesHolder
    {
        private GraphRendererReal parentRenderer;
        private List<long> times = new List<long>();
        private List<float?> values = new List<float?>();
        private ITransformation transformation;

        public List<long> Times => times;
        public List<float?> Values => values;

        /// <summary>
        /// Starts with an empty handler, so invoking it never needs a listener.
        /// </summary>
        public event Action OnValuesUpdated = () => { };

        public WidgetValuesHolderVirtual(GraphRendererReal parentRenderer, ITransformation transformation)
        {
            this.parentRenderer = parentRenderer;
            this.transformation = transformation;
        }

        public override void Launch()
        {
            transformation.Init(parentRenderer);
            FillValues();
            // Stays subscribed until OnRendererRemoved is called.
            parentRenderer.OnValuesRedrawn += FillValues;
        }

        void FillValues()
        {
            (var receivedOffsetFromStart, var receivedTimes, var receivedValues, var cameFromDown) = parentRenderer.GetPointsOnScreen(transformation.OffsetFromStart);
            (times, values) = transformation.Transform(receivedTimes, receivedValues, receivedOffsetFromStart, cameFromDown);
            AddStartingGapIfNeeded(receivedOffsetFromStart);
            OnValuesUpdated?.Invoke();
        }

        void AddStartingGapIfNeeded(int receivedOffsetFromStart)
        {
            // With a positive offset, times must be non-empty because times[0] is read. Example:
            // offset 2, first time 10,000 and 50 ms per point insert 9,950 and then 9,900 at the
            // front, both with null values.
            if (receivedOffsetFromStart <= 0)
                return;
            var firstTime = times[0];
            int msForPoint = parentRenderer.MsForPoint;
            for (int i = 1; i <= receivedOffsetFromStart; i++)
            {
                times.Insert(0, firstTime - msForPoint * i);
                values.Insert(0, null);
            }
        }

        public void OnRendererRemoved()
        {
            parentRenderer.OnValuesRedrawn -= FillValues;
        }

        public void OnMeasurementRestarted()
        {
            transformation.Reset();
        }
    }
}
