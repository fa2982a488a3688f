// Stand-in for Cysharp's UniTask (Cysharp.Threading.Tasks): UniTask, UniTask<T>, UniTaskVoid, PlayerLoopTiming,
// the UniTask factory methods and the extensions the app calls.
// A UniTask wraps a Task. Awaiting one always continues on the main thread: inline when the task completes on the
// main thread, else through EngineLoop.Post. Delay waits real time; WaitForSeconds and Yield follow the frame loop
// (UnityEngine.Time), driven by a hidden MonoBehaviour (see PlayerLoopHelper.cs).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Only Update exists in this stub; UniTask's PlayerLoopTiming has many more timings.
    /// </summary>
    public enum PlayerLoopTiming { Update }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Task task;
        internal UniTask(Task task) { this.task = task; }
        internal Task AsTask() => task ?? Task.CompletedTask;

        public Awaiter GetAwaiter() => new Awaiter(task);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task task;
            internal Awaiter(Task task) { this.task = task; }
            public bool IsCompleted => task == null || task.IsCompleted;
            public void GetResult() { task?.GetAwaiter().GetResult(); }
            /// <summary>
            /// In UniTask the continuation runs on whichever thread completes the task; this stub
            /// moves it to the main thread instead.
            /// </summary>
            public void OnCompleted(Action continuation) => PlayerLoopHelper.ContinueOnMain(task, continuation);
            public void UnsafeOnCompleted(Action continuation) => PlayerLoopHelper.ContinueOnMain(task, continuation);
        }

        /// <summary>
        /// Waits wall-clock time with Task.Delay and ignores ignoreTimeScale and delayTiming;
        /// UniTask's Delay counts frame time on the player loop, so a time scale of 0 stops it
        /// unless ignoreTimeScale is true.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => new UniTask(Task.Delay(Math.Max(0, millisecondsDelay), cancellationToken));

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<bool>();
            float elapsed = 0f;
            PlayerLoopHelper.AddAction(() =>
            {
                if (cancellationToken.IsCancellationRequested) { tcs.TrySetCanceled(cancellationToken); return true; }
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (elapsed < duration) return false;
                tcs.TrySetResult(true); return true;
            });
            return new UniTask(tcs.Task);
        }

        public static YieldAwaitable Yield() => new YieldAwaitable();

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<bool>();
            PlayerLoopHelper.AddAction(() =>
            {
                if (cancellationToken.IsCancellationRequested) tcs.TrySetCanceled(cancellationToken); else tcs.TrySetResult(true);
                return true;
            });
            return new UniTask(tcs.Task);
        }

        /// <summary>
        /// configureAwait is ignored here. Because awaiting always resumes on the main thread in
        /// this stub, passing false does not leave the caller on the thread pool, as it does in
        /// UniTask.
        /// </summary>
        public static UniTask RunOnThreadPool(Func<UniTask> action, bool configureAwait = true, CancellationToken cancellationToken = default)
            => new UniTask(Task.Run(() => action().AsTask(), cancellationToken));

        public static UniTask<(int winArgumentIndex, T result)> WhenAny<T>(params UniTask<T>[] tasks)
        {
            var inner = new Task<T>[tasks.Length];
            for (int i = 0; i < tasks.Length; i++) inner[i] = tasks[i].AsTask();
            return new UniTask<(int, T)>(Task.WhenAny(inner).ContinueWith(w =>
            {
                var won = w.Result;
                return (Array.IndexOf(inner, won), won.GetAwaiter().GetResult());
            }, TaskContinuationOptions.ExecuteSynchronously));
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;
        internal UniTask(Task<T> task) { this.task = task; }
        internal Task<T> AsTask() => task ?? Task.FromResult(default(T));

        public Awaiter GetAwaiter() => new Awaiter(task);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task<T> task;
            internal Awaiter(Task<T> task) { this.task = task; }
            public bool IsCompleted => task == null || task.IsCompleted;
            public T GetResult() => task == null ? default : task.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => PlayerLoopHelper.ContinueOnMain(task, continuation);
            public void UnsafeOnCompleted(Action continuation) => PlayerLoopHelper.ContinueOnMain(task, continuation);
        }
    }

    // Result of an 'async UniTaskVoid' method: fire and forget, errors are logged.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    // Continues on the next frame.
    public readonly struct YieldAwaitable
    {
        public Awaiter GetAwaiter() => new Awaiter();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;
            public void GetResult() { }
            /// <summary>
            /// Always resumes in a later frame, because AddAction skips the frame in which it is
            /// called. UniTask's Yield can resume in the same frame if its Update point has not
            /// been reached yet.
            /// </summary>
            public void OnCompleted(Action continuation) => PlayerLoopHelper.AddAction(() => { continuation(); return true; });
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => PlayerLoopHelper.LogFault(task.AsTask());

        // Throws TimeoutException when the task hasn't finished within the given real time.
        public static UniTask Timeout(this UniTask task, TimeSpan timeout)
            => new UniTask(WithTimeout(task.AsTask(), timeout));

        public static UniTask<T> Timeout<T>(this UniTask<T> task, TimeSpan timeout)
        {
            var t = task.AsTask();
            return new UniTask<T>(WithTimeout(t, timeout).ContinueWith(w => { w.GetAwaiter().GetResult(); return t.GetAwaiter().GetResult(); },
                TaskContinuationOptions.ExecuteSynchronously));
        }

        static async Task WithTimeout(Task t, TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource())
            {
                var won = await Task.WhenAny(t, Task.Delay(timeout, cts.Token)).ConfigureAwait(false);
                if (won != t) throw new TimeoutException("Exceed Timeout:" + timeout);
                cts.Cancel();
                await t.ConfigureAwait(false);
            }
        }
    }
}
