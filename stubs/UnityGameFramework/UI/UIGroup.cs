// Stand-in for GameFramework.UI.IUIGroup and its UI group: an ordered stack of open forms (top first) that works out
// which forms are paused and covered and their depth, calling the forms' OnPause/OnResume/OnCover/OnReveal/OnDepthChanged.
using System.Collections.Generic;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameFramework.UI
{
    /// <summary>
    /// Declares only these properties, whereas the framework's IUIGroup also exposes the group
    /// helper and lookups such as HasUIForm, GetUIForm and GetAllUIForms.
    /// </summary>
    public interface IUIGroup
    {
        string Name { get; }
        int Depth { get; set; }
        bool Pause { get; set; }
        int UIFormCount { get; }
        UIForm CurrentUIForm { get; }
    }

    internal sealed class UIGroup : IUIGroup
    {
        private sealed class Info
        {
            public UIForm Form;
            public bool Paused = true;
            public bool Covered = true;
        }

        private readonly List<Info> m_Infos = new List<Info>(); // top form first
        private int m_Depth;
        private bool m_Pause;

        public UIGroup(string name, int depth, Transform helper)
        {
            Name = name;
            Helper = helper;
            m_Depth = depth;
        }

        public string Name { get; }
        public Transform Helper { get; }
        public int UIFormCount => m_Infos.Count;
        public UIForm CurrentUIForm => m_Infos.Count > 0 ? m_Infos[0].Form : null;

        public int Depth
        {
            get => m_Depth;
            // Setting a new depth only reruns Refresh here; the framework's group also passes the
            // new depth to its UI group helper before refreshing, and this stub's plain Transform
            // helper has no such step.
            set { if (m_Depth == value) return; m_Depth = value; Refresh(); }
        }

        public bool Pause
        {
            get => m_Pause;
            set { if (m_Pause == value) return; m_Pause = value; Refresh(); }
        }

        public bool HasUIForm(int serialId) => GetUIForm(serialId) != null;
        public bool HasUIForm(string uiFormAssetName) => GetUIForm(uiFormAssetName) != null;

        public UIForm GetUIForm(int serialId)
        {
            foreach (Info info in m_Infos) if (info.Form.SerialId == serialId) return info.Form;
            return null;
        }

        public UIForm GetUIForm(string uiFormAssetName)
        {
            foreach (Info info in m_Infos) if (info.Form.UIFormAssetName == uiFormAssetName) return info.Form;
            return null;
        }

        public UIForm[] GetAllUIForms() => m_Infos.ConvertAll(i => i.Form).ToArray();

        public void AddUIForm(UIForm uiForm) => m_Infos.Insert(0, new Info { Form = uiForm });

        public void RemoveUIForm(UIForm uiForm)
        {
            Info info = m_Infos.Find(i => i.Form == uiForm);
            if (info == null)
                throw new GameFrameworkException(Utility.Text.Format("Can not find UI form info for serial id '{0}', UI form asset name is '{1}'.", uiForm.SerialId, uiForm.UIFormAssetName));
            if (!info.Covered) { info.Covered = true; uiForm.OnCover(); }
            if (!info.Paused) { info.Paused = true; uiForm.OnPause(); }
            m_Infos.Remove(info);
        }

        public void RefocusUIForm(UIForm uiForm)
        {
            Info info = m_Infos.Find(i => i.Form == uiForm);
            if (info == null) throw new GameFrameworkException("Can not find UI form info.");
            m_Infos.Remove(info);
            m_Infos.Insert(0, info);
        }

        public void Refresh()
        {
            bool pause = m_Pause;
            bool cover = false;
            int depth = UIFormCount;
            foreach (Info info in m_Infos.ToArray())
            {
                if (!m_Infos.Contains(info)) continue;
                info.Form.OnDepthChanged(Depth, depth--);
                if (pause)
                {
                    if (!info.Covered) { info.Covered = true; info.Form.OnCover(); }
                    if (!info.Paused) { info.Paused = true; info.Form.OnPause(); }
                    continue;
                }
                if (info.Paused) { info.Paused = false; info.Form.OnResume(); }
                if (info.Form.PauseCoveredUIForm) pause = true;
                if (cover)
                {
                    if (!info.Covered) { info.Covered = true; info.Form.OnCover(); }
                }
                else
                {
                    if (info.Covered) { info.Covered = false; info.Form.OnReveal(); }
                    cover = true;
                }
            }
        }

        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            foreach (Info info in m_Infos.ToArray())
            {
                if (info.Paused) break;
                info.Form.OnUpdate(elapseSeconds, realElapseSeconds);
            }
        }
    }
}
