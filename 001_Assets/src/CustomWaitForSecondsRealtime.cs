using System;
using UnityEngine;

/// <summary>
/// Coroutine wait of a number of real-time seconds (not affected by the time scale), then the
/// callback.
/// </summary>
public class CustomWaitForSecondsRealtime : CustomYieldInstruction
{
    private readonly float seconds;
    private readonly Action callbackAfterWait;
    private float waitUntil = -1f;

    public CustomWaitForSecondsRealtime(float seconds, Action callbackAfterWait = null)
    {
        this.seconds = seconds;
        this.callbackAfterWait = callbackAfterWait;
    }

    public override bool keepWaiting
    {
        get
        {
            if (waitUntil < 0f)
            {
                waitUntil = Time.realtimeSinceStartup + seconds;
            }

            if (Time.realtimeSinceStartup < waitUntil)
            {
                return true;
            }

            callbackAfterWait?.Invoke();
            return false;
        }
    }
}
