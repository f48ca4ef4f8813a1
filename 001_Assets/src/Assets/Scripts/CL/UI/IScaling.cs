/*
 * Callbacks that mark the start and the end of scaling.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public interface IScaling
    {
        void OnScalingStarted();
        void OnScalingEnded();
    }
}
