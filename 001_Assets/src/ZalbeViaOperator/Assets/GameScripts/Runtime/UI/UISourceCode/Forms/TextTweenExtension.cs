using DG.Tweening;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 提示文本补间扩展
    /// </summary>
    public static class TextTweenExtension
    {
        /// <summary>
        /// 提示文本默认显示时长
        /// </summary>
        public const float DefaultTipsDuration = 2f;

        /// <summary>
        /// 设置提示文本内容，默认时长结束后清空文本
        /// </summary>
        /// <param name="text"></param>
        /// <param name="contents">文本内容</param>
        /// <returns></returns>
        public static Tween TextFadeOutDOTweenTo(this Text text, string contents)
        {
            return DOTweenUtility.TextFadeOutDOTweenTo(text, contents, DefaultTipsDuration);
        }
    }
}
