/*
 * One seat in a room list. SetByInfo fills the seat from a PlayerInfo and marks it occupied. Kick
 * hides the marks and kick button, clears the texts and clears the occupied flag.
 * SetMoveSeatButtonClick hooks up the move-seat button. The kick button is shown only when the
 * local player owns the room.
 */
using CCommon;
using GameMain;

using UnityEngine;
using UnityEngine.UI;

namespace Modules.RealMachine
{
	public class RoomPlayerItem : MonoBehaviour
	{
		[SerializeField]
		private GameObject Host_Mark;

		[SerializeField]
		private Image Ready_Icon;

		[SerializeField]
		private Text Number_Text;

		[SerializeField]
		private Text Name_Text;

		[SerializeField]
		private Text Lv_Text;

		[SerializeField]
		private Button KickButton;

		[SerializeField]
		private Button MoveSeatButton;

		public bool isSeted; //有没有添加玩家

		public bool isNotAllow; //不允许添加

		public void SetByInfo(PlayerInfo info
			, bool ImRoomOwner)
		{
			this.KickButton.gameObject.SetActive(ImRoomOwner);
			// isHomeowner and gameStat are compared with 1; any other value hides the host mark or
			// the ready icon.
			this.Host_Mark.SetActive(info.isHomeowner == 1);
			this.Ready_Icon.gameObject.SetActive(info.gameStat == 1);
			this.Number_Text.text = info.droneId.ToString();
			this.Name_Text.text = info.nickname;
			this.Lv_Text.text = $"LV.{info.droneLV}";
			this.isSeted = true;
		}

		public void SetMoveSeatButtonClick(UnityEngine.Events.UnityAction action)
		{
			this.MoveSeatButton.onClick.ListenTo(action);
		}

		internal void Kick()
		{
			this.Host_Mark.SetActive(false);
			this.Ready_Icon.gameObject.SetActive(false);
			this.KickButton.gameObject.SetActive(false);
			this.Number_Text.text = string.Empty;
			this.Name_Text.text = string.Empty;
			this.Lv_Text.text = string.Empty;
			this.isSeted = false;
		}
	}
}
