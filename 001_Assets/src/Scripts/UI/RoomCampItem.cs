/*
 * Fills one room slot. A guest with an empty SNCode shows a waiting placeholder; otherwise the
 * slot shows the avatar, the decoded nickname with a level line and a leave button that only the
 * room owner sees.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class RoomCampItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage m_AvatarRawImage;

        [SerializeField]
        private Text m_PlayerNameAndLevelText;

        [Space(3)]
        [SerializeField]
        private Button m_LeaveButton;

        public void Initialize(RoomGuestInfo roomGuestInfo, bool highlight, 
            Sprite waitingSprite, Sprite avatarSprite,
            Action<RoomGuestInfo> leaveButtonClickEventCallback)
        {
            // A null or zero-length SNCode marks the slot as still waiting for a player.
            bool waiting = roomGuestInfo.SNCode == null || roomGuestInfo.SNCode.Length == 0;
            // Clearing first means a reused slot never fires a callback for a guest bound earlier,
            // and a waiting slot has no handler at all.
            m_LeaveButton.onClick.RemoveAllListeners();

            if (waiting)
            {
                // The waiting placeholder uses a larger box, 198 by 178, than a player avatar, 160
                // by 140.
                m_AvatarRawImage.rectTransform.sizeDelta = new Vector2(198, 178);
                m_AvatarRawImage.texture = waitingSprite.texture;
                m_PlayerNameAndLevelText.text = GameEntry.Localization.GetString("21114");
                m_LeaveButton.gameObject.SetActive(false);
            }
            else
            {
                m_AvatarRawImage.rectTransform.sizeDelta = new Vector2(160, 140);
                m_AvatarRawImage.texture = avatarSprite.texture;
                // The nickname arrives as bytes and is decoded as UTF-8; a null or empty array
                // shows "Empty".
                string nickName = roomGuestInfo.NickName == null || roomGuestInfo.NickName.Length == 0 ? "Empty" : Encoding.UTF8.GetString(roomGuestInfo.NickName);
                // Rich-text tags draw the level on a second line at size 30 with a bold italic
                // prefix.
                m_PlayerNameAndLevelText.text = highlight ? nickName + "\n<size=30><b><i>LV.</i></b>1</size>" :
                    nickName + "\n<size=30><b><i>LV.</i></b>1</size>";

                // A highlighted guest gets the RGB colour (0.9608, 0.7176, 0.1922); others are
                // opaque white.
                m_PlayerNameAndLevelText.color = highlight ? new Color(0.9608f, 0.7176f, 0.1922f) : new Color(1f, 1f, 1f, 1f);
                
                
                bool roomOwner = GameEntry.Room.RoomOwner;
                m_LeaveButton.gameObject.SetActive(roomOwner);
                if (roomOwner)
                {
                    // The lambda captures this roomGuestInfo, so the callback gets the guest bound
                    // here; a null callback is skipped.
                    m_LeaveButton.onClick.AddListener(() =>
                    {
                        leaveButtonClickEventCallback?.Invoke(roomGuestInfo);
                    });
                }
            }
        }

        public void Shutdown() 
        {
            m_LeaveButton.onClick.RemoveAllListeners();
        }
    }
}
