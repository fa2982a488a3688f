using GameFramework.Event;
using GameFramework.Fsm;
using GameFramework.Procedure;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 关卡流程：保存关卡中打开的网页编程界面，返回时回到选关流程。
    /// </summary>
    public class ProcedureLevel : ProcedureBase
    {
        private bool m_GotoSelection = false;

        public override bool UseNativeDialog
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 关卡中的网页编程界面。
        /// </summary>
        public WebForm WebForm
        {
            get;
            private set;
        }

        /// <summary>
        /// 返回选关。
        /// </summary>
        public void GotoSelection()
        {
            m_GotoSelection = true;
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            m_GotoSelection = false;
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            WebForm = null;

            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            if (m_GotoSelection)
            {
                ChangeState<ProcedureSelection>(procedureOwner);
            }
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            OpenUIFormSuccessEventArgs ne = (OpenUIFormSuccessEventArgs)e;
            WebForm webForm = ne.UIForm.Logic as WebForm;
            if (webForm != null)
            {
                WebForm = webForm;
            }
        }
    }
}
