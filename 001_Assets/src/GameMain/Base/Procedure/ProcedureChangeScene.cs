/*
 * Switches scenes in two stages. On entry it unloads every loaded scene, reads the target scene id
 * from the FSM data, and resolves the scene asset and the next procedure type from the scene
 * table. Each update retries loading until the target is no longer unloading, and once a load
 * tagged with this procedure succeeds it changes to the resolved procedure. Lookup failures and
 * load failures are only logged, leaving the procedure where it is.
 */
using System;
using GameFramework.DataTable;
using GameFramework.Event;
using GameFramework.Fsm;
using GameFramework.Procedure;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 切换场景流程：卸载当前场景，加载场景表中的目标场景，然后进入该场景所属的流程。
    /// </summary>
    public class ProcedureChangeScene : ProcedureBase
    {
        private bool m_IsChangeSceneComplete = false;
        private Type m_NextProcedureType = null;
        private string m_SceneAssetName = null;

        public override bool UseNativeDialog
        {
            get
            {
                return false;
            }
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            // Reset on each entry so that state from a previous scene change cannot trigger an
            // early switch.
            m_IsChangeSceneComplete = false;
            m_NextProcedureType = null;
            m_SceneAssetName = null;

            // Subscribed here and removed in OnLeave; without the unsubscribe, each re-entry would
            // add another handler.
            GameEntry.Event.Subscribe(LoadSceneSuccessEventArgs.EventId, OnLoadSceneSuccess);
            GameEntry.Event.Subscribe(LoadSceneFailureEventArgs.EventId, OnLoadSceneFailure);

            // 卸载所有场景
            string[] loadedSceneAssetNames = GameEntry.Scene.GetLoadedSceneAssetNames();
            for (int i = 0; i < loadedSceneAssetNames.Length; i++)
            {
                GameEntry.Scene.UnloadScene(loadedSceneAssetNames[i]);
            }

            // The caller must have stored NextSceneId as a VarInt32 before changing to this
            // procedure.
            int sceneId = procedureOwner.GetData<VarInt32>("NextSceneId");
            IDataTable<DRScene> dtScene = GameEntry.DataTable.GetDataTable<DRScene>();
            DRScene drScene = dtScene.GetDataRow(sceneId);
            if (drScene == null)
            {
                Log.Warning("Can not load scene '{0}' from data table.", sceneId.ToString());
                return;
            }

            // The procedure name from the table is prefixed with the namespace, so ProcedureMenu
            // resolves to GameMain.ProcedureMenu in this assembly.
            m_NextProcedureType = GetType().Assembly.GetType(string.Format("GameMain.{0}", drScene.ProcedureName));
            if (m_NextProcedureType == null)
            {
                Log.Warning("Can not find procedure '{0}' of scene '{1}'.", drScene.ProcedureName, sceneId.ToString());
                return;
            }

            // 目标场景正在卸载时（例如重新进入同一场景），等卸载完成后再加载
            m_SceneAssetName = AssetUtility.GetSceneAsset(drScene.AssetName);
            LoadSceneWhenUnloaded();
        }

        private void LoadSceneWhenUnloaded()
        {
            // A null name means nothing is pending, either because the load was already requested
            // or because the lookup failed. Clearing the name after LoadScene makes the request
            // happen only once.
            if (m_SceneAssetName == null || GameEntry.Scene.SceneIsUnloading(m_SceneAssetName))
            {
                return;
            }

            GameEntry.Scene.LoadScene(m_SceneAssetName, this);
            m_SceneAssetName = null;
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            GameEntry.Event.Unsubscribe(LoadSceneSuccessEventArgs.EventId, OnLoadSceneSuccess);
            GameEntry.Event.Unsubscribe(LoadSceneFailureEventArgs.EventId, OnLoadSceneFailure);

            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            LoadSceneWhenUnloaded();
            // On a lookup failure the flag never becomes true, so the procedure stays here instead
            // of changing to a null type.
            if (!m_IsChangeSceneComplete)
            {
                return;
            }

            ChangeState(procedureOwner, m_NextProcedureType);
        }

        private void OnLoadSceneSuccess(object sender, GameEventArgs e)
        {
            LoadSceneSuccessEventArgs ne = (LoadSceneSuccessEventArgs)e;
            // Loads started elsewhere with other user data, such as the AR scene load, are
            // ignored.
            if (ne.UserData != this)
            {
                return;
            }

            Log.Info("Load scene '{0}' OK.", ne.SceneAssetName);
            m_IsChangeSceneComplete = true;
        }

        private void OnLoadSceneFailure(object sender, GameEventArgs e)
        {
            LoadSceneFailureEventArgs ne = (LoadSceneFailureEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }

            // The completion flag is not set on failure, so no state change follows.
            Log.Error("Load scene '{0}' failure, error message '{1}'.", ne.SceneAssetName, ne.ErrorMessage);
        }
    }
}
