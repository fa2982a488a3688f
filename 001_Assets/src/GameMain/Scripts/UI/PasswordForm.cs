/*
 * Drives a two-step password reset. The verify group takes a phone number or email and a code,
 * then the reset group takes the new password twice. Each step queues an HTTP request, and the
 * reply comes back as a subscribed event. The sessid returned with the sent code is put in the
 * sendsessid header for the code check and for the reset. That header is removed while the form is
 * open and restored from the saved login session on close. Every message to the user goes through
 * one fade tween, which is killed before a new one starts.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using LitJson;
using GameFramework.Event;

namespace GameMain
{
    public class PasswordForm : UGuiForm
    {
        [SerializeField]
        private Image m_PromptImage = null;

        [SerializeField]
        private Text m_TipsText = null;
        /// <summary>
        /// Single fade animation for m_TipsText; every handler kills it before starting the next so
        /// messages do not overlap, and OnClose kills it for good.
        /// </summary>
        private Tween m_TextTween = null;

        [Space(5f)]
        [SerializeField]
        private Transform m_VerifyGroup = null; // 验证邮箱/手机的 UI 控件组的父对象

        [SerializeField]
        private InputField m_PhoneNumberInputField = null;
        /// <summary>
        /// Account typed by the user, either a phone number or an email; prefilled from the saved
        /// PhoneNumber setting on open.
        /// </summary>
        private string m_AccountNumber = null;
        /// <summary>
        /// Session id returned with the send-code reply; it is required before the code can be
        /// checked or Next accepted, and it is sent as the sendsessid header on the check and reset
        /// requests.
        /// </summary>
        private string m_PasswordSessid = null;
        /// <summary>
        /// Pending error for the entered code, where null means the server has confirmed the last
        /// code. It is set to the incorrect-code text on every code edit and cleared only by a
        /// status 1 check reply, which keeps Next blocked until then.
        /// </summary>
        private string m_VerifyCodeTips = null;

        [SerializeField]
        private InputField m_VerificationCodeInputField = null;
        private string m_VerifyCode = null;

        [SerializeField]
        private Button m_SendVerificationCodeButton = null;

        [SerializeField]
        private Text m_SendVerificationCodeText = null;
        /// <summary>
        /// Countdown tween that keeps the send button disabled; it is killed on re-send and on
        /// close.
        /// </summary>
        private Tween m_CountDownTween = null;

        [Space(3f)]
        [SerializeField]
        private Button m_NextButton = null;

        [Space(3f)]
        [SerializeField]
        private Transform m_ResetGroup = null; // 重置密码的 UI 控件组的父对象

        [SerializeField]
        private InputField m_NewPasswordInputField = null;
        /// <summary>
        /// Set from the field's onEndEdit and compared with verifyPassword on confirm.
        /// </summary>
        private string newPassword = null;

        [SerializeField]
        private InputField m_VerifyPasswordInputField = null;
        private string verifyPassword = null;

        [SerializeField]
        private Button m_ConfirmButton = null;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // The login session header is dropped so the reset requests start without it; OnClose
            // puts it back.
            GameEntry.Http.RemoveRequestHeader("sendsessid");
            InitPasswordForm();

            // OnClose mirrors these four subscriptions with Unsubscribe. The failure event is not
            // filtered by request, so any failed web request while this form is open shows the
            // generic tip.
            GameEntry.Event.Subscribe(GetVerifyCodeWhenResetPasswordResponse.EventId, OnGetVerifyCodeWhenResetPasswordResponse);
            GameEntry.Event.Subscribe(GetVerifyCodeStatusWhenResetPasswordResponse.EventId, OnGetVerifyCodeStatusWhenResetPasswordResponse);
            GameEntry.Event.Subscribe(ResetPasswordResponse.EventId, OnResetPasswordResponse);
            GameEntry.Event.Subscribe(WebRequestFailureEventArgs.EventId, OnWebRequestFailure);

        }
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // The string NullValue is treated like an empty setting, so no header is restored for
            // it.
            string sessid = GameEntry.Setting.GetString("LoginSessid");
            if (!string.IsNullOrEmpty(sessid) && sessid != "NullValue")
            {
                GameEntry.Http.AddRequestHeader("sendsessid", sessid);
            }

            // Both tweens are killed so their callbacks cannot touch the form's texts after it
            // closes.
            m_CountDownTween?.Kill();
            m_CountDownTween = null;

            m_TextTween?.Kill();
            m_TextTween = null;

            GameEntry.Event.Unsubscribe(GetVerifyCodeWhenResetPasswordResponse.EventId, OnGetVerifyCodeWhenResetPasswordResponse);
            GameEntry.Event.Unsubscribe(GetVerifyCodeStatusWhenResetPasswordResponse.EventId, OnGetVerifyCodeStatusWhenResetPasswordResponse);
            GameEntry.Event.Unsubscribe(ResetPasswordResponse.EventId, OnResetPasswordResponse);
            GameEntry.Event.Unsubscribe(WebRequestFailureEventArgs.EventId, OnWebRequestFailure);
        }

        /// <summary>
        /// Handles the reply to the send-code request. The button was disabled on click, so every
        /// non-success branch re-enables it.
        /// </summary>
        private void OnGetVerifyCodeWhenResetPasswordResponse(object sender, GameEventArgs e)
        {
            GetVerifyCodeWhenResetPasswordResponse getVerifyCodeWhenResetPasswordResponse = e as GetVerifyCodeWhenResetPasswordResponse;
            if (getVerifyCodeWhenResetPasswordResponse == null)
            {
                return;
            }

            // The sessid is stored before the status is examined, so a failure reply also replaces
            // any earlier value.
            m_PasswordSessid = getVerifyCodeWhenResetPasswordResponse.sessid;

            Debug.Log(string.Format("重置密码时发送手机验证码的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}, " +
                "sessid: {4}. {5:HH:mm:ss}", getVerifyCodeWhenResetPasswordResponse.status, getVerifyCodeWhenResetPasswordResponse.tips,
                getVerifyCodeWhenResetPasswordResponse.data, getVerifyCodeWhenResetPasswordResponse.uploadTimes, getVerifyCodeWhenResetPasswordResponse.sessid, DateTime.Now));

            switch (getVerifyCodeWhenResetPasswordResponse.status)
            {
                // On success the button stays disabled and the countdown started on click keeps
                // running.
                case 1: // 成功
                    
                    break;

                case 204: // InValid Request
                case 210: // 验证码发送不成功!
                    // These two statuses show the server's own tip. The button is re-enabled so
                    // the user can retry at once, while the countdown text keeps running until its
                    // own completion.
                    m_SendVerificationCodeButton.interactable = true;
                    m_TextTween?.Kill();

                    m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, getVerifyCodeWhenResetPasswordResponse.tips, 2f);
                    break;

                default:
                    // Any other status shows the localized fallback and also re-enables sending.
                    string tips = GameEntry.Localization.GetString("10039"); // 验证码获取失败，请稍后重试
                    m_SendVerificationCodeButton.interactable = true;
                    m_TextTween?.Kill();
                    m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                    break;
            }
        }

        /// <summary>
        /// Handles the reply to checking the entered code; for the flow, its job is to set or clear
        /// m_VerifyCodeTips, which Next then reads.
        /// </summary>
        private void OnGetVerifyCodeStatusWhenResetPasswordResponse(object sender, GameEventArgs e)
        {
            GetVerifyCodeStatusWhenResetPasswordResponse getVerifyCodeStatusWhenResetPasswordResponse = e as GetVerifyCodeStatusWhenResetPasswordResponse;
            if (getVerifyCodeStatusWhenResetPasswordResponse == null)
            {
                return;
            }

            Debug.Log(string.Format("重置密码时获取输入验证码的状态的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}." +
                " {4:HH:mm:ss}", getVerifyCodeStatusWhenResetPasswordResponse.status, getVerifyCodeStatusWhenResetPasswordResponse.tips,
                getVerifyCodeStatusWhenResetPasswordResponse.data, getVerifyCodeStatusWhenResetPasswordResponse.uploadTimes, DateTime.Now));

            switch (getVerifyCodeStatusWhenResetPasswordResponse.status)
            {
                case 1: // 输入的验证码符合要求，获取下一步操作
                    // Clearing the pending error is what later lets OnNextButtonClickEvent switch
                    // to the reset group.
                    m_VerifyCodeTips = null;
                    break;

                case 205: // 参数错误
                case 214: // 用户没有注册
                    // The server tip wins, with the localized 10020 text as the fallback when it
                    // is empty; the value is kept so a Next click repeats it.
                    m_VerifyCodeTips = string.IsNullOrEmpty(getVerifyCodeStatusWhenResetPasswordResponse.tips) ?
                        GameEntry.Localization.GetString("10020") : getVerifyCodeStatusWhenResetPasswordResponse.tips;

                    m_TextTween?.Kill();
                    m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage,
                        m_VerifyCodeTips, 2f);
                    break;

                default:
                    string tips = GameEntry.Localization.GetString("10039"); // 验证码获取失败，请稍后重试
                    // Stored as well, so Next shows the same failure message.
                    m_VerifyCodeTips = tips;
                    m_TextTween?.Kill();
                    m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                    break;
            }
        }

        /// <summary>
        /// Status 1 closes the form, 211 shows the server's tip, and anything else shows the
        /// localized fallback.
        /// </summary>
        private void OnResetPasswordResponse(object sender, GameEventArgs e)
        {
            ResetPasswordResponse resetPasswordResponse = e as ResetPasswordResponse;
            if (resetPasswordResponse == null)
            {
                return;
            }

            Debug.Log(string.Format("重新设置密码的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}. {4:HH:mm:ss}",
                resetPasswordResponse.status, resetPasswordResponse.tips, resetPasswordResponse.data,
                resetPasswordResponse.uploadTimes, DateTime.Now));

            switch (resetPasswordResponse.status)
            {
                case 1: // 操作成功
                    // Closing on success also runs OnClose, which restores the login header.
                    Close(true, 0.3f);
                    break;

                case 211: // 密码修改失败！
                    m_TextTween?.Kill();
                    m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, resetPasswordResponse.tips, 2f);
                    break;

                default:
                    string tips = GameEntry.Localization.GetString("10039"); // 验证码获取失败，请稍后重试
                    m_TextTween?.Kill();
                    m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                    break;
            }
        }

        private void OnWebRequestFailure(object sender, GameEventArgs e)
        {
            WebRequestFailureEventArgs webRequestFailureEventArgs = e as WebRequestFailureEventArgs;
            if (webRequestFailureEventArgs == null)
            {
                return;
            }

            // UserData is read as the request packet so its type name can go into the log.
            WebRequestPacketBase webRequestPacketBase = webRequestFailureEventArgs.UserData as WebRequestPacketBase;
            Debug.LogError($"{webRequestPacketBase.GetType()}网络请求数据失败, ErrorMessage: {webRequestFailureEventArgs.ErrorMessage}! {DateTime.Now:HH:mm:ss:fff}");

            string tips = GameEntry.Localization.GetString("10029"); // 请求失败！请返回稍后重试！
            m_TextTween?.Kill();
            m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
        }

        /// <summary>
        /// Resets the form to its initial state and rewires all UI callbacks; OnOpen calls it
        /// before the response events are subscribed.
        /// </summary>
        private void InitPasswordForm()
        {
            m_TextTween?.Kill();
            m_TextTween = null;

            if (m_PromptImage)
            {
                m_PromptImage.gameObject.SetActive(false);
            }
            m_TipsText.text = null;

            // All per-attempt state is cleared on each open, so a new attempt needs a fresh code
            // and sessid.
            m_PasswordSessid = m_VerifyCode = newPassword = verifyPassword = m_VerifyCodeTips = null;

            m_AccountNumber = GameEntry.Setting.GetString("PhoneNumber", null);
            // An empty or NullValue setting leaves the field blank.
            m_AccountNumber = string.IsNullOrEmpty(m_AccountNumber) || m_AccountNumber == "NullValue" ? null : m_AccountNumber;
            m_PhoneNumberInputField.text = m_AccountNumber;
            m_VerificationCodeInputField.text = m_NewPasswordInputField.text = m_VerifyPasswordInputField.text = null;

            // A countdown left from a previous open is stopped, and the button label is reset to
            // the send text.
            m_CountDownTween?.Kill();
            m_SendVerificationCodeButton.interactable = true;
            m_SendVerificationCodeText.text = GameEntry.Localization.GetString("10006");

            // Every open starts on the verify step.
            ShowOrHideVerifyGroupOrResetGroup(true);

            // InitPasswordForm runs on every open, so each listener is removed before it is added;
            // otherwise each event would fire the handler once per open.
            m_PhoneNumberInputField.onEndEdit.RemoveAllListeners();
            m_PhoneNumberInputField.onEndEdit.AddListener(OnPhoneNumberInputFieldEndEdit);

            m_VerificationCodeInputField.onEndEdit.RemoveAllListeners();
            m_VerificationCodeInputField.onEndEdit.AddListener(OnVerificationCodeInputFieldEndEdit);

            m_SendVerificationCodeButton.onClick.RemoveAllListeners();
            m_SendVerificationCodeButton.onClick.AddListener(OnSendVerificationCodeButtonClickEvent);

            m_NextButton.onClick.RemoveAllListeners();
            m_NextButton.onClick.AddListener(OnNextButtonClickEvent);

            m_NewPasswordInputField.onEndEdit.RemoveAllListeners();
            m_NewPasswordInputField.onEndEdit.AddListener(OnNewPasswordInputFieldEndEdit);

            m_VerifyPasswordInputField.onEndEdit.RemoveAllListeners();
            m_VerifyPasswordInputField.onEndEdit.AddListener(OnVerifyPasswordInputFieldEndEdit);

            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
        }

        private void ShowOrHideVerifyGroupOrResetGroup(bool actived)
        {
            // The two groups are set to opposite states, so exactly one step is visible.
            m_VerifyGroup.gameObject.SetActive(actived);
            m_ResetGroup.gameObject.SetActive(!actived);
        }

        /// <summary>
        /// 当输入手机号结束编辑时检查合法性
        /// </summary>
        /// <param name="value">输入的手机号</param>
        private void OnPhoneNumberInputFieldEndEdit(string value)
        {
            // The value is stored even when invalid; the other handlers run the same check again
            // before using it.
            m_AccountNumber = value;

            // A value passes if it matches either the phone pattern or the email pattern.
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string tips = GameEntry.Localization.GetString("10018"); // 您输入的手机号/邮箱有误，请确认后重新输入
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
            }
        }

        /// <summary>
        /// 当验证码输入框结束编辑时
        /// </summary>
        /// <param name="value">输入的字符</param>
        private void OnVerificationCodeInputFieldEndEdit(string value)
        {
            m_VerifyCode = value;
            // The incorrect-code text is set before any check, so a newly typed code counts as
            // wrong until the server confirms it.
            m_VerifyCodeTips = GameEntry.Localization.GetString("10020"); // 您输入的验证码不正确!

            // 尚未输入或输入手机号不规范
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string tips = GameEntry.Localization.GetString("10018"); // 您输入的手机号/邮箱有误，请确认后重新输入
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            // 验证码发送失败
            if (string.IsNullOrEmpty(m_PasswordSessid))
            {
                string tips = GameEntry.Localization.GetString("10020"); // 您输入的验证码不正确!
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            // 没输入验证码
            if (string.IsNullOrEmpty(m_VerifyCode))
            {
                return;
            }

            // The sessid from the send-code reply is attached as a header before the check request
            // is queued.
            GameEntry.Http.AddRequestHeader("sendsessid", m_PasswordSessid);
            GetVerifyCodeStatusWhenResetPasswordRequest request = GetVerifyCodeStatusWhenResetPasswordRequest.Create(m_AccountNumber, m_VerifyCode);
            GameEntry.Http.AddWebRequest(request);
        }

        /// <summary>
        /// 当新密码输入结束时
        /// </summary>
        /// <param name="value">输入的密码</param>
        private void OnNewPasswordInputFieldEndEdit(string value)
        {
            newPassword = value;
        }

        /// <summary>
        /// 当验证密码输入结束时
        /// </summary>
        /// <param name="value">输入的密码</param>
        private void OnVerifyPasswordInputFieldEndEdit(string value)
        {
            verifyPassword = value;
        }

        private void OnSendVerificationCodeButtonClickEvent()
        {
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string tips = GameEntry.Localization.GetString("10018"); // 您输入的手机号/邮箱有误，请确认后重新输入
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            // The countdown starts before the request is queued, disabling the button at once so a
            // second click cannot send again.
            VerificationCodeCountDown();
            // The header is removed so the send request never carries a sessid from an earlier
            // attempt or from the login session.
            GameEntry.Http.RemoveRequestHeader("sendsessid");
            GetVerifyCodeWhenResetPasswordRequest request = GetVerifyCodeWhenResetPasswordRequest.Create(m_AccountNumber);
            GameEntry.Http.AddWebRequest(request);
        }

        /// <summary>
        /// Disables the send button and runs a countdown over 60 seconds; the previous countdown is
        /// killed first so only one drives the label.
        /// </summary>
        private void VerificationCodeCountDown()
        {
            m_SendVerificationCodeButton.interactable = false;

            // The update callback prints the value with no decimals, e.g. 59.4 shows as 59; the
            // completion callback restores the send label and re-enables the button.
            const float countdownSeconds = 60f;
            m_CountDownTween?.Kill();
            m_CountDownTween = DOTweenUtility.SingleDOTweenTo(countdownSeconds, 1f, countdownSeconds, (seconds) => { m_SendVerificationCodeText.text = $"{seconds:F0}"; }, () =>
            {
                m_SendVerificationCodeText.text = GameEntry.Localization.GetString("10006");
                m_SendVerificationCodeButton.interactable = true;
            });
        }

        private void OnNextButtonClickEvent()
        {
            // Checks run in order: valid account, entered code, received sessid, then no pending
            // code error. The first check that fails shows its tip and stops.
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string tips = GameEntry.Localization.GetString("10018"); // 您输入的手机号/邮箱有误，请确认后重新输入
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            if (string.IsNullOrEmpty(m_VerifyCode))
            {
                string tips = GameEntry.Localization.GetString("10005"); // 请先输入您收到的验证码
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            if (string.IsNullOrEmpty(m_PasswordSessid))
            {
                string tips = GameEntry.Localization.GetString("10020"); // 您输入的验证码不正确!
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            // A pending error means the server has not accepted the current code, so its text is
            // shown again instead of advancing.
            if (!string.IsNullOrEmpty(m_VerifyCodeTips))
            {
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, m_VerifyCodeTips, 2f);
                return;
            }

            ShowOrHideVerifyGroupOrResetGroup(false);
            // Focus moves to the new password field once the reset group is visible.
            m_NewPasswordInputField.ActivateInputField();
        }

        /// <summary>
        /// Final step: validates both passwords locally and queues the reset only when all checks
        /// pass; the reply goes to OnResetPasswordResponse.
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            // Both passwords need at least six characters; e.g. 12345 fails here and 123456
            // passes.
            if (string.IsNullOrEmpty(newPassword) || newPassword.Length < 6)
            {
                string tips = GameEntry.Localization.GetString("10031");
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            if (string.IsNullOrEmpty(verifyPassword) || verifyPassword.Length < 6)
            {
                string tips = GameEntry.Localization.GetString("10034"); // 请输入需要验证的密码！
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            // String.Equals compares ordinally, so case and every character must match.
            if (!newPassword.Equals(verifyPassword))
            {
                string tips = GameEntry.Localization.GetString("10035"); // 两次输入的密码不一致！
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, tips, 2f);
                return;
            }

            // The same sessid used for the code check goes with the reset request.
            GameEntry.Http.AddRequestHeader("sendsessid", m_PasswordSessid);
            ResetPasswordRequest request = ResetPasswordRequest.Create(newPassword);
            GameEntry.Http.AddWebRequest(request);
        }
    }
}
