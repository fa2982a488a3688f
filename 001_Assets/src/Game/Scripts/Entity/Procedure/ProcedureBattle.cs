/*
 * Runs a multiplayer battle. On entry it opens either the server-room battle control form or the
 * regular battle form, then waits for GotoMenu to raise a flag and switches to the menu procedure
 * on the next update.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;

namespace GameMain
{
    /// <summary>
    /// 多人对战流程：打开对战界面，结束后回到菜单流程。
    /// </summary>
    public class ProcedureBattle : ProcedureBase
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
        /// <param name="openMenuForm">是否显示主菜单界面</param>
        /// <param name="openRoomInfoForm">是否回到房间信息界面</param>
        public void GotoMenu(bool openMenuForm, bool openRoomInfoForm)
        {
            // The choice is written to the settings and saved before the flag is raised, so it is
            // already persisted when the menu procedure starts.
            GameEntry.Setting.SetBool("OpenRoomInfoForm", openRoomInfoForm);
            GameEntry.Setting.Save();
            m_GotoMenu = true;
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            m_GotoMenu = false;
            // The "GameMode" entry marks a battle started from a server room. It is removed at
            // once so a later entry without it opens the regular form.
            if (procedureOwner.HasData("GameMode"))
            {
                // 对战服务器的房间开始的对战
                procedureOwner.RemoveData("GameMode");
                GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("BattleControlForm"), "Default", GameEntry.Procedure.GetProcedure<ProcedureRoom>());
                return;
            }

            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("BattleForm"), "Default", this);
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
