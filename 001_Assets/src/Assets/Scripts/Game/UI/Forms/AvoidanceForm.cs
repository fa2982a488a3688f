/*
 * Lets the user view and edit four directional avoidance thresholds and store them in the
 * settings. On open it reads the AutoAvoidance flag and the four stored thresholds into fields and
 * input boxes. If automatic avoidance is off, it switches avoidance on through the drone link
 * while the form is open and off again on close. Edits are clamped when editing ends and kept only
 * in fields until the calibrate button writes them to the settings and saves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class AvoidanceForm : UGuiForm
    {
        #region 关闭窗口按钮

        [SerializeField] private Button m_CloseButton;

        #endregion


        #region 避障开关

        /// <summary>
        /// Snapshot of the AutoAvoidance setting taken on open; OnClose tests this same snapshot,
        /// so its disable call pairs with the enable call made at open.
        /// </summary>
        private bool m_AutoAvoidance;

        #endregion


        #region 避障阀值

        [Space(5)]
        [SerializeField] private InputField m_ForwardInputField;
        [SerializeField] private InputField m_RightInputField;
        [SerializeField] private InputField m_BackInputField;
        [SerializeField] private InputField m_LeftInputField;

        /// <summary>
        /// Working copies of the thresholds, each within 0..100 after an edit; they stay unsaved
        /// until calibrate is pressed and are reloaded from the settings on the next open, which
        /// drops unsaved edits.
        /// </summary>
        private byte m_ForwardValue;
        private byte m_RightValue;
        private byte m_BackValue;
        private byte m_LeftValue;

        #endregion


        #region 校准(保存)按钮

        [SerializeField] private Button m_CalibrateButton;

        #endregion


        // 无人机连接管理
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            FadeInAlpha(0.3f);
            m_AutoAvoidance = GameEntry.Setting.GetBool("AutoAvoidance", false);
            if (!m_AutoAvoidance)
            {
                // Avoidance is enabled here only when the stored flag says automatic avoidance is
                // off, so the form does not override an always-on setting.
                LinkedManager.EnableOrDisableAvoidance(true, null, null);
            }

            // Stored values come only from this form after clamping to 0..100, so the byte cast
            // keeps them unchanged; a missing key reads as 0.
            m_ForwardValue = (byte)GameEntry.Setting.GetInt("ForwardAvoidance", 0);
            m_RightValue = (byte)GameEntry.Setting.GetInt("RightAvoidance", 0);
            m_BackValue = (byte)GameEntry.Setting.GetInt("BackAvoidance", 0);
            m_LeftValue = (byte)GameEntry.Setting.GetInt("LeftAvoidance", 0);
            m_ForwardInputField.text = $"{m_ForwardValue}";
            m_RightInputField.text = $"{m_RightValue}";
            m_BackInputField.text = $"{m_BackValue}";
            m_LeftInputField.text = $"{m_LeftValue}";
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            if (!m_AutoAvoidance)
            {
                LinkedManager.EnableOrDisableAvoidance(false, null, null);
            }
        }

        // 设置按钮添加监听器
        private void ButtonsAddListener()
        {
            // Clearing first keeps each event at one handler even if this runs again, so a click
            // or an edit never triggers its handler twice.
            m_CloseButton.onClick.RemoveAllListeners();
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);

            m_ForwardInputField.onEndEdit.RemoveAllListeners();
            m_ForwardInputField.onEndEdit.AddListener(OnForwardInputFieldEndEdit);

            m_RightInputField.onEndEdit.RemoveAllListeners();
            m_RightInputField.onEndEdit.AddListener(OnRightInputFieldEndEdit);

            m_BackInputField.onEndEdit.RemoveAllListeners();
            m_BackInputField.onEndEdit.AddListener(OnBackInputFieldEndEdit);

            m_LeftInputField.onEndEdit.RemoveAllListeners();
            m_LeftInputField.onEndEdit.AddListener(OnLeftInputFieldEndEdit);

            m_CalibrateButton.onClick.RemoveAllListeners();
            m_CalibrateButton.onClick.AddListener(OnCalibrateButtonClickEvent);
        }

        // 关闭按钮被点击时
        private void OnCloseButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        #region 阀值输入框编辑结束被点击

        // 前方阀值输入框编辑结束时
        private void OnForwardInputFieldEndEdit(string value)
        {
            // A failed parse leaves result at 0, so text such as "abc" becomes 0, "150" clamps to
            // 100 and "-5" to 0; writing the clamped value back shows the user what was kept.
            int.TryParse(value, out var result);
            m_ForwardValue = (byte)Mathf.Clamp(result, 0, 100);
            m_ForwardInputField.text = $"{m_ForwardValue}";
        }

        // 右方阀值输入框编辑结束时
        private void OnRightInputFieldEndEdit(string value)
        {
            int.TryParse(value, out var result);
            m_RightValue = (byte)Mathf.Clamp(result, 0, 100);
            m_RightInputField.text = $"{m_RightValue}";
        }

        // 后方阀值输入框编辑结束时
        private void OnBackInputFieldEndEdit(string value)
        {
            int.TryParse(value, out var result);
            m_BackValue = (byte)Mathf.Clamp(result, 0, 100);
            m_BackInputField.text = $"{m_BackValue}";
        }

        // 左方阀值输入框编辑结束时
        private void OnLeftInputFieldEndEdit(string value)
        {
            int.TryParse(value, out var result);
            m_LeftValue = (byte)Mathf.Clamp(result, 0, 100);
            m_LeftInputField.text = $"{m_LeftValue}";
        }

        #endregion

        // 校准按钮被点击时
        private void OnCalibrateButtonClickEvent()
        {
            // Writes the four values under the same keys OnOpen reads, then Save persists them;
            // closing the form without pressing this button discards any edits.
            GameEntry.Setting.SetInt("ForwardAvoidance", m_ForwardValue);
            GameEntry.Setting.SetInt("RightAvoidance", m_RightValue);
            GameEntry.Setting.SetInt("BackAvoidance", m_BackValue);
            GameEntry.Setting.SetInt("LeftAvoidance", m_LeftValue);
            GameEntry.Setting.Save();
        }
    }
}
