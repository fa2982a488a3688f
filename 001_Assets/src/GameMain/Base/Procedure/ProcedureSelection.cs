/*
 * Runs story-mode level selection. On entry it opens the chapter form, or the chapter map form
 * when a saved single-use flag asks for it, passing this procedure as user data. Form buttons set
 * flags that the next update turns into a change to the menu or level procedure. Returning from
 * the level list only reopens the chapter form and does not change state.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;

namespace GameMain
{
    /// <summary>
    /// 故事闯关选关流程：章节界面 → 关卡列表界面，选中关卡后进入关卡流程，返回时回到菜单流程。
    /// </summary>
    public class ProcedureSelection : ProcedureBase
    {
        private bool m_GotoMenu = false;
        private bool m_GotoLevel = false;

        public override bool UseNativeDialog
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 章节界面返回按钮：回到菜单。
        /// </summary>
        public void OnChapterFormReturnButtonClickEvent()
        {
            m_GotoMenu = true;
        }

        /// <summary>
        /// 关卡列表界面返回按钮：回到章节界面。
        /// </summary>
        public void OnLevelFormReturnButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.ChapterForm, this);
        }

        /// <summary>
        /// 关卡按钮：进入关卡。
        /// </summary>
        public void OnLevelButtonClickEvent()
        {
            m_GotoLevel = true;
        }

        /// <summary>
        /// 打开关卡提示界面。
        /// </summary>
        /// <param name="tipsId">提示编号。</param>
        /// <param name="userData">提示内容的参数。</param>
        public void OpenLevelTipsForm(int tipsId, string userData = null)
        {
            // The tips form receives a LevelTipsParams as user data, not this procedure.
            GameEntry.UI.OpenUIForm(UIFormId.LevelTipsForm, new LevelTipsParams
            {
                Id = tipsId,
                CustomUserData = userData,
            });
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            // Both flags are reset on entry so that a choice made on a previous visit isn't
            // replayed.
            m_GotoMenu = false;
            m_GotoLevel = false;

            // 从关卡返回时直接打开当前章节的关卡列表
            if (GameEntry.Setting.GetBool(Constant.Setting.DirectlyOpenSelectForm, false))
            {
                // Cleared before the form opens, so the direct open happens only once for each
                // time the setting is written.
                GameEntry.Setting.SetBool(Constant.Setting.DirectlyOpenSelectForm, false);
                GameEntry.UI.OpenUIForm(UIFormId.ChapterMapForm, this);
            }
            else
            {
                GameEntry.UI.OpenUIForm(UIFormId.ChapterForm, this);
            }
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            // The menu flag is checked first, so if both flags are set in the same frame the menu
            // wins.
            if (m_GotoMenu)
            {
                ChangeState<ProcedureMenu>(procedureOwner);
                return;
            }

            if (m_GotoLevel)
            {
                ChangeState<ProcedureLevel>(procedureOwner);
            }
        }
    }
}
