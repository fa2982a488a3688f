/*
 * Fills one row of the end-of-game results with a player's number, nickname, kills, deaths,
 * assists and attackHP through SetText. SetInfo is its only method, so a row changes only when
 * SetInfo is called again.
 */
using UnityEngine;
using UnityEngine.UI;
using static CCommon.CommonExpansion;

namespace Modules.RealMachine.Game
{
    public class GameEndPlayItem : MonoBehaviour
    {
        [SerializeField] private Text m_Txt_No;
        [SerializeField] private Text m_Txt_Name;
        [SerializeField] private Text m_Txt_Kill;
        [SerializeField] private Text m_Txt_Dead;
        [SerializeField] private Text m_Txt_Assist;
        [SerializeField] private Text m_Txt_TotalDamage;
        [SerializeField] private Text m_Txt_Receive;
        [SerializeField] private Image m_Img_Icon;
        public void SetInfo(PlayerInfo info)
        {
            SetText(m_Txt_No, info.droneId);
            SetText(m_Txt_Name, info.nickname);
            SetText(m_Txt_Kill, info.killNum);
            SetText(m_Txt_Dead, info.deathNum);
            SetText(m_Txt_Assist, info.assistNum);
            SetText(m_Txt_Receive, info.attackHP);
        }
    }
}
