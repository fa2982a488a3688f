// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode).
// There are no scene files: loading a scene by name or path makes an empty scene of that name. A Single load
// unloads the loaded scenes (destroying the root objects not marked DontDestroyOnLoad), makes the new scene
// active and raises sceneLoaded. Loads happen on the next frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }
        public string name { get { var d = SceneManager.Find(m_Handle); return d != null ? d.Name : null; } }
        public string path { get { var d = SceneManager.Find(m_Handle); return d != null ? d.Path : null; } }
        public bool isLoaded { get { var d = SceneManager.Find(m_Handle); return d != null && d.Loaded; } }
        public bool IsValid() { return SceneManager.Find(m_Handle) != null; }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public int Handle; public string Name, Path; public bool Loaded; }

        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static int s_NextHandle = 1;
        static SceneData s_Active = Add("Launch", null);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount { get { return s_Scenes.Count; } }

        internal static SceneData Find(int handle) { return s_Scenes.FirstOrDefault(s => s.Handle == handle); }

        static SceneData Add(string sceneNameOrPath, string path)
        {
            var data = new SceneData { Handle = s_NextHandle++, Name = System.IO.Path.GetFileNameWithoutExtension(sceneNameOrPath), Path = path ?? string.Empty, Loaded = true };
            s_Scenes.Add(data);
            return data;
        }

        static SceneData FindByNameOrPath(string sceneNameOrPath)
        {
            return s_Scenes.FirstOrDefault(s => s.Name == sceneNameOrPath || (s.Path.Length > 0 && s.Path == sceneNameOrPath));
        }

        public static Scene GetActiveScene() { return new Scene(s_Active.Handle); }

        public static bool SetActiveScene(Scene scene)
        {
            var data = Find(scene.handle);
            if (data == null || !data.Loaded) return false;
            s_Active = data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            var data = FindByNameOrPath(name);
            return new Scene(data != null ? data.Handle : 0);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            EngineLoop.Post(() => Load(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new SceneOperation();
            EngineLoop.Post(() => op.Run(() => Load(sceneName, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var data = FindByNameOrPath(sceneName);
            if (data == null || s_Scenes.Count <= 1) return null;
            var op = new SceneOperation();
            EngineLoop.Post(() => op.Run(() => Unload(data)));
            return op;
        }

        static void Load(string sceneNameOrPath, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_Scenes.ToArray()) Unload(old);
            // A scene loaded by a plain name gets an empty path in this stub, unlike Unity, where
            // a scene loaded from the build has its asset path.
            var data = Add(sceneNameOrPath, sceneNameOrPath.Contains("/") ? sceneNameOrPath : null);
            if (mode == LoadSceneMode.Single) s_Active = data;
            sceneLoaded?.Invoke(new Scene(data.Handle), mode);
        }

        /// <summary>
        /// Unloading a scene that is not the active one destroys no objects in this stub, unlike
        /// Unity, which destroys the unloaded scene's own objects.
        /// </summary>
        static void Unload(SceneData data)
        {
            if (!s_Scenes.Remove(data)) return;
            data.Loaded = false;
            // Objects made at run time belong to the active scene; only it owns root objects here.
            if (data == s_Active)
            {
                foreach (var root in EngineLoop.Roots.ToArray())
                    if (root != null && !EngineLoop.IsDontDestroyOnLoad(root)) Object.DestroyImmediate(root);
                if (s_Scenes.Count > 0) s_Active = s_Scenes[0];
            }
            sceneUnloaded?.Invoke(new Scene(data.Handle));
        }

        sealed class SceneOperation : AsyncOperation
        {
            internal void Run(Action work) { work(); SetDone(); }
        }
    }
}
