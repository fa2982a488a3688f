// Stand-in for Unity's player loop (host side, not a Unity API) and UnityEngine.Time.
//
// Host API (used by the start and the tests):
//   EngineLoop.Tick(float deltaTime)   one frame: Time advances by deltaTime (scaled by timeScale), posted work runs,
//                                      FixedUpdate steps, Start for new behaviours, Update, Invoke timers, coroutines,
//                                      LateUpdate, end-of-frame coroutines, then deferred Destroy.
//   EngineLoop.Post(Action)            queue work for the main thread (next Tick); thread-safe.
//   EngineLoop.Context                 SynchronizationContext posting to that queue; Tick installs it as current.
//   EngineLoop.Roots                   root GameObjects alive in the scene, in order.
//   EngineLoop.Quit()                  OnApplicationQuit to all, PlayerPrefs saved, then everything destroyed.
//   EngineLoop.IsDontDestroyOnLoad(go) / EngineLoop.DestroySceneObjects()   for the scene stand-in.
//   EngineLoop.SendApplicationPause(bool) / SendApplicationFocus(bool)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();   // every live scene GameObject
        static readonly List<GameObject> s_RootOrder = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> s_BehaviourSet = new HashSet<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> s_DelayedDestroy = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly LoopContext s_Context = new LoopContext();
        static float s_FixedAccum;
        internal static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;

        public static SynchronizationContext Context => s_Context;
        public static bool IsQuitting { get; private set; }

        public static IEnumerable<GameObject> Roots
        {
            get
            {
                lock (s_Objects)
                {
                    var roots = s_Objects.Where(g => g.IsAlive && g.transform.m_Parent == null).ToList();
                    return roots.OrderBy(g => { int i = s_RootOrder.IndexOf(g); return i < 0 ? int.MaxValue : i; }).ToArray();
                }
            }
        }

        public static void Post(Action action) { if (action != null) s_Posted.Enqueue(action); }

        public static bool IsDontDestroyOnLoad(GameObject go) => go != null && go.transform.root.gameObject.m_DontDestroyOnLoad;

        // Destroys every root not marked DontDestroyOnLoad (what a single scene load does to the old scene).
        public static void DestroySceneObjects()
        {
            foreach (var r in Roots) if (!r.m_DontDestroyOnLoad) Object.Destroy(r);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            lock (s_Objects) return s_Objects.Where(g => g.IsAlive && !g.IsAssetHierarchy).ToArray();
        }

        internal static void Register(GameObject go)
        {
            lock (s_Objects) { s_Objects.Add(go); s_RootOrder.Add(go); }
        }
        internal static int RootIndex(GameObject go)
        {
            var roots = Roots.ToList();
            return roots.IndexOf(go);
        }
        internal static void SetRootIndex(GameObject go, int index)
        {
            lock (s_Objects)
            {
                var roots = Roots.ToList();
                roots.Remove(go);
                roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
                s_RootOrder.RemoveAll(g => roots.Contains(g) || !g.IsAlive);
                s_RootOrder.InsertRange(0, roots);
            }
        }

        internal static void TrackBehaviour(MonoBehaviour mb)
        {
            if (s_BehaviourSet.Add(mb)) s_Behaviours.Add(mb);
        }
        internal static void TrackInvokes(MonoBehaviour mb) => TrackBehaviour(mb);

        public static void Tick(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Time.BeginFrame(deltaTime);

            while (s_Posted.TryDequeue(out var a))
            {
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            }

            // delayed Destroy(obj, t)
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
                if (Time.time >= s_DelayedDestroy[i].at) { var o = s_DelayedDestroy[i].obj; s_DelayedDestroy.RemoveAt(i); Object.Destroy(o); }

            // FixedUpdate at fixedDeltaTime steps
            s_FixedAccum += Time.deltaTime;
            int steps = 0;
            while (s_FixedAccum >= Time.fixedDeltaTime && steps < 10)
            {
                s_FixedAccum -= Time.fixedDeltaTime; steps++;
                // Inside these FixedUpdate calls, Time.deltaTime and Time.time keep the frame's
                // values in this stub. In Unity, when read from FixedUpdate, Time.deltaTime
                // returns fixedDeltaTime and Time.time returns fixedTime.
                foreach (var mb in Live()) if (Lifecycle.Has(mb, "FixedUpdate")) { EnsureStarted(mb); if (Runs(mb)) Lifecycle.Send(mb, "FixedUpdate"); }
                foreach (var co in Waiting()) if (co.WaitsForFixedUpdate) co.ResumeFixed();
                PhysicsTriggers.Step();
            }
            if (Time.fixedDeltaTime > 0 && steps == 10) s_FixedAccum = 0;

            foreach (var mb in Live()) EnsureStarted(mb);
            foreach (var mb in Live()) if (Runs(mb) && mb.m_Started) Lifecycle.Send(mb, "Update");

            foreach (var mb in Live())
            {
                foreach (var inv in mb.m_Invokes.ToArray())
                {
                    if (!mb.IsAlive || !mb.m_Invokes.Contains(inv) || Time.time < inv.due) continue;
                    if (inv.repeat > 0f) inv.due += inv.repeat; else mb.m_Invokes.Remove(inv);
                    try { inv.method.Invoke(mb, null); }
                    catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); }
                }
            }

            foreach (var co in Waiting()) co.Update();

            foreach (var mb in Live()) if (Runs(mb) && mb.m_Started) Lifecycle.Send(mb, "LateUpdate");

            foreach (var co in Waiting()) if (co.WaitsForEndOfFrame) co.ResumeEndOfFrame();

            FlushDestroy();
            s_Behaviours.RemoveAll(mb => { if (mb.m_Destroyed) { s_BehaviourSet.Remove(mb); return true; } return false; });
        }

        static MonoBehaviour[] Live() => s_Behaviours.Where(mb => mb.IsAlive).ToArray();
        // the live coroutines in the order their waits began: waits that end in the same frame resume in that order
        static Coroutine[] Waiting() => Live().SelectMany(mb => mb.m_Coroutines).OrderBy(co => co.m_WaitOrder).ToArray();
        static bool Runs(MonoBehaviour mb) => mb.IsAlive && mb.m_EnableCalled && mb.enabled && mb.m_GameObject.activeInHierarchy;
        static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.m_Started || !Runs(mb)) return;
            mb.m_Started = true;
            Lifecycle.Send(mb, "Start");
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in Live()) if (mb.m_GameObject.activeInHierarchy) Lifecycle.Send(mb, "OnApplicationPause", paused);
        }
        public static void SendApplicationFocus(bool focus)
        {
            foreach (var mb in Live()) if (mb.m_GameObject.activeInHierarchy) Lifecycle.Send(mb, "OnApplicationFocus", focus);
        }

        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            foreach (var mb in Live()) if (mb.m_GameObject.activeInHierarchy) Lifecycle.Send(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
            foreach (var r in Roots) DestroyNow(r);
        }

        // ---- Destroy ----
        internal static void QueueDestroy(Object obj)
        {
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }
        internal static void DestroyLater(Object obj, float t) => s_DelayedDestroy.Add((obj, Time.time + t));

        static void FlushDestroy()
        {
            while (s_DestroyQueue.Count > 0)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) if (o.IsAlive) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c, true); break;
                default: obj.m_Destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            bool active = go.activeInHierarchy;
            if (active) Lifecycle.Deactivate(go);     // OnDisable down the hierarchy
            SendDestroy(go);
            go.transform.m_Parent?.m_Children.Remove(go.transform);
            go.transform.m_Parent = null;
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var ch in go.transform.m_Children.ToArray()) SendDestroy(ch.m_GameObject);
            foreach (var c in go.m_Components.ToArray()) DestroyComponent(c, false);
            go.m_Destroyed = true;
            lock (s_Objects) { s_Objects.Remove(go); s_RootOrder.Remove(go); }
        }

        static void DestroyComponent(Component c, bool alone)
        {
            if (c.m_Destroyed) return;
            if (alone && c is Behaviour b && b.m_EnableCalled) Lifecycle.Disable(b);
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (c.m_Awoken) Lifecycle.Send(c, "OnDestroy");
            c.m_Destroyed = true;
            if (alone) c.m_GameObject.m_Components.Remove(c);
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => EngineLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == s_MainThreadId) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Exception err = null;
                EngineLoop.Post(() => { try { d(state); } catch (Exception ex) { err = ex; } finally { done.Set(); } });
                done.Wait();
                if (err != null) throw err;
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Always equal to time in this stub, so it does not restart when a scene loads, unlike
        /// Unity, where it counts from the last level load.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        /// <summary>
        /// Counts from when this class's static stopwatch starts, not from the start of the
        /// application as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Equal to time here; in Unity it is the time at which the latest FixedUpdate began, and
        /// it advances in fixedDeltaTime steps.
        /// </summary>
        public static float fixedTime => time;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        /// <summary>
        /// Returns the raw deltaTime in this stub, whereas Unity returns a smoothed value.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = Math.Max(0f, dt);
            deltaTime = Math.Min(unscaledDeltaTime, maximumDeltaTime) * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }
    }
}
