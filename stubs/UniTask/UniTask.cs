// Stand-in for UniTask v1 (UniRx.Async): UniTask and UniTask<T> wrap a System.Threading.Tasks.Task, so `async UniTask`
// methods run on the ordinary task machinery and their continuations come back through the engine loop's
// SynchronizationContext. Waits are counted in the engine stand-in's frames and simulated time, never in wall-clock time:
// UniTask.Delay(ms) completes at the first frame whose Time.time (or Time.realtimeSinceStartup when ignoreTimeScale)
// has reached the start time plus ms; UniTask.Yield() completes on the next frame; an AsyncOperation awaited through
// ToUniTask completes when the operation does. Frame waits are checked once a frame, inside EngineLoop.Frame(), so
// they finish only while frames are run (EngineLoop.Run/RunUntil); EngineLoop.Reset drops the waits still pending.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx.Async
{
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task task;

        public UniTask(Task task) => this.task = task;

        public bool IsCompleted => task == null || task.IsCompleted;

        public Task AsTask() => task ?? Task.CompletedTask;

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        /// <summary>Waits the given milliseconds of simulated time (scaled Time.time, or Time.realtimeSinceStartup when ignoreTimeScale).</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            Func<float> clock = ignoreTimeScale ? () => Time.realtimeSinceStartup : () => Time.time;
            float until = clock() + millisecondsDelay / 1000f;
            return FrameWaits.Until(() => clock() >= until, cancellationToken);
        }

        /// <summary>Continues on the next frame.</summary>
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return FrameWaits.Until(() => Time.frameCount > frame, cancellationToken);
        }

        /// <summary>Runs the action on the thread pool; the awaiting code continues on the loop (main) thread.</summary>
        public static UniTask Run(Action action, bool configureAwait = true) => new UniTask(Task.Run(action));

        public static UniTask<T> Run<T>(Func<T> func, bool configureAwait = true) => new UniTask<T>(Task.Run(func));
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> task;

        public UniTask(Task<T> task) => this.task = task;

        public bool IsCompleted => task == null || task.IsCompleted;

        public Task<T> AsTask() => task ?? Task.FromResult(default(T));

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();

        public static implicit operator UniTask(UniTask<T> value) => new UniTask(value.AsTask());
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>Completes when the operation is done (its completed event).</summary>
        public static UniTask ToUniTask(this AsyncOperation operation)
        {
            if (operation.isDone) return default;
            var source = new TaskCompletionSource<bool>();
            operation.completed += _ => source.TrySetResult(true);
            return new UniTask(source.Task);
        }

        public static TaskAwaiter GetAwaiter(this AsyncOperation operation) => operation.ToUniTask().GetAwaiter();
    }

    // The waits that the engine loop checks once a frame: a check posted to the loop's SynchronizationContext reposts
    // itself (the loop runs the posts present when it starts draining, so a repost runs on the next frame) while any wait is left.
    internal static class FrameWaits
    {
        private sealed class Wait
        {
            public Func<bool> Done;
            public CancellationToken Token;
            public TaskCompletionSource<bool> Source;
        }

        private static readonly List<Wait> waits = new List<Wait>();
        private static SynchronizationContext loop;
        private static bool checkPosted;

        static FrameWaits()
        {
            EngineLoop.WithContext(() => loop = SynchronizationContext.Current);
            EngineLoop.Resetting += () =>
            {
                lock (waits)
                {
                    waits.Clear();
                    checkPosted = false;
                }
            };
        }

        public static UniTask Until(Func<bool> done, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var wait = new Wait { Done = done, Token = token, Source = new TaskCompletionSource<bool>() };
            lock (waits)
            {
                waits.Add(wait);
                if (!checkPosted)
                {
                    checkPosted = true;
                    loop.Post(Check, null);
                }
            }
            return new UniTask(wait.Source.Task);
        }

        private static void Check(object _)
        {
            Wait[] current;
            lock (waits) current = waits.ToArray();
            foreach (var wait in current)
            {
                bool canceled = wait.Token.IsCancellationRequested;
                if (!canceled && !wait.Done()) continue;
                lock (waits) waits.Remove(wait);
                if (canceled) wait.Source.TrySetCanceled(wait.Token);
                else wait.Source.TrySetResult(true);
            }
            lock (waits)
            {
                checkPosted = waits.Count > 0;
                if (checkPosted) loop.Post(Check, null);
            }
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder inner;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> inner;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { inner = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult(T result) => inner.SetResult(result);
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
