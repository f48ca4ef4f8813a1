/*
 * Runs actions on the thread whose synchronization context was current when the state object was
 * built, which is Unity's main thread when Init is called from Awake. MainThreadInvoker is a
 * static front end that forwards every call to one shared MainThreadInvokerState. Init must run
 * before any Invoke call, or state is still null. Invoke and InvokeAsyncSafe catch exceptions and
 * pass them to SafeTaskRunner.HandleException, while InvokeAsync lets them reach the caller
 * through the returned task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class DefaultMainThreadInvokerState : MainThreadInvokerState
{
}

public class MainThreadInvoker : MonoBehaviour
{
    /// <summary>
    /// Shared by all static calls and replaced on every Init, so another Awake swaps in a fresh
    /// state.
    /// </summary>
    private static MainThreadInvokerState state;

    private void Awake()
    {
        Init();
    }

    public static void Init()
    {
        state = new DefaultMainThreadInvokerState();
    }

    public static void Invoke(Action action)
    {
        state.Invoke(action);
    }

    public static Task InvokeAsync(Action action)
    {
        return state.InvokeAsync(action);
    }

    public static void InvokeAsyncSafe(Func<Task> asyncAction)
    {
        state.InvokeAsyncSafe(asyncAction);
    }
}

public abstract class MainThreadInvokerState
{
    private readonly TaskScheduler scheduler;

    protected MainThreadInvokerState()
    {
        // FromCurrentSynchronizationContext throws InvalidOperationException when the constructing
        // thread has no synchronization context.
        scheduler = TaskScheduler.FromCurrentSynchronizationContext();
    }
    
    public virtual void Invoke(Action action)
    {
        // Nothing is returned, so the caller cannot await this call; the catch below is the only
        // place its errors go.
        Task.Factory.StartNew(() =>
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                SafeTaskRunner.HandleException(ex);
            }
        }, CancellationToken.None, TaskCreationOptions.None, scheduler);
    }

    public async Task InvokeAsync(Action action)
    {
        // Exceptions from the action are not caught here and fault the awaited task.
        await Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, scheduler);
    }

    public void InvokeAsyncSafe(Func<Task> asyncAction)
    {
        // An async lambda makes StartNew return a Task<Task>, and Unwrap yields the inner one.
        // Because the catch sits inside the lambda, it also handles faults that happen after the
        // first await.
        Task.Factory.StartNew(async () =>
        {
            try
            {
                await asyncAction();
            }
            catch (Exception ex)
            {
                SafeTaskRunner.HandleException(ex);
            }
        }, CancellationToken.None, TaskCreationOptions.None, scheduler).Unwrap();
    }
}
