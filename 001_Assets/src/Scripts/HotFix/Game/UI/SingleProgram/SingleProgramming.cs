/*
 * Game mode for single-drone instruction programming. Initialize subscribes to form-open and
 * block-data events, prepares the programming adapter with a simulation drone, and opens the web
 * and single forms. The form references arrive later through OnOpenUIFormSuccess. Update forwards
 * each frame to the adapter. When the web page returns block data that includes Python, the code
 * is written to a per-user file and the Python form opens. Shutdown removes the subscriptions and
 * closes the forms this class tracks.
 */
using System.IO;
using System.Text;
using GameFramework.Event;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 单机指令编程：保存编程中打开的界面、单机编程辅助类和网页生成的Python代码。
    /// </summary>
    public class SingleProgramming : GameBase
    {
        private SingleGameProgrammingAdapter m_Adapter = null;
        private SimulationCamera m_SimulationCamera = null;

        /// <summary>
        /// 编程网页界面
        /// </summary>
        public WebForm WebForm
        {
            get;
            private set;
        }

        /// <summary>
        /// 单机编程界面
        /// </summary>
        public SingleForm SingleForm
        {
            get;
            private set;
        }

        /// <summary>
        /// 视频界面
        /// </summary>
        public VideoForm VideoForm
        {
            get;
            private set;
        }

        /// <summary>
        /// 是否运行模拟飞行
        /// </summary>
        public bool IsRunSimulation
        {
            // Both run flags live on the adapter, so they can only be used between Initialize and
            // Shutdown, while m_Adapter is set.
            get
            {
                return m_Adapter.IsRunSimulation;
            }
            set
            {
                m_Adapter.IsRunSimulation = value;
            }
        }

        /// <summary>
        /// 是否运行实机飞行
        /// </summary>
        public bool IsRunRealMachine
        {
            get
            {
                return m_Adapter.IsRunRealMachine;
            }
            set
            {
                m_Adapter.IsRunRealMachine = value;
            }
        }

        /// <summary>
        /// 网页生成的Python代码
        /// </summary>
        public string PythonContent
        {
            get;
            private set;
        }

        /// <summary>
        /// Python文件名
        /// </summary>
        public string PythonName
        {
            get;
            private set;
        }

        /// <summary>
        /// Python文件路径
        /// </summary>
        public string PythonFilePath
        {
            get;
            private set;
        }

        public override void Initialize()
        {
            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Subscribe(UpdateBlockJsonDataEventArgs.EventId, OnUpdateBlockJsonData);

            // Reuses an adapter already in the scene; only a newly created adapter gets a
            // SingleProgramAI component added here.
            m_Adapter = Object.FindObjectOfType<SingleGameProgrammingAdapter>();
            if (m_Adapter == null)
            {
                m_Adapter = new GameObject("SingleGameProgrammingAdapter").AddComponent<SingleGameProgrammingAdapter>();
                m_Adapter.gameObject.AddComponent<com.zalbevia.f09.ai.SingleProgramAI>();
            }
            m_Adapter.Initialize();
            m_Adapter.InitProgrammingAdapter(FindOrCreateDrone());

            // May be null when the scene has no SimulationCamera; UpdateViewMode checks for that.
            m_SimulationCamera = Object.FindObjectOfType<SimulationCamera>();

            // WebForm and SingleForm stay null until OnOpenUIFormSuccess records them from the
            // success event.
            GameEntry.UI.OpenUIForm(UIFormId.WebForm, ProgrammingMode.Single);
            GameEntry.UI.OpenUIForm(UIFormId.SingleForm, this);
        }

        public override void Update(float elapseSeconds, float realElapseSeconds)
        {
            m_Adapter.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        public override void Shutdown()
        {
            // Unsubscribing first keeps late form-open or block-data events from touching the
            // state cleared below.
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Unsubscribe(UpdateBlockJsonDataEventArgs.EventId, OnUpdateBlockJsonData);

            m_Adapter.Shutdown();
            m_Adapter = null;
            m_SimulationCamera = null;
            // The Python form is closed by lookup because this class keeps no reference to it.
            GameEntry.UI.GetUIForm(UIFormId.PythonForm)?.Close(false);
            // Available is checked so that a form already closed elsewhere is not closed again.
            if (SingleForm != null && SingleForm.Available) SingleForm.Close(false);
            if (WebForm != null && WebForm.Available) WebForm.Close(false);
            WebForm = null;
            SingleForm = null;
            VideoForm = null;
        }

        /// <summary>
        /// 模拟飞行的飞机(自发光和激光)，场景中没有时创建
        /// </summary>
        private static Transform FindOrCreateDrone()
        {
            // Finds any EmissionComponent in the scene. Without one, it builds a Drone object with
            // a child Laser object carrying a LineRenderer, then returns the drone transform.
            EmissionComponent emission = Object.FindObjectOfType<EmissionComponent>();
            if (emission == null)
            {
                emission = new GameObject("Drone").AddComponent<EmissionComponent>();
                new GameObject("Laser").AddComponent<LineRenderer>().transform.SetParent(emission.transform);
            }
            return emission.transform;
        }

        /// <summary>
        /// 切换模拟飞行的视角
        /// </summary>
        public void UpdateViewMode(ViewMode viewMode)
        {
            if (m_SimulationCamera != null)
            {
                m_SimulationCamera.UpdateViewMode(viewMode);
            }
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            // Runs for every form opened anywhere while subscribed. The logic's type decides which
            // property is set, and a later form of the same type replaces the earlier reference.
            OpenUIFormSuccessEventArgs ne = (OpenUIFormSuccessEventArgs)e;
            object logic = ne.UIForm.Logic;
            if (logic is WebForm webForm)
            {
                WebForm = webForm;
            }
            else if (logic is SingleForm singleForm)
            {
                SingleForm = singleForm;
            }
            else if (logic is VideoForm videoForm)
            {
                VideoForm = videoForm;
            }
        }

        /// <summary>
        /// 网页回传积木数据时保存其中的Python代码
        /// </summary>
        private void OnUpdateBlockJsonData(object sender, GameEventArgs e)
        {
            UpdateBlockJsonDataEventArgs ne = (UpdateBlockJsonDataEventArgs)e;
            // Only events that carry Python and JSON are handled; all others return at once.
            if (!ne.GetPythonAndJson)
            {
                return;
            }

            // Without a stored UserId, the folder falls back to a NullValue directory.
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");
            string folderPath = $"{Application.persistentDataPath}/{userId}/SingleProgram";
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            PythonContent = ne.BlockPythonData;
            // Example: UserId 42 and LabProgramName demo give
            // <persistentDataPath>/42/SingleProgram/demo.py, with the folder created on first use.
            PythonName = $"{GameEntry.Setting.GetString("LabProgramName")}.py";
            PythonFilePath = $"{folderPath}/{PythonName}";
            // Overwrites any earlier file of the same name and writes UTF-8 without a byte order
            // mark.
            File.WriteAllText(PythonFilePath, PythonContent, new UTF8Encoding(false));

            WebForm?.DisableOrEnableWebForm(true, false);
            // The Python form receives this game, so PythonContent, PythonName and PythonFilePath
            // are filled in before it opens.
            GameEntry.UI.OpenUIForm(UIFormId.PythonForm, this);
        }
    }
}
