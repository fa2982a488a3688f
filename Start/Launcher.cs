// Builds what the app's launch scene holds: the GameFramework object with the framework's built-in components
// and the app's custom ones, the procedure list with ProcedureLaunch as entrance, the UI groups and the web
// request agent helper, the event system and the main camera, then the app's GameEntry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace Start
{
    public static class Launcher
    {
        /// <summary>
        /// Program's loop ticks at this rate whenever Application.targetFrameRate is 0 or less.
        /// </summary>
        public const int FrameRate = 60;

        /// <summary>The app's custom components, in the order the launch scene holds them.</summary>
        private static readonly string[] CustomComponentTypeNames =
        {
            "GameMain.MavlinkMessageMgr", "GameMain.DroneManager", "GameMain.LinkedManager", "GameMain.ShowMessageMgr", "GameMain.HttpComponent", "GameMain.ExternalDataComponent",
            "GameMain.RoomManager", "GameMain.StationModule", "GameMain.ChapterInfoComponent", "GameMain.WebViewHelper", "GameMain.CameraManager",
        };

        /// <summary>
        /// Each call creates a new framework root, event system and camera, so Program calls it
        /// once, before the first tick. It returns the root that survives scene loads.
        /// </summary>
        public static GameObject Build()
        {
            // The data path is set ahead of every AddComponent below. FindRoot throws if no
            // 001_Assets folder lies above the program's folder, so nothing is built then.
            Application.SetDataPath(Path.Combine(FindRoot(), "001_Assets", "src", "Assets"));

            var framework = new GameObject("GameFramework");
            // Kept across scene loads, so the framework and its children outlive every scene the
            // SceneComponent loads.
            UnityEngine.Object.DontDestroyOnLoad(framework);
            var builtin = new GameObject("Builtin");
            builtin.transform.SetParent(framework.transform);
            // In Unity, AddComponent runs Awake at once, so the order of these calls is the order
            // in which the built-in components wake, with BaseComponent first.
            builtin.AddComponent<BaseComponent>();
            builtin.AddComponent<EventComponent>();
            builtin.AddComponent<SettingComponent>();
            builtin.AddComponent<ResourceComponent>();
            builtin.AddComponent<DataTableComponent>();
            builtin.AddComponent<LocalizationComponent>();
            builtin.AddComponent<DebuggerComponent>();
            builtin.AddComponent<DownloadComponent>();
            builtin.AddComponent<SceneComponent>();
            EntityComponent entity = builtin.AddComponent<EntityComponent>();
            foreach (string group in new[] { "Drone", "Effect", "Bullet", "Balloon", "ARAvoiding" })
            {
                entity.AddEntityGroup(group);
            }

            SoundComponent sound = builtin.AddComponent<SoundComponent>();
            foreach (string group in new[] { "Music", "Sound", "UISound" })
            {
                sound.AddSoundGroup(group);
            }

            UIComponent ui = builtin.AddComponent<UIComponent>();
            ui.AddUIGroup("Default", 0);

            WebRequestComponent webRequest = builtin.AddComponent<WebRequestComponent>();
            // The helper is named by its full type name as a string, so renaming that class is not
            // caught at compile time.
            webRequest.WebRequestAgentHelperTypeName = "GameMain.CustomWebRequestAgentHelper";

            ProcedureComponent procedure = builtin.AddComponent<ProcedureComponent>();
            // Every concrete class in ProcedureBase's assembly that derives from it is listed by
            // full name. The entrance set below must be one of them, and it is as long as
            // ProcedureLaunch stays concrete and derived from ProcedureBase.
            procedure.AvailableProcedureTypeNames = typeof(GameMain.ProcedureBase).Assembly.GetTypes()
                .Where(type => !type.IsAbstract && typeof(GameMain.ProcedureBase).IsAssignableFrom(type))
                .Select(type => type.FullName).ToArray();
            procedure.EntranceProcedureTypeName = typeof(GameMain.ProcedureLaunch).FullName;

            var customs = new GameObject("Customs");
            customs.transform.SetParent(framework.transform);
            foreach (string typeName in CustomComponentTypeNames)
            {
                // Assembly.GetType gives null for a name not found in GameEntry's assembly. Such
                // names are skipped without a message, so a misspelt entry just leaves that
                // component out.
                Type type = typeof(GameMain.GameEntry).Assembly.GetType(typeName);
                if (type != null)
                {
                    // The short type name picks the asset: GameMain.DroneManager goes to
                    // "Assets/Launcher/DroneManager". Components are added in the array's order.
                    PrefabLoader.ApplyFields(customs.AddComponent(type), "Assets/Launcher/" + type.Name);
                }
            }

            // These two are top-level objects, not children of the framework, so they are not kept
            // across scene loads. The "MainCamera" tag lets Camera.main find the camera.
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            // Scenes are listened to before GameEntry exists, so scenes loaded from its procedures
            // are already seen. Listen ignores repeated calls.
            Scenes.Listen();
            // GameEntry is added last, so when its Awake runs, all built-in and custom components
            // already exist on the hierarchy.
            framework.AddComponent<GameMain.GameEntry>();
            return framework;
        }

        /// <summary>The forms that are open now, in their groups.</summary>
        public static IEnumerable<GameObject> OpenForms()
        {
            UIComponent ui = GameMain.GameEntry.UI;
            // Before GameEntry.UI is set, or if it is null, this gives an empty sequence instead
            // of throwing.
            return ui == null ? Enumerable.Empty<GameObject>() : ui.GetAllLoadedUIForms().Select(form => form.gameObject);
        }

        private static string FindRoot()
        {
            // Walks up from the base directory to the file-system root. For example, a base of
            // /a/b/bin/ with /a/001_Assets present returns /a.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "001_Assets")))
                {
                    return dir.FullName;
                }
            }
            throw new DirectoryNotFoundException("001_Assets not found above " + AppContext.BaseDirectory);
        }
    }
}
