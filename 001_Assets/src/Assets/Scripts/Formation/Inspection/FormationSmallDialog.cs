/*
 * Shows a two-button prompt. RefreshSmallDialog activates it, sets the title and message, rebinds
 * both buttons and stores the caller's cancel and confirm callbacks. A click runs the matching
 * callback, and CloseDialog then hides the dialog and drops both callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    // 检查小对话框
    public class FormationSmallDialog : MonoBehaviour
    {
        // 小标题
        [SerializeField] private Text m_TitleText;
        // 提示内容
        [SerializeField] private Text m_MessageText;
        // 取消按钮
        [SerializeField] private Button m_CancelButton;
        // 确认按钮
        [SerializeField] private Button m_ConfirmButton;

        // 取消回调
        private Action m_OnClickCancel = null;
        // 确认回调
        private Action m_OnClickConfirm = null;

        private void OnFormationTipsPanelCancelButtonClickEvent()
        {
            // The callback runs while the dialog is still shown. CloseDialog afterwards hides it
            // and clears whatever callbacks are stored at that point.
            m_OnClickCancel?.Invoke();
            CloseDialog();
        }
        private void OnFormationTipsPanelConfirmButtonClickEvent()
        {
            m_OnClickConfirm?.Invoke();
            CloseDialog();
        }

        public void CloseDialog()
        {
            gameObject.SetActive(false);
            m_OnClickCancel = m_OnClickConfirm = null;
        }

        public void RefreshSmallDialog(FormationSmallDialogInfo info)
        {
            gameObject.SetActive(true);

            //按钮
            m_CancelButton.onClick.RemoveAllListeners();   // 解绑所有事件
            // Each button's listeners are cleared before the add, so repeated calls leave one
            // handler per button.
            m_CancelButton.onClick.AddListener(OnFormationTipsPanelCancelButtonClickEvent);
            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnFormationTipsPanelConfirmButtonClickEvent);

            m_TitleText.text = info.Title;
            m_MessageText.text = info.Message;

            m_OnClickCancel = info.OnClickCancel;
            m_OnClickConfirm = info.OnClickConfirm;
        }

        // 小对话框显示信息
        public struct FormationSmallDialogInfo
        {
            public string Title;
            public string Message;
            public Action OnClickCancel;
            public Action OnClickConfirm;
        }
    }
}
