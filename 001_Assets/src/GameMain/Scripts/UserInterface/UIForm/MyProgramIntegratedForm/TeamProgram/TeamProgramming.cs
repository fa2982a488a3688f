using GameFramework.Event;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 多机指令编程：保存编程网页界面和多机编程辅助类。
    /// </summary>
    public class TeamProgramming : GameBase
    {
        /// <summary>
        /// 编程网页界面
        /// </summary>
        public WebForm WebForm
        {
            get;
            private set;
        }

        /// <summary>
        /// 多机编程辅助类
        /// </summary>
        public ProgrammingAdapter Adapter
        {
            get;
            private set;
        }

        public override void Initialize()
        {
            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);

            TeamGameProgrammingAdapter adapter = Object.FindObjectOfType<TeamGameProgrammingAdapter>();
            if (adapter == null)
            {
                adapter = new GameObject("TeamGameProgrammingAdapter").AddComponent<TeamGameProgrammingAdapter>();
            }
            Adapter = adapter;
            Adapter.Initialize();

            GameEntry.UI.OpenUIForm(UIFormId.WebForm, ProgrammingMode.Team);
            GameEntry.UI.OpenUIForm(UIFormId.TeamForm, this);
        }

        public override void Update(float elapseSeconds, float realElapseSeconds)
        {
            Adapter.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        public override void Shutdown()
        {
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);

            Adapter.Shutdown();
            Adapter = null;
            GameEntry.UI.GetUIForm(UIFormId.TeamForm)?.Close(true);
            if (WebForm != null && WebForm.Available) WebForm.Close(true);
            WebForm = null;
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
