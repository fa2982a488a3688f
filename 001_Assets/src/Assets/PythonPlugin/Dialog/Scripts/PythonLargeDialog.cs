/*
 * Drives one reusable dialog whose whole content is reset by each RefreshLargeDialog call from a
 * PythonLargeDialogInfo value: title, message, status icon, and the visibility, position, label
 * and callback of each of three buttons. Status chooses the icon sprite and its layout. Cancel and
 * Confirm run their stored callback and then call CloseDialog, which hides the dialog and clears
 * all three callbacks. Retry works the other way round: it hides the dialog and clears the
 * callbacks before invoking, so the retry callback can call RefreshLargeDialog again and keep the
 * new callbacks it installs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class PythonLargeDialog : MonoBehaviour
    {
        /// <summary>
        /// Because this is a struct, fields left unset take default values. Strings and actions are
        /// null, the Active flags are false (so those buttons are hidden), positions are
        /// Vector2.zero, and LoadProgressImageColor is (0,0,0,0), which is fully transparent.
        /// </summary>
        public struct PythonLargeDialogInfo
        {
            /// <summary>
            /// 操作结果状态码 0 加载中  1 成功  2 失败
            /// </summary>
            public byte Status;

            /// <summary>
            /// 弹框标题
            /// </summary>
            public string Title;

            /// <summary>
            /// 弹框描述
            /// </summary>
            public string Message;

            /// <summary>
            /// 是否启用图片组件的动画器
            /// </summary>
            public bool LoadProgressAnimatorEnabled;

            /// <summary>
            /// 图片着色颜色
            /// </summary>
            public Color LoadProgressImageColor;

            /// <summary>
            /// 取消按钮是否显示
            /// </summary>
            public bool CancelButtonActive;

            /// <summary>
            /// 重试按钮是否显示
            /// </summary>
            public bool RetryButtonActive;

            /// <summary>
            /// 确认按钮是否显示
            /// </summary>
            public bool ConfirmButtonActive;

            /// <summary>
            /// 取消按钮文本
            /// </summary>
            public string CancelButtonText;

            /// <summary>
            /// 重试按钮文本
            /// </summary>
            public string RetryButtonText;

            /// <summary>
            /// 确认按钮文本
            /// </summary>
            public string ConfirmButtonText;

            /// <summary>
            /// 取消按钮锚点
            /// </summary>
            public Vector2 CancelButtonAnchoredPosition;
            /// <summary>      
            /// 重试按钮锚点
            /// </summary>
            public Vector2 RetryButtonAnchoredPosition;

            /// <summary>
            /// 确认按钮锚点
            /// </summary>
            public Vector2 ConfirmButtonAnchoredPosition;

            /// <summary>
            /// 取消按钮弹框事件
            /// </summary>
            public Action OnClickCancel;

            /// <summary>
            /// 重试按钮弹框事件
            /// </summary>
            public Action OnClickRetry;

            /// <summary>
            /// 确认按钮弹框事件
            /// </summary>
            public Action OnClickConfirm;
        }

        /// <summary>
        /// 弹框标题
        /// </summary>
        [SerializeField] private Text m_TitleText;

        /// <summary>
        /// 弹框描述
        /// </summary>
        [SerializeField] private Text m_MessageText;

        /// <summary>
        /// 操作结果图片
        /// </summary>
        [SerializeField] private Image m_LoadingProgressImage;

        /// <summary>
        /// 操作结果图片播放动画器
        /// </summary>
        [SerializeField] private Animator m_LoadingProgressImageAnimator;

        /// <summary>
        /// 加载中图标
        /// </summary>
        [SerializeField, Tooltip("加载中图标")] private Sprite m_LoadingSprite;

        /// <summary>
        /// 操作成功图标
        /// </summary>
        [Header("操作结果")]
        [SerializeField, Tooltip("操作成功图标")] private Sprite m_SuccessSprite;

        /// <summary>
        /// 操作失败图标
        /// </summary>
        [SerializeField, Tooltip("操作失败图标")] private Sprite m_FailureSprite;

        /// <summary>
        /// 取消操作按钮
        /// </summary>
        [Header("操作按钮")]
        [SerializeField, Tooltip("取消操作按钮")] private Button m_CancelButton;

        /// <summary>
        /// 取消操作按钮文本
        /// </summary>
        [SerializeField] private Text m_CancelButtonText;

        /// <summary>
        /// 重新操作按钮
        /// </summary>
        [SerializeField, Tooltip("重新操作按钮")] private Button m_RetryButton;

        /// <summary>
        /// 重新操作按钮文本
        /// </summary>
        [SerializeField] private Text m_RetryButtonText;

        /// <summary>
        /// 确认操作按钮
        /// </summary>
        [SerializeField, Tooltip("确认操作按钮")] private Button m_ConfirmButton;

        /// <summary>
        /// 确认操作按钮文本
        /// </summary>
        [SerializeField] private Text m_ConfirmButtonText;

        /// <summary>
        /// 取消操作事件
        /// </summary>
        private Action m_OnClickCancel;

        /// <summary>
        /// 重新操作事件
        /// </summary>
        private Action m_OnClickRetry;

        /// <summary>
        /// 确认操作事件
        /// </summary>
        private Action m_OnClickConfirm;

        /// <summary>
        /// 弹框关闭事件
        /// </summary>
        private void OnCancelButtonClickEvent()
        {
            // The callback runs before CloseDialog. If it reopens the dialog through
            // RefreshLargeDialog, CloseDialog then hides it again and drops the callbacks that
            // were just installed.
            m_OnClickCancel?.Invoke();
            CloseDialog();
        }

        /// <summary>
        /// 重新操作事件
        /// </summary>
        private void OnRetryButtonClickEvent()
        {
            gameObject.SetActive(false);
            // The callback is copied to a local variable first so that clearing the fields on the
            // next line does not lose it.
            Action onClickRetry = m_OnClickRetry;
            m_OnClickCancel = m_OnClickConfirm = m_OnClickRetry = null;
            // Clearing happens before the invoke, so callbacks set by a RefreshLargeDialog call
            // inside this callback survive. That call also reactivates the dialog.
            onClickRetry?.Invoke();
        }

        /// <summary>
        /// 弹框确认点击事件
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            m_OnClickConfirm?.Invoke();
            CloseDialog();
        }

        /// <summary>
        /// 软件同步Python源码弹框
        /// </summary>
        /// <param name="info">弹框参数</param>
        public void RefreshLargeDialog(PythonLargeDialogInfo info)
        {
            // The dialog is activated first, and every refresh rebinds all three buttons.
            gameObject.SetActive(true);

            // Removing listeners before adding one keeps each button at a single runtime handler
            // across repeated refreshes. Without it, one click would fire the callback once per
            // refresh.
            m_CancelButton.onClick.RemoveAllListeners();
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);

            m_RetryButton.onClick.RemoveAllListeners();
            m_RetryButton.onClick.AddListener(OnRetryButtonClickEvent);

            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);

            m_TitleText.text = info.Title;
            m_MessageText.text = info.Message;

            RectTransform additionalImageRectTransform = m_LoadingProgressImage.rectTransform;
            // Rotation is reset so the icon starts each refresh unrotated, whether or not the
            // animator is enabled on the next line.
            additionalImageRectTransform.rotation = Quaternion.identity;
            m_LoadingProgressImageAnimator.enabled = info.LoadProgressAnimatorEnabled;
            // If the caller leaves this unset, the default color is transparent and the icon is
            // invisible.
            m_LoadingProgressImage.color = info.LoadProgressImageColor;

            //状态
            switch (info.Status)
            {
                //成功
                case 1:
                    {
                        // Success uses a wide 390x175 icon placed at y -220.
                        additionalImageRectTransform.anchoredPosition = new Vector2(0, -220);
                        additionalImageRectTransform.sizeDelta = new Vector2(390, 175);
                        // overrideSprite changes the shown sprite without touching the Image's own
                        // sprite field.
                        m_LoadingProgressImage.overrideSprite = m_SuccessSprite;
                    }
                    break;
                //失败
                case 2:
                    {
                        // Failure uses a 100x100 icon at the same y -220 as success.
                        additionalImageRectTransform.anchoredPosition = new Vector2(0, -220);
                        additionalImageRectTransform.sizeDelta = new Vector2(100, 100);
                        m_LoadingProgressImage.overrideSprite = m_FailureSprite;
                    }
                    break;
                //加载中
                case 0:
                // Any status other than 1 or 2, for example 0 or 7, falls through to the loading
                // layout.
                default:
                    {
                        // The loading icon sits 15 units lower than the result icons, at y -235
                        // instead of -220.
                        additionalImageRectTransform.anchoredPosition = new Vector2(0, -235);
                        additionalImageRectTransform.sizeDelta = new Vector2(100, 100);
                        m_LoadingProgressImage.overrideSprite = m_LoadingSprite;
                    }
                    break;
            }

            // A null callback is allowed, because every click handler invokes through ?.Invoke.
            m_OnClickCancel = info.OnClickCancel;
            m_OnClickRetry = info.OnClickRetry;
            m_OnClickConfirm = info.OnClickConfirm;

            // Visibility does not depend on the callbacks. A visible button with a null callback
            // still closes the dialog (Cancel or Confirm) or hides it (Retry).
            m_CancelButton.gameObject.SetActive(info.CancelButtonActive);
            m_RetryButton.gameObject.SetActive(info.RetryButtonActive);
            m_ConfirmButton.gameObject.SetActive(info.ConfirmButtonActive);

            var cancelButtonRectTransform = m_CancelButton.transform as RectTransform;
            var retryButtonRectTransform = m_RetryButton.transform as RectTransform;
            var confirmButtonRectTransform = m_ConfirmButton.transform as RectTransform;

            // Positions are applied on every refresh. An unset position of Vector2.zero puts the
            // button at its anchor.
            cancelButtonRectTransform.anchoredPosition = info.CancelButtonAnchoredPosition;
            retryButtonRectTransform.anchoredPosition = info.RetryButtonAnchoredPosition;
            confirmButtonRectTransform.anchoredPosition = info.ConfirmButtonAnchoredPosition;

            m_CancelButtonText.text = info.CancelButtonText;
            m_RetryButtonText.text = info.RetryButtonText;
            m_ConfirmButtonText.text = info.ConfirmButtonText;
        }

        /// <summary>
        /// 关闭当前弹框并清除缓存数据
        /// </summary>
        public void CloseDialog()
        {
            // Cancel and Confirm call this after their callback has run. Outside code can also
            // call it to dismiss the dialog without running any callback.
            gameObject.SetActive(false);
            // Clearing the callbacks means none carries into the next refresh or is kept alive by
            // the hidden dialog.
            m_OnClickCancel = m_OnClickConfirm = m_OnClickRetry = null;
        }
    }
}
