// Stand-in for DOTween's DG.Tweening.TweenExtensions (control and queries of a tween).
// Nested tweens of a Sequence can't be controlled on their own: such calls are ignored, as DOTween does.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        static bool Controllable(Tween t) => t != null && t.active && !t.IsSequenced;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t)) return;
            // complete: jump to the end first (OnComplete fires); tweens with infinite loops can't complete
            if (complete && t.loops >= 0 && !t.isComplete)
            {
                if (!t.playedOnce) { t.playedOnce = true; t.Fire(t.onStart); t.Fire(t.onPlay); }
                t.GotoElapsed(t.FullDuration);
            }
            TweenManager.Kill(t);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (!Controllable(t) || t.isPlaying || t.isComplete) return t;
            t.isPlaying = true;
            if (t.playedOnce) t.Fire(t.onPlay);
            return t;
        }

        public static void TogglePause(this Tween t)
        {
            if (!Controllable(t)) return;
            if (t.isPlaying) t.isPlaying = false; else t.Play();
        }

        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;
        public static bool IsComplete(this Tween t) => t != null && t.active && t.isComplete;
        public static int CompletedLoops(this Tween t) => t != null && t.active ? t.completedLoops : 0;
    }
}
