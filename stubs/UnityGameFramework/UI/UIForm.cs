// Stand-in for UnityGameFramework.Runtime.UIForm and UIFormLogic: the form component on an opened UI instance and the
// base of the app's form scripts, with the lifecycle the UI component drives (init once, open, close, pause, cover...).
using GameFramework.UI;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class UIForm : MonoBehaviour
    {
        public int SerialId { get; private set; }
        public string UIFormAssetName { get; private set; }
        public IUIGroup UIGroup { get; private set; }
        public int DepthInUIGroup { get; private set; }
        public bool PauseCoveredUIForm { get; private set; }
        public UIFormLogic Logic { get; private set; }

        /// <summary>
        /// Returns false when no UIFormLogic is found, which makes the UI component report the open
        /// as failed; the real UIForm only logs that error and goes on.
        /// </summary>
        internal bool OnInit(int serialId, string uiFormAssetName, IUIGroup uiGroup, bool pauseCoveredUIForm, bool isNewInstance, object userData)
        {
            SerialId = serialId;
            UIFormAssetName = uiFormAssetName;
            UIGroup = uiGroup;
            DepthInUIGroup = 0;
            PauseCoveredUIForm = pauseCoveredUIForm;
            if (!isNewInstance) return true;
            Logic = FindLogic();
            if (Logic == null) { Log.Error("UI form '{0}' can not get UI form logic.", uiFormAssetName); return false; }
            Logic.InternalInit(userData);
            return true;
        }

        private UIFormLogic FindLogic()
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
                if (behaviour is UIFormLogic logic) return logic;
            return null;
        }

        /// <summary>
        /// Calls into the logic are not guarded in this stub, so an exception from a form script
        /// reaches the caller, whereas the real UIForm catches and logs it.
        /// </summary>
        internal void OnRecycle() { SerialId = 0; DepthInUIGroup = 0; Logic.InternalRecycle(); }
        internal void OnOpen(object userData) => Logic.InternalOpen(userData);
        internal void OnClose(bool isShutdown, object userData) => Logic.InternalClose(isShutdown, userData);
        internal void OnPause() => Logic.InternalPause();
        internal void OnResume() => Logic.InternalResume();
        internal void OnCover() => Logic.InternalCover();
        internal void OnReveal() => Logic.InternalReveal();
        internal void OnRefocus(object userData) => Logic.InternalRefocus(userData);
        internal void OnUpdate(float elapseSeconds, float realElapseSeconds) => Logic.InternalUpdate(elapseSeconds, realElapseSeconds);

        internal void OnDepthChanged(int uiGroupDepth, int depthInUIGroup)
        {
            DepthInUIGroup = depthInUIGroup;
            Logic.InternalDepthChanged(uiGroupDepth, depthInUIGroup);
        }
    }

    public abstract class UIFormLogic : MonoBehaviour
    {
        private bool m_Available;
        private bool m_Visible;
        private UIForm m_UIForm;
        private Transform m_CachedTransform;
        private int m_OriginalLayer;

        public UIForm UIForm => m_UIForm;
        public string Name { get => gameObject.name; set => gameObject.name = value; }
        public bool Available => m_Available;
        public Transform CachedTransform => m_CachedTransform;

        public bool Visible
        {
            get => m_Available && m_Visible;
            set
            {
                if (!m_Available) { Log.Warning("UI form '{0}' is not available.", Name); return; }
                if (m_Visible == value) return;
                m_Visible = value;
                InternalSetVisible(value);
            }
        }

        protected virtual void OnInit(object userData)
        {
            if (m_CachedTransform == null) m_CachedTransform = transform;
            m_UIForm = GetComponent<UIForm>();
            m_OriginalLayer = gameObject.layer;
        }

        protected virtual void OnRecycle() { }

        protected virtual void OnOpen(object userData)
        {
            m_Available = true;
            Visible = true;
        }

        protected virtual void OnClose(bool isShutdown, object userData)
        {
            gameObject.SetLayerRecursively(m_OriginalLayer);
            Visible = false;
            m_Available = false;
        }

        protected virtual void OnPause() => Visible = false;
        protected virtual void OnResume() => Visible = true;
        protected virtual void OnCover() { }
        protected virtual void OnReveal() { }
        protected virtual void OnRefocus(object userData) { }
        protected virtual void OnUpdate(float elapseSeconds, float realElapseSeconds) { }
        protected virtual void OnDepthChanged(int uiGroupDepth, int depthInUIGroup) { }
        protected virtual void InternalSetVisible(bool visible) => gameObject.SetActive(visible);

        internal void InternalInit(object userData) => OnInit(userData);
        internal void InternalRecycle() => OnRecycle();
        internal void InternalOpen(object userData) => OnOpen(userData);
        internal void InternalClose(bool isShutdown, object userData) => OnClose(isShutdown, userData);
        internal void InternalPause() => OnPause();
        internal void InternalResume() => OnResume();
        internal void InternalCover() => OnCover();
        internal void InternalReveal() => OnReveal();
        internal void InternalRefocus(object userData) => OnRefocus(userData);
        internal void InternalUpdate(float elapseSeconds, float realElapseSeconds) => OnUpdate(elapseSeconds, realElapseSeconds);
        internal void InternalDepthChanged(int uiGroupDepth, int depthInUIGroup) => OnDepthChanged(uiGroupDepth, depthInUIGroup);
    }
}
