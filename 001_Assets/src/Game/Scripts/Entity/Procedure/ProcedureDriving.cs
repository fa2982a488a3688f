/*
 * Runs free driving. On entry it opens the aerial form or the flight form, depending on Aerial,
 * and it switches to the menu procedure on the first update after GotoMenu is called.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;

namespace GameMain
{
    /// <summary>
    /// 驾驶流程：打开单机驾驶界面或多人混战界面，返回时回到菜单流程。
    /// </summary>
    public class ProcedureDriving : ProcedureBase
    {
        private bool m_GotoMenu = false;

        /// <summary>
        /// 是否单机驾驶。
        /// </summary>
        public bool Aerial
        {
            get;
            set;
        }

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
        /// <param name="openBattleModeForm">回到菜单后是否打开对战模式界面</param>
        public void GotoMenu(bool openBattleModeForm)
        {
            // Saved before the flag is set, so the setting is persisted before the state change
            // happens in OnUpdate.
            GameEntry.Setting.SetBool("OpenBattleModeForm", openBattleModeForm);
            GameEntry.Setting.Save();
            m_GotoMenu = true;
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            m_GotoMenu = false;
            // Aerial must be set before the procedure is entered, because it is read only here,
            // once per entry.
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset(Aerial ? "AerialForm" : "FlightForm"), "Default", this);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            if (m_GotoMenu)
            {
                ChangeState<ProcedureMenu>(procedureOwner);
            }
        }
    }
}
