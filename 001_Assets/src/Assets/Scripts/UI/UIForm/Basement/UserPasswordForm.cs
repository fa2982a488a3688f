/*
 * Extends PasswordForm with a close button. On open, the base setup runs first, and then the
 * button is bound to close the form with 0.3f.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 用户密码界面.
    /// </summary>
    public class UserPasswordForm : PasswordForm
    {
        [Space(5), SerializeField]
        private Button m_CloseButton = null;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            InitButtons();
        }

        private void InitButtons()
        {
            // Removing old listeners first keeps repeated openings from adding duplicate close
            // handlers.
            m_CloseButton.onClick.RemoveAllListeners();
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);
        }

        private void OnCloseButtonClickEvent() 
        { 
            Close(true, 0.3f);
        }
    }
}
