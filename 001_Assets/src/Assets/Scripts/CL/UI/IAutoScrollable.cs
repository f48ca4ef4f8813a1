/*
 * Starts and stops auto-scrolling; both take the same callback type, which receives a Vector2 and
 * a float.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public interface IAutoScrollable
    {
        void StartAutoScrolling(Action<Vector2, float> onAutoScrolled);
        void StopAutoScrolling(Action<Vector2, float> onAutoScrolled);
    }
}
