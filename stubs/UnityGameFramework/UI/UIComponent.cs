// Stand-in for UnityGameFramework.Runtime.UIComponent (and GameFramework's UI manager): UI groups, serial ids, forms
// loaded from their asset (UnityEngine.PrefabLoader) or taken from the pool on the next update, instantiated under their group, kept in a pool
// when closed and reused; open success/failure and close complete events go through the EventComponent.
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.UI;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class UIComponent : GameFrameworkComponent
    {
        private sealed class Loading
        {
            public int SerialId;
            public string AssetName;
            public UIGroup Group;
            public bool PauseCoveredUIForm;
            public object UserData;
            public float StartTime;
        }

        private sealed class Module : GameFrameworkModule
        {
            public UIComponent Owner;
            internal override void Update(float elapseSeconds, float realElapseSeconds) => Owner.ModuleUpdate(elapseSeconds, realElapseSeconds);
            internal override void Shutdown() => Owner.ModuleShutdown();
        }

        private readonly Dictionary<string, UIGroup> m_UIGroups = new Dictionary<string, UIGroup>(StringComparer.Ordinal);
        private readonly List<Loading> m_BeingLoaded = new List<Loading>();
        private readonly Queue<UIForm> m_RecycleQueue = new Queue<UIForm>();
        /// <summary>
        /// This is one unbounded stack per asset name, and pooled instances are never released or
        /// destroyed, unlike the real object pool with its capacity and expiry.
        /// </summary>
        private readonly Dictionary<string, Stack<UIForm>> m_InstancePool = new Dictionary<string, Stack<UIForm>>(StringComparer.Ordinal);
        private int m_Serial;
        private bool m_IsShutdown;
        private Transform m_InstanceRoot;
        private Module m_Module;

        protected override void Awake()
        {
            base.Awake();
            EnsureModule();
        }

        private void EnsureModule()
        {
            if (m_Module != null) return;
            m_Module = new Module { Owner = this };
            GameFrameworkEntry.Register(m_Module);
        }

        private Transform InstanceRoot
        {
            get
            {
                if (m_InstanceRoot == null)
                {
                    GameObject root = new GameObject("UI Form Instances");
                    root.transform.SetParent(transform, false);
                    m_InstanceRoot = root.transform;
                }
                return m_InstanceRoot;
            }
        }

        public bool HasUIGroup(string uiGroupName) => !string.IsNullOrEmpty(uiGroupName) && m_UIGroups.ContainsKey(uiGroupName);
        public IUIGroup GetUIGroup(string uiGroupName) => HasUIGroup(uiGroupName) ? m_UIGroups[uiGroupName] : null;

        public bool AddUIGroup(string uiGroupName, int depth = 0)
        {
            EnsureModule();
            if (string.IsNullOrEmpty(uiGroupName) || HasUIGroup(uiGroupName)) return false;
            GameObject helper = new GameObject(Utility.Text.Format("UI Group - {0}", uiGroupName));
            helper.transform.SetParent(InstanceRoot, false);
            m_UIGroups.Add(uiGroupName, new UIGroup(uiGroupName, depth, helper.transform));
            return true;
        }

        public int OpenUIForm(string uiFormAssetName, string uiGroupName) => OpenUIForm(uiFormAssetName, uiGroupName, 0, false, null);
        public int OpenUIForm(string uiFormAssetName, string uiGroupName, object userData) => OpenUIForm(uiFormAssetName, uiGroupName, 0, false, userData);
        public int OpenUIForm(string uiFormAssetName, string uiGroupName, bool pauseCoveredUIForm, object userData) => OpenUIForm(uiFormAssetName, uiGroupName, 0, pauseCoveredUIForm, userData);

        /// <summary>
        /// The priority argument is ignored, and even a pooled instance opens on the next framework
        /// update, whereas the real component reuses a pooled instance within this call and uses
        /// priority for resource loading.
        /// </summary>
        public int OpenUIForm(string uiFormAssetName, string uiGroupName, int priority, bool pauseCoveredUIForm, object userData)
        {
            if (string.IsNullOrEmpty(uiFormAssetName)) throw new GameFrameworkException("UI form asset name is invalid.");
            if (string.IsNullOrEmpty(uiGroupName)) throw new GameFrameworkException("UI group name is invalid.");
            if (!m_UIGroups.TryGetValue(uiGroupName, out UIGroup uiGroup))
                throw new GameFrameworkException(Utility.Text.Format("UI group '{0}' is not exist.", uiGroupName));
            int serialId = ++m_Serial;
            // a form opens on the next update, whether loaded or taken from the pool
            m_BeingLoaded.Add(new Loading { SerialId = serialId, AssetName = uiFormAssetName, Group = uiGroup, PauseCoveredUIForm = pauseCoveredUIForm, UserData = userData, StartTime = Time.realtimeSinceStartup });
            return serialId;
        }

        public bool IsLoadingUIForm(int serialId) => m_BeingLoaded.Exists(l => l.SerialId == serialId);
        public bool IsLoadingUIForm(string uiFormAssetName) => m_BeingLoaded.Exists(l => l.AssetName == uiFormAssetName);

        public bool HasUIForm(int serialId) => GetUIForm(serialId) != null;
        public bool HasUIForm(string uiFormAssetName) => GetUIForm(uiFormAssetName) != null;

        public UIForm GetUIForm(int serialId)
        {
            foreach (UIGroup group in m_UIGroups.Values) { UIForm form = group.GetUIForm(serialId); if (form != null) return form; }
            return null;
        }

        public UIForm GetUIForm(string uiFormAssetName)
        {
            if (string.IsNullOrEmpty(uiFormAssetName)) throw new GameFrameworkException("UI form asset name is invalid.");
            foreach (UIGroup group in m_UIGroups.Values) { UIForm form = group.GetUIForm(uiFormAssetName); if (form != null) return form; }
            return null;
        }

        public UIForm[] GetAllLoadedUIForms()
        {
            List<UIForm> results = new List<UIForm>();
            foreach (UIGroup group in m_UIGroups.Values) results.AddRange(group.GetAllUIForms());
            return results.ToArray();
        }

        public void CloseUIForm(int serialId) => CloseUIForm(serialId, null);

        public void CloseUIForm(int serialId, object userData)
        {
            int index = m_BeingLoaded.FindIndex(l => l.SerialId == serialId);
            if (index >= 0) { m_BeingLoaded.RemoveAt(index); return; }
            UIForm uiForm = GetUIForm(serialId);
            if (uiForm == null) throw new GameFrameworkException(Utility.Text.Format("Can not find UI form '{0}'.", serialId));
            CloseUIForm(uiForm, userData);
        }

        public void CloseUIForm(UIForm uiForm) => CloseUIForm(uiForm, null);

        public void CloseUIForm(UIForm uiForm, object userData)
        {
            if (uiForm == null) throw new GameFrameworkException("UI form is invalid.");
            UIGroup uiGroup = uiForm.UIGroup as UIGroup;
            if (uiGroup == null) throw new GameFrameworkException("UI group is invalid.");
            uiGroup.RemoveUIForm(uiForm);
            uiForm.OnClose(m_IsShutdown, userData);
            uiGroup.Refresh();
            FireEvent(CloseUIFormCompleteEventArgs.Create(uiForm.SerialId, uiForm.UIFormAssetName, uiGroup, userData));
            m_RecycleQueue.Enqueue(uiForm);
        }

        public void RefocusUIForm(UIForm uiForm, object userData = null)
        {
            if (uiForm == null) throw new GameFrameworkException("UI form is invalid.");
            UIGroup uiGroup = uiForm.UIGroup as UIGroup;
            if (uiGroup == null) throw new GameFrameworkException("UI group is invalid.");
            uiGroup.RefocusUIForm(uiForm);
            uiGroup.Refresh();
            uiForm.OnRefocus(userData);
        }

        private void InternalOpenUIForm(int serialId, string assetName, UIGroup uiGroup, UIForm uiForm, bool pauseCoveredUIForm, bool isNewInstance, float duration, object userData)
        {
            try
            {
                if (!uiForm.OnInit(serialId, assetName, uiGroup, pauseCoveredUIForm, isNewInstance, userData))
                    throw new GameFrameworkException("Can not create UI form in UI form helper.");
                uiGroup.AddUIForm(uiForm);
                uiForm.OnOpen(userData);
                uiGroup.Refresh();
                FireEvent(OpenUIFormSuccessEventArgs.Create(uiForm, duration, userData));
            }
            catch (Exception exception)
            {
                if (uiGroup.HasUIForm(serialId)) uiGroup.RemoveUIForm(uiForm);
                if (uiForm != null) Destroy(uiForm.gameObject);
                Fail(serialId, assetName, uiGroup.Name, pauseCoveredUIForm, exception.ToString(), userData);
            }
        }

        private void Fail(int serialId, string assetName, string groupName, bool pauseCoveredUIForm, string errorMessage, object userData)
        {
            Log.Warning("Open UI form failure, asset name '{0}', UI group name '{1}', pause covered UI form '{2}', error message '{3}'.", assetName, groupName, pauseCoveredUIForm, errorMessage);
            FireEvent(OpenUIFormFailureEventArgs.Create(serialId, assetName, groupName, pauseCoveredUIForm, errorMessage, userData));
        }

        private void LoadAndOpen(Loading loading)
        {
            if (m_InstancePool.TryGetValue(loading.AssetName, out Stack<UIForm> pool) && pool.Count > 0)
            {
                InternalOpenUIForm(loading.SerialId, loading.AssetName, loading.Group, pool.Pop(), loading.PauseCoveredUIForm, false, 0f, loading.UserData);
                return;
            }
            // The prefab is loaded within this update through AssetLoader.LoadPrefab; the real
            // component loads it through the resource manager and fires update and
            // dependency-asset events while waiting.
            GameObject template = AssetLoader.LoadPrefab(loading.AssetName, null, out string error);
            if (template == null) { Fail(loading.SerialId, loading.AssetName, loading.Group.Name, loading.PauseCoveredUIForm, error, loading.UserData); return; }
            GameObject instance = Instantiate(template);
            instance.name = template.name;
            instance.transform.SetParent(loading.Group.Helper, false);
            instance.transform.localScale = Vector3.one;
            instance.SetActive(true);
            UIForm uiForm = instance.GetComponent<UIForm>() ?? instance.AddComponent<UIForm>();
            InternalOpenUIForm(loading.SerialId, loading.AssetName, loading.Group, uiForm, loading.PauseCoveredUIForm, true, Time.realtimeSinceStartup - loading.StartTime, loading.UserData);
        }

        private void FireEvent(GameFramework.Event.GameEventArgs e)
        {
            EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
            if (eventComponent != null) eventComponent.Fire(this, e);
        }

        private void ModuleUpdate(float elapseSeconds, float realElapseSeconds)
        {
            while (m_RecycleQueue.Count > 0)
            {
                UIForm uiForm = m_RecycleQueue.Dequeue();
                if (uiForm == null) continue;
                uiForm.OnRecycle();
                if (!m_InstancePool.TryGetValue(uiForm.UIFormAssetName, out Stack<UIForm> pool))
                    m_InstancePool.Add(uiForm.UIFormAssetName, pool = new Stack<UIForm>());
                pool.Push(uiForm);
            }
            if (m_BeingLoaded.Count > 0)
            {
                Loading[] loadings = m_BeingLoaded.ToArray();
                m_BeingLoaded.Clear();
                foreach (Loading loading in loadings) LoadAndOpen(loading);
            }
            foreach (UIGroup group in new List<UIGroup>(m_UIGroups.Values)) group.Update(elapseSeconds, realElapseSeconds);
        }

        private void ModuleShutdown()
        {
            m_IsShutdown = true;
            foreach (UIForm uiForm in GetAllLoadedUIForms())
            {
                if (uiForm == null || !HasUIForm(uiForm.SerialId)) continue;
                UIGroup uiGroup = (UIGroup)uiForm.UIGroup;
                uiGroup.RemoveUIForm(uiForm);
                uiForm.OnClose(true, null);
            }
            m_BeingLoaded.Clear();
            m_RecycleQueue.Clear();
            m_InstancePool.Clear();
        }
    }
}
