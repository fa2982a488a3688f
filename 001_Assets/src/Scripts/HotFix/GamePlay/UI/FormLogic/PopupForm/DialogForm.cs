/*
 * Generic popup dialog configured per open by a DialogParams object. OnOpen copies the title,
 * message, button texts, callbacks and user data into fields, activates the layout object matching
 * the mode, and pauses the game if asked. Every confirm, cancel or close button invokes its stored
 * callback with the user data and then closes the form. OnClose resumes the game when it was
 * paused and resets all fields, so the next open starts clean.
 */
using GameFramework.Localization;
using GameFramework;
using UnityEngine.UI;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class DialogForm : UGuiForm
    {
        [SerializeField] private Text m_TitleText;
        [SerializeField] private Text m_MessageText;
        [SerializeField] private GameObject[] m_ModeObjects;
        [Space(5f), SerializeField] private Button[] m_ConfirmButtons;
        [SerializeField] private Button[] m_CancelButtons;
        [SerializeField] private Button[] m_CloseButtons;
        [Space(5f), SerializeField] private Text[] m_ConfirmTexts;
        [SerializeField] private Text[] m_CancelTexts;
        [SerializeField] private Text[] m_CloseTexts;

        /// <summary>
        /// One-based index into m_ModeObjects selecting which layout is visible; 1 is the value
        /// restored on close.
        /// </summary>
        private int m_DialogMode = 1;
        private bool m_PauseGame = false;
        private object m_UserData;
        private GameFrameworkAction<object> m_OnClickConfirm;
        private GameFrameworkAction<object> m_OnClickCancel;
        private GameFrameworkAction<object> m_OnClickClose;

        public int DialogMode
        {
            get
            {
                return m_DialogMode;
            }
        }

        public bool PauseGame
        {
            get
            {
                return m_PauseGame;
            }
        }

        public object UserData
        {
            get
            {
                return m_UserData;
            }
        }

        /// <summary>
        /// Listeners are wired once at init; each click handler then reads whatever callbacks the
        /// current open stored.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            InitButtons();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // A null userData only logs a warning and leaves the fields as the last OnClose reset
            // them.
            DialogParams dialogParams = (DialogParams)userData;
            if (dialogParams == null)
            {
                Log.Warning("DialogParams is invalid.");
                return;
            }

            m_DialogMode = dialogParams.Mode;
            RefreshDialogMode();

            m_TitleText.text = dialogParams.Title;
            m_MessageText.text = dialogParams.Message;

            // The flag is stored before pausing so OnClose knows whether it must resume.
            m_PauseGame = dialogParams.PauseGame;
            RefreshPauseGame();

            m_UserData = dialogParams.UserData;

            RefreshConfirmText(dialogParams.ConfirmText);
            m_OnClickConfirm = dialogParams.OnClickConfirm;

            RefreshCancelText(dialogParams.CancelText);
            m_OnClickCancel = dialogParams.OnClickCancel;

            RefreshCloseText(dialogParams.CloseText);
            m_OnClickClose = dialogParams.OnClickClose;
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            // Resumes before m_PauseGame is cleared below; reversing the order would leave the
            // game paused.
            if (m_PauseGame)
            {
                GameEntry.Base.ResumeGame();
            }

            m_DialogMode = 1;
            m_TitleText.text = string.Empty;
            m_MessageText.text = string.Empty;
            m_PauseGame = false;
            m_UserData = null;
            RefreshConfirmText(string.Empty);
            m_OnClickConfirm = null;
            RefreshCancelText(string.Empty);
            m_OnClickCancel = null;
            RefreshCloseText(string.Empty);
            m_OnClickClose = null;

            base.OnClose(isShutdown, userData);
        }

        private void InitButtons()
        {
            for (int i = 0; i < m_ConfirmButtons.Length; i++)
            {
                // Clearing first keeps a button from ending up with duplicate handlers if init
                // runs more than once.
                m_ConfirmButtons[i].onClick.RemoveAllListeners();
                m_ConfirmButtons[i].onClick.AddListener(OnConfirmButtonClickEvent);
            }

            for (int i = 0; i < m_CancelButtons.Length; i++)
            {
                m_CancelButtons[i].onClick.RemoveAllListeners();
                m_CancelButtons[i].onClick.AddListener(OnCancelButtonClickEvent);
            }

            for (int i = 0; i < m_CloseButtons.Length; i++)
            {
                m_CloseButtons[i].onClick.RemoveAllListeners();
                m_CloseButtons[i].onClick.AddListener(OnCloseButtonClickEvent);
            }
        }

        /// <summary>
        /// The callback runs before the close starts, with the user data supplied at open.
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            m_OnClickConfirm?.Invoke(m_UserData);
            Close(true, 0.3f);
        }

        private void OnCancelButtonClickEvent()
        {
            m_OnClickCancel?.Invoke(m_UserData);
            Close(true, 0.3f);
        }

        private void OnCloseButtonClickEvent()
        {
            m_OnClickClose?.Invoke(m_UserData);
            Close(true, 0.3f);
        }

        /// <summary>
        /// Mode values are one-based: mode 2 activates only m_ModeObjects[1]. A mode of 0 or above
        /// the array length hides every object.
        /// </summary>
        private void RefreshDialogMode()
        {
            for (int i = 1; i <= m_ModeObjects.Length; i++)
            {
                m_ModeObjects[i - 1].SetActive(i == m_DialogMode);
            }
        }

        private void RefreshPauseGame()
        {
            if (m_PauseGame)
            {
                GameEntry.Base.PauseGame();
            }
        }

        /// <summary>
        /// An empty or null text falls back to a localized string looked up by a fixed key. All
        /// label copies are set alike so every layout shows the same text.
        /// </summary>
        private void RefreshConfirmText(string confirmText)
        {
            if (string.IsNullOrEmpty(confirmText))
            {
                confirmText = GameEntry.Localization.GetString("90002");
            }

            for (int i = 0; i < m_ConfirmTexts.Length; i++)
            {
                m_ConfirmTexts[i].text = confirmText;
            }
        }

        private void RefreshCancelText(string cancelText)
        {
            if (string.IsNullOrEmpty(cancelText))
            {
                cancelText = GameEntry.Localization.GetString("90001");
            }

            for (int i = 0; i < m_CancelTexts.Length; i++)
            {
                m_CancelTexts[i].text = cancelText;
            }
        }

        private void RefreshCloseText(string otherText)
        {
            if (string.IsNullOrEmpty(otherText))
            {
                otherText = GameEntry.Localization.GetString("90003");
            }

            for (int i = 0; i < m_CloseTexts.Length; i++)
            {
                m_CloseTexts[i].text = otherText;
            }
        }
    }
}
