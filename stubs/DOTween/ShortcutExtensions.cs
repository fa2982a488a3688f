// Stand-in for DOTween's DG.Tweening.ShortcutExtensions (Transform, Material and Tween shortcuts).
// Each shortcut reads its start value when the tween starts and writes the eased value every update.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static TweenerCore<T1, T2, O> Make<T1, T2, O>(object target, float duration, Func<Action<float>> startup) where O : struct
        {
            var t = new TweenerCore<T1, T2, O>();
            t.startup = startup;
            return TweenManager.Register(t, target, duration);
        }

        internal static float Lerp(float a, float b, float e) => a + (b - a) * e;
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float e) => new Vector3(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e), Lerp(a.z, b.z, e));
        internal static Color Lerp(Color a, Color b, float e) => new Color(Lerp(a.r, b.r, e), Lerp(a.g, b.g, e), Lerp(a.b, b.b, e), Lerp(a.a, b.a, e));

        /// <summary>
        /// DOMove, DOMoveX, DOMoveY and DOLocalMoveX here lack the optional snapping argument that
        /// DOTween's move shortcuts take.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, () => { var s = target.position; return e => target.position = Lerp(s, endValue, e); });

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, () => { float s = target.position.x; return e => { var p = target.position; p.x = Lerp(s, endValue, e); target.position = p; }; });

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, () => { float s = target.position.y; return e => { var p = target.position; p.y = Lerp(s, endValue, e); target.position = p; }; });

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, () => { float s = target.localPosition.x; return e => { var p = target.localPosition; p.x = Lerp(s, endValue, e); target.localPosition = p; }; });

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, () => { var s = target.localScale; return e => target.localScale = Lerp(s, endValue, e); });

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Make<Quaternion, Vector3, QuaternionOptions>(target, duration, () =>
            {
                var s = target.rotation;
                switch (mode)
                {
                    case RotateMode.FastBeyond360:
                        var se = target.eulerAngles;
                        return e => target.rotation = Quaternion.Euler(Lerp(se, endValue, e));
                    case RotateMode.WorldAxisAdd:
                        return e => target.rotation = Quaternion.Euler(endValue * e) * s;
                    case RotateMode.LocalAxisAdd:
                        return e => target.rotation = s * Quaternion.Euler(endValue * e);
                    default:
                        var end = Quaternion.Euler(endValue);
                        return e => target.rotation = Quaternion.Slerp(s, end, e);
                }
            });

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            Make<Quaternion, Quaternion, NoOptions>(target, duration, () => { var s = target.rotation; return e => target.rotation = Quaternion.Slerp(s, endValue, e); });

        /// <summary>
        /// This always turns with world up and no axis constraint. DOTween's DOLookAt takes an axis
        /// constraint and an up vector as optional arguments.
        /// </summary>
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration) =>
            Make<Quaternion, Vector3, QuaternionOptions>(target, duration, () =>
            {
                var s = target.rotation;
                var dir = towards - target.position;
                var end = dir == Vector3.zero ? s : Quaternion.LookRotation(dir, Vector3.up);
                return e => target.rotation = Quaternion.Slerp(s, end, e);
            });

        // Linear path through the waypoints, starting from the position the target has when the tween starts,
        // at constant speed along the segments.
        public static TweenerCore<Vector3, Vector3[], PathOptions> DOPath(this Transform target, Vector3[] path, float duration,
            PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            var points = (Vector3[])(path ?? new Vector3[0]).Clone();
            return Make<Vector3, Vector3[], PathOptions>(target, duration, () =>
            {
                var pts = new Vector3[points.Length + 1];
                pts[0] = target.position;
                Array.Copy(points, 0, pts, 1, points.Length);
                var cum = new float[pts.Length];
                for (int i = 1; i < pts.Length; i++) cum[i] = cum[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
                float total = cum[cum.Length - 1];
                return e =>
                {
                    if (pts.Length == 1 || total <= 0f) { target.position = pts[pts.Length - 1]; return; }
                    float d = total * e;
                    int i = 1;
                    while (i < pts.Length - 1 && cum[i] < d) i++;
                    float seg = cum[i] - cum[i - 1];
                    target.position = Lerp(pts[i - 1], pts[i], seg > 0f ? (d - cum[i - 1]) / seg : 1f);
                };
            });
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration) =>
            Make<Color, Color, ColorOptions>(target, duration, () => { var s = target.GetColor(property); return e => target.SetColor(property, Lerp(s, endValue, e)); });

        public static Tweener DOTimeScale(this Tween target, float endValue, float duration) =>
            Make<float, float, FloatOptions>(target, duration, () => { float s = target.timeScale; return e => target.timeScale = Lerp(s, endValue, e); });

        // Kill / toggle pause every (top-level) tween whose target is this object.
        public static int DOKill(this Component target, bool complete = false) => TweenManager.ForTarget(target, t => t.Kill(complete));
        public static int DOKill(this Material target, bool complete = false) => TweenManager.ForTarget(target, t => t.Kill(complete));
        public static int DOTogglePause(this Component target) => TweenManager.ForTarget(target, t => t.TogglePause());
        public static int DOTogglePause(this Material target) => TweenManager.ForTarget(target, t => t.TogglePause());
    }
}
