// Stand-in for UnityGameFramework's SceneComponent: scenes are loaded additively and unloaded by asset name through
// UnityEngine.SceneManagement; the operations are followed each update and LoadScene events fired when done.
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityGameFramework.Runtime
{
    public sealed class SceneComponent : GameFrameworkComponent
    {
        private sealed class Operation
        {
            public string SceneAssetName;
            public AsyncOperation Async;
            public object UserData;
            public float StartTime;
        }

        private sealed class Module : GameFrameworkModule
        {
            public SceneComponent Owner;
            internal override void Update(float elapseSeconds, float realElapseSeconds) => Owner.ModuleUpdate();
            internal override void Shutdown() { }
        }

        private readonly List<string> m_Loaded = new List<string>();
        private readonly List<Operation> m_Loading = new List<Operation>();
        private readonly List<Operation> m_Unloading = new List<Operation>();

        protected override void Awake()
        {
            base.Awake();
            GameFrameworkEntry.Register(new Module { Owner = this });
        }

        public bool SceneIsLoaded(string sceneAssetName) => m_Loaded.Contains(sceneAssetName);
        public bool SceneIsLoading(string sceneAssetName) => m_Loading.Exists(o => o.SceneAssetName == sceneAssetName);
        public bool SceneIsUnloading(string sceneAssetName) => m_Unloading.Exists(o => o.SceneAssetName == sceneAssetName);
        public string[] GetLoadedSceneAssetNames() => m_Loaded.ToArray();
        public string[] GetLoadingSceneAssetNames() => m_Loading.ConvertAll(o => o.SceneAssetName).ToArray();

        public void LoadScene(string sceneAssetName, object userData)
        {
            if (string.IsNullOrEmpty(sceneAssetName)) throw new GameFrameworkException("Scene asset name is invalid.");
            if (SceneIsUnloading(sceneAssetName)) throw new GameFrameworkException(Utility.Text.Format("Scene asset '{0}' is being unloaded.", sceneAssetName));
            if (SceneIsLoading(sceneAssetName)) throw new GameFrameworkException(Utility.Text.Format("Scene asset '{0}' is being loaded.", sceneAssetName));
            if (SceneIsLoaded(sceneAssetName)) throw new GameFrameworkException(Utility.Text.Format("Scene asset '{0}' is already loaded.", sceneAssetName));
            // The asset name goes straight to Unity's SceneManager, so the scene must be in the
            // build settings; the real component loads the scene as an asset through the resource
            // manager.
            AsyncOperation async = SceneManager.LoadSceneAsync(sceneAssetName, LoadSceneMode.Additive);
            m_Loading.Add(new Operation { SceneAssetName = sceneAssetName, Async = async, UserData = userData, StartTime = Time.realtimeSinceStartup });
        }

        public void UnloadScene(string sceneAssetName)
        {
            if (string.IsNullOrEmpty(sceneAssetName)) throw new GameFrameworkException("Scene asset name is invalid.");
            if (SceneIsUnloading(sceneAssetName)) throw new GameFrameworkException(Utility.Text.Format("Scene asset '{0}' is being unloaded.", sceneAssetName));
            if (SceneIsLoading(sceneAssetName)) throw new GameFrameworkException(Utility.Text.Format("Scene asset '{0}' is being loaded.", sceneAssetName));
            if (!SceneIsLoaded(sceneAssetName)) throw new GameFrameworkException(Utility.Text.Format("Scene asset '{0}' is not loaded yet.", sceneAssetName));
            // No events are fired for unloading in this stub, while the real component reports
            // unload success and unload failure events.
            AsyncOperation async = SceneManager.UnloadSceneAsync(sceneAssetName);
            m_Unloading.Add(new Operation { SceneAssetName = sceneAssetName, Async = async, StartTime = Time.realtimeSinceStartup });
        }

        private void Fire(GameEventArgs e)
        {
            EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
            if (eventComponent != null) eventComponent.Fire(this, e);
        }

        private void ModuleUpdate()
        {
            // No load-update events are fired while an operation is still running, unlike the real
            // component when those events are enabled.
            foreach (Operation op in m_Loading.ToArray())
            {
                if (op.Async == null)
                {
                    m_Loading.Remove(op);
                    Log.Warning("Load scene failure, scene asset name '{0}'.", op.SceneAssetName);
                    Fire(LoadSceneFailureEventArgs.Create(op.SceneAssetName, "Can not load scene.", op.UserData));
                }
                else if (op.Async.isDone)
                {
                    m_Loading.Remove(op);
                    m_Loaded.Add(op.SceneAssetName);
                    Fire(LoadSceneSuccessEventArgs.Create(op.SceneAssetName, Time.realtimeSinceStartup - op.StartTime, op.UserData));
                }
            }
            foreach (Operation op in m_Unloading.ToArray())
            {
                if (op.Async != null && !op.Async.isDone) continue;
                m_Unloading.Remove(op);
                m_Loaded.Remove(op.SceneAssetName);
                if (op.Async == null) Log.Warning("Unload scene failure, scene asset name '{0}'.", op.SceneAssetName);
            }
        }
    }

    public sealed class LoadSceneSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadSceneSuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public string SceneAssetName { get; private set; }
        public float Duration { get; private set; }
        public object UserData { get; private set; }

        public static LoadSceneSuccessEventArgs Create(string sceneAssetName, float duration, object userData)
        {
            LoadSceneSuccessEventArgs e = ReferencePool.Acquire<LoadSceneSuccessEventArgs>();
            e.SceneAssetName = sceneAssetName; e.Duration = duration; e.UserData = userData;
            return e;
        }

        public override void Clear() { SceneAssetName = null; Duration = 0f; UserData = null; }
    }

    public sealed class LoadSceneFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadSceneFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public string SceneAssetName { get; private set; }
        public string ErrorMessage { get; private set; }
        public object UserData { get; private set; }

        public static LoadSceneFailureEventArgs Create(string sceneAssetName, string errorMessage, object userData)
        {
            LoadSceneFailureEventArgs e = ReferencePool.Acquire<LoadSceneFailureEventArgs>();
            e.SceneAssetName = sceneAssetName; e.ErrorMessage = errorMessage; e.UserData = userData;
            return e;
        }

        public override void Clear() { SceneAssetName = null; ErrorMessage = null; UserData = null; }
    }
}
