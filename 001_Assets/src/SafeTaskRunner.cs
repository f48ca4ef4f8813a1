/*
 * Static helpers that start work on the thread pool and send any exception it throws to the Unity
 * log and an on-screen message, instead of leaving it in a task nobody observes. Callers get no
 * task back, so they cannot await completion or read results.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

    /// <summary>
    /// Содержит методы для безопасного выполнения асинхронных задач.
    /// При исключениях, возникших внутри задачи, они будут перехвачены и обработаны.
    /// </summary>
    public static class SafeTaskRunner
    {
        public static void Run(Action action)
        {
            Task.Run(() => {
                try
                {
                    action.Invoke();
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            });
        }

        public static void Run(Func<Task> asyncAction)
        {
            // Because the lambda is async, Task.Run follows the returned task, so exceptions
            // thrown after the first await are caught as well.
            Task.Run(async () => {
                try
                {
                    await asyncAction.Invoke();
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            });
        }

        /// <summary>
        /// The token goes only to Task.Run, so it can stop the work before it starts; asyncAction
        /// itself never receives it.
        /// </summary>
        public static void Run(Func<Task> asyncAction, CancellationToken token)
        {
            Task.Run(async () => {
                try
                {
                    await asyncAction.Invoke();
                }
                catch (OperationCanceledException e)
                {
                    Debug.LogError($"[{nameof(SafeTaskRunner)}] Task was cancelled. {e}");
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            }, token);
        }

        /// <summary>
        /// Public so other code can report exceptions the same way: log first, then show the
        /// message.
        /// </summary>
        public static void HandleException(Exception ex)
        {
            Debug.LogException(ex);
            UnhandledExceptionDisplayer.ShowExceptionToUser(ex);
        }
    }
