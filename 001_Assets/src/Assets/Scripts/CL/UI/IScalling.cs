/*
 * Declares callbacks for the start and the end of scaling.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public interface IScalling
    {
        void OnScalingStarted();
        void OnScalingEnded();
    }
}
