/*
 * Drives the room stage as a GameFramework procedure. On entry it clears its request flags,
 * listens for forms opening, and opens the JoinRoomForm or the RaceModeForm depending on two
 * settings. Callers never change state directly: the public On... methods set a flag, and OnUpdate
 * turns that flag into a state change on the next frame. OnLeave closes the visible forms that
 * were recorded as opened by this procedure.
 */
using DG.Tweening;
using UnityEngine;
using UnityGameFramework.Runtime;
using GameFramework.Event;
using GameFramework.Procedure;
using GameFramework;
using GameFramework.Fsm;
using Modules.Communication;
using System.Collections.Generic;

namespace GameMain
{
    public class ProcedureRoom : ProcedureBase
    {
        /// <summary>
        /// Request flags are set by the public On... methods and acted on in OnUpdate. They are not
        /// cleared after use, so OnEnter resets them; otherwise a flag left from an earlier visit
        /// would trigger a change right away.
        /// </summary>
        private bool m_StartGame = false;
        private bool m_GotoMenu = false;
        private bool m_ReturnMenu = false;
        private bool m_ExitMenu = false;

        /// <summary>
        /// These form references are filled in by OnOpenUIFormSuccess. OnLeave closes the ones that
        /// are still visible and sets them back to null.
        /// </summary>
        private RoomInfoForm m_RoomInfoForm;

        private RaceModeForm m_RaceModeForm;
        private RoomForm m_RoomForm;
        private RoomListForm m_RoomListForm;

        /// <summary>
        /// Target scene and game mode are chosen by OnBattleButtonClickEvent and handed to
        /// ProcedureChangeScene through FSM data in OnUpdate.
        /// </summary>
        private VarInt32 m_SceneStateData;
        private VarByte m_GameModeData;

        public RoomInfo RoomInfo;
        public PlayerInfo MyPlayerInfo;
        /// <summary>
        /// 登录的游戏账户ID
        /// </summary>
        public string uid;
        /// <summary>
        /// 无人机ID
        /// </summary>
        public int linkId;
        /// <summary>
        /// 创建者
        /// </summary>
        public int isRoomOwner;

        public PlayerRecode playerRecode;

        public override bool UseNativeDialog
        {
            get
            {
                return false;
            }
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            m_StartGame = false;
            m_GotoMenu = false;
            m_ReturnMenu = false;
            m_ExitMenu = false;
            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);

            // The OpenRoomInfoForm setting is consumed only when isRoomOwner is nonzero. If the
            // setting is true but isRoomOwner is 0, it stays true and the race-mode check runs
            // instead.
            if (GameEntry.Setting.GetBool("OpenRoomInfoForm", false) && isRoomOwner != 0)
            {
                GameEntry.Setting.SetBool("OpenRoomInfoForm", false);
                // Passing this as user data lets OnOpenUIFormSuccess tell this procedure's forms
                // apart from other forms.
                GameEntry.UI.OpenUIForm(UIFormId.JoinRoomForm, this);
            }
            else if (GameEntry.Setting.GetBool("OpenRaceModeForm", false))
            {
                // OpenRaceModeForm is not reset here, so this form reopens on every entry while
                // the setting stays true.
                GameEntry.UI.OpenUIForm(UIFormId.RaceModeForm, this);
            }

        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            if (m_StartGame)
            {
                // Stores the scene and mode under the NextSceneId and GameMode keys for the next
                // procedure to read.
                procedureOwner.SetData<VarInt32>("NextSceneId", m_SceneStateData);
                procedureOwner.SetData<VarByte>("GameMode", m_GameModeData);
                ChangeState<ProcedureChangeScene>(procedureOwner);
            }

            if (m_GotoMenu)
            {
                procedureOwner.SetData<VarInt32>("NextSceneId", (int)SceneId.MenuScene);
                ChangeState<ProcedureChangeScene>(procedureOwner);
                BattleRoomWebSocketHandle.Instance.Close();
            }

            if (m_ReturnMenu)
            {
                ChangeState<ProcedureMenu>(procedureOwner);
                BattleRoomWebSocketHandle.Instance.Close();
            }

            if (m_ExitMenu)
            {
                ChangeState<ProcedureMenu>(procedureOwner);
                BattleRoomWebSocketHandle.Instance.Close();
            }
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            base.OnLeave(procedureOwner, isShutdown);
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);

            if (m_RoomInfoForm != null && m_RoomInfoForm.Visible)
            {
                m_RoomInfoForm.Close(true, 0.3f);
                m_RoomInfoForm = null;
            }

            if (m_RoomForm != null && m_RoomForm.Visible)
            {
                m_RoomForm.Close(true, 0.3f);
                m_RoomForm = null;
            }

            if (m_RaceModeForm != null && m_RaceModeForm.Visible)
            {
                m_RaceModeForm.Close(true, 0.3f);
                m_RaceModeForm = null;
            }

            if (m_RoomListForm != null && m_RoomListForm.Visible)
            {
                m_RoomListForm.Close(true, 0.3f);
                m_RoomListForm = null;
            }
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            OpenUIFormSuccessEventArgs ne = (OpenUIFormSuccessEventArgs)e;
            // The open-success event is raised for forms opened by any owner, so forms whose user
            // data is not this procedure are ignored.
            if (ne.UserData != this)
            {
                return;
            }

            RoomInfoForm roomInfo = ne.UIForm.Logic as RoomInfoForm;
            if (roomInfo != null)
            {
                m_RoomInfoForm = roomInfo;
            }

            RoomForm roomForm = ne.UIForm.Logic as RoomForm;
            if (roomForm != null)
            {
                m_RoomForm = roomForm;
            }

            RoomListForm roomListForm = ne.UIForm.Logic as RoomListForm;
            if (roomListForm != null)
            {
                m_RoomListForm = roomListForm;
            }

            RaceModeForm raceModeForm= ne.UIForm.Logic as RaceModeForm;
            if (raceModeForm != null)
            {
                m_RaceModeForm = raceModeForm;
            }
        }

        public void OnBattleButtonClickEvent()
        {
            // Sets FlightScene as the target and Battle as the mode, then raises the flag;
            // OnUpdate passes both on through a scene change.
            m_SceneStateData = (int)SceneId.FlightScene;
            m_GameModeData = (byte)EGameMode.Battle;
            m_StartGame = true;
        }

        public void OnGotoMenuEvent()
        {
            m_GotoMenu = true;
        }

        /// <summary>
        /// Unlike OnGotoMenuEvent, this method and OnExitMenuMenu switch to ProcedureMenu without
        /// going through a scene change.
        /// </summary>
        public void OnReturnMenuEvent()
        {
            m_ReturnMenu = true;
        }

        public void OnExitMenuMenu()
        {
            m_ExitMenu = true;
        }

        public Dictionary<string, PlayerInfo> playerInfoDict = new Dictionary<string, PlayerInfo>();
    }
}
