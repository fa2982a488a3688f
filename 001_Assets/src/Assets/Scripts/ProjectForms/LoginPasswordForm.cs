/*
 * Adds return, minimize and quit buttons to the inherited password form. Their click handlers are
 * wired each time the form opens, after the base open logic has run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class LoginPasswordForm : PasswordForm
    {
        [Space(5f), SerializeField] private Button m_ReturnButton;
        [SerializeField] private Button m_MinButton;
        [SerializeField] private Button m_ShutdownButton;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            InitButtons();
        }

        /// <summary>
        /// Listeners are removed before they are added, so opening the same form instance again
        /// does not stack handlers and fire an action more than once.
        /// </summary>
        private void InitButtons()
        {
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_MinButton.onClick.RemoveAllListeners();
            m_MinButton.onClick.AddListener(OnMinButtonClickEvent);
            m_ShutdownButton.onClick.RemoveAllListeners();
            m_ShutdownButton.onClick.AddListener(OnShutdownButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        private void OnMinButtonClickEvent()
        {
            WindowUtility.MinimizeWindow();
        }

        private void OnShutdownButtonClickEvent()
        {
            UnityGameFramework.Runtime.GameEntry.Shutdown(ShutdownType.Quit);
        }
    }
}
