// Stand-in for DOTween's DG.Tweening.DOTween static class and its tween manager.
// Tweens are advanced once a frame by a hidden MonoBehaviour ("[DOTween]") created on first use,
// with Time.deltaTime times the tween's timeScale.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only the float and Vector3 To overloads exist here, where DOTween offers To for many more
    /// value types.
    /// </summary>
    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new TweenerCore<float, float, FloatOptions>();
            t.startup = () => { float s = getter(); return e => setter(s + (endValue - s) * e); };
            return TweenManager.Register(t, null, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>();
            t.startup = () => { var s = getter(); return e => setter(ShortcutExtensions.Lerp(s, endValue, e)); };
            return TweenManager.Register(t, null, duration);
        }

        public static Sequence Sequence() => TweenManager.Register(new Sequence(), null, 0f);
    }

    internal static class TweenManager
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static Runner s_Runner;

        internal sealed class Runner : MonoBehaviour
        {
            void Update() => TweenManager.Update(Time.deltaTime);
        }

        internal static T Register<T>(T t, object target, float duration) where T : Tween
        {
            t.target = target;
            t.duration = duration < 0f ? 0f : duration;
            s_Tweens.Add(t);
            if (!s_Runner)
            {
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<Runner>();
            }
            return t;
        }

        internal static void Remove(Tween t) => s_Tweens.Remove(t);

        internal static void Update(float dt)
        {
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.active || t.IsSequenced) continue;
                // dt is scaled only by the tween's own timeScale. DOTween also multiplies by its
                // global DOTween.timeScale, a setting this class does not have.
                t.Advance(dt * t.timeScale);
            }
            s_Tweens.RemoveAll(t => !t.active || t.IsSequenced);
        }

        internal static void Kill(Tween t)
        {
            if (!t.active) return;
            t.active = false; t.isPlaying = false;
            if (t is Sequence s) s.KillNested();
            s_Tweens.Remove(t);
        }

        internal static int ForTarget(object targetOrId, System.Action<Tween> act)
        {
            int n = 0;
            if (targetOrId == null) return 0;
            foreach (var t in s_Tweens.ToArray())
                if (t.active && !t.IsSequenced && Equals(t.target, targetOrId)) { act(t); n++; }
            return n;
        }
    }
}
