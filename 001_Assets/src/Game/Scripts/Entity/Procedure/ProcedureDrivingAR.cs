/*
 * Runs AR driving. On entry it starts loading the AR scene, and once the scene reports loaded it
 * opens the AR driving form. For the balloon or dodge mode stored in settings, it also opens that
 * game's form. Every update closes the main form if it is open and switches to the menu after
 * GotoMenu. Serial ids of the opened forms are kept so that leaving closes them and unloads the
 * scene.
 */
using System.Collections.Generic;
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
        /// <summary>
        /// Guards against opening the forms again on later updates, and is reset on each entry.
        /// </summary>
        private bool m_FormsOpened = false;
        private readonly List<int> m_FormSerialIds = new List<int>();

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
            m_FormsOpened = false;
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            // 离开AR驾驶时关闭打开的AR界面
            foreach (int serialId in m_FormSerialIds)
            {
                // Forms that are already closed are skipped, so only ids still open are closed.
                if (GameEntry.UI.HasUIForm(serialId))
                {
                    GameEntry.UI.CloseUIForm(serialId);
                }
            }

            // Emptied so the next entry starts without ids of forms from this run.
            m_FormSerialIds.Clear();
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

            // AR场景载入后打开AR驾驶界面和所选AR游戏界面（它们在场景中查找ARCamera、ARModule）
            if (!m_FormsOpened && GameEntry.Scene.SceneIsLoaded(AssetUtility.GetSceneAsset("ARScene")))
            {
                m_FormsOpened = true;
                m_FormSerialIds.Add(GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("ARForm"), "Default", this));
                ARGameMode arGameMode = (ARGameMode)GameEntry.Setting.GetInt("m_ARGameMode");
                // Any other stored mode opens only the AR driving form.
                if (arGameMode == ARGameMode.BalloonGame)
                {
                    m_FormSerialIds.Add(GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("ARBalloonForm"), "Default", this));
                }
                else if (arGameMode == ARGameMode.DodgeGame)
                {
                    m_FormSerialIds.Add(GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("ARAvoidingForm"), "Default", this));
                }
            }

            // Checked after the forms, so the state change happens on the same update that sees
            // the request.
            if (m_GotoMenu)
            {
                ChangeState<ProcedureMenu>(procedureOwner);
            }
        }
    }
}
