// Stand-in for DOTween's DG.Tweening.Core.Easing.EaseManager: the standard easing equations.
using System;

namespace DG.Tweening.Core.Easing
{
    /// <summary>
    /// Eases time over duration; unlike DOTween's Evaluate, it takes no custom ease, overshoot or
    /// period.
    /// </summary>
    public static class EaseManager
    {
        // time in [0, duration] -> eased fraction (0 at start, 1 at end).
        public static float Evaluate(Ease easeType, float time, float duration)
        {
            if (duration <= 0f) return 1f;
            float t = time / duration;
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (easeType)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.OutQuart: { float u = t - 1f; return -(u * u * u * u - 1f); }
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
                default: throw new ArgumentOutOfRangeException(nameof(easeType));
            }
        }
    }
}
