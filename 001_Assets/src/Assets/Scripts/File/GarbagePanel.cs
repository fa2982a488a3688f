/*
 * Drives a selection-and-delete panel over the PhotoItem children of m_PhotoItemParent, and
 * reports user actions through three events instead of acting on the media itself. Showing or
 * hiding the panel raises RefreshToggleEvent, resets the select-all state to false and calls
 * UpdateToggleImage(false) on each child, while OnUpdate calls UpdateToggleImage(true) on them.
 * The select button flips m_SelectAll and raises SelectMediaEvent with the new value. The delete
 * button raises DeleteMediaEvent and then hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class GarbagePanel : MonoBehaviour
    {
        public delegate void SelectMediaDelegate(bool selectAll);
        public event SelectMediaDelegate SelectMediaEvent;

        public delegate void DeleteMediaDelegate();
        public event DeleteMediaDelegate DeleteMediaEvent;

        public delegate void RefreshToggleDelegate(bool active);
        public event RefreshToggleDelegate RefreshToggleEvent;

        [Space(5f)]
        [SerializeField] private Button m_CancelButton;
        [SerializeField] private Button m_SelectButton;
        [SerializeField] private Sprite m_SelectAllSprite;
        [SerializeField] private Sprite m_SelectNoneSprite;
        /// <summary>
        /// Decides which sprite the select button shows. Every show or hide resets it to false, so
        /// a reopened panel always starts in the not-all state.
        /// </summary>
        private bool m_SelectAll = false;  // 是否是全选

        [SerializeField] private Button m_GarbageButton;

        [Space(5f)]
        [SerializeField] private RectTransform m_PhotoItemParent;
        private PhotoItem[] m_PhotoItems;

        private void Awake()
        {
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);
            m_SelectButton.onClick.AddListener(OnSelectButtonClickEvent);
            // Listeners are added once here, so repeated show and hide calls never stack handlers.
            m_GarbageButton.onClick.AddListener(OnGarbageButtonClickEvent);
        }

        private void OnCancelButtonClickEvent()
        {
            ShowOrHideGarbagePanel(false);
        }

        private void OnSelectButtonClickEvent()
        {
            // The flag is flipped first so the event carries the new value: from false, one click
            // sets true and sends SelectMediaEvent(true), and the next click sends false.
            RefreshSelectButtonSprite(!m_SelectAll);
            SelectMediaEvent?.Invoke(m_SelectAll);
        }

        private void OnGarbageButtonClickEvent()
        {
            // Subscribers handle the deletion before the panel hides, and hiding then raises
            // RefreshToggleEvent(false).
            DeleteMediaEvent?.Invoke();
            ShowOrHideGarbagePanel(false);
        }

        public void Initialize()
        {
            ShowOrHideGarbagePanel(false);
        }

        public void OnUpdate()
        {
            // Children are queried again on each call, so items added or removed since the last
            // call are picked up. GetComponentsInChildren skips inactive children by default.
            m_PhotoItems = m_PhotoItemParent.GetComponentsInChildren<PhotoItem>();
            for (var i = 0; i < m_PhotoItems.Length; i++)
            {
                m_PhotoItems[i].UpdateToggleImage(true);
            }
        }

        public void Shutdown()
        {
            ShowOrHideGarbagePanel(false);
        }

        public void ShowOrHideGarbagePanel(bool active)
        {
            gameObject.SetActive(active);
            RefreshToggleEvent?.Invoke(active);
            RefreshSelectButtonSprite(false);

            m_PhotoItems = m_PhotoItemParent.GetComponentsInChildren<PhotoItem>();
            for (var i = 0; i < m_PhotoItems.Length; i++)
            {
                m_PhotoItems[i].UpdateToggleImage(false);
            }
        }

        public void RefreshSelectButtonSprite(bool selectAll)
        {
            m_SelectAll = selectAll;
            m_SelectButton.image.overrideSprite = selectAll ? m_SelectAllSprite : m_SelectNoneSprite;
        }
    }
}
