using System;
using UnityEngine;

/// <summary>
/// Coroutine wait of a number of seconds of game time (Time.time, so it stops while the time scale
/// is 0), then the callback.
/// </summary>
public class CustomWaitForSeconds : CustomYieldInstruction
{
    private readonly float seconds;
    private readonly Action callbackAfterWait;
    private float waitUntil = -1f;

    public CustomWaitForSeconds(float seconds, Action callbackAfterWait = null)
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
                waitUntil = Time.time + seconds;
            }

            if (Time.time < waitUntil)
            {
                return true;
            }

            callbackAfterWait?.Invoke();
            return false;
        }
    }
}
