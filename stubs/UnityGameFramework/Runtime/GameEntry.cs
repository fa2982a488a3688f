// Stand-in for UnityGameFramework.Runtime.GameEntry, GameFrameworkComponent, BaseComponent and ShutdownType:
// the registry of framework components and the per-frame driver of the framework's modules.
using System;
using System.Collections.Generic;
using GameFramework;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public enum ShutdownType : byte { None = 0, Restart, Quit }

    public static class GameEntry
    {
        private static readonly List<GameFrameworkComponent> s_Components = new List<GameFrameworkComponent>();

        public static T GetComponent<T>() where T : GameFrameworkComponent => (T)GetComponent(typeof(T));

        /// <summary>
        /// Subclasses of the requested type match too, and the first registered component wins; the
        /// real GameEntry returns only a component of exactly that type.
        /// </summary>
        public static GameFrameworkComponent GetComponent(Type type)
        {
            foreach (GameFrameworkComponent component in s_Components)
                if (component != null && type.IsInstanceOfType(component)) return component;
            return null; // destroyed components compare equal to null and are skipped
        }

        public static void Shutdown(ShutdownType shutdownType)
        {
            Log.Info("Shutdown Game Framework ({0})...", shutdownType);
            BaseComponent baseComponent = GetComponent<BaseComponent>();
            if (baseComponent != null) baseComponent.Shutdown();
            s_Components.Clear();
            // Restart only logs a warning here, where the real GameEntry reloads the framework's
            // start scene; Quit here also skips the real one's exit from play mode in the editor.
            if (shutdownType == ShutdownType.Restart) Log.Warning("Restart is not supported here; the game framework is shut down.");
            else if (shutdownType == ShutdownType.Quit) Application.Quit();
        }

        internal static void RegisterComponent(GameFrameworkComponent component)
        {
            if (component == null) { Log.Error("Game Framework component is invalid."); return; }
            Type type = component.GetType();
            s_Components.RemoveAll(c => c == null);
            foreach (GameFrameworkComponent c in s_Components)
            {
                if (c != null && c.GetType() == type) { Log.Error("Game Framework component type '{0}' is already exist.", type.FullName); return; }
            }
            s_Components.Add(component);
        }
    }

    public abstract class GameFrameworkComponent : MonoBehaviour
    {
        protected virtual void Awake() => GameEntry.RegisterComponent(this);
    }

    public sealed class BaseComponent : GameFrameworkComponent
    {
        private float m_GameSpeedBeforePause = 1f;
        private bool m_Shutdown;

        private float GameSpeed { get => Time.timeScale; set => Time.timeScale = value < 0f ? 0f : value; }
        private bool IsGamePaused => GameSpeed <= 0f;

        public void PauseGame()
        {
            if (IsGamePaused) return;
            m_GameSpeedBeforePause = GameSpeed;
            GameSpeed = 0f;
        }

        public void ResumeGame()
        {
            if (!IsGamePaused) return;
            GameSpeed = m_GameSpeedBeforePause;
        }

        private void Update() => GameFrameworkEntry.Update(Time.deltaTime, Time.unscaledDeltaTime);

        private void OnApplicationQuit() => StopAllCoroutines();

        private void OnDestroy()
        {
            if (m_Shutdown) return;
            m_Shutdown = true;
            GameFrameworkEntry.Shutdown();
        }

        internal void Shutdown() => Destroy(gameObject);
    }
}
