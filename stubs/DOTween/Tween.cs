// Stand-in for DOTween's Tween, Tweener, Sequence, TweenCallback and DG.Tweening.Core (TweenerCore, DOGetter, DOSetter).
// A tween is created playing, is advanced each frame by TweenManager (see DOTween.cs), and stays active until
// killed (at the latest when it completes). Nested tweens of a Sequence are moved by their sequence only.
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float timeScale = 1f;
        internal object target;
        internal TweenCallback onStart, onPlay, onUpdate, onStepComplete, onComplete;

        // read by DOTweenCYInstruction's yield instructions
        public bool active { get; internal set; } = true;
        public bool playedOnce { get; internal set; }
        public float position { get; internal set; }      // time inside the current loop
        internal float duration;
        internal int loops = 1;            // -1 = infinite
        internal Ease easeType = Ease.OutQuad;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal int completedLoops;
        internal Sequence sequenceParent;

        internal bool IsSequenced => sequenceParent != null;
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal float Elapsed => isComplete ? FullDuration : completedLoops * duration + position;
        // span taken inside a sequence: all loops (infinite loops count once)
        internal float SequencedSpan => duration * (loops < 0 ? 1 : loops);

        // Applies the state at 'pos' inside a loop.
        internal abstract void ApplyAt(float pos);

        // Moves to 'elapsed' (time since start), firing update / loop / complete callbacks.
        internal void GotoElapsed(float elapsed)
        {
            if (!active) return;
            if (elapsed < 0f) elapsed = 0f;
            int totalLoops = loops < 0 ? int.MaxValue : loops;
            bool done = loops >= 0 && elapsed >= FullDuration;
            if (done) elapsed = FullDuration;
            int loopsDone = done ? totalLoops : (duration > 0f ? (int)(elapsed / duration) : 0);
            int steps = 0;
            if (elapsed < Elapsed || loopsDone < completedLoops)
            {
                completedLoops = loopsDone; isComplete = false;
            }
            else
            {
                while (completedLoops < loopsDone)
                {
                    ApplyAt(duration);
                    completedLoops++; steps++;
                    if (!active) return;
                    if (completedLoops < totalLoops) ApplyAt(0f);
                }
            }
            position = done ? duration : elapsed - completedLoops * duration;
            ApplyAt(position);
            if (!active) return;
            if (elapsed > 0f) Fire(onUpdate);
            for (int i = 0; i < steps && active; i++) Fire(onStepComplete);
            if (done && !isComplete && active)
            {
                isComplete = true;
                if (!IsSequenced) isPlaying = false;
                Fire(onComplete);
                if (!IsSequenced) TweenManager.Kill(this);
            }
        }

        // One frame for a top-level tween.
        internal void Advance(float dt)
        {
            if (!active || !isPlaying) return;
            if (!playedOnce) { playedOnce = true; Fire(onStart); Fire(onPlay); if (!active) return; }
            GotoElapsed(Elapsed + dt);
        }

        // Time inside a sequence's timeline.
        internal void GotoSequenced(float local)
        {
            if (!playedOnce && local > 0f) { playedOnce = true; Fire(onStart); Fire(onPlay); }
            GotoElapsed(local);
        }

        internal void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception ex) { UnityEngine.Debug.LogWarning("DOTween callback error: " + ex); }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Func<Action<float>> startup;   // captures the start value, returns the setter of the eased fraction
        Action<float> apply;

        internal override void ApplyAt(float pos)
        {
            // a destroyed or failing target kills the tween quietly (DOTween's safe mode)
            if (target is UnityEngine.Object uo && uo == null) { TweenManager.Kill(this); return; }
            try
            {
                if (apply == null) apply = startup();
                apply(EaseManager.Evaluate(easeType, pos, duration));
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("DOTween: target unavailable, tween killed (" + ex.Message + ")");
                TweenManager.Kill(this);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public Tween tween; public float start; public bool touched; public float local; }
        readonly List<Item> items = new List<Item>();
        float lastInsert;
        float timeline;

        internal Sequence() { easeType = Ease.Linear; }

        internal Sequence Add(Tween t, float at)
        {
            if (t == null || !t.active || t.IsSequenced) return this;
            TweenManager.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = true;
            items.Add(new Item { tween = t, start = at });
            items.Sort((a, b) => a.start.CompareTo(b.start));
            lastInsert = at;
            // DOTween changes a nested tween's infinite loops to one when the tween is added to a
            // sequence. This stub leaves loops at -1 and only counts one loop's span toward the
            // sequence duration.
            duration = Math.Max(duration, at + t.SequencedSpan);
            return this;
        }

        internal float LastInsert => lastInsert;

        internal override void ApplyAt(float pos)
        {
            float tl = pos;
            if (easeType != Ease.Linear) tl = EaseManager.Evaluate(easeType, tl, duration) * duration;
            if (tl >= timeline)
            {
                foreach (var it in items.ToArray())
                {
                    if (!active) return;
                    if (it.start > tl || !it.tween.active) continue;
                    float local = Math.Min(tl - it.start, it.tween.SequencedSpan);
                    if (it.touched && local <= it.local) continue;
                    it.touched = true; it.local = local;
                    it.tween.GotoSequenced(local);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var it = items[i];
                    if (!it.touched || !it.tween.active) continue;
                    float local = Math.Max(0f, Math.Min(tl - it.start, it.tween.SequencedSpan));
                    if (local >= it.local) continue;
                    it.local = local;
                    it.tween.GotoSequenced(local);
                }
            }
            timeline = tl;
        }

        internal void KillNested()
        {
            foreach (var it in items) if (it.tween.active) { it.tween.active = false; it.tween.isPlaying = false; }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// TweenerCore has an empty body here, so it carries none of the startValue, endValue,
    /// changeValue, getter, setter or plugOptions members that DOTween's TweenerCore exposes; only
    /// the Tweener base behavior is available.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal TweenerCore() { }
    }
}
