// Stand-in for UniTask's PlayerLoopHelper: per-frame work (Yield, WaitForSeconds) run by a hidden MonoBehaviour
// ("[UniTask]") on the main thread, and the rule that continuations resume on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class PlayerLoopHelper
    {
        static readonly ConcurrentQueue<Func<bool>> s_Added = new ConcurrentQueue<Func<bool>>();
        static readonly List<Func<bool>> s_Running = new List<Func<bool>>();
        static Runner s_Runner;

        sealed class Runner : MonoBehaviour
        {
            /// <summary>
            /// Queued work runs in this hidden object's Update, so its order among other scripts'
            /// Update calls is not fixed; UniTask instead runs its loop from entries it inserts
            /// into Unity's PlayerLoop, and uses no GameObject.
            /// </summary>
            void Update() => RunFrame();
        }

        static bool OnMainThread => SynchronizationContext.Current == EngineLoop.Context;

        // 'action' is called once a frame, from the next frame on, until it returns true.
        internal static void AddAction(Func<bool> action)
        {
            int frame = Time.frameCount;
            s_Added.Enqueue(() => Time.frameCount > frame && action());
            if (OnMainThread) EnsureRunner(); else EngineLoop.Post(EnsureRunner);
        }

        static void EnsureRunner()
        {
            if (s_Runner) return;
            var go = new GameObject("[UniTask]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<Runner>();
        }

        static void RunFrame()
        {
            while (s_Added.TryDequeue(out var a)) s_Running.Add(a);
            var now = s_Running.ToArray();
            s_Running.Clear();
            foreach (var a in now)
            {
                bool done = true;
                try { done = a(); } catch (Exception ex) { Debug.LogException(ex); }
                if (!done) s_Running.Add(a);
            }
        }

        internal static void ContinueOnMain(Task task, Action continuation)
        {
            if (task == null) { RunOnMain(continuation); return; }
            task.ContinueWith(_ => RunOnMain(continuation), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        static void RunOnMain(Action a)
        {
            if (OnMainThread) a(); else EngineLoop.Post(a);
        }

        internal static void LogFault(Task task)
        {
            task.ContinueWith(t =>
            {
                var ex = t.Exception.InnerException ?? t.Exception;
                if (!(ex is OperationCanceledException)) RunOnMain(() => Debug.LogException(ex));
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
    }
}
