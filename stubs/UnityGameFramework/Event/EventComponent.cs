// Stand-in for GameFramework.Event.GameEventArgs and UnityGameFramework's EventComponent: handlers per event id,
// Fire queues the event (thread-safe) and it is dispatched on the next module update; FireNow dispatches at once.
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;

namespace GameFramework.Event
{
    public abstract class GameEventArgs : BaseEventArgs
    {
    }

    internal sealed class EventPool : GameFrameworkModule
    {
        private readonly Dictionary<int, List<EventHandler<GameEventArgs>>> m_Handlers = new Dictionary<int, List<EventHandler<GameEventArgs>>>();
        private readonly Queue<(object Sender, GameEventArgs Args)> m_Events = new Queue<(object, GameEventArgs)>();

        internal override int Priority => 7;

        public bool Check(int id, EventHandler<GameEventArgs> handler)
        {
            if (handler == null) throw new GameFrameworkException("Event handler is invalid.");
            return m_Handlers.TryGetValue(id, out var list) && list.Contains(handler);
        }

        public void Subscribe(int id, EventHandler<GameEventArgs> handler)
        {
            if (handler == null) throw new GameFrameworkException("Event handler is invalid.");
            if (!m_Handlers.TryGetValue(id, out var list)) m_Handlers.Add(id, list = new List<EventHandler<GameEventArgs>>());
            else if (list.Contains(handler)) throw new GameFrameworkException(Utility.Text.Format("Event '{0}' not allow duplicate handler.", id));
            list.Add(handler);
        }

        public void Unsubscribe(int id, EventHandler<GameEventArgs> handler)
        {
            if (handler == null) throw new GameFrameworkException("Event handler is invalid.");
            if (!m_Handlers.TryGetValue(id, out var list) || !list.Remove(handler))
                throw new GameFrameworkException(Utility.Text.Format("Event '{0}' not exists specified handler.", id));
        }

        public void Fire(object sender, GameEventArgs e)
        {
            if (e == null) throw new GameFrameworkException("Event is invalid.");
            lock (m_Events) m_Events.Enqueue((sender, e));
        }

        public void FireNow(object sender, GameEventArgs e)
        {
            if (e == null) throw new GameFrameworkException("Event is invalid.");
            Handle(sender, e);
        }

        private void Handle(object sender, GameEventArgs e)
        {
            if (m_Handlers.TryGetValue(e.Id, out var list) && list.Count > 0)
            {
                foreach (EventHandler<GameEventArgs> handler in list.ToArray())
                {
                    // a handler removed by an earlier one in this dispatch is not called
                    if (list.Contains(handler)) handler(sender, e);
                }
            }
            ReferencePool.Release(e);
        }

        internal override void Update(float elapseSeconds, float realElapseSeconds)
        {
            while (true)
            {
                (object Sender, GameEventArgs Args) item;
                lock (m_Events)
                {
                    if (m_Events.Count == 0) break;
                    item = m_Events.Dequeue();
                }
                // A failing handler is logged and the queue keeps draining, whereas in
                // GameFramework the exception leaves the update.
                try { Handle(item.Sender, item.Args); }
                catch (Exception exception) { UnityEngine.Debug.LogException(exception); }
            }
        }

        internal override void Shutdown()
        {
            lock (m_Events) m_Events.Clear();
            m_Handlers.Clear();
        }
    }
}

namespace UnityGameFramework.Runtime
{
    public sealed class EventComponent : GameFrameworkComponent
    {
        private EventPool m_EventPool;

        private EventPool Pool
        {
            get
            {
                // The pool is registered on first use, even before Awake, and each component
                // registers its own, whereas GameFramework's component gets the one shared event
                // manager in Awake.
                if (m_EventPool == null) GameFrameworkEntry.Register(m_EventPool = new EventPool());
                return m_EventPool;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _ = Pool;
        }

        public bool Check(int id, EventHandler<GameEventArgs> handler) => Pool.Check(id, handler);
        public void Subscribe(int id, EventHandler<GameEventArgs> handler) => Pool.Subscribe(id, handler);
        public void Unsubscribe(int id, EventHandler<GameEventArgs> handler) => Pool.Unsubscribe(id, handler);
        public void Fire(object sender, GameEventArgs e) => Pool.Fire(sender, e);
        public void FireNow(object sender, GameEventArgs e) => Pool.FireNow(sender, e);
    }
}
