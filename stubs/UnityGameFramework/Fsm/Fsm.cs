// Stand-in for GameFramework.Fsm: IFsm<T>, FsmState<T> and the finite state machine that runs states with named data.
using System;
using System.Collections.Generic;
using GameFramework;

namespace GameFramework.Fsm
{
    /// <summary>
    /// Declares only the owner, current-state and data members; the library's IFsm&lt;T&gt; also
    /// has members such as Name, IsRunning, Start, HasState and GetState.
    /// </summary>
    public interface IFsm<T> where T : class
    {
        T Owner { get; }
        FsmState<T> CurrentState { get; }
        float CurrentStateTime { get; }
        bool HasData(string name);
        TData GetData<TData>(string name) where TData : Variable;
        void SetData<TData>(string name, TData data) where TData : Variable;
        bool RemoveData(string name);
    }

    public abstract class FsmState<T> where T : class
    {
        protected virtual void OnInit(IFsm<T> fsm) { }
        protected virtual void OnEnter(IFsm<T> fsm) { }
        protected virtual void OnUpdate(IFsm<T> fsm, float elapseSeconds, float realElapseSeconds) { }
        protected virtual void OnLeave(IFsm<T> fsm, bool isShutdown) { }
        protected virtual void OnDestroy(IFsm<T> fsm) { }

        internal void InternalInit(IFsm<T> fsm) => OnInit(fsm);
        internal void InternalEnter(IFsm<T> fsm) => OnEnter(fsm);
        internal void InternalUpdate(IFsm<T> fsm, float elapseSeconds, float realElapseSeconds) => OnUpdate(fsm, elapseSeconds, realElapseSeconds);
        internal void InternalLeave(IFsm<T> fsm, bool isShutdown) => OnLeave(fsm, isShutdown);
        internal void InternalDestroy(IFsm<T> fsm) => OnDestroy(fsm);

        protected void ChangeState<TState>(IFsm<T> fsm) where TState : FsmState<T> => ChangeState(fsm, typeof(TState));

        protected void ChangeState(IFsm<T> fsm, Type stateType)
        {
            if (!(fsm is Fsm<T> fsmImplement)) throw new GameFrameworkException("FSM is invalid.");
            if (stateType == null) throw new GameFrameworkException("State type is invalid.");
            if (!typeof(FsmState<T>).IsAssignableFrom(stateType))
                throw new GameFrameworkException(Utility.Text.Format("State type '{0}' is invalid.", stateType.FullName));
            fsmImplement.ChangeState(stateType);
        }
    }

    internal sealed class Fsm<T> : IFsm<T> where T : class
    {
        private readonly Dictionary<Type, FsmState<T>> m_States = new Dictionary<Type, FsmState<T>>();
        private readonly Dictionary<string, Variable> m_Datas = new Dictionary<string, Variable>(StringComparer.Ordinal);

        /// <summary>
        /// This stub's public constructor builds the machine directly and accepts an empty state
        /// collection. The library creates an FSM through a static Create method, which throws when
        /// no state is given.
        /// </summary>
        public Fsm(string name, T owner, IEnumerable<FsmState<T>> states)
        {
            if (owner == null) throw new GameFrameworkException("FSM owner is invalid.");
            Name = name ?? string.Empty;
            Owner = owner;
            foreach (FsmState<T> state in states)
            {
                if (state == null) throw new GameFrameworkException("FSM states is invalid.");
                Type type = state.GetType();
                if (m_States.ContainsKey(type))
                    throw new GameFrameworkException(Utility.Text.Format("FSM '{0}' state '{1}' is already exist.", Name, type.FullName));
                m_States.Add(type, state);
            }
            foreach (FsmState<T> state in m_States.Values) state.InternalInit(this);
        }

        public string Name { get; }
        public T Owner { get; }
        public bool IsRunning => CurrentState != null;
        public FsmState<T> CurrentState { get; private set; }
        public float CurrentStateTime { get; private set; }

        public void Start(Type stateType)
        {
            if (IsRunning) throw new GameFrameworkException("FSM is running, can not start again.");
            FsmState<T> state = GetState(stateType);
            if (state == null)
                throw new GameFrameworkException(Utility.Text.Format("FSM '{0}' can not start state '{1}' which is not exist.", Name, stateType?.FullName));
            CurrentStateTime = 0f;
            CurrentState = state;
            CurrentState.InternalEnter(this);
        }

        public FsmState<T> GetState(Type stateType)
        {
            if (stateType == null) throw new GameFrameworkException("State type is invalid.");
            return m_States.TryGetValue(stateType, out FsmState<T> state) ? state : null;
        }

        public bool HasData(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new GameFrameworkException("Data name is invalid.");
            return m_Datas.ContainsKey(name);
        }

        public TData GetData<TData>(string name) where TData : Variable
        {
            if (string.IsNullOrEmpty(name)) throw new GameFrameworkException("Data name is invalid.");
            return m_Datas.TryGetValue(name, out Variable data) ? (TData)data : null;
        }

        public void SetData<TData>(string name, TData data) where TData : Variable
        {
            if (string.IsNullOrEmpty(name)) throw new GameFrameworkException("Data name is invalid.");
            if (m_Datas.TryGetValue(name, out Variable old) && old != null && !ReferenceEquals(old, data)) ReferencePool.Release(old);
            m_Datas[name] = data;
        }

        public bool RemoveData(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new GameFrameworkException("Data name is invalid.");
            if (!m_Datas.TryGetValue(name, out Variable old)) return false;
            if (old != null) ReferencePool.Release(old);
            return m_Datas.Remove(name);
        }

        internal void ChangeState(Type stateType)
        {
            if (CurrentState == null) throw new GameFrameworkException("Current state is invalid.");
            FsmState<T> state = GetState(stateType);
            if (state == null)
                throw new GameFrameworkException(Utility.Text.Format("FSM '{0}' can not change state to '{1}' which is not exist.", Name, stateType.FullName));
            CurrentState.InternalLeave(this, false);
            CurrentStateTime = 0f;
            CurrentState = state;
            CurrentState.InternalEnter(this);
        }

        internal void Update(float elapseSeconds, float realElapseSeconds)
        {
            if (CurrentState == null) return;
            CurrentStateTime += elapseSeconds;
            CurrentState.InternalUpdate(this, elapseSeconds, realElapseSeconds);
        }

        internal void Shutdown()
        {
            if (CurrentState != null) CurrentState.InternalLeave(this, true);
            foreach (FsmState<T> state in m_States.Values) state.InternalDestroy(this);
            foreach (Variable data in m_Datas.Values) if (data != null) ReferencePool.Release(data);
            m_States.Clear();
            m_Datas.Clear();
            CurrentState = null;
            CurrentStateTime = 0f;
        }
    }
}
