// Stand-in for Unity's coroutine machinery: Coroutine and the yield instructions the scheduler understands.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_Until;
                if (!wait) m_Until = -1f;
                return wait;
            }
        }
        public override void Reset() { m_Until = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    // Unity's AsyncOperation; subclasses (scene loads, web requests) finish it with SetDone / set progress.
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        bool m_IsDone;
        public bool isDone => m_IsDone;
        public float progress { get; protected set; }
        /// <summary>
        /// In this class priority and allowSceneActivation are only stored, while in Unity the
        /// engine reads them: priority orders pending loads, and allowSceneActivation set to false
        /// holds a scene load at 0.9 progress until activation.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        protected void SetDone()
        {
            if (m_IsDone) return;
            progress = 1f;
            m_IsDone = true;
            var c = m_Completed; m_Completed = null;
            c?.Invoke(this);
        }
        protected void SetProgress(float value) { progress = value; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Other }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        Wait m_Wait;
        float m_Until;
        Coroutine m_WaitCo;
        AsyncOperation m_WaitOp;
        internal bool m_Done;
        int m_StepFrame = -1;
        static long s_WaitCount;
        internal long m_WaitOrder;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        List<Coroutine> m_Waiters;

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            // a coroutine yielding this one goes on at once, as in Unity
            if (m_Waiters != null)
                foreach (var w in m_Waiters.ToArray()) if (!w.m_Done && w.m_WaitCo == this) w.Step();
            m_Waiters = null;
        }

        internal bool WaitsForEndOfFrame => !m_Done && m_Wait == Wait.EndOfFrame;
        internal bool WaitsForFixedUpdate => !m_Done && m_Wait == Wait.FixedUpdate;

        // Called by the loop in the coroutine phase; resumes when what it yielded is satisfied.
        internal void Update()
        {
            if (m_Done || m_StepFrame == Time.frameCount) return;
            switch (m_Wait)
            {
                case Wait.NextFrame: break;
                case Wait.Seconds: if (Time.time < m_Until) return; break;
                case Wait.Other:
                    if (m_WaitCo != null && !m_WaitCo.m_Done) return;
                    if (m_WaitOp != null && !m_WaitOp.isDone) return;
                    break;
                default: return;
            }
            Step();
        }

        internal void ResumeEndOfFrame() { if (m_Wait == Wait.EndOfFrame && !m_Done) Step(); }
        internal void ResumeFixed() { if (m_Wait == Wait.FixedUpdate && !m_Done) Step(); }

        internal void Step()
        {
            m_StepFrame = Time.frameCount;
            m_WaitOrder = ++s_WaitCount;
            m_Wait = Wait.None; m_WaitCo = null; m_WaitOp = null;
            while (!m_Done)
            {
                if (m_Owner.m_Destroyed || m_Stack.Count == 0) { Stop(); return; }
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, m_Owner); Stop(); return; }
                if (m_Done) return;
                if (!more) { m_Stack.Pop(); continue; }
                if (top is CustomYieldInstruction) { m_Wait = Wait.NextFrame; return; }   // still waiting: poll next frame
                var y = top.Current;
                switch (y)
                {
                    case null: m_Wait = Wait.NextFrame; return;
                    case WaitForSeconds w: m_Wait = Wait.Seconds; m_Until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: m_Wait = Wait.FixedUpdate; return;
                    case Coroutine c:
                        if (c.m_Done) continue;
                        m_Wait = Wait.Other; m_WaitCo = c;
                        (c.m_Waiters ??= new List<Coroutine>()).Add(this);
                        return;
                    case AsyncOperation op: if (op.isDone) continue; m_Wait = Wait.Other; m_WaitOp = op; return;
                    case IEnumerator e: m_Stack.Push(e); continue;
                    default: m_Wait = Wait.NextFrame; return;
                }
            }
        }
    }
}
