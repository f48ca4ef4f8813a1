using System;
using System.Threading;
using UniRx.Async;
using UnityEngine;

public static class UniTaskExtension
{
    ///<summary>Try to delay for delay or will cancelling (will return false) if tokenSource try to cancel</summary>
    ///<returns>Return true if delay was maked, and false if cancelling was maked before delay.</returns>
    public static async UniTask<bool> DelayOrCancelling(int delay, CancellationTokenSource tokenSource)
    {
        if (tokenSource == null)
            throw new ArgumentException("Create cancelling delay tokenSource can't be null");

        try
        {
            // The delay ignores time scale, so it still runs while the game is paused.
            await UniTask.Delay(delay, true, PlayerLoopTiming.Update, tokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception e)
        {
            Debug.LogError("UniTask delay exception: "+e);
            return true;
        }

        return true;
    }
}
