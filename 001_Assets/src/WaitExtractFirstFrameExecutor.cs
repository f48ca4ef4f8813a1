/*
 * Waits in 200 ms steps while the given check returns true, giving up after at most 51 delays,
 * about 10 seconds.
 */
using System;
using UnityEngine;

public static class WaitExtractFirstFrameExecutor
{
    public static async UniRx.Async.UniTask WaitUnBlockedPlayer(Func<bool> ProcessExtractFirstFrame)
    {
        for (int blockCounter = 0; ProcessExtractFirstFrame() && blockCounter <= 50; blockCounter++)
        {
            await UniRx.Async.UniTask.Delay(200);
        }
    }
}
