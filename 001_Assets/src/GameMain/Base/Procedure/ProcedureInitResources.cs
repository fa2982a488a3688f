/*
 * Starts resource initialization on entering, then checks each frame and moves to the preload
 * procedure once the completion callback has fired. The flag set by that callback is the only
 * state shared between the asynchronous initialization and the update loop.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;

namespace GameMain
{
    /// <summary>
    /// 初始化资源流程。
    /// </summary>
    public class ProcedureInitResources : ProcedureBase
    {
        private bool m_InitResourcesComplete = false;

        public override bool UseNativeDialog
        {
            get
            {
                return true;
            }
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            // Reset on every entry so that a re-entry waits for its own callback instead of acting
            // on a true value left from an earlier visit.
            m_InitResourcesComplete = false;

            // 单机模式：初始化随程序发布的资源
            GameEntry.Resource.InitResources(OnInitResourcesComplete);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            if (!m_InitResourcesComplete)
            {
                // 初始化资源未完成则继续等待
                return;
            }

            ChangeState<ProcedurePreload>(procedureOwner);
        }

        private void OnInitResourcesComplete()
        {
            m_InitResourcesComplete = true;
            UnityGameFramework.Runtime.Log.Info("Init resources complete.");
        }
    }
}
