/*
 * Shows the end-of-battle results screen and keeps the room server informed of each player's
 * battle status. On open it marks the room's battle as Complete and starts a coroutine that keeps
 * sending this guest's Complete status. It then fills the red and blue camp panels, the title and
 * the MVP markers from the room guest list. The return-to-room button sends a Preparing status; a
 * coroutine then leaves the battle procedure, first waiting for queued WebSocket data to clear
 * when a room is involved. Guests are matched to the local drone by comparing serial-number bytes
 * as text. Both coroutines are held in fields so a running one can be stopped or a second one
 * refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GameFramework.Procedure;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class CompleteForm : UGuiForm
    {
        [SerializeField] private Button m_ReturnMenuButton = null;
        [SerializeField] private Button m_ReturnRoomButton = null;

        [Space(5f)] [SerializeField] private Image m_TitleBackground = null;
        [SerializeField] private Sprite m_VictorySprite = null;
        [SerializeField] private Sprite m_DefeatSprite = null;
        [SerializeField] private Sprite m_DrawGameSprite = null;

        [Space(5f)] [SerializeField] private RectTransform m_CampRedResultParent = null;
        private CampResultItem[] m_CampRedResultItems;
        [SerializeField] private RectTransform m_CampBlueResultParent = null;
        private CampResultItem[] m_CampBlueResultItems;

        [SerializeField] private Sprite m_RedBackgroundSprite = null;
        [SerializeField] private Sprite m_BlueBackgroundSprite = null;
        [SerializeField] private Sprite m_GrayBackgroundSprite = null;
        [SerializeField] private Sprite m_TransparentSprite = null;

        [SerializeField] private Sprite m_VictoryMvpSprite = null;
        [SerializeField] private Sprite m_DefeatMvpSprite = null;

        /// <summary>
        /// Non-null while the return-to-room coroutine runs; OnReturnRoomButtonClickEvent uses it
        /// to ignore repeated clicks.
        /// </summary>
        private IEnumerator m_CurReturnRoomIE = null;
        /// <summary>
        /// The running guest-status coroutine, kept so a reopen stops the old one before starting
        /// another.
        /// </summary>
        private IEnumerator m_CurGuestInfoIE = null;
        /// <summary>
        /// Null unless the form was opened with a ProcedureRoom. It decides where results are read
        /// from and whether the return path goes to the room.
        /// </summary>
        private ProcedureRoom m_ProcedureRoom = null;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            InitButtons();

            // Passing true includes inactive items, so slots hidden on an earlier open are found
            // again.
            m_CampRedResultItems = m_CampRedResultParent.GetComponentsInChildren<CampResultItem>(true);
            m_CampBlueResultItems = m_CampBlueResultParent.GetComponentsInChildren<CampResultItem>(true);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_ProcedureRoom = userData as ProcedureRoom;
            GameEntry.Room.CreateOrResetBattleGameDateTime(false);
            GameEntry.Room.CurrentRoomStatus = RoomManager.RoomStatus.Battle;

            // Only the room owner actually sends this; the guest status is handled by the
            // coroutine started next.
            UpdateRoomAndBattleInfoBattleGameStatus(BattleStatus.Complete);

            if (m_CurGuestInfoIE != null)
            {
                StopCoroutine(m_CurGuestInfoIE);
                m_CurGuestInfoIE = null;
            }

            m_CurGuestInfoIE = GuestRoomInfoStatusHandler();
            StartCoroutine(m_CurGuestInfoIE);

            ShowOrHideCampResults();
        }

        /// <summary>
        /// Waits one frame. Then, as long as the WebSocket send queue is empty, it waits another
        /// frame and sends this guest's Complete status again. It ends as soon as the queue holds
        /// data and clears its own field.
        /// </summary>
        private IEnumerator GuestRoomInfoStatusHandler()
        {
            yield return null;

            while (GameEntry.Room.WebSocketClientSendDataQueue.Count == 0)
            {
                yield return null;

                UpdateGuestRoomAndBattleInfoBattleGameStatus(BattleStatus.Complete);
            }

            m_CurGuestInfoIE = null;
        }

        private void InitButtons()
        {
            // Clearing first keeps exactly one handler on each button.
            m_ReturnMenuButton.onClick.RemoveAllListeners();
            m_ReturnMenuButton.onClick.AddListener(OnReturnMenuButtonClickEvent);

            m_ReturnRoomButton.onClick.RemoveAllListeners();
            m_ReturnRoomButton.onClick.AddListener(OnReturnRoomButtonClickEvent);
        }

        private void OnReturnMenuButtonClickEvent()
        {
            // Acts only while the current procedure is a battle; otherwise the click does nothing
            // and the form stays open.
            if (GameEntry.Procedure.CurrentProcedure != null)
            {
                if (GameEntry.Procedure.CurrentProcedure is ProcedureBattle procedureBattle)
                {
                    // 返回菜单并显示主菜单窗口。
                    procedureBattle.GotoMenu(true, false);
                    // Shutdown receives 4 on this path and 3 on the return-to-room path.
                    GameEntry.Room.Shutdown(4);
                    Close(true, 0.3f);
                }
            }
        }

        private void OnReturnRoomButtonClickEvent()
        {
            // A second click while the coroutine is running is ignored.
            if (m_CurReturnRoomIE != null)
            {
                return;
            }

            // Sent before the coroutine starts; the coroutine waits a frame before it first checks
            // the send queue.
            UpdateGuestRoomAndBattleInfoBattleGameStatus(BattleStatus.Preparing);

            m_CurReturnRoomIE = ReturnRoomIEHandler();
            StartCoroutine(m_CurReturnRoomIE);
        }

        private IEnumerator ReturnRoomIEHandler()
        {
            yield return null;

            // Evaluated once. It chooses the room info form when the WebSocket is alive or the
            // form came from a room procedure, and otherwise the main menu with a tip.
            var openRoomInfoForm = GameEntry.Room.WebSocketClientIsAlive || m_ProcedureRoom != null;
            while (GameEntry.Procedure.CurrentProcedure != null)
            {
                GameFramework.Procedure.ProcedureBase procedureBase = GameEntry.Procedure.CurrentProcedure;
                // If the current procedure is no longer a battle, the coroutine ends without
                // closing the form.
                if (procedureBase is not ProcedureBattle procedureBattle)
                {
                    yield break;
                }

                yield return null;

                // In the room case, waits frame by frame until the send queue is empty before
                // leaving the battle.
                if (openRoomInfoForm && GameEntry.Room.WebSocketClientSendDataQueue.Count > 0)
                {
                    continue;
                }

                // The two flags are always opposites: the main menu when there is no room, the
                // room info form when there is one.
                procedureBattle.GotoMenu(openRoomInfoForm == false, openRoomInfoForm);

                if (openRoomInfoForm == false)
                {
                    // The tip closes itself 4 seconds after it is shown.
                    DateTime tip = DateTime.Now;
                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21124"),
                        () => (DateTime.Now - tip).TotalSeconds >= 4, TipItem.TipsLevel.Yellow);
                }

                m_CurReturnRoomIE = null;
                GameEntry.Room.Shutdown(3);
                Close(true, 0.3f);
                yield break;
            }
        }

        /// <summary>
        /// Decodes both byte arrays as UTF-8 and removes every NUL character, so zero padding does
        /// not affect the match; bytes "AB" followed by two zeros equal "AB". Null or empty arrays
        /// become null, and null never matches, not even another null.
        /// </summary>
        private bool CompareSNCode(byte[] sourceSNCode, byte[] destinationSNCode)
        {
            string sourceSNCodeStr = sourceSNCode == null || sourceSNCode.Length == 0
                ? null
                : Encoding.UTF8.GetString(sourceSNCode).Replace("\0", null);
            string destinationSNCodeStr = destinationSNCode == null || destinationSNCode.Length == 0
                ? null
                : Encoding.UTF8.GetString(destinationSNCode).Replace("\0", null);

            return sourceSNCodeStr == destinationSNCodeStr && sourceSNCodeStr != null;
        }

        private void ShowOrHideCampResults()
        {
            // Reads the guest list from the server results for the room procedure, or otherwise
            // from the room manager's current info.
            var roomInfoRoomGuestInfos = m_ProcedureRoom != null ? ServerRoomResults.GuestInfos(m_ProcedureRoom) : GameEntry.Room.RoomAndBattleInfo.RoomGuestInfos;

            var basicColor = new Color(255f / 255f, 0.4117f, 0.3333f, 1f);
            var basicColor02 = new Color(65f / 255f, 195f / 255f, 1f, 1f);
            var mvpColor = new Color(0.9608f, 0.7176f, 0.1922f, 1f);

            byte[] snCode = GameEntry.DroneMgr.LinkedPlane?.NetDevice.t232.sn;

            // The index is -1 when no plane is linked or its serial is not in the list; then no
            // row gets the local-player highlight.
            int index = Array.FindIndex(roomInfoRoomGuestInfos, info => CompareSNCode(info.SNCode, snCode));
            RoomGuestInfo currentRoomGuestInfo = index >= 0 ? roomInfoRoomGuestInfos[index] : default;

            int redCampScore = 0, blueCampScore = 0;
            int redIndex = 0, blueIndex = 0;

            int redMvpIndex = -1, blueMvpIndex = -1;
            int redMvpScore = 0, blueMvpScore = 0;

            for (int i = 0; i < roomInfoRoomGuestInfos.Length; i++)
            {
                var roomGuestInfo = roomInfoRoomGuestInfos[i];

                // Camp 1 is red; every other camp value is counted as blue.
                if (roomGuestInfo.Camp == 1)
                {
                    redCampScore += roomGuestInfo.GuestScore; // Red Camp Score

                    // The test is strictly greater and above zero, so ties keep the earlier guest
                    // and a camp whose scores are all zero has no MVP; scores 5, 7, 7 pick the
                    // second guest. The stored index is the slot within the camp panel, not the
                    // guest list index.
                    if (roomGuestInfo.GuestScore > redMvpScore && roomGuestInfo.GuestScore > 0)
                    {
                        redMvpIndex = redIndex;
                        redMvpScore = roomGuestInfo.GuestScore;
                    }

                    m_CampRedResultItems[redIndex].gameObject.SetActive(true);

                    // Only the local player's row gets the highlight colour and its camp
                    // background; other rows get the camp colour on the gray background.
                    if (currentRoomGuestInfo.Camp == 1 && i == index)
                    {
                        m_CampRedResultItems[redIndex]
                            .Initialize(roomGuestInfo, mvpColor, m_RedBackgroundSprite, m_TransparentSprite);
                    }
                    else
                    {
                        m_CampRedResultItems[redIndex]
                            .Initialize(roomGuestInfo, basicColor, m_GrayBackgroundSprite, m_TransparentSprite);
                    }

                    redIndex++;
                }
                else
                {
                    blueCampScore += roomGuestInfo.GuestScore; // Blue Camp Score

                    if (roomGuestInfo.GuestScore > blueMvpScore && roomGuestInfo.GuestScore > 0)
                    {
                        blueMvpIndex = blueIndex;
                        blueMvpScore = roomGuestInfo.GuestScore;
                    }

                    m_CampBlueResultItems[blueIndex].gameObject.SetActive(true);

                    if (currentRoomGuestInfo.Camp == 2 && i == index)
                    {
                        m_CampBlueResultItems[blueIndex]
                            .Initialize(roomGuestInfo, mvpColor, m_BlueBackgroundSprite, m_TransparentSprite);
                    }
                    else
                    {
                        m_CampBlueResultItems[blueIndex]
                            .Initialize(roomGuestInfo, basicColor02, m_GrayBackgroundSprite, m_TransparentSprite);
                    }

                    blueIndex++;
                }
            }

            // Hides the slots past the last one filled in each camp.
            for (int i = 0; i < m_CampRedResultItems.Length; i++)
            {
                if (i >= redIndex)
                {
                    m_CampRedResultItems[i].gameObject.SetActive(false);
                }

                if (i >= blueIndex)
                {
                    m_CampBlueResultItems[i].gameObject.SetActive(false);
                }
            }

            // The higher total wins, and the title shows victory only when the local player's camp
            // won; red 30 against blue 20 with local camp 2 shows defeat. The winning camp's MVP
            // gets the victory MVP sprite and the losing camp's MVP gets the defeat one.
            if (redCampScore > blueCampScore)
            {
                m_TitleBackground.overrideSprite = currentRoomGuestInfo.Camp == 1 ? m_VictorySprite : m_DefeatSprite;

                if (redMvpIndex >= 0)
                {
                    m_CampRedResultItems[redMvpIndex].UpdateMvpImage(m_VictoryMvpSprite);
                }

                if (blueMvpIndex >= 0)
                {
                    m_CampBlueResultItems[blueMvpIndex].UpdateMvpImage(m_DefeatMvpSprite);
                }
            }
            else if (redCampScore == blueCampScore)
            {
                // On a draw, both camps' MVPs get the defeat MVP sprite.
                m_TitleBackground.overrideSprite = m_DrawGameSprite;

                if (redMvpIndex >= 0)
                {
                    m_CampRedResultItems[redMvpIndex].UpdateMvpImage(m_DefeatMvpSprite);
                }

                if (blueMvpIndex >= 0)
                {
                    m_CampBlueResultItems[blueMvpIndex].UpdateMvpImage(m_DefeatMvpSprite);
                }
            }
            else
            {
                m_TitleBackground.overrideSprite = currentRoomGuestInfo.Camp == 2 ? m_VictorySprite : m_DefeatSprite;
                if (redMvpIndex >= 0)
                {
                    m_CampRedResultItems[redMvpIndex].UpdateMvpImage(m_DefeatMvpSprite);
                }

                if (blueMvpIndex >= 0)
                {
                    m_CampBlueResultItems[blueMvpIndex].UpdateMvpImage(m_VictoryMvpSprite);
                }
            }
        }

        /// <summary>
        /// Only the room owner writes the overall battle status into the room info and sends the
        /// whole object.
        /// </summary>
        private void UpdateRoomAndBattleInfoBattleGameStatus(BattleStatus battleGameStatus)
        {
            if (GameEntry.Room.RoomOwner == false)
            {
                return;
            }

            RoomAndBattleInfo roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            roomAndBattleInfo.BattleGameStatus = (byte)battleGameStatus;

            GameEntry.Room.WebSocketClientSendDataToServer(roomAndBattleInfo);
        }

        /// <summary>
        /// Guest-side status update. It finds the local player's entry by serial, sets that entry's
        /// status, and sends the room info with RoomGuestInfos replaced by a one-element array
        /// holding only that entry. It returns without sending when the list is empty or the local
        /// player is not found.
        /// </summary>
        private void UpdateGuestRoomAndBattleInfoBattleGameStatus(BattleStatus battleGameStatus)
        {
            RoomAndBattleInfo roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            byte[] snCode = GameEntry.DroneMgr.LinkedPlane?.NetDevice.t232.sn;

            if (roomAndBattleInfo.RoomGuestInfos == null || roomAndBattleInfo.RoomGuestInfos.Length == 0)
            {
                return;
            }

            int index = Array.FindIndex(roomAndBattleInfo.RoomGuestInfos,
                roomGuestInfo => CompareSNCode(roomGuestInfo.SNCode, snCode));
            if (index == -1 || index >= roomAndBattleInfo.RoomGuestInfos.Length)
            {
                return;
            }

            RoomGuestInfo roomGuestInfo = roomAndBattleInfo.RoomGuestInfos[index];
            roomGuestInfo.GuestBattleGameStatus = (byte)battleGameStatus;
            roomAndBattleInfo.RoomGuestInfos = new[] { roomGuestInfo };
            GameEntry.Room.WebSocketClientSendDataToServer(roomAndBattleInfo);
        }
    }
}
