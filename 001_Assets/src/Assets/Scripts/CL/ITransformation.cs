/*
 * Transforms a span of parent times and nullable values into new lists, starting from an offset
 * and flagged for packet data; Init takes the parent real renderer.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.GraphRendering;

namespace Assets.Scripts.CL
{
    public interface ITransformation
    {
        (List<long>, List<float?>) Transform(ListSpan<long> parentTimes, ListSpan<float?> parentValues, int offsetFromStart, bool isPacket);
        int OffsetFromStart { get; }
        void Reset();
        void Init(GraphRendererReal parentRenderer);
    }
}
