/*
 * Shows one player's number and health bar during battle. SetInfo initialises it, SetHp moves the
 * bar, and OnDied refills the bar once the respawn board's countdown calls back.
 */
using UnityEngine;
using UnityEngine.UI;
using static CCommon.CommonExpansion;

namespace Modules.RealMachine.Game
{
    public class BattlePlayerItem : MonoBehaviour
    {
        [SerializeField] private Slider hpSlider;
        [SerializeField] private Image Icon;
        [SerializeField] private Text Txt_NO;
        [SerializeField] private RespawnBorad respawnBorad;

        public void SetInfo(PlayerInfo info)
        {
            // Ids above 5 are shown minus 5, so id 7 displays as 2. Slider max and value both take
            // droneHP, so the bar starts full.
            SetText(Txt_NO.GetComponent<Text>(), info.droneId > 5 ? (info.droneId - 5): info.droneId);
            hpSlider.maxValue = info.droneHP;
            hpSlider.value = info.droneHP;      
        }

        public void SetHp(float hp)
        {
            hpSlider.value = hp;
        }

        /// <summary>
        /// 死亡倒计时复活
        /// </summary>
        public void OnDied()
        {
            respawnBorad.StartRespawn(() =>
            {
                hpSlider.value = hpSlider.maxValue;
            });
        }
    }
}
