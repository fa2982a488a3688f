using GameFramework.Fsm;
using GameFramework.Procedure;

namespace GameMain
{
    /// <summary>
    /// AR驾驶流程：打开AR驾驶界面和所选AR游戏界面，退出后回到菜单流程。
    /// </summary>
    public class ProcedureDrivingAR : ProcedureBase
    {
        private bool m_GotoMenu = false;

        public override bool UseNativeDialog
        {
            get
            {
                return false;
            }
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
            GameEntry.Scene.LoadScene(AssetUtility.GetSceneAsset("ARScene"), this);
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("ARForm"), "Default", this);
            ARGameMode arGameMode = (ARGameMode)GameEntry.Setting.GetInt("m_ARGameMode");
            if (arGameMode == ARGameMode.BalloonGame)
            {
                GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("ARBalloonForm"), "Default", this);
            }
            else if (arGameMode == ARGameMode.DodgeGame)
            {
                GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("ARAvoidingForm"), "Default", this);
            }
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            GameEntry.Scene.UnloadScene(AssetUtility.GetSceneAsset("ARScene"));
            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            // 有飞机连接时AR模式界面打开的主界面（没有菜单流程）不属于AR驾驶，打开后即关闭
            UGuiForm mainForm = GameEntry.UI.GetUIForm(UIFormId.MainForm);
            if (mainForm != null)
            {
                mainForm.Close(false);
            }

            if (m_GotoMenu)
            {
                ChangeState<ProcedureMenu>(procedureOwner);
            }
        }
    }
}
