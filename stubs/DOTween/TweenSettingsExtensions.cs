// Stand-in for DOTween's DG.Tweening.TweenSettingsExtensions (chained settings, callbacks, Sequence building).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null && t.active) t.easeType = ease; return t; }

        /// <summary>
        /// The loopType argument is ignored here, so every loop restarts from its start, whereas
        /// DOTween also plays Yoyo and Incremental loops.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t == null || !t.active || t.playedOnce) return t;
            t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onComplete = action; return t; }

        // Appends at the end of the sequence.
        public static Sequence Append(this Sequence s, Tween t) => s == null || !s.active ? s : s.Add(t, s.duration);
        // Inserts at the same position as the last Append/Insert/Join.
        public static Sequence Join(this Sequence s, Tween t) => s == null || !s.active ? s : s.Add(t, s.LastInsert);
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s == null || !s.active ? s : s.Add(t, atPosition);
    }
}
