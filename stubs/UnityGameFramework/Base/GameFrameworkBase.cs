// Stand-in for GameFramework's core types: GameFrameworkException, GameFrameworkAction, IReference, ReferencePool,
// GameFrameworkEventArgs/BaseEventArgs and GameFrameworkEntry (the module list updated every frame).
using System;
using System.Collections.Generic;

namespace GameFramework
{
    public class GameFrameworkException : Exception
    {
        public GameFrameworkException() { }
        public GameFrameworkException(string message) : base(message) { }
        public GameFrameworkException(string message, Exception innerException) : base(message, innerException) { }
    }

    public delegate void GameFrameworkAction<in T>(T obj);

    public interface IReference
    {
        void Clear();
    }

    public static class ReferencePool
    {
        private static readonly Dictionary<Type, Stack<IReference>> s_Pools = new Dictionary<Type, Stack<IReference>>();

        public static T Acquire<T>() where T : class, IReference, new()
        {
            lock (s_Pools)
            {
                if (s_Pools.TryGetValue(typeof(T), out Stack<IReference> pool) && pool.Count > 0) return (T)pool.Pop();
            }
            return new T();
        }

        public static void Release(IReference reference)
        {
            if (reference == null) throw new GameFrameworkException("Reference is invalid.");
            reference.Clear();
            lock (s_Pools)
            {
                if (!s_Pools.TryGetValue(reference.GetType(), out Stack<IReference> pool))
                    s_Pools.Add(reference.GetType(), pool = new Stack<IReference>());
                // A reference released twice is kept only once here, while the GameFramework pool
                // enqueues it again or throws when strict checks are on.
                if (!pool.Contains(reference)) pool.Push(reference);
            }
        }
    }

    public abstract class GameFrameworkEventArgs : EventArgs, IReference
    {
        public abstract void Clear();
    }

    public abstract class BaseEventArgs : GameFrameworkEventArgs
    {
        public abstract int Id { get; }
    }

    // A framework module: updated every frame by GameFrameworkEntry.Update, shut down with it.
    internal abstract class GameFrameworkModule
    {
        internal virtual int Priority => 0;
        internal abstract void Update(float elapseSeconds, float realElapseSeconds);
        internal abstract void Shutdown();
    }

    public static class GameFrameworkEntry
    {
        private static readonly List<GameFrameworkModule> s_Modules = new List<GameFrameworkModule>();

        internal static void Register(GameFrameworkModule module)
        {
            int i = 0;
            while (i < s_Modules.Count && s_Modules[i].Priority >= module.Priority) i++;
            s_Modules.Insert(i, module);
        }

        public static void Update(float elapseSeconds, float realElapseSeconds)
        {
            foreach (GameFrameworkModule module in s_Modules.ToArray()) module.Update(elapseSeconds, realElapseSeconds);
        }

        public static void Shutdown()
        {
            for (int i = s_Modules.Count - 1; i >= 0; i--)
            {
                // Each module's Shutdown exception is logged and the remaining modules still shut
                // down, whereas GameFramework's entry does not catch them.
                try { s_Modules[i].Shutdown(); }
                catch (Exception exception) { UnityEngine.Debug.LogException(exception); }
            }
            s_Modules.Clear();
        }
    }
}
