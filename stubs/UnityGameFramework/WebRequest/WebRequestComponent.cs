// Stand-in for UnityGameFramework's WebRequestComponent (and GameFramework's web request manager): requests wait in
// priority order for a free agent; each agent runs one request through a WebRequestAgentHelperBase component created
// from WebRequestAgentHelperTypeName; start/success/failure events are fired through the EventComponent; Timeout applies.
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;
using GameFramework.WebRequest;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class WebRequestComponent : GameFrameworkComponent
    {
        private sealed class Task
        {
            public int SerialId;
            public int Priority;
            public string Uri;
            public byte[] PostData;
            public WWWFormInfo Info;
        }

        private sealed class Agent
        {
            public WebRequestAgentHelperBase Helper;
            public Task Task;
            public float WaitTime;
        }

        private sealed class Module : GameFrameworkModule
        {
            public WebRequestComponent Owner;
            internal override int Priority => 7;
            internal override void Update(float elapseSeconds, float realElapseSeconds) => Owner.ModuleUpdate(realElapseSeconds);
            internal override void Shutdown() => Owner.ModuleShutdown();
        }

        private readonly List<Task> m_Waiting = new List<Task>();
        private readonly List<Agent> m_Agents = new List<Agent>();
        private int m_Serial;

        // Set by whoever builds the scene: the helper type (full name) and how many agents run at once.
        public string WebRequestAgentHelperTypeName;
        public int WebRequestAgentHelperCount = 1;
        public float Timeout = 30f;

        protected override void Awake()
        {
            base.Awake();
            GameFrameworkEntry.Register(new Module { Owner = this });
        }

        private void Start()
        {
            // A name that resolves to no helper type only logs an error and creates no agents; the
            // framework's component defaults this name to its own UnityWebRequest-based helper.
            Type helperType = Utility.Assembly.GetType(WebRequestAgentHelperTypeName);
            if (helperType == null || !typeof(WebRequestAgentHelperBase).IsAssignableFrom(helperType))
            {
                Log.Error("Can not find web request agent helper type '{0}'.", WebRequestAgentHelperTypeName);
                return;
            }
            GameObject root = new GameObject("Web Request Agent Instances");
            root.transform.SetParent(transform, false);
            for (int i = 0; i < WebRequestAgentHelperCount; i++)
            {
                GameObject go = new GameObject(Utility.Text.Format("Web Request Agent Helper - {0}", i));
                go.transform.SetParent(root.transform, false);
                AddWebRequestAgentHelper((WebRequestAgentHelperBase)go.AddComponent(helperType));
            }
        }

        private void AddWebRequestAgentHelper(WebRequestAgentHelperBase helper)
        {
            Agent agent = new Agent { Helper = helper };
            helper.WebRequestAgentHelperComplete += (sender, e) => OnAgentComplete(agent, e.GetWebResponseBytes());
            helper.WebRequestAgentHelperError += (sender, e) => OnAgentError(agent, e.ErrorMessage);
            m_Agents.Add(agent);
        }

        public int AddWebRequest(string webRequestUri, object userData) => AddWebRequest(webRequestUri, null, null, 0, userData);
        public int AddWebRequest(string webRequestUri, int priority, object userData) => AddWebRequest(webRequestUri, null, null, priority, userData);
        public int AddWebRequest(string webRequestUri, byte[] postData, object userData) => AddWebRequest(webRequestUri, postData, null, 0, userData);
        public int AddWebRequest(string webRequestUri, byte[] postData, int priority, object userData) => AddWebRequest(webRequestUri, postData, null, priority, userData);
        public int AddWebRequest(string webRequestUri, WWWForm wwwForm, int priority, object userData) => AddWebRequest(webRequestUri, null, wwwForm, priority, userData);

        private int AddWebRequest(string webRequestUri, byte[] postData, WWWForm wwwForm, int priority, object userData)
        {
            if (string.IsNullOrEmpty(webRequestUri)) throw new GameFrameworkException("Web request uri is invalid.");
            // Requests are accepted before Start has created any agents, as long as
            // WebRequestAgentHelperCount is positive; the framework's manager throws whenever it
            // has no agents yet.
            if (m_Agents.Count <= 0 && WebRequestAgentHelperCount <= 0) throw new GameFrameworkException("You must add web request agent first.");
            Task task = new Task { SerialId = ++m_Serial, Priority = priority, Uri = webRequestUri, PostData = postData, Info = WWWFormInfo.Create(wwwForm, userData) };
            int index = m_Waiting.FindIndex(t => t.Priority < priority);
            if (index < 0) m_Waiting.Add(task); else m_Waiting.Insert(index, task);
            return task.SerialId;
        }

        public bool RemoveWebRequest(int serialId)
        {
            int index = m_Waiting.FindIndex(t => t.SerialId == serialId);
            if (index >= 0) { m_Waiting.RemoveAt(index); return true; }
            Agent agent = m_Agents.Find(a => a.Task != null && a.Task.SerialId == serialId);
            if (agent == null) return false;
            ResetAgent(agent);
            return true;
        }

        private void ResetAgent(Agent agent)
        {
            agent.Helper.Reset();
            agent.Task = null;
            agent.WaitTime = 0f;
        }

        private void OnAgentComplete(Agent agent, byte[] bytes)
        {
            Task task = agent.Task;
            if (task == null) return;
            ResetAgent(agent);
            Fire(WebRequestSuccessEventArgs.Create(task.SerialId, task.Uri, bytes, task.Info));
        }

        private void OnAgentError(Agent agent, string errorMessage)
        {
            Task task = agent.Task;
            if (task == null) return;
            ResetAgent(agent);
            Log.Warning("Web request failure, web request serial id '{0}', web request uri '{1}', error message '{2}'.", task.SerialId, task.Uri, errorMessage);
            Fire(WebRequestFailureEventArgs.Create(task.SerialId, task.Uri, errorMessage, task.Info));
        }

        private void Fire(GameEventArgs e)
        {
            // Looks up the EventComponent on every fire and drops the event without a log when
            // there is none; the framework's component fetches it once at start and logs a fatal
            // error if it is missing.
            EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
            if (eventComponent != null) eventComponent.Fire(this, e);
        }

        private void ModuleUpdate(float realElapseSeconds)
        {
            foreach (Agent agent in m_Agents)
            {
                if (agent.Task == null) continue;
                agent.WaitTime += realElapseSeconds;
                if (agent.WaitTime >= Timeout) OnAgentError(agent, "Timeout");
            }
            foreach (Agent agent in m_Agents)
            {
                if (agent.Task != null || m_Waiting.Count == 0) continue;
                Task task = m_Waiting[0];
                m_Waiting.RemoveAt(0);
                agent.Task = task;
                agent.WaitTime = 0f;
                Fire(WebRequestStartEventArgs.Create(task.SerialId, task.Uri, task.Info.UserData));
                try
                {
                    if (task.PostData == null) agent.Helper.Request(task.Uri, task.Info);
                    else agent.Helper.Request(task.Uri, task.PostData, task.Info);
                }
                catch (Exception exception)
                {
                    OnAgentError(agent, exception.Message);
                }
            }
        }

        private void ModuleShutdown()
        {
            m_Waiting.Clear();
            foreach (Agent agent in m_Agents) if (agent.Task != null && agent.Helper != null) agent.Helper.Reset();
            m_Agents.Clear();
        }
    }

    public sealed class WebRequestStartEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(WebRequestStartEventArgs).GetHashCode();
        public override int Id => EventId;
        public int SerialId { get; private set; }
        public string WebRequestUri { get; private set; }
        public object UserData { get; private set; }

        public static WebRequestStartEventArgs Create(int serialId, string webRequestUri, object userData)
        {
            WebRequestStartEventArgs e = ReferencePool.Acquire<WebRequestStartEventArgs>();
            e.SerialId = serialId; e.WebRequestUri = webRequestUri; e.UserData = userData;
            return e;
        }

        public override void Clear() { SerialId = 0; WebRequestUri = null; UserData = null; }
    }

    public sealed class WebRequestSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(WebRequestSuccessEventArgs).GetHashCode();
        private byte[] m_WebResponseBytes;
        public override int Id => EventId;
        public int SerialId { get; private set; }
        public string WebRequestUri { get; private set; }
        public object UserData { get; private set; }
        public byte[] GetWebResponseBytes() => m_WebResponseBytes;

        // Takes the caller's user data out of the WWWFormInfo and gives the info back to the pool.
        internal static WebRequestSuccessEventArgs Create(int serialId, string webRequestUri, byte[] webResponseBytes, WWWFormInfo info)
        {
            WebRequestSuccessEventArgs e = ReferencePool.Acquire<WebRequestSuccessEventArgs>();
            e.SerialId = serialId; e.WebRequestUri = webRequestUri; e.m_WebResponseBytes = webResponseBytes; e.UserData = info.UserData;
            ReferencePool.Release(info);
            return e;
        }

        public override void Clear() { SerialId = 0; WebRequestUri = null; UserData = null; m_WebResponseBytes = null; }
    }

    public sealed class WebRequestFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(WebRequestFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public int SerialId { get; private set; }
        public string WebRequestUri { get; private set; }
        public string ErrorMessage { get; private set; }
        public object UserData { get; private set; }

        internal static WebRequestFailureEventArgs Create(int serialId, string webRequestUri, string errorMessage, WWWFormInfo info)
        {
            WebRequestFailureEventArgs e = ReferencePool.Acquire<WebRequestFailureEventArgs>();
            e.SerialId = serialId; e.WebRequestUri = webRequestUri; e.ErrorMessage = errorMessage; e.UserData = info.UserData;
            ReferencePool.Release(info);
            return e;
        }

        public override void Clear() { SerialId = 0; WebRequestUri = null; ErrorMessage = null; UserData = null; }
    }
}
