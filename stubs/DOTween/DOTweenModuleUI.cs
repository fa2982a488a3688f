// Stand-in for DOTween's UI module shortcuts (DOTweenModuleUI: Graphic fade/color, RectTransform anchors).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration) =>
            ShortcutExtensions.Make<Color, Color, ColorOptions>(target, duration, () =>
            {
                float s = target.color.a;
                return e => { var c = target.color; c.a = ShortcutExtensions.Lerp(s, endValue, e); target.color = c; };
            });

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
            ShortcutExtensions.Make<Color, Color, ColorOptions>(target, duration, () => { var s = target.color; return e => target.color = ShortcutExtensions.Lerp(s, endValue, e); });

        /// <summary>
        /// DOAnchorPosX and DOAnchorPos3D here take no snapping argument, which DOTween's versions
        /// accept as an optional one.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            ShortcutExtensions.Make<Vector2, Vector2, VectorOptions>(target, duration, () =>
            {
                float s = target.anchoredPosition.x;
                return e => { var p = target.anchoredPosition; p.x = ShortcutExtensions.Lerp(s, endValue, e); target.anchoredPosition = p; };
            });

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration) =>
            ShortcutExtensions.Make<Vector3, Vector3, VectorOptions>(target, duration, () =>
            {
                var s = target.anchoredPosition3D;
                return e => target.anchoredPosition3D = ShortcutExtensions.Lerp(s, endValue, e);
            });
    }
}
