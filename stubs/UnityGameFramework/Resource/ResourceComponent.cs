// Stand-in for GameFramework.Resource (LoadAssetCallbacks, its delegates, LoadResourceStatus) and UnityGameFramework's
// ResourceComponent. An asset name "Assets/X/Y.ext" is the file Application.dataPath + "/X/Y.ext": prefabs are built by
// UnityEngine.PrefabLoader, images become Texture2D; callbacks are called on the next module update.
using System;
using System.Collections.Generic;
using System.IO;
using GameFramework;
using GameFramework.Resource;
using UnityEngine;

namespace GameFramework.Resource
{
    public enum LoadResourceStatus : byte { Success = 0, NotExist, NotReady, DependencyError, TypeError, AssetError }

    public delegate void LoadAssetSuccessCallback(string assetName, object asset, float duration, object userData);
    public delegate void LoadAssetFailureCallback(string assetName, LoadResourceStatus status, string errorMessage, object userData);
    public delegate void InitResourcesCompleteCallback();

    /// <summary>
    /// Carries only success and failure callbacks; the library's LoadAssetCallbacks also offers
    /// update and dependency-asset callbacks.
    /// </summary>
    public sealed class LoadAssetCallbacks
    {
        public LoadAssetCallbacks(LoadAssetSuccessCallback loadAssetSuccessCallback) : this(loadAssetSuccessCallback, null) { }

        public LoadAssetCallbacks(LoadAssetSuccessCallback loadAssetSuccessCallback, LoadAssetFailureCallback loadAssetFailureCallback)
        {
            LoadAssetSuccessCallback = loadAssetSuccessCallback ?? throw new GameFrameworkException("Load asset success callback is invalid.");
            LoadAssetFailureCallback = loadAssetFailureCallback;
        }

        public LoadAssetSuccessCallback LoadAssetSuccessCallback { get; }
        public LoadAssetFailureCallback LoadAssetFailureCallback { get; }
    }
}

namespace UnityGameFramework.Runtime
{
    // The asset path rule and the loaded-asset cache shared by the UI, entity, localization, data table and resource stand-ins.
    internal static class AssetLoader
    {
        private static readonly Dictionary<string, object> s_Cache = new Dictionary<string, object>(StringComparer.Ordinal);

        public static string GetFilePath(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            if (Path.IsPathRooted(name)) return name;
            if (name.StartsWith("Assets/", StringComparison.Ordinal)) name = name.Substring("Assets/".Length);
            return Application.dataPath.TrimEnd('/') + "/" + name;
        }

        public static GameObject LoadPrefab(string assetName, Type componentType, out string error)
        {
            error = null;
            GameObject template = null;
            try { template = PrefabLoader.Load(assetName, componentType); }
            catch (Exception exception) { error = exception.Message; return null; }
            if (template == null) error = Utility.Text.Format("Can not load prefab '{0}'.", assetName);
            return template;
        }

        public static object Load(string assetName, out LoadResourceStatus status, out string error)
        {
            status = LoadResourceStatus.Success;
            error = null;
            if (s_Cache.TryGetValue(assetName, out object cached) && !(cached is UnityEngine.Object uo && uo == null)) return cached;
            string ext = Path.GetExtension(assetName).ToLowerInvariant();
            object asset = null;
            try
            {
                if (ext == ".prefab" || ext == string.Empty)
                {
                    asset = PrefabLoader.Load(assetName);
                    if (asset == null) { status = LoadResourceStatus.NotExist; error = Utility.Text.Format("Can not load prefab '{0}'.", assetName); }
                }
                else
                {
                    string file = GetFilePath(assetName);
                    if (!File.Exists(file)) { status = LoadResourceStatus.NotExist; error = Utility.Text.Format("Can not find asset file '{0}'.", file); return null; }
                    if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                    {
                        Texture2D texture = new Texture2D(2, 2);
                        if (!texture.LoadImage(File.ReadAllBytes(file))) { status = LoadResourceStatus.AssetError; error = Utility.Text.Format("Can not decode image '{0}'.", file); return null; }
                        texture.name = Path.GetFileNameWithoutExtension(file);
                        asset = texture;
                    }
                    else
                    {
                        status = LoadResourceStatus.TypeError;
                        error = Utility.Text.Format("Asset type of '{0}' is not supported.", assetName);
                    }
                }
            }
            catch (Exception exception)
            {
                status = LoadResourceStatus.AssetError;
                error = exception.Message;
                asset = null;
            }
            if (asset != null) s_Cache[assetName] = asset;
            return asset;
        }

        public static void Clear() => s_Cache.Clear();
    }

    public sealed class ResourceComponent : GameFrameworkComponent
    {
        private sealed class Module : GameFrameworkModule
        {
            public readonly Queue<Action> Pending = new Queue<Action>();
            internal override void Update(float elapseSeconds, float realElapseSeconds)
            {
                int count = Pending.Count;
                while (count-- > 0) Pending.Dequeue()();
            }
            internal override void Shutdown() => Pending.Clear();
        }

        private Module m_Module;

        protected override void Awake()
        {
            base.Awake();
            GameFrameworkEntry.Register(m_Module = new Module());
        }

        // Assets are plain files under Application.dataPath: there is nothing to prepare, the callback comes on the next update.
        public void InitResources(InitResourcesCompleteCallback initResourcesCompleteCallback)
        {
            if (initResourcesCompleteCallback == null) throw new GameFrameworkException("Init resources complete callback is invalid.");
            m_Module.Pending.Enqueue(() => initResourcesCompleteCallback());
        }

        public void LoadAsset(string assetName, LoadAssetCallbacks loadAssetCallbacks) => LoadAsset(assetName, loadAssetCallbacks, null);

        public void LoadAsset(string assetName, LoadAssetCallbacks loadAssetCallbacks, object userData)
        {
            if (string.IsNullOrEmpty(assetName)) throw new GameFrameworkException("Asset name is invalid.");
            if (loadAssetCallbacks == null) throw new GameFrameworkException("Load asset callbacks is invalid.");
            float start = Time.realtimeSinceStartup;
            m_Module.Pending.Enqueue(() =>
            {
                object asset = AssetLoader.Load(assetName, out LoadResourceStatus status, out string error);
                if (asset != null) { loadAssetCallbacks.LoadAssetSuccessCallback(assetName, asset, Time.realtimeSinceStartup - start, userData); return; }
                if (loadAssetCallbacks.LoadAssetFailureCallback != null) { loadAssetCallbacks.LoadAssetFailureCallback(assetName, status, error, userData); return; }
                throw new GameFrameworkException(Utility.Text.Format("Can not load asset '{0}' with error message '{1}'.", assetName, error));
            });
        }

        /// <summary>
        /// Clears this stub's asset cache and collects at once. The library only records a request,
        /// which runs Resources.UnloadUnusedAssets on a later update, followed by the optional
        /// collection.
        /// </summary>
        public void ForceUnloadUnusedAssets(bool performGCCollect)
        {
            AssetLoader.Clear();
            if (performGCCollect) GC.Collect();
        }
    }
}
