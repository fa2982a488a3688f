/*
 * Runs the menu scene. On entry it subscribes to form-open and user-detail events, loads custom
 * settings, and lets RoomReturn choose which form to open or whether to go straight to the room
 * procedure. Button handlers only record a target procedure name or a logout flag, and the update
 * loop acts on them by prefixing "GameMain." to the name and resolving that to a type in this
 * assembly. The user-info sync is held back until the login form is gone. Chapter info is loaded
 * directly when VisitorLogin is set, and otherwise from the user-detail response handler after the
 * sync has started.
 */
using System;
using GameFramework.Event;
using GameFramework.Fsm;
using GameFramework.Procedure;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 菜单流程：打开菜单界面，按菜单的选择进入各玩法流程，登出时回到登录流程。
    /// </summary>
    public class ProcedureMenu : ProcedureBase
    {
        /// <summary>
        /// Captured from the form-open event only when the opened form carries this procedure as
        /// user data, and closed on leave.
        /// </summary>
        private MenuForm m_MenuForm = null;
        private string m_NextProcedureName = null;
        private bool m_Logout = false;
        /// <summary>
        /// Set on entry and cleared once the update loop has issued the deferred user-info sync.
        /// </summary>
        private bool m_SyncUserDetailInfo = false;
        /// <summary>
        /// Guards chapter initialization in the response handler so that it runs at most once per
        /// entry.
        /// </summary>
        private bool m_InitChapterInfo = false;

        public override bool UseNativeDialog
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 菜单场景中的表演（开门、转向实验台），场景中没有时为空。
        /// </summary>
        public MenuPerformance MenuPerformance
        {
            get;
            private set;
        }

        /// <summary>
        /// 编队飞行。
        /// </summary>
        public void OnFormationGameButtonClickEvent()
        {
            m_NextProcedureName = "ProcedureMain";
        }

        /// <summary>
        /// 驾驶。
        /// </summary>
        /// <param name="aerial">是否单机驾驶</param>
        public void OnDrivingButtonClickEvent(bool aerial)
        {
            ((ProcedureDriving)GameEntry.Procedure.GetProcedure<ProcedureDriving>()).Aerial = aerial;
            // Aerial is written to the driving procedure before the name is recorded, so the value
            // is already in place when the next update changes state.
            m_NextProcedureName = "ProcedureDriving";
        }

        /// <summary>
        /// 故事闯关。
        /// </summary>
        public void OnLevelButtonClickEvent()
        {
            m_NextProcedureName = "ProcedureSelection";
        }

        /// <summary>
        /// 登出，回到登录流程。
        /// </summary>
        public void OnLogoutButtonClickEvent()
        {
            m_Logout = true;
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);

            // Reset before RoomReturn runs, because RoomReturn may itself set the next procedure
            // name.
            m_NextProcedureName = null;
            m_Logout = false;
            // FindObjectOfType returns null when the scene has no MenuPerformance.
            MenuPerformance = UnityEngine.Object.FindObjectOfType<MenuPerformance>();
            m_SyncUserDetailInfo = true;
            GameEntry.ExternalData.LoadCustomSettings();
            m_InitChapterInfo = true;

            // When RoomReturn calls OnRaceModeEvent, no form is opened, and the next update
            // switches to the room procedure.
            RoomReturn.OpenForm(this);
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);

            // Close is only called on a form that is still available, with !isShutdown passed
            // through.
            if (m_MenuForm != null && m_MenuForm.Available)
            {
                m_MenuForm.Close(!isShutdown);
            }

            m_MenuForm = null;
            MenuPerformance = null;

            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            // 登录界面关闭时会清掉请求头 sendsessid，关闭后用保存的登录 sessid 同步用户信息
            if (m_SyncUserDetailInfo && !GameEntry.UI.HasUIForm(UIFormId.LoginForm))
            {
                m_SyncUserDetailInfo = false;
                GameEntry.ExternalData.SyncUserDetailInfo();
                if (GameEntry.Setting.GetBool("VisitorLogin", false)) GameEntry.ChapterInfo.InitChapterInfo();
            }

            // Logout takes precedence over a procedure name recorded in the same frame.
            if (m_Logout)
            {
                ChangeState<ProcedureLogin>(procedureOwner);
                return;
            }

            if (m_NextProcedureName == null)
            {
                return;
            }

            // Example: "ProcedureRoom" resolves to GameMain.ProcedureRoom. A name with no matching
            // type logs a warning and clears the request, so it isn't looked up again every frame.
            Type nextProcedureType = GetType().Assembly.GetType(string.Format("GameMain.{0}", m_NextProcedureName));
            if (nextProcedureType == null)
            {
                Log.Warning("Can not find procedure '{0}'.", m_NextProcedureName);
                m_NextProcedureName = null;
                return;
            }

            ChangeState(procedureOwner, nextProcedureType);
        }

        // 用户信息同步后（会话已就绪）读取章节信息并与服务器同步
        private void OnGetUserDetailInfoResponse(object sender, GameEventArgs e)
        {
            // Ignores responses that arrive before the update loop has issued the sync, and any
            // that arrive after chapter info was already initialized during this entry.
            if (m_SyncUserDetailInfo || !m_InitChapterInfo) return;
            m_InitChapterInfo = false;
            GameEntry.ChapterInfo.InitChapterInfo();
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            OpenUIFormSuccessEventArgs ne = (OpenUIFormSuccessEventArgs)e;
            // Only forms opened with this procedure as user data are considered.
            if (ne.UserData != this)
            {
                return;
            }

            MenuForm menuForm = ne.UIForm.Logic as MenuForm;
            if (menuForm != null)
            {
                m_MenuForm = menuForm;
            }
        }

        /// <summary>
        /// 进入对战服务器房间流程。
        /// </summary>
        public void OnRaceModeEvent()
        {
            m_NextProcedureName = "ProcedureRoom";
        }

        /// <summary>
        /// 房主确定开始多人对战。
        /// </summary>
        public void OnRoomConfirmButtonClickEvent()
        {
            m_NextProcedureName = "ProcedureBattle";
        }

        /// <summary>
        /// 选择AR游戏模式的难度后进入AR驾驶。
        /// </summary>
        /// <param name="arGameMode">AR游戏模式</param>
        public void OnARModeDifficultyButtonClickEvent(ARGameMode arGameMode)
        {
            m_NextProcedureName = "ProcedureDrivingAR";
        }

        /// <summary>
        /// 单机指令编程。
        /// </summary>
        /// <param name="fromLab">是否从实验室新建程序进入</param>
        /// <param name="openSkill">是否打开已保存的作品</param>
        public void OnSingleProgramButtonClickEvent(bool fromLab, bool openSkill)
        {
            OpenProgramming(new SingleProgramming(), openSkill);
        }

        /// <summary>
        /// 多机指令编程。
        /// </summary>
        /// <param name="fromLab">是否从实验室新建程序进入</param>
        /// <param name="openSkill">是否打开已保存的作品</param>
        public void OnTeamProgramButtonClickEvent(bool fromLab, bool openSkill)
        {
            OpenProgramming(new TeamProgramming(), openSkill);
        }

        private void OpenProgramming(GameBase programming, bool openSkill)
        {
            // The flag is written and saved before the procedure change, so it is already in
            // settings when the next procedure starts.
            GameEntry.Setting.SetBool("OpenSkillForm", openSkill);
            GameEntry.Setting.Save();

            ProcedureMain procedureMain = (ProcedureMain)GameEntry.Procedure.GetProcedure<ProcedureMain>();
            // Queues the game on ProcedureMain, whose OnEnter takes it and then clears the queue.
            procedureMain.SetNextGame(programming);
            m_NextProcedureName = "ProcedureMain";
        }
    }
}
