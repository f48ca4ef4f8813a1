using System;
using UnityEngine;

/// <summary>
/// Coroutine wait that lasts while the condition holds. progress runs on every frame of the wait,
/// from once when it is over.
/// </summary>
public class CustomWaitForBoolean : CustomYieldInstruction
{
    private readonly Func<bool> waitWhile;
    private readonly Action from;
    private readonly Action progress;

    public CustomWaitForBoolean(Func<bool> waitWhile, Action from = null, Action progress = null)
    {
        this.waitWhile = waitWhile;
        this.from = from;
        this.progress = progress;
    }

    public override bool keepWaiting
    {
        get
        {
            if (waitWhile())
            {
                progress?.Invoke();
                return true;
            }

            from?.Invoke();
            return false;
        }
    }
}
