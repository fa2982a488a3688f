/*
 * Shows one kill or streak announcement in the battle feed and hides it again after a delay.
 * Initialize activates the item, picks a localized format string by status and fills it with
 * one-based player numbers. It then starts a tween with duration 2 whose completion deactivates
 * the item and moves it to the end of its parent's children. Shutdown kills that tween so the hide
 * callback cannot fire after the item is closed, then deactivates the item itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 对战信息菜单项组件
    /// </summary>
    public class BattleInfoItem : MonoBehaviour
    {
        /// <summary>
        /// 对战信息文本
        /// </summary>
        [SerializeField] private Text m_BattleInfoText;

        /// <summary>
        /// 计时器
        /// </summary>
        private Tween m_Tween;

        /// <summary>
        /// 初始化对战信息菜单项组件
        /// </summary>
        /// <param name="battleInfoStatus">对战信息状态</param>
        /// <param name="redIndex">红方索引</param>
        /// <param name="blueIndex">蓝方索引</param>
        public void Initialize(BattleInfoStatus battleInfoStatus, int redIndex, int blueIndex)
        {
            gameObject.SetActive(true);
            // Indices are zero-based and the shown numbers are one-based, so a red index of 0
            // appears as 1.
            int redNumber = redIndex + 1;
            int blueNumber = blueIndex + 1;
            // Kill statuses pass both player numbers, with the number of the side named in the
            // status first. Streak and invincible statuses pass a side label string, key 21101 for
            // red cases and 21102 for blue, plus that side's number. Any other status falls back
            // to a fixed text.
            m_BattleInfoText.text = battleInfoStatus switch
            {
                BattleInfoStatus.RedKilled => string.Format(GameEntry.Localization.GetString("21301"), redNumber, blueNumber),
                BattleInfoStatus.BlueKilled => string.Format(GameEntry.Localization.GetString("21310"), blueNumber, redNumber),
                BattleInfoStatus.RedInvincible => string.Format(GameEntry.Localization.GetString("21304"), GameEntry.Localization.GetString("21101"), redNumber),
                BattleInfoStatus.BlueInvincible => string.Format(GameEntry.Localization.GetString("21304"), GameEntry.Localization.GetString("21102"), blueNumber),
                BattleInfoStatus.RedKilllingSpree => string.Format(GameEntry.Localization.GetString("21303"), GameEntry.Localization.GetString("21101"), redNumber),
                BattleInfoStatus.BlueKilllingSpree => string.Format(GameEntry.Localization.GetString("21303"), GameEntry.Localization.GetString("21102"), blueNumber),
                BattleInfoStatus.RedUnstoppable => string.Format(GameEntry.Localization.GetString("21302"), GameEntry.Localization.GetString("21101"), redNumber),
                BattleInfoStatus.BlueUnstoppable => string.Format(GameEntry.Localization.GetString("21302"), GameEntry.Localization.GetString("21102"), blueNumber),
                BattleInfoStatus.RedGodlike => string.Format(GameEntry.Localization.GetString("21305"), GameEntry.Localization.GetString("21101"), redNumber),
                BattleInfoStatus.BlueGodlike => string.Format(GameEntry.Localization.GetString("21305"), GameEntry.Localization.GetString("21102"), blueNumber),
                BattleInfoStatus.RedLegendary => string.Format(GameEntry.Localization.GetString("21306"), GameEntry.Localization.GetString("21101"), redNumber),
                BattleInfoStatus.BlueLegendary => string.Format(GameEntry.Localization.GetString("21306"), GameEntry.Localization.GetString("21102"), blueNumber),
                _ => "对战信息不确定!",
            };
            // When the delay ends the item hides itself and becomes the last sibling, so finished
            // items collect at the end of the parent's child order.
            m_Tween = DOTweenUtility.SingleDOTweenTo(2, () =>
            {
                gameObject.SetActive(false);
                transform.SetAsLastSibling();
            });
        }

        /// <summary>
        /// 关闭菜单项
        /// </summary>
        public void Shutdown()
        {
            // Killing the tween stops the pending hide callback. The null-conditional lets
            // Shutdown run before any Initialize.
            m_Tween?.Kill();
            m_Tween = null;
            gameObject.SetActive(false);
        }
    }
}
