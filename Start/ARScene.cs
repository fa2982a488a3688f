// Builds what the app's AR scene holds when the framework loads it (Assets/GameMain/Scenes/ARScene.unity), as the
// launcher builds the launch scene: the ARGameManager object with its ARModule, VideoPlayer and VideoDecodeSample,
// the "ARCamera" and the marker's AR object, from the view file Assets/GameMain/Scenes/ARScene/ARGameManager.json.
// Unloading the scene destroys them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class ARScene
    {
        private const string SceneName = "ARScene";
        private const string ManagerAsset = "Assets/GameMain/Scenes/ARScene/ARGameManager";
        private static readonly Dictionary<int, GameObject> s_Built = new Dictionary<int, GameObject>();

        public static void Watch()
        {
            SceneManager.sceneLoaded += OnLoaded;
            SceneManager.sceneUnloaded += OnUnloaded;
        }

        private static void OnLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != SceneName)
            {
                return;
            }
            GameObject manager = Object.Instantiate(PrefabLoader.Load(ManagerAsset, typeof(com.zalbevia.f09.videocode.VideoPlayer)));
            manager.name = "ARGameManager";
            s_Built[scene.handle] = manager;
        }

        private static void OnUnloaded(Scene scene)
        {
            if (s_Built.Remove(scene.handle, out GameObject manager) && manager != null)
            {
                Object.Destroy(manager);
            }
        }
    }
}
