/*
 * Shows one tip with a background sprite and text, and closes it once the tip's predicate returns
 * true. Initialize fills in a TipInfo. While the app is in Program mode, the bar slides to x 0 and
 * sizes its font to the text width, and Shutdown slides it to x 1200 before hiding it; otherwise
 * Shutdown hides it at once. The owner calls OnUpdateTipItem repeatedly to poll the predicate.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 提示条目
    /// </summary>
    public class TipItem : MonoBehaviour
    {
        /// <summary>
        /// 提示条信息
        /// </summary>
        public struct TipInfo
        {
            /// <summary>
            /// 提示内容
            /// </summary>
            public string Content;
            
            /// <summary>
            /// 提示等级
            /// </summary>
            public TipsLevel TipsLevel;

            /// <summary>
            /// 是否实例化新的提示条
            /// </summary>
            public bool Instantiate;

            /// <summary>
            /// 图片
            /// </summary>
            public Sprite Sprite;

            /// <summary>
            /// 条件
            /// </summary>
            public Func<bool> Condition;

            /// <summary>
            /// 是否使用特殊提示面板
            /// </summary>
            public bool UseSpecialTips => GameEntry.DroneMgr != null && GameEntry.DroneMgr.CurrentAppMode == AppMode.Program;
        }

        /// <summary>
        /// 提示等级
        /// </summary>
        public enum TipsLevel : byte
        {
            /// <summary>
            /// 黑色底框
            /// </summary>
            Black = 1,

            /// <summary>
            /// 黄色底框
            /// </summary>
            Yellow = 2,

            /// <summary>
            /// 红色底框
            /// </summary>
            Red = 3,

            /// <summary>
            /// These aliases share the three values; for example, Warning, Medium and ScreenCenter
            /// all equal Yellow and compare equal to it.
            /// </summary>
            Normal = Black, NORMAL = Black, Info = Black, Low = Black, Prompt = Black, Floor = Black, Success = Black, success = Black,
            Warning = Yellow, Warn = Yellow, Medium = Yellow, Level2 = Yellow, Second = Yellow, ScreenCenter = Yellow,
            Error = Red, Emergency = Red, Immediately = Red
        }

        /// <summary>
        /// 提示条背景
        /// </summary>
        [SerializeField]
        private Image m_Background = null;

        /// <summary>
        /// 提示
        /// </summary>
        [SerializeField]
        private Text m_TipText = null;

        /// <summary>
        /// 提示条信息
        /// </summary>
        public TipInfo TipItemInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// 渐入动画
        /// </summary>
        public Tween FadeInTween
        {
            get;
            private set;
        }

        /// <summary>
        /// 渐出动画
        /// </summary>
        public Tween FadeOutTween
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化提示条
        /// </summary>
        /// <param name="tipInfo"></param>
        public void Initialize(TipInfo tipInfo)
        {
            // UseSpecialTips is computed from the current app mode at each read, so Initialize and
            // Shutdown can take different branches if the mode changes in between.
            TipItemInfo = tipInfo;
            m_Background.sprite = TipItemInfo.Sprite;
            m_TipText.text = TipItemInfo.Content;
            // Kill(false) stops a fade-out left running from an earlier use without firing its
            // OnComplete, which would otherwise hide this reused item and clear the new info.
            FadeOutTween?.Kill(false);
            FadeOutTween = null;
            if (tipInfo.UseSpecialTips)
            {
                RectTransform rectTransform = transform as RectTransform;
                Vector3 anchoredPosition3D = rectTransform.anchoredPosition3D;
                anchoredPosition3D.x = 0f;
                FadeInTween?.Kill(false);
                // Only x moves to 0; y and z keep their current values.
                FadeInTween = rectTransform.DOAnchorPos3D(anchoredPosition3D, 0.2f).SetEase(Ease.OutCirc);
                //计算文本宽度
                int maxTipTextWidth = 336;
                // Text wider than 336 switches to best fit between sizes 24 and 40. For example,
                // 12 characters with an advance of 30 give 360, so best fit is used; a missing
                // font or empty text gives 0 and a fixed size of 35.
                int textWidth = GetTextWidth(m_TipText);
                if ((1f * textWidth / maxTipTextWidth) > 1f)
                {
                    //开启最佳适应并设置最小最大字号
                    m_TipText.resizeTextForBestFit = true;
                    m_TipText.resizeTextMinSize = 24;
                    m_TipText.resizeTextMaxSize = 40;
                }
                else
                {
                    m_TipText.resizeTextForBestFit = false;
                    m_TipText.fontSize = 35;
                }
            }
        }

        /// <summary>
        /// 更新提示条
        /// </summary>
        public void OnUpdateTipItem()
        {
            // While the slide-out plays, polling is skipped so Shutdown does not restart the tween
            // on every call.
            if (TipItemInfo.UseSpecialTips && FadeOutTween != null && FadeOutTween.IsActive() && FadeOutTween.IsPlaying())
            {
                return;
            }
            // A tip with no predicate closes on the first poll.
            if (TipItemInfo.Condition == null)
            {
                Shutdown();
                return;
            }
            if (TipItemInfo.Condition())
            {
                Shutdown();
            }
        }

        /// <summary>
        /// 关闭提示条
        /// </summary>
        public void Shutdown()
        {
            // Any earlier fade-out is killed first, so only one slide-out runs at a time.
            FadeOutTween?.Kill(false);
            TipInfo tipInfo = TipItemInfo;
            if (tipInfo.UseSpecialTips)
            {
                RectTransform rectTransform = transform as RectTransform;
                Vector3 anchoredPosition3D = rectTransform.anchoredPosition3D;
                anchoredPosition3D.x = 1200;
                // Hiding and clearing the info wait until the 0.2 second slide to x 1200
                // completes.
                FadeOutTween = rectTransform.DOAnchorPos3D(anchoredPosition3D, 0.2f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    TipItemInfo = new TipInfo();
                });
            }
            else
            {
                gameObject.SetActive(false);
                tipInfo = new TipInfo();
                TipItemInfo = tipInfo;
            }
        }
        
        private int GetTextWidth(Text text)
        {
            Font font = text.font;
            if (!font || string.IsNullOrEmpty(text.text))
            {
                return 0;
            }
            // Glyphs must be in the font texture at this size and style for GetCharacterInfo to
            // report their advance. The advances are then summed per character and rounded up.
            font.RequestCharactersInTexture(text.text, text.fontSize, text.fontStyle);
            float width = 0f;
            for (int i = 0; i < text.text.Length; i++)
            {
                font.GetCharacterInfo(text.text[i], out var characterInfo, text.fontSize);
                width += characterInfo.advance;
            }
            return Mathf.CeilToInt(width);
        }
    }
}
