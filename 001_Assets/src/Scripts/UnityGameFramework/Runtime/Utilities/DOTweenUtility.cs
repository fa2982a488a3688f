/*
 * Uses DOTween as a timer: each method tweens a captured local float linearly, and the visible
 * effect comes only from the callbacks attached to the tween, such as clearing a Text, reporting
 * progress or signalling each loop. The Tween is returned so the caller can kill or chain it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Plugins.Options;

namespace GameMain
{
    /// <summary>
    /// DOTween补间动画工具包
    /// </summary>
    public static class DOTweenUtility
    {
        /// <summary>
        /// 设置文本内容，持续时间结束后清空文本
        /// </summary>
        /// <param name="text"></param>
        /// <param name="contents">文本内容</param>
        /// <param name="duration">显示持续时间</param>
        /// <returns></returns>
        public static Tween TextFadeOutDOTweenTo(this Text text, string contents, float duration)
        {
            // The text appears at once, and after duration it is cleared rather than faded, since
            // the tweened float only drives the timing.
            text.text = contents;
            float getter = 0.0f;
            // If the tween is killed before it finishes, OnComplete does not run by default and
            // the text stays on screen.
            return DOTween.To(() => getter, value => { getter = value; }, 1, duration).SetEase(Ease.Linear).OnComplete(
                () =>
                {
                    text.text = null;
                });
        }

        public static Tween TextFadeOutDOTweenTo(this Text text, Image promptImage, string contents, float duration)
        {
            text.text = contents;
            // Unity's overloaded bool check also skips an Image that has been destroyed, both here
            // and in the completion callback.
            if (promptImage)
            {
                promptImage.gameObject.SetActive(true);
            }
            float getter = 0.0f;
            return DOTween.To(() => getter, value => { getter = value; }, 1, duration).SetEase(Ease.Linear).OnComplete(
                () =>
                {
                    text.text = null;
                    if (promptImage)
                    {
                        promptImage.gameObject.SetActive(false);
                    }
                });
        }

        /// <summary>
        /// 单次补间动画
        /// </summary>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="duration">持续时间</param>
        /// <param name="OnUpdate"></param>
        /// <param name="OnComplete"></param>
        /// <returns></returns>
        public static Tween SingleDOTweenTo(float startValue, float endValue, float duration, System.Action<float> OnUpdate, System.Action OnComplete)
        {
            float getter = startValue;
            // The setter stores each interpolated value so OnUpdate can pass it on; e.g. 0 to 10
            // over 2 seconds reports about 5 after 1 second.
            return DOTween.To(() => getter, value => { getter = value; }, endValue, duration).SetEase(Ease.Linear).OnUpdate(() =>
            {
                OnUpdate?.Invoke(getter);
            }).OnComplete(() => { OnComplete?.Invoke(); });
        }

        /// <summary>
        /// 单次补间动画
        /// </summary>
        /// <param name="duration">持续时间</param>
        /// <param name="OnUpdate"></param>
        /// <param name="OnComplete"></param>
        /// <returns></returns>
        public static Tween SingleDOTweenTo(float duration, System.Action OnUpdate, System.Action OnComplete)
        {
            float getter = 0.0f;
            // Progress from 0 to 1 is not passed to OnUpdate, so this callback only signals that
            // another tween update has happened.
            return DOTween.To(() => getter, value => { getter = value; }, 1, duration).SetEase(Ease.Linear).OnUpdate(() =>
            {
                OnUpdate?.Invoke();
            }).OnComplete(() => { OnComplete?.Invoke(); });
        }

        /// <summary>
        /// 单次补间动画
        /// </summary>
        /// <param name="duration">持续时间</param>
        /// <param name="OnComplete"></param>
        /// <returns></returns>
        public static Tween SingleDOTweenTo(float duration, System.Action OnComplete)
        {
            float getter = 0.0f;
            return DOTween.To(() => getter, value => { getter = value; }, 1, duration).SetEase(Ease.Linear).OnComplete(() =>
            {
                OnComplete?.Invoke();
            });
        }

        /// <summary>
        /// 分集次数执行同一段补间动画
        /// </summary>
        /// <param name="duration">持续时间</param>
        /// <param name="loops">分集次数</param>
        /// <param name="OnStepComplete"></param>
        /// <returns></returns>
        public static Tween LoopsDOTweenTo(float duration, int loops, System.Action OnStepComplete)
        {
            //可以在SetLoops上方输入循环类型LoopType
            float getter = 0.0f;
            // OnStepComplete fires at the end of each loop; e.g. duration 1 with loops 3 fires at
            // 1, 2 and 3 seconds, and a count of -1 loops without end.
            return DOTween.To(() => getter, value => { getter = value; }, 1, duration).SetEase(Ease.Linear).SetLoops(loops).OnStepComplete(() =>
            {
                OnStepComplete?.Invoke();
            });
        }
    }
}
