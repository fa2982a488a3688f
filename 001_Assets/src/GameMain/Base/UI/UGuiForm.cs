/*
 * Base behaviour for UGUI forms driven by the framework's UI component. OnInit makes sure the
 * object carries a Canvas, a CanvasScaler and a CanvasGroup. OnOpen restores full opacity and fits
 * the safe-area panel to Screen.safeArea, and the cover and reveal callbacks keep IsCover current.
 * All fades share one coroutine slot, and every fade or close first stops the running one, so at
 * most one fade drives the CanvasGroup alpha. Close either hands the form straight back to
 * GameEntry.UI or fades it to transparent first. The three Refresh helpers take a counter owned by
 * the caller and do their work only while it is 0, 1 or 2, advancing it on each such call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// UGUI 界面基类。
    /// </summary>
    public abstract partial class UGuiForm : UIFormLogic
    {
        /// <summary>
        /// 默认渐变时长。
        /// </summary>
        public const float FadeTime = 0.3f;

        /// <summary>
        /// 界面刷新布局的帧数。
        /// </summary>
        private const int RefreshLayoutTimes = 2;

        /// <summary>
        /// Optional; when unset, OnOpen makes no safe-area adjustment.
        /// </summary>
        [SerializeField, Header("屏幕安全区面板")]
        protected RectTransform m_SafeAreaPanel = null;

        protected Canvas m_CachedCanvas = null;
        protected CanvasScaler m_CanvasScaler = null;
        private CanvasGroup m_CanvasGroup = null;
        /// <summary>
        /// The running fade, or null; cleared by StopFade or when FadeToAlpha finishes.
        /// </summary>
        private Coroutine m_FadeCoroutine = null;

        /// <summary>
        /// 获取界面是否被其他界面覆盖。
        /// </summary>
        public bool IsCover
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭界面。
        /// </summary>
        /// <param name="fadeOut">是否渐隐后关闭。</param>
        public void Close(bool fadeOut)
        {
            Close(fadeOut, FadeTime);
        }

        /// <summary>
        /// 关闭界面。
        /// </summary>
        /// <param name="fadeOut">是否渐隐后关闭。</param>
        /// <param name="duration">渐隐时长。</param>
        public void Close(bool fadeOut, float duration)
        {
            StopFade();
            // Closes at once when no fade is wanted, the duration is not positive, or the object
            // is inactive, since Unity cannot start a coroutine on an inactive GameObject.
            if (!fadeOut || duration <= 0f || !gameObject.activeInHierarchy)
            {
                GameEntry.UI.CloseUIForm(UIForm);
                return;
            }

            // Kept so a later fade, Close or OnClose can stop it before it closes the form.
            m_FadeCoroutine = StartCoroutine(CloseCo(duration));
        }

        /// <summary>
        /// 界面透明度从0渐变到1。
        /// </summary>
        protected void FadeInAlpha(float duration)
        {
            StopFade();
            // Forced to 0 so the fade always starts fully transparent; FadeOutAlpha instead starts
            // from the current alpha.
            m_CanvasGroup.alpha = 0f;
            m_FadeCoroutine = StartCoroutine(FadeToAlpha(1f, duration));
        }

        /// <summary>
        /// 界面透明度渐变到0。
        /// </summary>
        protected void FadeOutAlpha(float duration)
        {
            StopFade();
            m_FadeCoroutine = StartCoroutine(FadeToAlpha(0f, duration));
        }

        /// <summary>
        /// 界面打开后的前几帧刷新网格布局。
        /// </summary>
        protected void RefreshGridLayoutGroup(RectTransform gridTransform, ref int updateTimes)
        {
            if (updateTimes > RefreshLayoutTimes)
            {
                return;
            }

            // Counter 0 disables the grid and counters 1 and 2 enable it; at 3 the early return
            // above ends the refresh.
            if (gridTransform != null)
            {
                GridLayoutGroup gridLayoutGroup = gridTransform.GetComponent<GridLayoutGroup>();
                if (gridLayoutGroup != null)
                {
                    // 先关闭再开启，使布局按当前子物体重新排列
                    gridLayoutGroup.enabled = updateTimes != 0;
                }
            }

            // Advanced even when there is no grid, so the refresh window still closes after three
            // calls.
            updateTimes++;
        }

        /// <summary>
        /// 界面打开后的前几帧使子面板的背景与背景物体大小一致。
        /// </summary>
        protected void RefreshChildBackgroundRectTransform(RectTransform[] childBackgroundRects, Transform background, ref int updateTimes)
        {
            if (updateTimes > RefreshLayoutTimes)
            {
                return;
            }

            RectTransform backgroundRect = background as RectTransform;
            if (childBackgroundRects != null && backgroundRect != null)
            {
                // The background's computed rect size is copied to each child's sizeDelta; null
                // entries are skipped.
                Vector2 size = backgroundRect.rect.size;
                for (int i = 0; i < childBackgroundRects.Length; i++)
                {
                    if (childBackgroundRects[i] == null)
                    {
                        continue;
                    }

                    childBackgroundRects[i].sizeDelta = size;
                }
            }

            updateTimes++;
        }

        /// <summary>
        /// 界面打开后的前几帧按视口大小刷新循环列表的单元格数量。
        /// </summary>
        protected void RefreshCircularScrollViewCellCount<TCell, TData>(CircularScrollView<TCell, TData> scrollView, ref int updateTimes) where TCell : MonoBehaviour
        {
            if (updateTimes > RefreshLayoutTimes)
            {
                return;
            }

            // Inactive scroll views are skipped, but the counter still advances.
            if (scrollView != null && scrollView.gameObject.activeInHierarchy)
            {
                scrollView.RefreshCellCount();
            }

            updateTimes++;
        }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Each component is added when missing, so m_CanvasGroup is non-null for every later
            // fade; OnInit must run before any fade.
            m_CachedCanvas = gameObject.GetComponent<Canvas>();
            if (m_CachedCanvas == null)
            {
                m_CachedCanvas = gameObject.AddComponent<Canvas>();
            }

            m_CanvasScaler = gameObject.GetComponent<CanvasScaler>();
            if (m_CanvasScaler == null)
            {
                m_CanvasScaler = gameObject.AddComponent<CanvasScaler>();
            }

            m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (m_CanvasGroup == null)
            {
                m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            IsCover = false;
            // A fade-out close ends with alpha at 0, so opening resets it in case the same
            // instance is opened again.
            m_CanvasGroup.alpha = 1f;
            RefreshSafeAreaPanel();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            // Stops any fade so no coroutine keeps changing alpha or calls CloseUIForm on a form
            // that is already closing.
            StopFade();
            IsCover = false;

            base.OnClose(isShutdown, userData);
        }

        protected override void OnCover()
        {
            base.OnCover();

            IsCover = true;
        }

        protected override void OnReveal()
        {
            base.OnReveal();

            IsCover = false;
        }

        /// <summary>
        /// 按屏幕安全区设置安全区面板的锚点。
        /// </summary>
        private void RefreshSafeAreaPanel()
        {
            // Guards the divisions below against a zero screen size.
            if (m_SafeAreaPanel == null || Screen.width <= 0 || Screen.height <= 0)
            {
                return;
            }

            // Converts the pixel rect to normalized anchors: on a 2400-wide screen, a safe area
            // from x 100 to 2300 gives anchor x values of 0.042 to 0.958.
            Rect safeArea = Screen.safeArea;
            Vector2 anchorMin = safeArea.position;
            Vector2 anchorMax = safeArea.position + safeArea.size;
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;
            m_SafeAreaPanel.anchorMin = anchorMin;
            m_SafeAreaPanel.anchorMax = anchorMax;
        }

        private void StopFade()
        {
            if (m_FadeCoroutine != null)
            {
                StopCoroutine(m_FadeCoroutine);
                m_FadeCoroutine = null;
            }
        }

        private IEnumerator FadeToAlpha(float alpha, float duration)
        {
            float time = 0f;
            float originalAlpha = m_CanvasGroup.alpha;
            while (time < duration)
            {
                // Unscaled time lets fades run while Time.timeScale is 0.
                time += Time.unscaledDeltaTime;
                // Lerp clamps t to 1, so overshooting the duration cannot push alpha past the
                // target; a 0.3 s fade from 0 with 0.1 s frames gives 0.33, 0.67, 1.
                m_CanvasGroup.alpha = Mathf.Lerp(originalAlpha, alpha, time / duration);
                yield return null;
            }

            m_CanvasGroup.alpha = alpha;
            m_FadeCoroutine = null;
        }

        private IEnumerator CloseCo(float duration)
        {
            yield return FadeToAlpha(0f, duration);

            // The form may have been closed or recycled during the fade, so it is closed only if
            // still available.
            if (Available)
            {
                GameEntry.UI.CloseUIForm(UIForm);
            }
        }
    }
}
