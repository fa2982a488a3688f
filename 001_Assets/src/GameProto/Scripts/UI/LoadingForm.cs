/*
 * Runs the loading animation while the form is open and closes it on a loading progress event.
 * OnOpen stores the procedure passed as userData and subscribes to the event; OnClose unsubscribes
 * and stops the animator.
 */
using GameFramework.Event;

namespace GameMain
{
    /// <summary>
    /// 加载界面。
    /// </summary>
    /// <seealso cref="UGuiForm" />
    public class LoadingForm : UGuiForm
    {
        private ProcedureChangeScene m_ProcedureChangeScene;

        [UnityEngine.SerializeField]
        private UnityEngine.Animator m_LoadingAnimator;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // Null when userData is not a ProcedureChangeScene; the progress handler closes the
            // form only in that case.
            m_ProcedureChangeScene = userData as ProcedureChangeScene;
            m_LoadingAnimator.enabled = true;

            GameEntry.Event.Subscribe(LoadingProgressEventArgs.EventId, OnLoadingProgressEventArgs);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
    
            GameEntry.Event.Unsubscribe(LoadingProgressEventArgs.EventId, OnLoadingProgressEventArgs);

            m_LoadingAnimator.enabled = false;
            m_ProcedureChangeScene = null;
        }

        private void OnLoadingProgressEventArgs(object sender, GameEventArgs e)
        {
            // Closes on any LoadingProgressEventArgs when no procedure was given at open; while a
            // procedure is stored, these events are ignored.
            if (!(e is LoadingProgressEventArgs) || m_ProcedureChangeScene != null)
            {
                return;
            }
            
            Close(true, 0.3f);
        }
    }
}
