/*
 * Runs a logoff panel in which the user enters an account, asks for a verification code, types the
 * code and confirms. Each input or button sends an HTTP request through GameEntry.Http, and the
 * replies come back as events to the response handlers, which update the panel's fields and show
 * fading tips. The session id from the send-code reply is stored and added as the shared
 * "sendsessid" header before the code-check and logoff requests. SubscribeEvents must be called
 * for any reply to reach this panel, and Initialize or Shutdown clear the fields, the header and
 * the running tweens.
 */
using DG.Tweening;
using GameFramework.Event;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class LogoffPanel : MonoBehaviour
    {
        [SerializeField]
        private Button m_CloseButton = null;

        [Space(5f)]
        [SerializeField]
        private InputField m_AccountInputField = null;

        /// <summary>
        /// Set only by a send-code reply with status 1; the code check will not be sent while it is
        /// empty.
        /// </summary>
        private string m_LogoffSessid = null;

        private string m_AccountNumber = null;
        /// <summary>
        /// Holds the server's tip when the account check fails. While it is non-null, the send
        /// button shows this text again instead of requesting a code.
        /// </summary>
        private string m_ValidAccount = null;

        [SerializeField]
        private InputField m_VerificationCodeInputField = null;

        private string m_VerifyCode = null;

        [SerializeField]
        private Button m_SendVerificationCodeButton = null;

        [SerializeField]
        private Text m_SendVerificationCodeText = null;

        /// <summary>
        /// Killed before it is replaced, so only one countdown drives the button label at a time.
        /// </summary>
        private Tween m_CountDownTween = null;

        [SerializeField]
        private Button m_ConfirmButton = null;

        [Space(3f)]
        [SerializeField]
        private Text m_TipsText = null;

        /// <summary>
        /// Every new tip kills this tween first, so the newest message replaces a fade that is
        /// still running.
        /// </summary>
        private Tween m_TextTween = null;

        private void Awake()
        {
            // Clearing first also drops listeners assigned in the Inspector, so each control calls
            // only the handler added here.
            m_CloseButton.onClick.RemoveAllListeners();
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);

            m_AccountInputField.onEndEdit.RemoveAllListeners();
            m_AccountInputField.onEndEdit.AddListener(OnAccountInputFieldEndEdit);

            m_VerificationCodeInputField.onEndEdit.RemoveAllListeners();
            m_VerificationCodeInputField.onEndEdit.AddListener(OnVerificationCodeInputFieldEndEdit);

            m_SendVerificationCodeButton.onClick.RemoveAllListeners();
            m_SendVerificationCodeButton.onClick.AddListener(OnSendVerificationCodeButtonClickEvent);

            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
        }

        private void OnCloseButtonClickEvent()
        {
            // Resetting before hiding means the panel starts empty the next time it is shown.
            Shutdown();
            gameObject.SetActive(false);
        }

        private void OnAccountInputFieldEndEdit(string value)
        {
            // Stored before the empty check, so clearing the field also clears the account, and
            // send or confirm then shows tip 10018.
            m_AccountNumber = value;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // 获取输入账户状态
            GetAccountStatusWhenLogoffRequest request
                = GetAccountStatusWhenLogoffRequest.Create(value);
            // The reply is handled in OnGetAccountStatusWhenLogoffResponse. Until it arrives,
            // m_ValidAccount keeps the result of the previous check.
            GameEntry.Http.AddWebRequest(request);
        }

        private void OnVerificationCodeInputFieldEndEdit(string value)
        {
            m_VerifyCode = value;
            // A code typed before a successful send-code reply sends nothing, because
            // m_LogoffSessid is still null.
            if (string.IsNullOrEmpty(m_AccountNumber) || string.IsNullOrEmpty(m_LogoffSessid)
                || string.IsNullOrEmpty(m_VerifyCode))
            {
                return;
            }

            // 获取输入验证码状态
            GameEntry.Http.AddRequestHeader("sendsessid", m_LogoffSessid);
            GetVerifyCodeStatusWhenLogoffRequest request
                = GetVerifyCodeStatusWhenLogoffRequest.Create(m_AccountNumber, m_VerifyCode);
            GameEntry.Http.AddWebRequest(request);
        }

        private void OnSendVerificationCodeButtonClickEvent()
        {
            if (string.IsNullOrEmpty(m_AccountNumber))
            {
                m_TextTween?.Kill(false);
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText,
                    GameEntry.Localization.GetString("10018"), 2f);
                return;
            }

            // An empty account is checked first, then a failed account check; only when both pass
            // does a code request go out.
            if (!string.IsNullOrEmpty(m_ValidAccount))
            {
                m_TextTween?.Kill(false);
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_ValidAccount, 2f);
                return;
            }

            // The countdown starts before the request is sent, so the button stays locked for the
            // countdown even if the request fails.
            VerificationCodeCountDown();
            GetVerifyCodeWhenLogoff();
        }

        private void VerificationCodeCountDown()
        {
            m_SendVerificationCodeButton.interactable = false;

            float countDownSeconds = 60;

            m_CountDownTween?.Kill(false);
            m_CountDownTween = DOTweenUtility.SingleDOTweenTo(countDownSeconds, 1f, 60f, (seconds) =>
            {
                // F0 drops the decimals with rounding; for example, 42.6 is shown as "43".
                m_SendVerificationCodeText.text = string.Format("{0:F0}", seconds);
            }, () =>
            {
                // When the tween completes, the label is restored and the button can be pressed
                // again.
                m_SendVerificationCodeText.text = GameEntry.Localization.GetString("10006");
                m_SendVerificationCodeButton.interactable = true;
            });
        }

        /// <summary>
        /// 发送获取账户的验证码
        /// </summary>
        private void GetVerifyCodeWhenLogoff()
        {
            GetVerifyCodeWhenLogoffRequest request = GetVerifyCodeWhenLogoffRequest.Create(m_AccountNumber);
            GameEntry.Http.AddWebRequest(request);
        }

        private void OnConfirmButtonClickEvent()
        {
            // Confirm checks only for an empty account and an empty code. A null session id or a
            // failed code check does not stop the request, so the server's status decides the
            // outcome.
            if (string.IsNullOrEmpty(m_AccountNumber))
            {
                m_TextTween?.Kill(false);
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText,
                    GameEntry.Localization.GetString("10018"), 2f);
                return;
            }

            if (string.IsNullOrEmpty(m_VerifyCode))
            {
                m_TextTween?.Kill(false);
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText,
                    GameEntry.Localization.GetString("10005"), 2f);
                return;
            }

            GameEntry.Http.AddRequestHeader("sendsessid", m_LogoffSessid);
            // The request carries no arguments of its own and depends on the "sendsessid" header
            // set just above.
            LogoffRequest request = LogoffRequest.Create();
            GameEntry.Http.AddWebRequest(request);
        }

        /// <summary>
        /// Performs the same reset as Shutdown: it removes the header, clears the inputs and stored
        /// values, kills both tweens and restores the send button.
        /// </summary>
        public void Initialize()
        {
            GameEntry.Http.RemoveRequestHeader("sendsessid");

            m_AccountInputField.text = null;
            m_VerificationCodeInputField.text = null;

            m_LogoffSessid = m_VerifyCode = m_AccountNumber = null;
            m_ValidAccount = null;

            m_CountDownTween?.Kill(false);
            m_CountDownTween = null;
            m_SendVerificationCodeButton.interactable = true;
            m_SendVerificationCodeText.text = GameEntry.Localization.GetString("10006");

            m_TextTween?.Kill(false);
            m_TextTween = null;
            m_TipsText.text = null;
        }

        public void Shutdown()
        {
            GameEntry.Http.RemoveRequestHeader("sendsessid");

            m_AccountInputField.text = null;
            m_VerificationCodeInputField.text = null;

            m_LogoffSessid = m_VerifyCode = m_AccountNumber = null;
            m_ValidAccount = null;

            m_CountDownTween?.Kill(false);
            m_CountDownTween = null;
            m_SendVerificationCodeButton.interactable = true;
            m_SendVerificationCodeText.text = GameEntry.Localization.GetString("10006");

            m_TextTween?.Kill(false);
            m_TextTween = null;
            m_TipsText.text = null;
        }

        /// <summary>
        /// Must be balanced by UnsubscribeEvents. The handlers use the result of the "as" cast
        /// without a null check.
        /// </summary>
        public void SubscribeEvents()
        {
            GameEntry.Event.Subscribe(GetAccountStatusWhenLogoffResponse.EventId, OnGetAccountStatusWhenLogoffResponse);
            GameEntry.Event.Subscribe(GetVerifyCodeWhenLogoffResponse.EventId, OnGetVerifyCodeWhenLogoffResponse);
            GameEntry.Event.Subscribe(GetVerifyCodeStatusWhenLogoffResponse.EventId, OnGetVerifyCodeStatusWhenLogoffResponse);
            GameEntry.Event.Subscribe(LogoffResponse.EventId, OnLogoffResponse);
            GameEntry.Event.Subscribe(WebRequestFailureEventArgs.EventId, OnWebRequestFailure);
        }

        public void UnsubscribeEvents()
        {
            GameEntry.Event.Unsubscribe(GetAccountStatusWhenLogoffResponse.EventId, OnGetAccountStatusWhenLogoffResponse);
            GameEntry.Event.Unsubscribe(GetVerifyCodeWhenLogoffResponse.EventId, OnGetVerifyCodeWhenLogoffResponse);
            GameEntry.Event.Unsubscribe(GetVerifyCodeStatusWhenLogoffResponse.EventId, OnGetVerifyCodeStatusWhenLogoffResponse);
            GameEntry.Event.Unsubscribe(LogoffResponse.EventId, OnLogoffResponse);
            GameEntry.Event.Unsubscribe(WebRequestFailureEventArgs.EventId, OnWebRequestFailure);
        }

        private void OnGetAccountStatusWhenLogoffResponse(object sender, GameEventArgs e)
        {
            GetAccountStatusWhenLogoffResponse response = e as GetAccountStatusWhenLogoffResponse;
            Debug.Log(string.Format("使用验证码注销账户时获取输入账户状态的网络反馈! " +
                "status: {0}, tips: {1}, data: {2}, uploadTimes: {3}",
                response.status, response.tips, response.data, response.uploadTimes));

            // Any status other than 1 stores the tip, so the send button is blocked until a later
            // check of an account succeeds.
            if (response.status != 1)
            {
                m_ValidAccount = response.tips;
                m_TextTween?.Kill(false);
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, response.tips, 2f);
                return;
            }

            // Cleared on success, so an account that failed earlier no longer blocks the send
            // button.
            m_ValidAccount = null;
        }

        private void OnGetVerifyCodeWhenLogoffResponse(object sender, GameEventArgs e)
        {
            GetVerifyCodeWhenLogoffResponse response = e as GetVerifyCodeWhenLogoffResponse;
            Debug.Log(string.Format("注销账户时发送验证码的网络反馈! " +
                "status: {0}, tips: {1}, data: {2}, uploadTimes: {3}, sessid: {4}",
                response.status, response.tips, response.data, response.uploadTimes, response.sessid));
            // On success the session id is kept silently; only failures show the server's tip.
            if (response.status == 1)
            {
                m_LogoffSessid = response.sessid;
                return;
            }

            m_TextTween?.Kill(false);
            m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, response.tips, 2f);
        }

        private void OnGetVerifyCodeStatusWhenLogoffResponse(object sender, GameEventArgs e)
        {
            GetVerifyCodeStatusWhenLogoffResponse response = e as GetVerifyCodeStatusWhenLogoffResponse;
            Debug.Log(string.Format("注销账户时获取输入验证码状态的网络反馈! " +
                "status: {0}, tips: {1}, data: {2}, uploadTimes: {3}",
                response.status, response.tips, response.data, response.uploadTimes));

            // A successful code check changes no state. Confirm does not wait for this reply.
            if (response.status != 1)
            {
                m_TextTween?.Kill(false);
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, response.tips, 2f);
            }
        }

        private void OnLogoffResponse(object sender, GameEventArgs e)
        {
            LogoffResponse response = e as LogoffResponse;
            Debug.Log(string.Format("注销账户的网络反馈! " +
                "status: {0}, tips: {1}, data: {2}, uploadTimes: {3}",
                response.status, response.tips, response.data, response.uploadTimes));

            if (response.status != 1)
            {
                m_TextTween?.Kill(false);
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, response.tips, 2f);
                return;
            }

            // The time is captured when the reply arrives, and the tip closes once its predicate
            // sees at least 2.5 seconds since then.
            DateTime cacheTime = DateTime.Now;
            string tips = GameEntry.Localization.GetString("10038");
            GameEntry.ShowMessageMgr.ShowTip(tips, () => { return (DateTime.Now - cacheTime).TotalSeconds >= 2.5; },
                TipItem.TipsLevel.Success);
            // This resets the panel but leaves it active, unlike the close button, which also
            // hides it.
            Shutdown();
        }

        private void OnWebRequestFailure(object sender, GameEventArgs e)
        {
            // Nothing checks which request failed, so any web request failure reported while the
            // panel is subscribed shows tip 10029.
            if (!(e is WebRequestFailureEventArgs)) return;

            m_TextTween?.Kill(false);
            string tips = GameEntry.Localization.GetString("10029");
            m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, tips, 2f);
        }
    }
}
