// Builds what the app's other scenes hold when the framework loads them, and removes it when the scene is
// unloaded: the flight scene holds the virtual drone with its camera (VirtualDrone/VDroneCamera) that the
// server room's battle screen points at its AR texture; the AR scene (Assets/GameMain/Scenes/ARScene.unity) the
// ARGameManager object with its VideoPlayer (first, so the decoded texture is made before the manager reads it),
// ARModule and VideoDecodeSample, the "ARCamera" and the marker's AR object, from the view file
// Assets/GameMain/Scenes/ARScene/ARGameManager.json.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class Scenes
    {
        private static readonly Dictionary<int, List<GameObject>> s_Built = new Dictionary<int, List<GameObject>>();
        private static bool s_Listening;

        public static void Listen()
        {
            if (s_Listening)
            {
                return;
            }

            s_Listening = true;
            SceneManager.sceneLoaded += (scene, mode) => s_Built[scene.handle] = Build(scene.name);
            SceneManager.sceneUnloaded += scene =>
            {
                if (s_Built.Remove(scene.handle, out List<GameObject> roots))
                {
                    roots.ForEach(Object.Destroy);
                }
            };
        }

        private static List<GameObject> Build(string sceneName)
        {
            var roots = new List<GameObject>();
            if (sceneName == "FlightScene")
            {
                var drone = new GameObject("VirtualDrone");
                new GameObject("VDroneCamera", typeof(Camera)).transform.SetParent(drone.transform);
                roots.Add(drone);
            }
            else if (sceneName == "ARScene")
            {
                GameObject manager = Object.Instantiate(PrefabLoader.Load("Assets/GameMain/Scenes/ARScene/ARGameManager", typeof(com.zalbevia.f09.videocode.VideoPlayer)));
                manager.name = "ARGameManager";
                roots.Add(manager);
            }

            return roots;
        }
    }
}
