// Stand-in for GameFramework.Procedure (IProcedureManager, ProcedureBase) and UnityGameFramework's ProcedureComponent:
// procedures are the states of one FSM; the component creates them by type name and enters the entrance procedure.
using System;
using System.Collections;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Fsm;
using GameFramework.Procedure;
using UnityEngine;

namespace GameFramework.Procedure
{
    public interface IProcedureManager
    {
        ProcedureBase CurrentProcedure { get; }
        float CurrentProcedureTime { get; }
    }

    public abstract class ProcedureBase : FsmState<IProcedureManager>
    {
    }

    internal sealed class ProcedureManager : GameFrameworkModule, IProcedureManager
    {
        private Fsm<IProcedureManager> m_ProcedureFsm;

        // the procedure FSM is polled by the FSM manager (priority 1), before the UI manager (0) opens loaded forms
        internal override int Priority => 1;

        /// <summary>
        /// Before Initialize this gives null here, and CurrentProcedureTime gives zero, where the
        /// library's procedure manager throws.
        /// </summary>
        public ProcedureBase CurrentProcedure => (ProcedureBase)m_ProcedureFsm?.CurrentState;
        public float CurrentProcedureTime => m_ProcedureFsm != null ? m_ProcedureFsm.CurrentStateTime : 0f;

        /// <summary>
        /// Takes no FSM manager: the procedure FSM is built and held here, not created through the
        /// library's FSM manager.
        /// </summary>
        public void Initialize(ProcedureBase[] procedures) => m_ProcedureFsm = new Fsm<IProcedureManager>(string.Empty, this, procedures);

        public void StartProcedure(Type procedureType)
        {
            if (m_ProcedureFsm == null) throw new GameFrameworkException("You must initialize procedure first.");
            m_ProcedureFsm.Start(procedureType);
        }

        public bool HasProcedure(Type procedureType) => GetProcedure(procedureType) != null;

        public ProcedureBase GetProcedure(Type procedureType)
        {
            if (m_ProcedureFsm == null) throw new GameFrameworkException("You must initialize procedure first.");
            return (ProcedureBase)m_ProcedureFsm.GetState(procedureType);
        }

        internal override void Update(float elapseSeconds, float realElapseSeconds) => m_ProcedureFsm?.Update(elapseSeconds, realElapseSeconds);

        internal override void Shutdown()
        {
            m_ProcedureFsm?.Shutdown();
            m_ProcedureFsm = null;
        }
    }
}

namespace UnityGameFramework.Runtime
{
    public sealed class ProcedureComponent : GameFrameworkComponent
    {
        private ProcedureManager m_ProcedureManager;

        // Set by whoever builds the scene: full type names of the procedures and the one entered first.
        public string[] AvailableProcedureTypeNames = new string[0];
        public string EntranceProcedureTypeName;

        public ProcedureBase CurrentProcedure => m_ProcedureManager?.CurrentProcedure;
        public float CurrentProcedureTime => m_ProcedureManager != null ? m_ProcedureManager.CurrentProcedureTime : 0f;

        protected override void Awake()
        {
            base.Awake();
            m_ProcedureManager = new ProcedureManager();
            GameFrameworkEntry.Register(m_ProcedureManager);
        }

        private void Start()
        {
            List<ProcedureBase> procedures = new List<ProcedureBase>();
            ProcedureBase entrance = null;
            foreach (string typeName in AvailableProcedureTypeNames ?? new string[0])
            {
                Type type = Utility.Assembly.GetType(typeName);
                if (type == null) { Log.Error("Can not find procedure type '{0}'.", typeName); return; }
                ProcedureBase procedure = Activator.CreateInstance(type) as ProcedureBase;
                if (procedure == null) { Log.Error("Can not create procedure instance '{0}'.", typeName); return; }
                procedures.Add(procedure);
                if (typeName == EntranceProcedureTypeName) entrance = procedure;
            }
            if (entrance == null) { Log.Error("Entrance procedure is invalid."); return; }
            m_ProcedureManager.Initialize(procedures.ToArray());
            StartCoroutine(StartEntrance(entrance.GetType()));
        }

        private IEnumerator StartEntrance(Type entranceType)
        {
            yield return new WaitForEndOfFrame();
            m_ProcedureManager.StartProcedure(entranceType);
        }

        public bool HasProcedure(Type procedureType) => m_ProcedureManager.HasProcedure(procedureType);
        public ProcedureBase GetProcedure<T>() where T : ProcedureBase => m_ProcedureManager.GetProcedure(typeof(T));
        public ProcedureBase GetProcedure(Type procedureType) => m_ProcedureManager.GetProcedure(procedureType);
    }
}
