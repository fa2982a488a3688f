/*
 * Hosts one GameBase for as long as this procedure is active. On entry it takes the game queued by
 * SetNextGame, or a new FormationGame if none was queued, and initializes it. It then updates the
 * game every frame and shuts it down on leave. Properties such as the location mode, dance step
 * and yaw are shared state that forms read and write while the procedure runs. GotoMenu sets a
 * flag that the next update turns into a change to the menu procedure.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;

namespace GameMain
{
    /// <summary>
    /// 编队流程：保存编队界面之间共用的舞步、定位模式和航向，返回时回到菜单流程。
    /// </summary>
    public class ProcedureMain : ProcedureBase
    {
        private bool m_GotoMenu = false;
        private GameBase m_NextGame = null;

        public override bool UseNativeDialog
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 当前编队使用的定位模式。
        /// </summary>
        public LocationMode LocationMode
        {
            get;
            set;
        }

        /// <summary>
        /// 选中的舞步（商店或编程中选择）。
        /// </summary>
        public DanceStepInfo DanceStepInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 选中舞步的文件夹路径。
        /// </summary>
        public string DanceStepFolderPath
        {
            get;
            set;
        }

        /// <summary>
        /// 选中舞步的来源。
        /// </summary>
        public StoreMode StoreMode
        {
            get;
            set;
        }

        /// <summary>
        /// 编队航向。
        /// </summary>
        public short Yaw
        {
            get;
            set;
        }

        /// <summary>
        /// 当前玩法（编队飞行、单机编程、多机编程）。
        /// </summary>
        public GameBase CurrentGame
        {
            get;
            private set;
        }

        /// <summary>
        /// 菜单选择下一次进入时的玩法，未选择时为编队飞行。
        /// </summary>
        public void SetNextGame(GameBase game)
        {
            m_NextGame = game;
        }

        /// <summary>
        /// 返回菜单。
        /// </summary>
        public void GotoMenu()
        {
            m_GotoMenu = true;
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            m_GotoMenu = false;
            // The location mode is reloaded from settings on every entry, defaulting to QR when
            // nothing was saved, and the stored integer is cast straight to the enum.
            LocationMode = (LocationMode)GameEntry.Setting.GetInt("LocationMode", (int)LocationMode.QR);
            CurrentGame = m_NextGame ?? new FormationGame();
            // Clearing the queued game makes it single-use, so a later entry without a fresh
            // SetNextGame call falls back to FormationGame.
            m_NextGame = null;
            CurrentGame.Initialize();
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            // CurrentGame is set here because OnEnter always assigns it before any leave.
            CurrentGame.Shutdown();
            CurrentGame = null;

            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            // The game is updated before the flag is checked, so it still gets an update in the
            // frame where the change to the menu happens.
            CurrentGame.Update(elapseSeconds, realElapseSeconds);

            if (m_GotoMenu)
            {
                ChangeState<ProcedureMenu>(procedureOwner);
            }
        }
    }
}
