/*
 * Opens the login form with this procedure as its user data on entering, then waits for GotoMenu
 * to be called. The next update stores the menu scene id under "NextSceneId" in the FSM data and
 * switches to the scene-change procedure.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 登录流程。
    /// </summary>
    public class ProcedureLogin : ProcedureBase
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
        /// 登录完成，进入菜单场景。
        /// </summary>
        public void GotoMenu()
        {
            m_GotoMenu = true;
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            // Cleared on each entry so that a flag left from a previous visit cannot skip the
            // login form at once.
            m_GotoMenu = false;
            GameEntry.UI.OpenUIForm(UIFormId.LoginForm, this);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            if (m_GotoMenu)
            {
                procedureOwner.SetData<VarInt32>("NextSceneId", (int)SceneId.MenuScene);
                ChangeState<ProcedureChangeScene>(procedureOwner);
            }
        }
    }
}
