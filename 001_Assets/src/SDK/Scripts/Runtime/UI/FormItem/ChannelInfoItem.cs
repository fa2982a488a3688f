/*
 * Displays one radio channel row: its ID, a horizontally filled strength bar whose sprite is
 * picked by level, and a select button. Awake caches the button's text and wires the button to
 * raise ChannelSelectButtonClickEvent with the stored channel ID, which Initialize sets. Shutdown
 * clears the display and drops every event subscriber.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 频道信息菜单项组件
    /// </summary>
    public class ChannelInfoItem : MonoBehaviour
    {
        /// <summary>
        /// 频道ID文本
        /// </summary>
        [SerializeField] private Text m_ChannelIDText;

        /// <summary>
        /// 频道ID
        /// </summary>
        private ushort m_ChannelId;

        /// <summary>
        /// 频道强度。根据强度显示对应星星图标和填充值
        /// </summary>
        [SerializeField, Tooltip("信道强度。根据强度显示对应星星图标和填充值")]
        private Image m_ChannelStrengthImage;

        /// <summary>
        /// 频道选中按钮
        /// </summary>
        [SerializeField] private Button m_ChannelSelectButton;

        /// <summary>
        /// 频道选中按钮文本
        /// </summary>
        private Text m_ChannelSelectButtonText;

        /// <summary>
        /// 频道选中按钮点击事件
        /// </summary>
        public event ChannelSelectButtonClick ChannelSelectButtonClickEvent;

        private void Awake()
        {
            // Initialize writes to this cached Text, so the button must have a Text child when
            // Awake runs.
            m_ChannelSelectButtonText = m_ChannelSelectButton.GetComponentInChildren<Text>();
            m_ChannelSelectButton.onClick.AddListener(OnChannelSelectButtonClickEvent);
        }

        /// <summary>
        /// 频道选中按钮点击事件
        /// </summary>
        private void OnChannelSelectButtonClickEvent()
        {
            ChannelSelectButtonClickEvent?.Invoke(m_ChannelId);
        }

        /// <summary>
        /// 初始化频道信息菜单项组件
        /// </summary>
        /// <param name="channelId">频道ID</param>
        /// <param name="channelStrength">信道强度</param>
        /// <param name="strongSprite">可用性强信道的显示图片</param>
        /// <param name="mediumSprite">可用性中信道的显示图片</param>
        /// <param name="weakSprite">可用性弱信道的显示图片</param>
        /// <param name="selected">是否被选中</param>
        /// <param name="orangeSprite">频道选中按钮未被选中显示图片</param>
        /// <param name="greenSprite">频道选中按钮被选中显示图片</param>
        public void Initialize(ushort channelId, byte channelStrength, Sprite strongSprite, Sprite mediumSprite, Sprite weakSprite, bool selected, Sprite orangeSprite, Sprite greenSprite)
        {
            m_ChannelId = channelId;
            m_ChannelIDText.text = string.Format("{0}", channelId);
            m_ChannelStrengthImage.type = Image.Type.Filled;
            m_ChannelStrengthImage.fillMethod = Image.FillMethod.Horizontal;
            m_ChannelStrengthImage.fillOrigin = (int)Image.OriginHorizontal.Left;
            // Lower channelStrength gives a fuller bar: fill = (255 - strength) / 255, rounded to
            // one decimal. Strength 51 gives 204/255 = 0.8 and the strong sprite. Strength 140
            // gives 115/255 ≈ 0.45, which rounds to 0.5 and picks medium. Strength 200 gives
            // 55/255 ≈ 0.22, which rounds to 0.2 and picks weak.
            var currentFillAmount = (float)Math.Round((decimal)((byte)(255 - channelStrength) / 255f), 1);
            m_ChannelStrengthImage.overrideSprite = currentFillAmount >= 0.6f ? strongSprite : currentFillAmount >= 0.4f ? mediumSprite : weakSprite;
            m_ChannelStrengthImage.fillAmount = Mathf.Clamp(currentFillAmount, 0, 1);
            // A selected channel's button stops receiving raycasts and shows the green sprite with
            // no text, so it cannot be clicked again. Unselected rows show the orange sprite and a
            // localized label.
            m_ChannelSelectButton.image.raycastTarget = m_ChannelSelectButtonText.raycastTarget = !selected;
            m_ChannelSelectButton.image.overrideSprite = selected ? greenSprite : orangeSprite;
            m_ChannelSelectButtonText.text = selected ? null : GameEntry.Localization.GetString("11314");
        }

        /// <summary>
        /// 关闭频道信息菜单项组件
        /// </summary>
        public void Shutdown()
        {
            m_ChannelId = 0;
            m_ChannelIDText.text = null;
            m_ChannelStrengthImage.overrideSprite = null;
            m_ChannelStrengthImage.fillAmount = 0;
            // Setting the event to null removes every subscriber, so a reused row does not notify
            // listeners added before Shutdown.
            ChannelSelectButtonClickEvent = null;
        }

        /// <summary>
        /// 频道选中按钮点击通知
        /// </summary>
        /// <param name="channelId">频道ID</param>
        public delegate void ChannelSelectButtonClick(ushort channelId);
    }
}
