/*
 * Runs the multiplayer battle screen: it shows the match clock, each camp's score, the player
 * slots for each camp, a feed of kill messages, and this player's kill and death counts. Laser-hit
 * acknowledgements from the linked plane lower local HP and are sent to the room server. Room data
 * pushed back from the server refreshes the slots and scores, and adds kill events to a queue.
 * OnUpdate drains that queue one entry per frame. It also checks for the end of the match and
 * leaves the screen only once the plane is no longer flying.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommunicationMgr;
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using MAVLink;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;
using Time = UnityEngine.Time;

namespace GameMain
{
    public class BattleForm : PilotForm
    {
        /// <summary>
        /// Filled by WebSocketClientReceiveDataCallback and drained one entry per frame by
        /// UpdateBattleInfoItems, so a burst of kills is shown over several frames instead of all
        /// at once.
        /// </summary>
        private readonly Queue<BattleInfoDetail> m_BattleInfoQueue = new Queue<BattleInfoDetail>();
        /// <summary>
        /// Both ack listeners exist only between InitPilotForm and ClosedBattleForm;
        /// CreateOrDisposeAckListeners builds and disposes them.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;
        private MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> m_PlaneAckExtendListener;
        private ProcedureBattle m_ProcedureBattle;
        private StatusForm m_StatusForm;
        private ConnectForm m_ConnectForm;
        private SettingsForm m_SettingsForm;

        [Header("游戏时间/游戏分数"), SerializeField] private Text m_GameTimeText;
        [SerializeField] private Text m_RedCampGameScoreText;
        [SerializeField] private Text m_BlueCampGameScoreText;
        /// <summary>
        /// Camp totals from the last server update. They are compared against GameScore to end the
        /// match.
        /// </summary>
        private uint m_RedCampTotalScore;
        private uint m_BlueCampTotalScore;
        /// <summary>
        /// Once true, UpdateBattleTimeAndScoreText stops running, so the clock and the end-of-match
        /// flags are frozen.
        /// </summary>
        private bool m_GameOver;
        /// <summary>
        /// Minutes left on the clock. It is shown on the next update, not the current one (see
        /// UpdateBattleTimeAndScoreText).
        /// </summary>
        private int m_Minutes;
        /// <summary>
        /// Leave-the-screen flags. They take effect only after the plane lands; see
        /// GotoBattleModeFormOrCompleteFormWhenPlaneLanded.
        /// </summary>
        private bool m_WaitingGotoBattleModeForm;
        private bool m_WaitingGotoCompleteForm;

        [Header("红蓝阵营"), SerializeField] private GridLayoutGroup m_RedBattleCampItemParent;
        /// <summary>
        /// Slot components cached once in OnInit, inactive children included, so hidden slots can
        /// be switched on again later.
        /// </summary>
        private BattleCampItem[] m_RedBattleCampItems;
        [SerializeField] private GridLayoutGroup m_BlueBattleCampItemParent;
        private BattleCampItem[] m_BlueBattleCampItems;
        [SerializeField] private Sprite m_RedCampSprite;
        [SerializeField] private Sprite m_BlueCampSprite;
        [SerializeField] private Sprite m_RedCampGlowSprite;
        [SerializeField] private Sprite m_BlueCampGlowSprite;
        [SerializeField] private Sprite m_RedCampHpSprite;
        [SerializeField] private Sprite m_BlueCampHpSprite;
        [SerializeField] private Sprite m_RedCampHpGlowSprite;
        [SerializeField] private Sprite m_BlueCampHpGlowSprite;

        [Header("对战信息"), SerializeField] private GridLayoutGroup m_BattleInfoItemParent;
        [SerializeField] private BattleInfoItem m_BattleInfoItemPrefab;
        /// <summary>
        /// Snapshot of the feed items under the grid. It is read again after each add or reuse,
        /// because instantiated items are not in the old array.
        /// </summary>
        private BattleInfoItem[] m_BattleInfoItems;

        [Header("击杀/死亡/辅助"), SerializeField] private Text m_KillNumberText;
        [SerializeField] private Text m_DeathNumberText;
        [SerializeField] private Text m_AssistNumberText;
        /// <summary>
        /// This player's own room entry, matched by the linked plane's serial. It is default when
        /// no entry matches, and then every SN comparison against it fails.
        /// </summary>
        private RoomGuestInfo m_RoomGuestInfo;

        [Header("巡线、追踪和准星校准功能面板"), SerializeField] private SpecialMotionsPanel m_SpecialMotionsPanel;

        [Header("顶部/底部面板"), SerializeField] private RectTransform m_TopPanelRectTransform;
        [SerializeField] private RectTransform m_BottomPanelRectTransform;
        [SerializeField] private RectTransform m_StickPanelRectTransform;
        

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            InitRedAndBlueBattleCampItems();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // The procedure must be passed as userData. Without it the method returns before
            // subscribing to events or switching the app and room into battle mode.
            m_ProcedureBattle = userData as ProcedureBattle;
            if (m_ProcedureBattle == null)
            {
                Log.Warning("ProcedureBattle is invalid when open BattleForm.");
                return;
            }

            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Subscribe(WebSocketCloseEventArgs.EventId, OnWebSocketClose);
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Battle);
            GameEntry.Room.CurrentRoomStatus = RoomManager.RoomStatus.Battle;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // The order matters: the time and score update sets m_WaitingGotoCompleteForm, and the
            // landing check at the end acts on it in the same frame.
            UpdateBattleTimeAndScoreText();
            UpdateBattleInfoItems();
            UpdateKillDeathAndAssistNumberText();
            GotoBattleModeFormOrCompleteFormWhenPlaneLanded();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Unsubscribe(WebSocketCloseEventArgs.EventId, OnWebSocketClose);
            ClosedBattleForm();
        }

        protected override void OnConnectedDevice(object sender, GameEventArgs e)
        {
            // Restarts video whenever a device connects. A failure also sets m_VideoPlayError.
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true, LoadedVideoSuccessCallback, () =>
            {
                LoadedVideoFailureCallback();
                m_VideoPlayError = true;
            });
        }

        protected override void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
            var args = (DisConnectedDeviceEventArgs)e;
            // Reacts only when no plane is linked now and the lost device is the one linked last.
            // Other devices dropping out are ignored.
            if (LinkedPlane != null || LastLinkedPlaneSN != args.NetDevice.SN)
                return;

            Debug.Log(
                $"多人对战界面设备断连事件,上一次连接的飞机的SN码:{LastLinkedPlaneSN},断连设备的SN码:{args.NetDevice.SN}! {DateTime.Now:HH:mm:ss:fff}");
            // An opaque white mask covers the video area while the stream is closed.
            m_VideoMaskImage.color = new Color(1f, 1f, 1f, 1f);
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false);
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            // Keeps a reference to each global form opened while the battle is up, so
            // ClosedBattleForm can close any that are still visible.
            var ne = (OpenUIFormSuccessEventArgs)e;
            var statusForm = ne.UIForm.Logic as StatusForm;
            if (statusForm != null)
                m_StatusForm = statusForm;

            var connectForm = ne.UIForm.Logic as ConnectForm;
            if (connectForm != null)
                m_ConnectForm = connectForm;

            var settingsForm = ne.UIForm.Logic as SettingsForm;
            if (settingsForm != null)
                m_SettingsForm = settingsForm;
        }

        private void OnWebSocketClose(object sender, GameEventArgs e)
        {
            var ne = (WebSocketCloseEventArgs)e;
            var closeStatusCode = ne.CloseStatusCode;
            Debug.Log($"多人对战界面收到服务器/客户端WebSocket关闭事件,CloseStatusCode={ne.CloseStatusCode}!");

            // The tip is dismissed by a predicate that turns true 2.5 seconds after this moment.
            DateTime now = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90034"),
                delegate { return (DateTime.Now - now).TotalSeconds >= 2.5f; },
                TipItem.TipsLevel.Medium);

            // Ends the match without the complete form: the clock update stops, and once the plane
            // has landed the return-button path sends the player back to the menu.
            m_WaitingGotoBattleModeForm = m_GameOver = true;
        }

        protected override void InitButtonsAndSliders()
        {
            base.InitButtonsAndSliders();
            // Listeners from the base class are removed first, so each button runs only this
            // form's handler.
            m_StatusButton.onClick.RemoveAllListeners();
            m_StatusButton.onClick.AddListener(OnStatusButtonClickEvent);
            m_ConnectButton.onClick.RemoveAllListeners();
            m_ConnectButton.onClick.AddListener(OnConnectButtonClickEvent);
            m_SettingButton.onClick.RemoveAllListeners();
            m_SettingButton.onClick.AddListener(OnSettingButtonClickEvent);
        }

        private void InitRedAndBlueBattleCampItems()
        {
            m_RedBattleCampItems = m_RedBattleCampItemParent.GetComponentsInChildren<BattleCampItem>(true);
            m_BlueBattleCampItems = m_BlueBattleCampItemParent.GetComponentsInChildren<BattleCampItem>(true);
        }

        protected override void InitPilotForm()
        {
            base.InitPilotForm();

            m_VideoMaskImage.color = new Color(1f, 1f, 1f, 1f);
            m_WaitingGotoBattleModeForm = m_WaitingGotoCompleteForm = false;
            // The listeners must exist before they are used on the next lines; they are disposed
            // again in ClosedBattleForm.
            CreateOrDisposeAckListeners(true);

            // Hit reports arrive as extended acks whose cmd key is 7, and they are routed to
            // GetLaserHit.
            m_PlaneAckExtendListener.Listen(7, GetLaserHit);
            LinkedManager.OpenOrCloseReserveLaser(true, m_PlaneAckListener, delegate(mavlink_plane_ack_extend_t ack_t)
            {
                Debug.Log($"竞技对战界面打开红外激光接收的结果: {ack_t.result}");
            });
            GameEntry.Setting.SetBool("DroneLaser", true);
            GameEntry.Setting.Save();

            // Video is started here only if a plane is already linked. A later connection goes
            // through OnConnectedDevice.
            InitLinkedPlane();

            m_SpecialMotionsPanel.gameObject.SetActive(false);
            m_SpecialMotionsPanel.Initialize();
            m_SpecialMotionsPanel.QuitSpecialMotionsEvent += QuitSpecialMotionsCallback;

            // Feed items left over from the previous battle are shut down before new events
            // arrive.
            InitBattleInfoItems();
            ShowOrHideBattleCampItems();
            InitGameTimeAndDifferentCampScore();
            // The receive callback is subscribed last, after the slots, scores and local guest
            // entry are ready for it to update.
            UpdateRoomAndBattleInfoBattleGameStatus();
            GameEntry.Room.CreateOrResetBattleGameDateTime(true);
            GameEntry.Room.WebSocketClientReceiveDataCallback += WebSocketClientReceiveDataCallback;
        }

        private void InitLinkedPlane()
        {
            if (LinkedPlane != null)
            {
                LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true, LoadedVideoSuccessCallback, () =>
                {
                    LoadedVideoFailureCallback();
                    m_VideoPlayError = true;
                });
            }
        }

        private void InitBattleInfoItems()
        {
            m_BattleInfoItems = m_BattleInfoItemParent.GetComponentsInChildren<BattleInfoItem>(true);
            for (int i = 0; m_BattleInfoItems != null && i < m_BattleInfoItems.Length; i++)
                m_BattleInfoItems[i].Shutdown();
        }

        private void InitGameTimeAndDifferentCampScore()
        {
            m_GameOver = false;
            m_Minutes = GameEntry.Room.RoomAndBattleInfo.GameTime;
            // For example, a 5-minute game first shows "05:00" until server time arrives.
            m_GameTimeText.text = $"{m_Minutes:D2}:00";
            m_RedCampTotalScore = m_BlueCampTotalScore = 0;
            m_RedCampGameScoreText.text = m_BlueCampGameScoreText.text = "0";
        }

        private void ClosedBattleForm()
        {
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Other);
            m_SpecialMotionsPanel.Shutdown();
            m_SpecialMotionsPanel.QuitSpecialMotionsEvent -= QuitSpecialMotionsCallback;
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false);
            m_BattleInfoQueue.Clear();
            // Clearing the local guest entry means that no stale serial matches if the form is
            // reopened.
            m_RoomGuestInfo = default;
            GameEntry.Room.WebSocketClientReceiveDataCallback -= WebSocketClientReceiveDataCallback;

            if (m_StatusForm && m_StatusForm.Visible)
                m_StatusForm.Close(true, 0.3f);
            m_StatusForm = null;

            if (m_ConnectForm && m_ConnectForm.Visible)
                m_ConnectForm.Close(true, 0.3f);
            m_ConnectForm = null;

            if (m_SettingsForm && m_SettingsForm.Visible)
                m_SettingsForm.Close(true, 0.3f);
            m_SettingsForm = null;

            // The loop uses the red array length to index the blue array as well, so it expects
            // both camps to have the same number of slots.
            for (int i = 0; i < m_RedBattleCampItems.Length; i++)
            {
                m_RedBattleCampItems[i].Shutdown();
                m_BlueBattleCampItems[i].Shutdown();
            }

            CreateOrDisposeAckListeners(false);
        }

        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                // Acks are keyed by their cmd byte, so handlers can be registered per command
                // value.
                m_PlaneAckListener =
                    new MavLinkKeyListener<byte, mavlink_plane_ack_t>(mavlink_plane_ack_t => mavlink_plane_ack_t.cmd,
                        false, true);
                m_PlaneAckExtendListener =
                    new MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>(
                        mavlink_plane_ack_extend_t => mavlink_plane_ack_extend_t.cmd, false, true);
                return;
            }

            // Called only after a create. Both fields are null afterwards.
            m_PlaneAckListener.Dispose();
            m_PlaneAckListener = null;

            m_PlaneAckExtendListener.Dispose();
            m_PlaneAckExtendListener = null;
        }
        protected override void OnReturnButtonClickEvent()
        {
            if (GameEntry.Procedure.CurrentProcedure != null)
            {
                if (GameEntry.Procedure.CurrentProcedure is ProcedureBattle procedureBattle)
                {
                    // Returning from a battle leaves the room as well as the screen. If the
                    // current procedure is something else, the error is logged and the form still
                    // closes.
                    procedureBattle.GotoMenu(true, false);
                    GameEntry.Room.Shutdown(0);
                    Close(true, 0.3f);
                    return;
                }
            }

            Debug.LogError($"多人对战界面返回时,游戏当前流程{GameEntry.Procedure.CurrentProcedure}不是ProcedureBattle!");
            Close(true, 0.3f);
        }

        protected override void OnFireButtonClickEvent()
        {
            // A player at zero HP cannot fire; RespawnCallback restores HP.
            if (m_HpSliderValue <= 0)
                return;

            GameEntry.Sound.PlaySound((int)AudioId.Gunshots);
            LinkedManager.SingleLaser();
        }

        /// <summary>
        /// Compares serials as UTF-8 text with all NUL characters removed, so zero-padded buffers
        /// match their shorter form: "AB\0\0" equals "AB". Null or empty input on either side gives
        /// null, and the final check makes two nulls unequal, so a missing serial never matches.
        /// </summary>
        private bool CompareSNCode(byte[] sourceSNCode, byte[] destinationSNCode)
        {
            var strSourceSNCode = sourceSNCode == null || sourceSNCode.Length == 0
                ? null
                : Encoding.UTF8.GetString(sourceSNCode).Replace("\0", null);
            var strDestinationSNCode = destinationSNCode == null || destinationSNCode.Length == 0
                ? null
                : Encoding.UTF8.GetString(destinationSNCode).Replace("\0", null);
            return strSourceSNCode == strDestinationSNCode && strSourceSNCode != null;
        }

        private void ShowOrHideBattleCampItems()
        {
            var infos = GameEntry.Room.RoomAndBattleInfo.RoomGuestInfos;
            // Finds this player's entry by the linked plane's serial. With no linked plane the
            // serial is null, nothing matches, and m_RoomGuestInfo becomes default.
            var index = Array.FindIndex(infos,
                roomGuestInfo => { return CompareSNCode(roomGuestInfo.SNCode, LinkedPlane?.NetDevice.t232.sn); });
            m_RoomGuestInfo = index < 0 ? default : infos[index];
            // Camp 1 fills the red slots and camp 2 the blue ones, in their order in the room
            // list. Guests with any other camp value get no slot.
            var redInfos = Array.FindAll(infos, info => info.Camp == 1);
            var blueInfos = Array.FindAll(infos, info => info.Camp == 2);
            var red = redInfos.Length;
            var blue = blueInfos.Length;
            for (int i = 0; i < m_RedBattleCampItems.Length; i++)
            {
                if (i < red)
                {
                    m_RedBattleCampItems[i].gameObject.SetActive(true);
                    // Only the slot of the linked plane gets the glow sprites and the respawn
                    // callback. Every other slot is display-only.
                    if (CompareSNCode(redInfos[i].SNCode, LinkedPlane?.NetDevice.t232.sn))
                    {
                        m_RedBattleCampItems[i].Initialize(m_RedCampGlowSprite, m_RedCampHpGlowSprite, RespawnCallback);
                    }
                    else
                    {
                        m_RedBattleCampItems[i].Initialize(m_RedCampSprite, m_RedCampHpSprite);
                    }
                }
                else
                {
                    // Slots beyond the number of guests in the camp are hidden.
                    m_RedBattleCampItems[i].gameObject.SetActive(false);
                }
            }

            for (int i = 0; i < m_BlueBattleCampItems.Length; i++)
            {
                if (i < blue)
                {
                    m_BlueBattleCampItems[i].gameObject.SetActive(true);
                    if (CompareSNCode(blueInfos[i].SNCode, LinkedPlane?.NetDevice.t232.sn))
                    {
                        m_BlueBattleCampItems[i]
                            .Initialize(m_BlueCampGlowSprite, m_BlueCampHpGlowSprite, RespawnCallback);
                    }
                    else
                    {
                        m_BlueBattleCampItems[i].Initialize(m_BlueCampSprite, m_BlueCampHpSprite);
                    }
                }
                else
                {
                    m_BlueBattleCampItems[i].gameObject.SetActive(false);
                }
            }
        }

        private void RespawnCallback()
        {
            // Adding the full HP amount restores HP to the maximum, because UpdateHpVolume clamps
            // the result.
            UpdateHpVolume(m_FullHpVolume);
            
            var roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            var roomGuestInfos =roomAndBattleInfo .RoomGuestInfos;
            int index = Array.FindIndex(roomGuestInfos,
                info => { return CompareSNCode(info.SNCode, m_RoomGuestInfo.SNCode); });
            if (index < 0) 
                return;
            
            Debug.Log($"{LinkedPlane?.NetDevice.SN}向服务器发送恢复的血量100数据! {DateTime.Now:HH:mm:ss:fff}");
            // Clears the attacker and respawn state and reports HP 100, the top of the 0–100 range
            // used by WebSocketClientSendHpVolumeToServer.
            roomGuestInfos[index].AttackerSNCode = null;
            roomGuestInfos[index].RespawnStatus = 0;
            roomGuestInfos[index].HpVolume = 100;
            // The outgoing info carries only this player's entry, not the whole room list.
            roomAndBattleInfo.RoomGuestInfos = new[] {roomGuestInfos[index]};
            GameEntry.Room.WebSocketClientSendDataToServer(roomAndBattleInfo);
        }

        protected override void UpdateHpVolume(int value)
        {
            // Value is a change, not an absolute HP. The result is clamped to 0..m_FullHpVolume.
            // For example, at full HP of 300, current HP of 100 and a value of -100, HP becomes 0
            // and the fill amount 0.
            m_HpSliderValue += value;
            m_HpSliderValue = Mathf.Clamp(m_HpSliderValue, 0, m_FullHpVolume);
            m_HpVolumeImage.fillAmount = m_HpSliderValue * 1f / m_FullHpVolume;
            m_HpVolumeText.text = $"{m_HpSliderValue}/{m_FullHpVolume}";
            Debug.Log($"多人对战界面更新显示血量,{m_HpSliderValue}/{m_FullHpVolume}!");
        }

        private void UpdateKillDeathAndAssistNumberText()
        {
            var infos = GameEntry.Room.RoomAndBattleInfo.RoomGuestInfos;
            // Refreshes m_RoomGuestInfo from the latest room data every frame. Hit and respawn
            // handling later read that cached copy.
            int index = Array.FindIndex(infos,
                info => { return CompareSNCode(info.SNCode, m_RoomGuestInfo.SNCode); });
            // With no match the texts are reset to zero, and the cached entry is left unchanged.
            if (index < 0 || infos == null || infos.Length == 0)
            {
                m_KillNumberText.text = m_DeathNumberText.text = "0";
                m_AssistNumberText.text = "-";
                return;
            }

            m_RoomGuestInfo = infos[index];
            m_KillNumberText.text = $"{m_RoomGuestInfo.KillNumber}";
            m_DeathNumberText.text = $"{m_RoomGuestInfo.DeathNumber}";
            m_AssistNumberText.text = "-";
        }

        private void GotoBattleModeFormOrCompleteFormWhenPlaneLanded()
        {
            // While the plane is still in the air, a finished match only shows a tip; the tip is
            // requested again every frame until the plane lands.
            if (m_Flying)
            {
                if (m_WaitingGotoCompleteForm)
                {
                    DateTime now = DateTime.Now;
                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90033"),
                        delegate { return (DateTime.Now - now).TotalSeconds >= 2.5f; },
                        TipItem.TipsLevel.Medium);
                }
            }
            else
            {
                // Once the plane is on the ground, the complete form takes priority over returning
                // to the menu.
                if (m_WaitingGotoCompleteForm)
                    GotoCompleteForm();
                else if (m_WaitingGotoBattleModeForm)
                {
                    OnReturnButtonClickEvent();
                }
            }
        }

        private void UpdateRoomAndBattleInfoBattleGameStatus()
        {
            var roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            // Only the room owner sends the status, and only if it is not already 2, so it is sent
            // at most once per change.
            if (!GameEntry.Room.RoomOwner /*WS开辅机*/ || roomAndBattleInfo.BattleGameStatus == 2 /*WS开主机后*/)
                return;

            roomAndBattleInfo.BattleGameStatus = 2;
            GameEntry.Room.WebSocketClientSendDataToServer(roomAndBattleInfo);
        }

        private void GetLaserHit(mavlink_plane_ack_extend_t ack_extend_t)
        {
            // The payload is text; the part before the first '-' is the attacker's serial.
            if (ack_extend_t.extend == null || ack_extend_t.extend.Length == 0)
                return;

            string text = Encoding.UTF8.GetString(ack_extend_t.extend).Replace("\0", null);
            string[] split = text.Split("-".ToCharArray());
            string attackerSNCodeValue = split[0];
            Debug.Log(
                $"当前连接飞机被击中! 本机SN码:{LinkedPlane?.NetDevice.SN}. 攻击方信息:{text},SN码:{attackerSNCodeValue}");
            // The hit is ignored if this player is already at zero HP or the serial is their own.
            if (m_HpSliderValue <= 0 || CompareSNCode(m_RoomGuestInfo.SNCode, attackerSNCodeValue))
                return;
            
            var roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            var infos = roomAndBattleInfo.RoomGuestInfos;
            int index = Array.FindIndex(infos,
                info => { return CompareSNCode(info.SNCode, attackerSNCodeValue); });
            Debug.Log($"当前连接飞机被击中时的血量:{m_HpSliderValue}，所在阵营:{m_RoomGuestInfo.Camp}. 攻击方的下标值:{index}");
            // The attacker must be in the room and in the other camp.
            if (index < 0 || infos[index].Camp == m_RoomGuestInfo.Camp)
                return;
            // Hits less than 2 seconds after the last applied hit are ignored, so a burst of
            // reports costs HP only once.
            if (Time.realtimeSinceStartup - m_DamageTime < 2f)
                return;
            m_DamageTime = Time.realtimeSinceStartup;
            UpdatePilotLight();
            UpdateDamageImageAlpha();
            byte[] attackerSNCode = Encoding.UTF8.GetBytes(attackerSNCodeValue);
            // Each applied hit removes 100 HP before the new value is reported.
            UpdateHpVolume(-100);
            WebSocketClientSendHpVolumeToServer(roomAndBattleInfo, infos, attackerSNCode);
        }

        /// <summary>
        /// Same as the byte-array overload, but the second serial is already a string and is
        /// compared as is, without removing NUL characters.
        /// </summary>
        private bool CompareSNCode(byte[] sourceSNCode, string destinationSNCode)
        {
            string strSourceSNCode = sourceSNCode == null || sourceSNCode.Length == 0
                ? null
                : Encoding.UTF8.GetString(sourceSNCode).Replace("\0", null);
            return strSourceSNCode == destinationSNCode && strSourceSNCode != null;
        }

        private void WebSocketClientSendHpVolumeToServer(RoomAndBattleInfo tempRoomAndBattleInfo,
            RoomGuestInfo[] tempRoomGuestInfos, byte[] attackerSNCode)
        {
            // Finds this player's entry in the room list. If the list is empty or the player is
            // not in it, nothing is sent.
            if (tempRoomGuestInfos == null || tempRoomGuestInfos.Length == 0)
                return;

            int index = Array.FindIndex(tempRoomGuestInfos,
                info => { return CompareSNCode(info.SNCode, m_RoomGuestInfo.SNCode); });
            if (index < 0)
                return;

            // The server value is local HP divided by 3, clamped to 0–100. For example, local HP
            // of 200 sends 66, and local HP of 0 sends 0.
            int hpVolume = (int) (m_HpSliderValue / 3f);
            hpVolume = Mathf.Clamp(hpVolume, 0, 100);
            var info = tempRoomGuestInfos[index];
            info.AttackerSNCode = attackerSNCode;
            info.HpVolume = (byte) hpVolume;
            // At zero HP the player is marked for respawn. The death count goes up only when
            // FullScoreForKillNumber returns false.
            if (m_HpSliderValue <= 0)
            {
                if (!GameEntry.Room.FullScoreForKillNumber(tempRoomGuestInfos, info))
                {
                    info.DeathNumber++;
                }

                info.RespawnStatus = 1;
                Debug.Log(
                    $"玩家{LinkedPlane?.NetDevice.SN}被攻击后死亡，死亡次数加1，当前死亡次数{info.DeathNumber}! {DateTime.Now:HH:mm:ss}");
            }

            // Any hit resets this player's combo count before the single-entry update is sent.
            info.Combos = 0;
            tempRoomAndBattleInfo.RoomGuestInfos = new[] {info};
            GameEntry.Room.WebSocketClientSendDataToServer(tempRoomAndBattleInfo);
        }

        private void UpdateBattleTimeAndScoreText()
        {
            // Stops once the match has ended, which freezes the clock and
            // m_WaitingGotoCompleteForm.
            if (m_GameOver)
                return;

            var roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            var preGameTime = roomAndBattleInfo.CurrentGameTime;
            bool preGameTimeInvalid = preGameTime == null || preGameTime.Length == 0;
            bool gameTimeOver = false;
            if (!preGameTimeInvalid)
            {
                // CurrentGameTime holds the elapsed seconds. Until the server sends it, only the
                // score limit can end the match.
                GameEntry.Room.BytesToInt32(preGameTime, out uint seconds);
                byte totalMinutes = roomAndBattleInfo.GameTime;
                byte minutes = (byte) (seconds / 60);
                // The minutes shown are the value stored on the previous update; they are then
                // recalculated. For example, with a 5-minute game and 75 elapsed seconds, the
                // seconds part is 60 - 15 = 45 and the stored minutes become 5 - 1 - 1 = 3, which
                // gives "03:45" on the next update.
                m_Minutes = m_Minutes <= 0 ? 0 : m_Minutes;
                byte curSeconds = (byte) (60 - seconds % 60);
                // On an exact minute, for example 120 seconds, curSeconds is 60. The seconds show
                // 00 and the minutes are not recalculated.
                byte finalSeconds = (curSeconds == 60) ? (byte) 0 : curSeconds;
                m_GameTimeText.text = $"{m_Minutes:D2}:{finalSeconds:D2}";
                if (curSeconds <= 59)
                    m_Minutes = (byte) (totalMinutes - minutes - 1);
                // The match ends when the elapsed seconds reach the full game length, or when
                // either camp's total reaches GameScore.
                gameTimeOver = seconds >= (totalMinutes * 60);
            }

            m_GameOver = (gameTimeOver ||
                          m_RedCampTotalScore >= roomAndBattleInfo.GameScore ||
                          m_BlueCampTotalScore >= roomAndBattleInfo.GameScore);
            m_WaitingGotoCompleteForm = m_GameOver;
        }

        private void GotoCompleteForm()
        {
            // The flag is cleared before closing, so the landing check cannot open the form twice.
            GameEntry.UI.OpenUIForm(UIFormId.CompleteForm);
            m_WaitingGotoCompleteForm = false;
            Close(true, 0.3f);
        }

        private void WebSocketClientReceiveDataCallback(RoomAndBattleInfo serverRoomAndBattleInfo)
        {
            var roomGuestInfos = serverRoomAndBattleInfo.RoomGuestInfos;
            // The server list is split by camp the same way as in ShowOrHideBattleCampItems, so
            // position i here matches slot i.
            var redInfos = Array.FindAll(roomGuestInfos, info => info.Camp == 1);
            var blueInfos = Array.FindAll(roomGuestInfos, info => info.Camp == 2);
            uint redCampTotalScore = 0;
            uint blueCampTotalScore = 0;
            for (int i = 0; i < redInfos.Length; i++)
            {
                var redInfo = redInfos[i];
                redCampTotalScore += redInfo.GuestScore;
                bool isCurrentPlaneInfo = CompareSNCode(m_RoomGuestInfo.SNCode, redInfo.SNCode);
                // OnUpdate reports, through index, a position in the full room list that is worth
                // a feed entry, or a negative value when there is none.
                m_RedBattleCampItems[i].OnUpdate(roomGuestInfos, redInfo, isCurrentPlaneInfo, out int index);
                if (index >= 0)
                {
                    // A combo count that is a positive multiple of 5 (5, 10, …) produces the
                    // invincible message instead of the killed message. The red slot's own
                    // position goes in RedIndex; the other index points into the full room list.
                    var battleInfoStatus = roomGuestInfos[index].Combos > 0 && roomGuestInfos[index].Combos % 5 == 0
                        ? BattleInfoStatus.BlueInvincible
                        : BattleInfoStatus.BlueKilled;
                    var battleInfoDetail = new BattleInfoDetail
                        {BattleInfoStatus = battleInfoStatus, RedIndex = (byte) i, BlueIndex = (byte) index};
                    m_BattleInfoQueue.Enqueue(battleInfoDetail);
                }
            }

            for (int i = 0; i < blueInfos.Length; i++)
            {
                var blueInfo = blueInfos[i];
                blueCampTotalScore += blueInfo.GuestScore;
                bool isCurrentPlaneInfo = CompareSNCode(m_RoomGuestInfo.SNCode, blueInfo.SNCode);
                m_BlueBattleCampItems[i].OnUpdate(roomGuestInfos, blueInfo, isCurrentPlaneInfo, out int index);
                if (index >= 0)
                {
                    // Same as the red loop, with the roles of the camps swapped.
                    var battleInfoStatus = roomGuestInfos[index].Combos > 0 && roomGuestInfos[index].Combos % 5 == 0
                        ? BattleInfoStatus.RedInvincible
                        : BattleInfoStatus.RedKilled;
                    var battleInfoDetail = new BattleInfoDetail
                        {BattleInfoStatus = battleInfoStatus, RedIndex = (byte) index, BlueIndex = (byte) i};
                    m_BattleInfoQueue.Enqueue(battleInfoDetail);
                }
            }

            // These totals drive the score display and the score-limit check in
            // UpdateBattleTimeAndScoreText.
            m_RedCampTotalScore = redCampTotalScore;
            m_BlueCampTotalScore = blueCampTotalScore;
            m_RedCampGameScoreText.text = $"{redCampTotalScore}";
            m_BlueCampGameScoreText.text = $"{blueCampTotalScore}";
        }

        private void UpdateBattleInfoItems()
        {
            if (m_BattleInfoQueue.Count <= 0)
                return;

            var battleInfoDetail = m_BattleInfoQueue.Dequeue();
            // Entries with status None are taken from the queue and dropped.
            if (battleInfoDetail.BattleInfoStatus == BattleInfoStatus.None)
                return;

            if (m_BattleInfoItems == null || m_BattleInfoItems.Length == 0)
            {
                Instantiate(m_BattleInfoItemPrefab, m_BattleInfoItemParent.transform).Initialize(
                    battleInfoDetail.BattleInfoStatus, battleInfoDetail.RedIndex, battleInfoDetail.BlueIndex);
                m_BattleInfoItems = m_BattleInfoItemParent.GetComponentsInChildren<BattleInfoItem>(true);
                return;
            }

            // A hidden feed item is reused before a new one is created. It is moved to the end of
            // the grid so the newest message shows last.
            if (ExistDeactiveBattleInfoItem(out int delayIndex))
            {
                m_BattleInfoItems[delayIndex].transform.SetAsLastSibling();
                m_BattleInfoItems[delayIndex].Initialize(battleInfoDetail.BattleInfoStatus, battleInfoDetail.RedIndex,
                    battleInfoDetail.BlueIndex);
                m_BattleInfoItems = m_BattleInfoItemParent.GetComponentsInChildren<BattleInfoItem>(true);
            }
            else
            {
                Instantiate(m_BattleInfoItemPrefab, m_BattleInfoItemParent.transform).Initialize(
                    battleInfoDetail.BattleInfoStatus, battleInfoDetail.RedIndex, battleInfoDetail.BlueIndex);
                m_BattleInfoItems = m_BattleInfoItemParent.GetComponentsInChildren<BattleInfoItem>(true);
            }
        }

        private bool ExistDeactiveBattleInfoItem(out int index)
        {
            index = -1;
            // Returns the first inactive item in the current snapshot, or -1 and false if all
            // items are active.
            for (int i = 0; i < m_BattleInfoItems.Length; i++)
            {
                if (!m_BattleInfoItems[i].gameObject.activeSelf)
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }

        #region 全局面板相关控件事件 + 全局UI界面打开/关闭/相关状态更新时事件

        private void QuitSpecialMotionsCallback(MavlinkCommandType mavlinkCommandType)
        {
            // Leaving line-following, tracking or calibration hides the panel and brings back the
            // sticks and all controls.
            m_SpecialMotionsPanel.gameObject.SetActive(false);
            UpdateStickAndOptionsButtonInteractive(true);
            ShowAllButtonsAndSliders();
        }

        public void CalibrateCallback()
        {
            // Sticks stay interactive during calibration, while the return and skill buttons, the
            // vertical layout and the top panel are hidden.
            UpdateStickAndOptionsButtonInteractive(true);
            ShowOrHideButtonsInCalibrationType();
            m_SpecialMotionsPanel.RefreshMavlinkCommand(MavlinkCommandType.Calibration);
        }

        private void UpdateStickAndOptionsButtonInteractive(bool interactable)
        {
            // The left and right sticks must have the same number of child images, because one
            // index is used for both.
            Image[] leftStickImages = m_LeftStick.GetComponentsInChildren<Image>();
            Image[] rightStickImages = m_RightStick.GetComponentsInChildren<Image>();
            // Only the first image of each stick receives input, so turning its raycast off is
            // enough to block that stick.
            leftStickImages[0].raycastTarget = rightStickImages[0].raycastTarget = interactable;
            if (interactable)
            {
                for (int i = 0; i < leftStickImages.Length; i++)
                    leftStickImages[i].color = rightStickImages[i].color = Color.white;
                Color color = new Color(1f, 1f, 0.9961f, 0.8f);
                for (int i = 0; i < m_LeftStickImages.Length; i++)
                    m_LeftStickImages[i].color = m_RightStickImages[i].color = color;
            }
            else
            {
                // Disabled sticks are drawn in gray; the overlay images keep 0.8 alpha.
                var darkGrayColor = new Color(0.549f, 0.549f, 0.549f, 1f);
                for (int i = 0; i < leftStickImages.Length; i++)
                    leftStickImages[i].color = rightStickImages[i].color = darkGrayColor;
                var darkColor = new Color(0.549f, 0.549f, 0.549f, 0.8f);
                for (int i = 0; i < m_LeftStickImages.Length; i++)
                    m_LeftStickImages[i].color = m_RightStickImages[i].color = darkColor;
            }
        }

        private void ShowAllButtonsAndSliders()
        {
            m_ReturnButton.gameObject.SetActive(true);
            m_CrossImage.gameObject.SetActive(true);
            m_LeftLoopUpOrDownBgRect.gameObject.SetActive(true);
            m_Skill01Button.gameObject.SetActive(true);
            m_Skill02Button.gameObject.SetActive(true);
            m_Skill03Button.gameObject.SetActive(true);
            m_Skill04Button.gameObject.SetActive(true);
            m_RightLoopUpOrDownBgRect.gameObject.SetActive(true);
            m_CameraRotationGroup.SetActive(true);
            m_VerticalLayoutBgRect.gameObject.SetActive(true);
            m_TopPanelRectTransform.gameObject.SetActive(true);
            m_BottomPanelRectTransform.gameObject.SetActive(true);
            m_StickPanelRectTransform.gameObject.SetActive(true);
        }

        private void ShowOrHideButtonsInCalibrationType()
        {
            m_ReturnButton.gameObject.SetActive(false);
            // The crosshair stays visible, unlike the other controls hidden here.
            m_CrossImage.gameObject.SetActive(true);
            m_Skill01Button.gameObject.SetActive(false);
            m_Skill02Button.gameObject.SetActive(false);
            m_Skill03Button.gameObject.SetActive(false);
            m_Skill04Button.gameObject.SetActive(false);
            m_VerticalLayoutBgRect.gameObject.SetActive(false);
            m_TopPanelRectTransform.gameObject.SetActive(false);
        }

        #endregion
    }
}
