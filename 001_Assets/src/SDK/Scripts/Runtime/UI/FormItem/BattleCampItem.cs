/*
 * Drives one drone slot of a camp panel during battle: an HP bar, a drone icon that dims on death,
 * and a respawn text. The caller runs OnUpdate with each server snapshot; it fills the HP bar,
 * detects a death and reports the killer as an index among the opposing-camp players. For the
 * local drone, a death also starts a tween with duration 5 that restores the icon and then invokes
 * the respawn callback. For other drones, the icon is restored as soon as HP is above zero.
 * Initialize and Shutdown both reset the death flag, the zero-HP counter and the tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 对战阵营菜单项组件
    /// </summary>
    public class BattleCampItem : MonoBehaviour
    {
        /// <summary>
        /// 背景图片
        /// </summary>
        [SerializeField] private Image m_Background;

        /// <summary>
        /// 无人机图标
        /// </summary>
        [SerializeField] private Image m_DroneIcon;

        /// <summary>
        /// 血量条图片
        /// </summary>
        [SerializeField] private Image m_HpVolumeImage;

        /// <summary>
        /// 重生文本
        /// </summary>
        [SerializeField] private Text m_RespawnText;

        /// <summary>
        /// 重生回调
        /// </summary>
        private System.Action m_RespawnCallback;

        /// <summary>
        /// 重生缓动
        /// </summary>
        private Tween m_RespawnTween;

        /// <summary>
        /// 死亡标识
        /// </summary>
        private bool m_Death = false;

        /// <summary>
        /// 血量归0的计数
        /// </summary>
        private byte m_ZeroHpVolumeCount = 0;

        /// <summary>
        /// 初始化阵营菜单项组件
        /// </summary>
        /// <param name="campSprite">阵营图片</param>
        /// <param name="hpSprite">血量条图片</param>
        /// <param name="respawnCallback">重生回调</param>
        public void Initialize(Sprite campSprite, Sprite hpSprite, System.Action respawnCallback = null)
        {
            // Any running respawn tween is killed first, so its completion cannot restore the icon
            // or call an old callback after re-initialization.
            m_RespawnTween?.Kill();
            m_RespawnTween = null;
            m_Death = false;

            m_Background.overrideSprite = campSprite;
            m_HpVolumeImage.overrideSprite = hpSprite;
            m_RespawnCallback = respawnCallback;
            UpdateDroneIconAndRespawnText(false);
            m_ZeroHpVolumeCount = 0;
        }

        /// <summary>
        /// 关闭组件
        /// </summary>
        public void Shutdown()
        {
            m_RespawnCallback = null;
            m_RespawnTween?.Kill();
            m_RespawnTween = null;
            m_Death = false;
            m_ZeroHpVolumeCount = 0;
        }

        /// <summary>
        /// 更新组件
        /// </summary>
        /// <param name="serverRoomGuestInfos">房间内客机信息组</param>
        /// <param name="roomGuestInfo">当前客机信息</param>
        /// <param name="localRoomGuestInfo">当前客机是本地玩家无人机</param>
        /// <param name="attackerIndex">攻击者索引</param>
        public void OnUpdate(RoomGuestInfo[] serverRoomGuestInfos, RoomGuestInfo roomGuestInfo, bool localRoomGuestInfo, out int attackerIndex)
        {
            // A value of -1 means no attacker was identified in this update.
            attackerIndex = -1;

            // HpVolume is treated as a 0–100 value, so 50 gives a half-filled bar.
            m_HpVolumeImage.fillAmount = roomGuestInfo.HpVolume / 100f;

            // Counts consecutive zero-HP snapshots, and any other HP resets the count to 0. The
            // first zero snapshot gives 1 and continues; a death branch below adds another 1,
            // making 2. Every later zero snapshot then returns here until HP rises again.
            m_ZeroHpVolumeCount = roomGuestInfo.HpVolume == 0 ? (byte)(++m_ZeroHpVolumeCount) : (byte)0;
            if (m_ZeroHpVolumeCount >= 2)
            {
                return;
            }

            if (localRoomGuestInfo)
            {
                // Skips while already dead or while the respawn tween is still playing, so one
                // death starts only one tween.
                if (m_Death || (m_RespawnTween != null && m_RespawnTween.IsActive() && m_RespawnTween.IsPlaying()))
                {
                    return;
                }

                if (m_HpVolumeImage.fillAmount <= 0)
                {
                    ++m_ZeroHpVolumeCount;

                    // The index counts within the filtered enemy array, not the full snapshot. For
                    // a red drone killed by D in [red A, blue B, red C, blue D], the enemies are
                    // [B, D] and the index is 1. If no SN code matches, the index stays -1.
                    var enemyInfos = System.Array.FindAll(serverRoomGuestInfos, info => info.Camp != roomGuestInfo.Camp);
                    for (int i = 0; i < enemyInfos.Length; i++)
                    {
                        if (CompareSNCode(enemyInfos[i].SNCode, roomGuestInfo.AttackerSNCode))
                        {
                            attackerIndex = i;
                            break;
                        }
                    }

                    // The icon dims and the respawn text shows immediately. On completion the icon
                    // is restored before the respawn callback runs.
                    UpdateDroneIconAndRespawnText(true);
                    m_RespawnTween = DOTweenUtility.SingleDOTweenTo(5, () =>
                    {
                        UpdateDroneIconAndRespawnText(false);
                        m_RespawnCallback?.Invoke();
                    });
                }
            }
            else
            {
                // Remote drones have no respawn timer. Any snapshot with HP above zero restores
                // the icon, which also clears m_Death.
                var death = roomGuestInfo.HpVolume <= 0;
                if (!death)
                {
                    UpdateDroneIconAndRespawnText(false);
                }

                // m_Death keeps one death from reporting its attacker again on every later
                // snapshot.
                if (m_Death)
                {
                    return;
                }

                if (death)
                {
                    ++m_ZeroHpVolumeCount;

                    var enemyInfos = System.Array.FindAll(serverRoomGuestInfos, info => info.Camp != roomGuestInfo.Camp);
                    for (int i = 0; i < enemyInfos.Length; i++)
                    {
                        if (CompareSNCode(enemyInfos[i].SNCode, roomGuestInfo.AttackerSNCode))
                        {
                            attackerIndex = i;
                            break;
                        }
                    }

                    UpdateDroneIconAndRespawnText(true);
                }
            }
        }

        /// <summary>
        /// 比较无人机检测码是否相等
        /// </summary>
        /// <param name="sourceSNCode">源无人机SN码</param>
        /// <param name="destinationSNCode">目标无人机SN码</param>
        /// <returns>源无人机SN码与目标无人机SN码是否相等</returns>
        private bool CompareSNCode(byte[] sourceSNCode, byte[] destinationSNCode)
        {
            // Codes are decoded as UTF-8 with every NUL character removed, so a zero-padded buffer
            // equals a shorter one with the same text. Two null codes never compare equal.
            var source = sourceSNCode == null ? null : System.Text.Encoding.UTF8.GetString(sourceSNCode).Replace("\0", null);
            var destination = destinationSNCode == null ? null : System.Text.Encoding.UTF8.GetString(destinationSNCode).Replace("\0", null);
            return source == destination && source != null;
        }

        /// <summary>
        /// 更新无人机图标和重生文本
        /// </summary>
        /// <param name="death">死亡状态</param>
        private void UpdateDroneIconAndRespawnText(bool death)
        {
            m_Death = death;
            if (death)
            {
                // The dead state uses a dark tint with alpha 178/255, about 0.7.
                m_DroneIcon.color = new Color(37f / 255f, 38f / 255f, 54f / 255f, 178f / 255f);
                m_RespawnText.gameObject.SetActive(true);
            }
            else
            {
                m_DroneIcon.color = Color.white;
                m_RespawnText.gameObject.SetActive(false);
            }
        }
    }
}
