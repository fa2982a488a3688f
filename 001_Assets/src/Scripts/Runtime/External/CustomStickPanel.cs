/*
 * Lets the player drag six on-screen controls (two look/lift backgrounds, two fire buttons and two
 * sticks) to new positions and keep that layout. Initialize shows the panel and copies the stored
 * X/Y pairs from GameEntry.ExternalData.CustomSettings onto the RectTransforms. Save writes the
 * current anchored positions back through OverWriteCustomSettings and then closes. Reset moves the
 * controls to hard-coded defaults without saving. Cancel asks whether to save before closing.
 * Shutdown hides the panel and clears the cached settings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class CustomStickPanel : MonoBehaviour
    {
        /// <summary>
        /// 自定义摇杆布局设置
        /// </summary>
        private CustomSettings m_CustomSettings;

        #region UGUI
        /// <summary>
        /// 取消按钮
        /// </summary>
        [SerializeField] private Button m_CancelButton;
        /// <summary>
        /// 重置按钮
        /// </summary>
        [SerializeField] private Button m_ResetButton;
        /// <summary>
        /// 保存按钮
        /// </summary>
        [SerializeField] private Button m_SaveButton;
        /// <summary>
        /// 左倾斜或升降背景
        /// </summary>
        [Space(5), SerializeField] private RectTransform m_LeftLookUpOrDownBgRect;
        /// <summary>
        /// 右倾斜或升降背景
        /// </summary>
        [SerializeField] private RectTransform m_RightLookUpOrDownBgRect;
        /// <summary>
        /// 左点火按钮
        /// </summary>
        [SerializeField] private RectTransform m_LeftFireButtonRect;
        /// <summary>
        /// 右点火按钮
        /// </summary>
        [SerializeField] private RectTransform m_RightFireButtonRect;
        /// <summary>
        /// 左虚拟摇杆
        /// </summary>
        [SerializeField] private RectTransform m_LeftStickRect;
        /// <summary>
        /// 右虚拟摇杆
        /// </summary>
        [SerializeField] private RectTransform m_RightStickRect;
        /// <summary>
        /// 左倾斜或升降背景默认位置
        /// </summary>
        private readonly Vector2 m_LeftLookDefaultAnchoredPosition = new Vector2(497, 200);
        /// <summary>
        /// 右倾斜或升降背景默认位置
        /// </summary>
        private readonly Vector2 m_RightLookDefaultAnchoredPosition = new Vector2(-497, 200);
        /// <summary>
        /// 左点火按钮默认位置
        /// </summary>
        private readonly Vector2 m_LeftFireDefaultAnchoredPosition = new Vector2(390, 490);
        /// <summary>
        /// 右点火按钮默认位置
        /// </summary>
        private readonly Vector2 m_RightFireDefaultAnchoredPosition = new Vector2(-390, 490);
        /// <summary>
        /// 左虚拟摇杆默认位置
        /// </summary>
        private readonly Vector2 m_LeftStickDefaultAnchoredPosition = new Vector2(260, 260);
        /// <summary>
        /// 右虚拟摇杆默认位置
        /// </summary>
        private readonly Vector2 m_RightStickDefaultAnchoredPosition = new Vector2(-260, 260);
        #endregion

        /// <summary>
        /// Listeners are added here rather than in Initialize, so they are registered once per
        /// component lifetime and repeated Initialize/Shutdown cycles do not stack duplicate
        /// handlers. If the GameObject starts inactive, Unity runs Awake on the first
        /// SetActive(true) in Initialize.
        /// </summary>
        private void Awake()
        {
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);
            m_ResetButton.onClick.AddListener(OnResetButtonClickEvent);
            m_SaveButton.onClick.AddListener(OnSaveButtonClickEvent);
        }

        /// <summary>
        /// 取消按钮点击事件
        /// </summary>
        private void OnCancelButtonClickEvent()
        {
            // Two-choice dialog shown on cancel. Confirm saves the layout and closes. The cancel
            // choice closes without saving.
            GameEntry.UI.OpenDialog(new DialogParams
            {
                Mode = 2,
                Title = null,
                Message = GameEntry.Localization.GetString("90042"),
                ConfirmText = GameEntry.Localization.GetString("30222"),
                OnClickConfirm = (object userData) =>
                {
                    // Confirm goes through the normal save path, so all six positions are
                    // persisted before the panel closes.
                    OnSaveButtonClickEvent();
                },
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickCancel = (object userData) =>
                {
                    // Moved controls stay where they were dragged while hidden, but the next
                    // Initialize overwrites them from stored settings, so unsaved moves are
                    // discarded.
                    Shutdown();
                }
            });
        }

        /// <summary>
        /// 重置按钮点击事件
        /// </summary>
        private void OnResetButtonClickEvent()
        {
            GameEntry.UI.OpenDialog(new DialogParams
            {
                Mode = 2,
                Title = null,
                Message = GameEntry.Localization.GetString("90043"),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                OnClickConfirm = (object userData) =>
                {
                    // Reset only moves the on-screen rects; nothing reaches ExternalData until
                    // Save, so cancelling after a reset keeps the previously stored layout. Left
                    // and right defaults mirror each other in X, for example (497, 200) and (-497,
                    // 200).
                    m_LeftLookUpOrDownBgRect.anchoredPosition = m_LeftLookDefaultAnchoredPosition;
                    m_RightLookUpOrDownBgRect.anchoredPosition = m_RightLookDefaultAnchoredPosition;
                    m_LeftFireButtonRect.anchoredPosition = m_LeftFireDefaultAnchoredPosition;
                    m_RightFireButtonRect.anchoredPosition = m_RightFireDefaultAnchoredPosition;
                    m_LeftStickRect.anchoredPosition = m_LeftStickDefaultAnchoredPosition;
                    m_RightStickRect.anchoredPosition = m_RightStickDefaultAnchoredPosition;
                },
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickCancel = null,
            });
        }

        /// <summary>
        /// 保存按钮点击事件
        /// </summary>
        private void OnSaveButtonClickEvent()
        {
            // Arguments go in the order left look, right look, left fire, right fire, left stick,
            // right stick, the same order Initialize reads them. Swapping two would exchange those
            // controls' saved positions.
            GameEntry.ExternalData.OverWriteCustomSettings(m_LeftLookUpOrDownBgRect.anchoredPosition, m_RightLookUpOrDownBgRect.anchoredPosition,
                m_LeftFireButtonRect.anchoredPosition, m_RightFireButtonRect.anchoredPosition, m_LeftStickRect.anchoredPosition, m_RightStickRect.anchoredPosition);
            // Closes only after the write, so the stored settings already match the screen when
            // the panel hides.
            Shutdown();
        }

        public void Initialize()
        {
            gameObject.SetActive(true);
            // Settings are read on each open, so a layout saved earlier is what the player sees
            // next time.
            m_CustomSettings = GameEntry.ExternalData.CustomSettings;
            // Each saved X/Y pair is rebuilt into a Vector2, reversing the split that the save
            // performs.
            m_LeftLookUpOrDownBgRect.anchoredPosition = new Vector2(m_CustomSettings.LeftLookAnchoredPositionX, m_CustomSettings.LeftLookAnchoredPositionY);
            m_RightLookUpOrDownBgRect.anchoredPosition = new Vector2(m_CustomSettings.RightLookAnchoredPositionX, m_CustomSettings.RightLookAnchoredPositionY);
            m_LeftFireButtonRect.anchoredPosition = new Vector2(m_CustomSettings.LeftFireAnchoredPositionX, m_CustomSettings.LeftFireAnchoredPositionY);
            m_RightFireButtonRect.anchoredPosition = new Vector2(m_CustomSettings.RightFireAnchoredPositionX, m_CustomSettings.RightFireAnchoredPositionY);
            m_LeftStickRect.anchoredPosition = new Vector2(m_CustomSettings.LeftStickAnchoredPositionX, m_CustomSettings.LeftStickAnchoredPositionY);
            m_RightStickRect.anchoredPosition = new Vector2(m_CustomSettings.RightStickAnchoredPositionX, m_CustomSettings.RightStickAnchoredPositionY);
        }

        public void Shutdown()
        {
            // Hiding the panel leaves the rects at their current positions; only the next
            // Initialize resets them.
            gameObject.SetActive(false);
            // The cached settings are read only in Initialize, so clearing them here does not
            // affect the visible layout.
            m_CustomSettings = default(CustomSettings);
        }
    }
}
