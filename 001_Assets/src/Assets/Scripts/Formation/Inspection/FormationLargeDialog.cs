/*
 * Shows a reusable modal for a check or upload. RefreshLargeDialog copies a
 * FormationLargeDialogInfo onto the title, message, progress icon, three buttons and a row of
 * per-item check results, and stores the info's three callbacks. Each button runs its stored
 * callback and hides the dialog. Cancel and confirm go through CloseDialog, while retry clears the
 * callbacks before invoking its own, so that it can reopen the dialog with fresh ones. Each frame
 * while the dialog is shown, the cancel button stays disabled and dimmed until the stored delay
 * time passes. Result texts come from GetCheckResults, whose lists depend on the location mode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    // 检查大对话框
    public class FormationLargeDialog : MonoBehaviour
    {
        // 小标题
        [SerializeField] private Text m_TitleText;
        // 提示内容
        [SerializeField] private Text m_MessageText;
        // 加载进度图标
        [SerializeField] private Image m_LoadingProgressImage;
        // 加载进度图标的动画器
        [SerializeField] private Animator m_LoadingProgressImageAnimator;
        // 加载中图标
        [Tooltip("加载中图标")]
        [SerializeField] private Sprite m_LoadingSprite;

        [Header("操作结果")]
        // 操作成功图标
        [Tooltip("操作成功图标")]
        [SerializeField] private Sprite m_SuccessSprite;
        // 操作失败图标
        [Tooltip("操作失败图标")]
        [SerializeField] private Sprite m_FailureSprite;

        [Header("操作按钮")]
        // 取消操作按钮
        [Tooltip("取消操作按钮")]
        [SerializeField] private Button m_CancelButton;
        [SerializeField] private Text m_CancelButtonText;
        // 重新操作按钮
        [Tooltip("重新操作按钮")]
        [SerializeField] private Button m_RetryButton;
        [SerializeField] private Text m_RetryButtonText;
        // 确认操作按钮
        [Tooltip("确认操作按钮")]
        [SerializeField] private Button m_ConfirmButton;
        [SerializeField] private Text m_ConfirmButtonText;

        private Action m_OnClickCancel = null;
        private Action m_OnClickRetry = null;
        private Action m_OnClickConfirm = null;

        [Header("检查结果")]
        // 检查结果的父物体
        [Tooltip("检查结果父物体")]
        [SerializeField] private RectTransform m_CheckResultsParent;
        // 检查结果图片
        [SerializeField] private Image[] m_CheckResultImages;
        // 检查结果支架成功图片
        [SerializeField] private Sprite m_ResultSuccessSprite;
        // 检查结果支架失败图片
        [SerializeField] private Sprite m_ResultFailureSprite;

        /// <summary>
        /// Marks the moment from which cancel becomes clickable. CloseDialog resets it to default
        /// (DateTime.MinValue), which is always in the past, so an unset delay leaves cancel
        /// enabled.
        /// </summary>
        private DateTime m_UploadDelayDateTime;

        /// <summary>
        /// Unity calls Update only while the object is active and the component enabled, so the
        /// countdown runs just while the dialog is shown.
        /// </summary>
        void Update()
        {
            RefreshCancelButtonAndText();
        }

        private void OnCancelButtonClickEvent()
        {
            m_OnClickCancel?.Invoke();
            CloseDialog();
        }
        private void OnRetryButtonClickEvent()
        {
            gameObject.SetActive(false);
            // The callback is copied and the fields are cleared before invoking it, because the
            // callback may call RefreshLargeDialog to show the dialog again; clearing afterwards
            // would wipe the callbacks that new call stored. Unlike CloseDialog, this leaves the
            // delay time as it was.
            Action onClickRetry = m_OnClickRetry;
            m_OnClickCancel = m_OnClickConfirm = m_OnClickRetry = null;
            onClickRetry?.Invoke();
        }
        private void OnConfirmButtonClickEvent()
        {
            m_OnClickConfirm?.Invoke();
            CloseDialog();
        }

        public void RefreshLargeDialog(FormationLargeDialogInfo info)
        {
            gameObject.SetActive(true);

            //按钮 
            m_CancelButton.onClick.RemoveAllListeners();   // 解绑所有事件 
            // Since each button's listeners are removed just before its add, calling
            // RefreshLargeDialog many times still leaves one handler per button.
            // RemoveAllListeners only drops listeners added from code, not ones set in the
            // Inspector.
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);
            m_RetryButton.onClick.RemoveAllListeners();
            m_RetryButton.onClick.AddListener(OnRetryButtonClickEvent);
            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);

            m_TitleText.text = info.Title;
            m_MessageText.text = info.Message;

            m_LoadingProgressImage.gameObject.SetActive(info.LoadProgressActive);
            m_LoadingProgressImage.rectTransform.rotation = Quaternion.identity;    // 重置进度图标旋转角度
            m_LoadingProgressImageAnimator.enabled = info.LoadProgressAnimatorEnabled;
            m_LoadingProgressImage.color = info.LoadProgressImageColor;
            // Status 0, 1 and 2 pick the loading, success and failure sprites, matching the
            // UploadStatus values. Any other byte, for example 7, falls back to the loading
            // sprite.
            m_LoadingProgressImage.overrideSprite = info.Status switch
            {
                0x00 => m_LoadingSprite,
                0x01 => m_SuccessSprite,
                0x02 => m_FailureSprite,
                _ => m_LoadingSprite,
            };

            // These replace any callbacks from an earlier showing. Null entries are allowed, since
            // the handlers call them with ?.Invoke.
            m_OnClickCancel = info.OnClickCancel;
            m_OnClickRetry = info.OnClickRetry;
            m_OnClickConfirm = info.OnClickConfirm;

            m_CancelButton.gameObject.SetActive(info.CancelButtonActive);
            m_RetryButton.gameObject.SetActive(info.RetryButtonActive);
            m_ConfirmButton.gameObject.SetActive(info.ConfirmButtonActive);


            RectTransform cancelButtonRectTransform = m_CancelButton.transform as RectTransform;
            RectTransform retryButtonRectTransform = m_RetryButton.transform as RectTransform;
            RectTransform confirmButtonRectTransform = m_ConfirmButton.transform as RectTransform;

            // 重置位置
            cancelButtonRectTransform.anchoredPosition = info.CancelButtonAnchoredPosition;
            retryButtonRectTransform.anchoredPosition = info.RetryButtonAnchoredPosition;
            confirmButtonRectTransform.anchoredPosition = info.ConfirmButtonAnchoredPosition;

            m_CancelButtonText.text = info.CancelButtonText;
            m_RetryButtonText.text = info.RetryButtonText;
            m_ConfirmButtonText.text = info.ConfirmButtonText;

            // Kept for RefreshCancelButtonAndText, which compares it with the clock each frame.
            m_UploadDelayDateTime = info.UploadDelayDateTime;

            // The result row is refreshed last, and it is only filled when CheckResultGroupActive
            // is true.
            UpdateCheckResult(info.LocationMode, info.CheckResultGroupActive, info.CheckResultArray);
        }

        public void CloseDialog()
        {
            gameObject.SetActive(false);
            // Once closed, the dialog holds no delegates from this showing.
            m_OnClickCancel = m_OnClickConfirm = m_OnClickRetry = null;

            m_UploadDelayDateTime = default;
        }

        private void RefreshCancelButtonAndText()
        {
            // There is nothing to update while the cancel button is hidden or its label is
            // unassigned.
            if (!m_CancelButton.gameObject.activeSelf || m_CancelButtonText == null) return;
            // Example: with the delay set five seconds ahead, span is about 5 s, so the button is
            // not interactable and its label is white at 0.6 alpha. Once the clock passes the
            // delay, TotalSeconds drops to zero or below, and the button becomes interactable with
            // full alpha.
            TimeSpan span = m_UploadDelayDateTime - DateTime.Now; bool cancelButtomInteractable = span.TotalSeconds <= 0; // 取消按钮可交互状态
            // The label's raycastTarget follows the button's interactable state.
            m_CancelButton.interactable = m_CancelButtonText.raycastTarget = cancelButtomInteractable;
            m_CancelButtonText.color = cancelButtomInteractable ? new Color(0xff / 255f, 0xff / 255f, 0xff / 255f, 1f) : new Color(0xff / 255f, 0xff / 255f, 0xff / 255f, 0.6f);// 取消按钮的颜色
        }

        /// <summary>
        /// Fills the result row. Slot i is shown only when both checkResults and the mode's
        /// description list have an entry i. It then gets the success or failure sprite and text
        /// according to checkResults[i]. Other slots are scaled to zero rather than deactivated, so
        /// their GameObjects stay active.
        /// </summary>
        private void UpdateCheckResult(LocationMode locationMode, bool active, bool[] checkResults)
        {
            m_CheckResultsParent.gameObject.SetActive(active);
            if (!active) return;
            // If either array is missing, the fill is skipped but the parent stays active from the
            // line above.
            if (m_CheckResultImages == null || checkResults == null)
            {
                Debug.LogError("检查结果的长度和显示结果长度不一致!");
                return;
            }

            // 获取不同定位模式下的检测描述
            (string[] successDescs, string[] failureDescs) = GetCheckResults(locationMode);

            // Example in QR mode with seven images and checkResults of length 6: the five
            // descriptions limit the visible slots to 0–4, and slots 5 and 6 are scaled to zero.
            for (var i = 0; i < m_CheckResultImages.Length; ++i)
            {
                if (i >= checkResults.Length || i >= successDescs.Length)
                {
                    m_CheckResultImages[i].transform.localScale = Vector3.zero;
                }
                else
                {
                    m_CheckResultImages[i].transform.localScale = Vector3.one;

                    Image checkResultBackgroundImage = m_CheckResultImages[i];
                    // Uses the first Text found under the slot, searching the image's own
                    // GameObject first, for the description.
                    Text checkResultText = m_CheckResultImages[i].GetComponentInChildren<Text>();
                    if (checkResults[i])
                    {
                        checkResultBackgroundImage.overrideSprite = m_ResultSuccessSprite;
                        checkResultText.text = successDescs[i];
                    }
                    else
                    {
                        checkResultBackgroundImage.overrideSprite = m_ResultFailureSprite;
                        checkResultText.text = failureDescs[i];
                    }
                }
            }
        }

        /// <summary>
        /// 根据定位模式获取检测结果
        /// </summary>
        /// <param name="locationMode">定位模式</param>
        /// <returns>检测结果</returns>
        private (string[] successDescs, string[] failureDescs) GetCheckResults(LocationMode locationMode)
        {
            // The success and failure arrays are built in parallel, so index i of each describes
            // the same check. UWB yields seven entries, and QR or any other mode yields five. New
            // arrays are built on every call.
            switch (locationMode)
            {
                case LocationMode.UWB:
                    // UWB定位模式 - 检查网络、空间、UWB基站、UWB信标、二维码、附属物、UGV
                    var successDescsUWB = new[]
                    {
                        GameEntry.Localization.GetString("60065"), // 检查网络
                        GameEntry.Localization.GetString("60067"), // 检查空间
                        GameEntry.Localization.GetString("60069"), // 检查UWB基站
                        GameEntry.Localization.GetString("60071"), // 检查UWB信标
                        GameEntry.Localization.GetString("60116"),  // 检查二维码
                        GameEntry.Localization.GetString("60112"),  // 检查附属物
                        GameEntry.Localization.GetString("60118")   // 检查UGV
                    };
                    var failureDescsUWB = new[]
                    {
                        GameEntry.Localization.GetString("60066"), // 检查失败，针对不同检查项有个特定的提示语，后面就不再赘述了
                        GameEntry.Localization.GetString("60068"), // 检查空间
                        GameEntry.Localization.GetString("60070"), // 检查UWB基站
                        GameEntry.Localization.GetString("60072"), // 检查UWB信标
                        GameEntry.Localization.GetString("60117"),  // 检查二维码
                        GameEntry.Localization.GetString("60113"),  // 检查附属物
                        GameEntry.Localization.GetString("60119")  // 检查UGV
                    };
                    return (successDescsUWB, failureDescsUWB);

                case LocationMode.QR:
                // Any mode not handled above falls through to the QR lists.
                default:
                    // 二维码定位模式 - 检查网络、空间、立杆、支架、多机二维码
                    var successDescsQR = new[]
                    {
                        GameEntry.Localization.GetString("60065"), // 检查网络
                        GameEntry.Localization.GetString("60067"), // 检查空间
                        GameEntry.Localization.GetString("60069"), // 检查立杆
                        GameEntry.Localization.GetString("60071"), // 检查支架
                        GameEntry.Localization.GetString("60114")  // 检查多机二维码
                    };
                    var failureDescsQR = new[]
                    {
                        GameEntry.Localization.GetString("60066"), // 检查失败
                        GameEntry.Localization.GetString("60068"), // 检查空间
                        GameEntry.Localization.GetString("60070"), // 检查立杆
                        GameEntry.Localization.GetString("60072"), // 检查支架
                        GameEntry.Localization.GetString("60115")  // 检查多机二维码
                    };
                    return (successDescsQR, failureDescsQR);
            }
        }

        // 上传舞步的状态(FormationLargeDialogInfo.Status)
        public enum UploadStatus : byte
        {
            /// <summary>
            /// These values equal the Status bytes that RefreshLargeDialog maps to sprites.
            /// </summary>
            Uploading = 0,
            Success = 1,
            Failure = 2
        }

        // 大对话框显示信息
        public struct FormationLargeDialogInfo
        {
            // 状态：0 加载中，1 成功，2 失败
            public byte Status;
            public string Title;
            public string Message;
            public bool LoadProgressActive;
            public bool LoadProgressAnimatorEnabled;
            public Color LoadProgressImageColor;
            public bool CancelButtonActive;
            public bool RetryButtonActive;
            public bool ConfirmButtonActive;
            public string CancelButtonText;
            public string RetryButtonText;
            public string ConfirmButtonText;
            /// <summary>
            /// Each value is applied as the button's anchoredPosition on every showing, so leaving
            /// it at its default places the button at (0, 0) from its anchor.
            /// </summary>
            public Vector2 CancelButtonAnchoredPosition;
            public Vector2 RetryButtonAnchoredPosition;
            public Vector2 ConfirmButtonAnchoredPosition;
            public Action OnClickCancel;
            public Action OnClickRetry;
            public Action OnClickConfirm;
            /// <summary>
            /// Cancel stays disabled until this time passes. Leaving it at default enables cancel
            /// at once.
            /// </summary>
            public DateTime UploadDelayDateTime;
            public LocationMode LocationMode;
            public bool CheckResultGroupActive;
            /// <summary>
            /// Entry i gives the outcome of check i, in the order GetCheckResults lists its
            /// descriptions. Null with CheckResultGroupActive true logs an error and leaves the row
            /// unfilled.
            /// </summary>
            public bool[] CheckResultArray;
        }
    }
}
