/*
 * Drives one programming level. On entry it opens the level form and the level web page, creates a
 * programming adapter and starts loading the current level. The level prefab and then the drone
 * prefab load one after the other, and each callback is checked against a load serial so that
 * results for an unloaded level are dropped. Once the drone exists, the block manager and the
 * adapter are bound to it. A landing command or a game-over event ends the run through Settle.
 */
using DG.Tweening;
using GameFramework.Event;
using GameFramework.Fsm;
using GameFramework.Procedure;
using GameFramework.Resource;
using LevelProgramming;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 关卡流程：打开关卡界面和关卡编程网页，加载当前关卡和虚拟无人机，由关卡编程适配器执行网页发来的积木；
    /// 降落后结算星星（到达终点 1 颗，另按最少积木和收集物品各 1 颗），返回时回到选关流程。
    /// </summary>
    public class ProcedureLevel : ProcedureBase
    {
        private bool m_GotoSelection = false;
        private LevelForm m_LevelForm = null;
        private LevelGameProgrammingAdapter m_Adapter = null;
        private GameObject m_Level = null;
        private BlockManager m_BlockManager = null;
        private Transform m_Drone = null;
        /// <summary>
        /// Load generation: it is passed as userData to every asset load and bumped by UnloadLevel,
        /// so a callback whose serial no longer matches belongs to a discarded level and is
        /// ignored.
        /// </summary>
        private int m_LoadSerial = 0;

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
            // Only raises a flag; the switch to the selection procedure happens in the next
            // OnUpdate, which has the FSM owner that ChangeState needs.
            m_GotoSelection = true;
        }

        /// <summary>
        /// 结算星星数：到达终点得 1 颗，再加关卡界面的最少积木星和收集星；未到达终点为 0。
        /// </summary>
        public static int GetStarsNumber(bool reachEnd, int settlementStarsNumber)
        {
            // Example: reaching the end with 2 extra stars from the level form gives 1 + 2 = 3;
            // without reaching the end the extra stars are dropped and the result is 0.
            return reachEnd ? 1 + settlementStarsNumber : 0;
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            // Subscribed before the forms are opened so the open-success events that fill WebForm
            // and m_LevelForm are not missed.
            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Subscribe(InteractiveCompleteEventArgs.EventId, OnInteractiveComplete);
            GameEntry.Event.Subscribe(ResetLevelGameEventArgs.EventId, OnResetLevelGame);
            m_GotoSelection = false;

            GameEntry.UI.OpenUIForm(UIFormId.LevelForm, this);
            GameEntry.UI.OpenUIForm(UIFormId.WebForm, ProgrammingMode.Level);
            // Created before LoadLevel because OnUpdate calls the adapter every frame, even before
            // any level or drone has loaded.
            m_Adapter = new GameObject("LevelGameProgrammingAdapter").AddComponent<LevelGameProgrammingAdapter>();
            m_Adapter.Initialize();
            LoadLevel();
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            // Handlers are removed first so no event reaches the procedure while its objects are
            // being torn down.
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Unsubscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Unsubscribe(InteractiveCompleteEventArgs.EventId, OnInteractiveComplete);
            GameEntry.Event.Unsubscribe(ResetLevelGameEventArgs.EventId, OnResetLevelGame);
            if (WebForm != null && WebForm.Available)
            {
                WebForm.Close(!isShutdown);
            }
            WebForm = null;

            // m_Drone is only set once OnLoadDroneSuccess has bound the adapter, so Shutdown runs
            // only after InitProgrammingAdapter; the adapter's GameObject is destroyed either way.
            if (m_Drone != null)
            {
                m_Adapter.Shutdown();
            }
            Object.Destroy(m_Adapter.gameObject);
            m_Adapter = null;
            UnloadLevel();
            if (m_LevelForm != null && m_LevelForm.Available)
            {
                m_LevelForm.Close(!isShutdown);
            }
            m_LevelForm = null;

            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            m_Adapter.OnUpdate(elapseSeconds, realElapseSeconds);
            if (m_BlockManager != null)
            {
                m_BlockManager.OnUpdate(elapseSeconds, realElapseSeconds);
            }

            if (m_GotoSelection)
            {
                ChangeState<ProcedureSelection>(procedureOwner);
            }
        }

        private void LoadLevel()
        {
            // The ids are read from settings on every call, so a reload after a reset loads
            // whatever ids are stored at that moment.
            int chapterId = GameEntry.Setting.GetInt(Constant.Setting.CurrentChapterId);
            int levelId = GameEntry.Setting.GetInt(Constant.Setting.CurrentLevelId);
            GameEntry.ChapterInfo.GetLevelStar(chapterId, levelId, out LevelInfo levelInfo);
            GameEntry.Resource.LoadAsset(AssetUtility.GetLevelAsset(levelInfo.LevelAssetName), new LoadAssetCallbacks(OnLoadLevelSuccess, OnLoadAssetFailure), m_LoadSerial);
        }

        private void UnloadLevel()
        {
            if (m_BlockManager != null)
            {
                m_BlockManager.Shutdown();
            }
            if (m_Level != null)
            {
                Object.Destroy(m_Level);
            }
            if (m_Drone != null)
            {
                m_Drone.DOKill();
                Object.Destroy(m_Drone.gameObject);
            }
            m_BlockManager = null;
            m_Level = null;
            m_Drone = null;
            // Incrementing the serial invalidates any level or drone load that is still in flight.
            m_LoadSerial++;
        }

        private void OnLoadLevelSuccess(string assetName, object asset, float duration, object userData)
        {
            // userData must be the int serial of the current load; anything else is discarded.
            if (!(userData is int serial) || serial != m_LoadSerial)
            {
                return;
            }

            m_Level = Object.Instantiate((GameObject)asset);
            m_BlockManager = m_Level.GetComponent<BlockManager>();
            // The drone is loaded only after the level, so m_BlockManager exists when
            // OnLoadDroneSuccess initializes it with the drone.
            GameEntry.Resource.LoadAsset(AssetUtility.GetLevelAsset("LevelDrone"), new LoadAssetCallbacks(OnLoadDroneSuccess, OnLoadAssetFailure), m_LoadSerial);
        }

        private void OnLoadDroneSuccess(string assetName, object asset, float duration, object userData)
        {
            if (!(userData is int serial) || serial != m_LoadSerial)
            {
                return;
            }
            m_Drone = Object.Instantiate((GameObject)asset).transform;
            m_BlockManager.Initialize(m_Drone);
            m_Adapter.InitProgrammingAdapter(m_Drone);
            Log.Info("Level '{0}' loaded: {1} blocks, drone at {2}.", m_Level.name, m_BlockManager.BlockCount, m_Drone.position);
        }

        private void OnLoadAssetFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            // Failure is only logged. m_Drone then stays null, so landing commands are ignored and
            // the adapter is never bound to a drone.
            Log.Error("Can not load level asset '{0}': {1}.", assetName, errorMessage);
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            OpenUIFormSuccessEventArgs ne = (OpenUIFormSuccessEventArgs)e;
            // Every opened form passes through here. Only forms whose logic is a WebForm or
            // LevelForm are kept, and both fields stay null until their form has opened.
            WebForm webForm = ne.UIForm.Logic as WebForm;
            if (webForm != null)
            {
                WebForm = webForm;
            }

            if (ne.UIForm.Logic is LevelForm levelForm)
            {
                m_LevelForm = levelForm;
            }
        }

        /// <summary>
        /// 降落积木：无人机落到下方的方块上，落在终点方块上即到达终点，然后结算。
        /// </summary>
        private void OnEmbedCommand(object sender, GameEventArgs e)
        {
            EmbedCommandEventArgs ne = (EmbedCommandEventArgs)e;
            if (ne.MoveCommands != MoveCommandsFunctionName.Apron || m_Drone == null)
            {
                return;
            }

            // The ray starts 0.05 units above the drone and points down, so a surface at the
            // drone's own height is still below the origin.
            bool isHit = LevelGameUtility.GetRaycastHit(m_Drone.position + Vector3.up * .05f, Vector3.down, out RaycastHit hit);
            // With no hit the target height is the current one, so the tween still runs for
            // Duration and then settles without reaching the end.
            float groundY = isHit ? hit.point.y : m_Drone.position.y;
            bool reachEnd = isHit && hit.transform.GetComponent<CenterBlock>() != null;
            m_Drone.DOMoveY(groundY, ne.LevelFunctionData.Duration).SetEase(Ease.Linear).OnComplete(() => Settle(reachEnd));
        }

        private void OnInteractiveComplete(object sender, GameEventArgs e)
        {
            // A game-over run settles as not reaching the end, which gives 0 stars.
            if (((InteractiveCompleteEventArgs)e).GameOver)
            {
                Settle(false);
            }
        }

        private void OnResetLevelGame(object sender, GameEventArgs e)
        {
            // LoadNextLevel unloads the level and reloads from the stored ids; otherwise the
            // loaded blocks are only reset, and only if a level exists.
            if (((ResetLevelGameEventArgs)e).LoadNextLevel)
            {
                UnloadLevel();
                LoadLevel();
            }
            else if (m_BlockManager != null)
            {
                m_BlockManager.ResetBlocksProperties();
            }
        }

        private void Settle(bool reachEnd)
        {
            // Without a level form the extra stars count as 0, so reaching the end still yields 1.
            int starsNumber = GetStarsNumber(reachEnd, m_LevelForm != null ? m_LevelForm.GetSettlementStarsNumber() : 0);
            Log.Info("Level run ended: {0}, {1} stars.", reachEnd ? "landed on the end block" : "the end block not reached", starsNumber);
            // The count is stored under the Settlement setting, the page is told the run ended,
            // and the settlement form opens with the level form as user data.
            GameEntry.Setting.SetInt("Settlement", starsNumber);
            LevelGameUtility.SendMessageToHtml(new LevelHtmlInfos { FuncType = (int)MessageFuncType.RunEnd, });
            GameEntry.UI.OpenUIForm(UIFormId.SettlementForm, m_LevelForm);
        }
    }
}
