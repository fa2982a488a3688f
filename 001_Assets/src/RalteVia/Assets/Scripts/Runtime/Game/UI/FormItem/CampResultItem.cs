/*
 * Renders one player row of a camp result table from a RoomGuestInfo: a background, the nickname
 * in a given color, kill and death counts, and an MVP sprite. UpdateMvpImage lets the caller swap
 * the MVP sprite later and resizes the image to fit it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 阵营结果菜单项组件
    /// </summary>
    public class CampResultItem : MonoBehaviour
    {
        /// <summary>
        /// 背景图
        /// </summary>
        [SerializeField] private Image m_Background;

        /// <summary>
        /// 玩家名称文本
        /// </summary>
        [SerializeField] private Text m_PlayerNameText;

        /// <summary>
        /// 击杀人数文本
        /// </summary>
        [SerializeField] private Text m_KillNumberText;

        /// <summary>
        /// 死亡人数文本
        /// </summary>
        [SerializeField] private Text m_DeathNumberText;

        /// <summary>
        /// 助攻人数文本
        /// </summary>
        [SerializeField] private Text m_AssistNumberText;

        /// <summary>
        /// MVP图片
        /// </summary>
        [SerializeField] private Image m_MvpImage;

        /// <summary>
        /// 初始化菜单项组件
        /// </summary>
        /// <param name="roomGuestInfo">房间内机客信息</param>
        /// <param name="playerNameColor">玩家名称颜色</param>
        /// <param name="bgSprite">背景图</param>
        /// <param name="mvpSprite">MVP图片</param>
        public void Initialize(RoomGuestInfo roomGuestInfo, Color playerNameColor, Sprite bgSprite, Sprite mvpSprite)
        {
            m_Background.overrideSprite = bgSprite;

            // NickName is a byte array decoded as UTF-8. A null or zero-length array shows "Empty"
            // instead.
            var nickName = roomGuestInfo.NickName != null && roomGuestInfo.NickName.Length > 0 ? System.Text.Encoding.UTF8.GetString(roomGuestInfo.NickName) : "Empty";
            m_PlayerNameText.text = nickName;
            m_PlayerNameText.color = playerNameColor;
            m_KillNumberText.text = string.Format("{0}", roomGuestInfo.KillNumber);
            m_DeathNumberText.text = string.Format("{0}", roomGuestInfo.DeathNumber);
            // Assists are not read from RoomGuestInfo, so this column always shows a dash.
            m_AssistNumberText.text = "-";
            m_MvpImage.overrideSprite = mvpSprite;
        }

        /// <summary>
        /// 更新MVP图片
        /// </summary>
        /// <param name="mvpSprite">MVP图片</param>
        public void UpdateMvpImage(Sprite mvpSprite)
        {
            m_MvpImage.overrideSprite = mvpSprite;
            // SetNativeSize resizes the image to the new sprite's pixel size, which Initialize
            // does not do.
            m_MvpImage.SetNativeSize();
        }
    }
}
