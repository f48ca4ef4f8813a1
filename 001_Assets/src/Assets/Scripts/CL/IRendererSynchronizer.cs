/*
 * Lets callers request tool updates and report that a graph renderer's value range changed.
 */
using Assets.Scripts.CL.GraphRendering;

namespace Assets.Scripts.CL
{
    public interface IRendererSynchronizer
    {
        void UpdateTools();
        void OnValueRangeDynamicallyUpdated(GraphRendererBase renderer);
    }
}
