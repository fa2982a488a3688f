/*
 * Lets the user set a heading in whole degrees and broadcast it to the linked planes. OnOpen seeds
 * the value from ProcedureMain.Yaw. On Android and iOS, OnUpdate then overwrites it every frame
 * from the device compass until the user finishes an edit. On other platforms only typed values
 * count. Sending builds a formation AUX setup command for the linked id range, group-casts it over
 * TCP and writes the value back to ProcedureMain.Yaw, so the next open starts from it.
 */
using GameFramework;
using MAVLink;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class CourseForm : UGuiForm
    {
        private ProcedureMain m_ProcedureMain;    

        [SerializeField] private Button m_ReturnButton;

        [SerializeField, Tooltip("航向角输入框")] private InputField m_CourseInputField;
        [SerializeField, Tooltip("发送航向角按钮")] private Button m_CourseButton;
        /// <summary>
        /// The last accepted heading; this is the value that gets sent.
        /// </summary>
        private short m_Yaw;
        /// <summary>
        /// While false, OnUpdate keeps replacing the field text with the compass heading.
        /// </summary>
        private bool m_EditCourseInputField;

        [Header("帮助按钮")]
        [SerializeField] private Button m_CompassButton;
        [SerializeField] private RectTransform m_CompassDialog;
        [SerializeField] private Button m_CloseCompassDialogButton;

        [Space(5)]
        [SerializeField]private Button m_QuestionButton;
        [SerializeField] private RectTransform m_QuestionDialog;
        [SerializeField] private Button m_CloseQuestionDialogButton;
      

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            ButtonsAndInputFieldAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_ProcedureMain = userData as ProcedureMain;

            // When userData is not a ProcedureMain, the rest of the setup is skipped: the compass
            // stays off and the field keeps its old text.
            if (m_ProcedureMain == null)
            {
                Log.Warning("ProcedureMain is invalid when open CourseForm.");
                return;
            }

            Input.compass.enabled = true;
            // Starts true on every platform other than Android and iOS, so the compass never
            // drives the field there.
            m_EditCourseInputField = !(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer);

            m_Yaw = m_ProcedureMain.Yaw;
            m_CourseInputField.text = $"{m_Yaw}";

            OnCloseCompassDialogButtonClickEvent();
            OnCloseQuestionDialogButtonClickEvent();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // Skipped while the field has focus, so the user's typing is not overwritten mid-edit.
            if (!m_EditCourseInputField && !m_CourseInputField.isFocused)
            {
                // For example, a trueHeading of 100 gives 370 % 360 = 10. A heading of 45.7 gives
                // 315.7, which the cast truncates to 315.
                m_Yaw = (short)((Input.compass.trueHeading + 270f) % 360f);
                m_CourseInputField.text = $"{m_Yaw}";
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            m_ProcedureMain = null;
            Input.compass.enabled = false;
            m_EditCourseInputField = false;

            OnCloseCompassDialogButtonClickEvent();
            OnCloseQuestionDialogButtonClickEvent();
        }

        private void ButtonsAndInputFieldAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            // The content type is set in code, so only integer text (an optional minus sign and
            // digits) can be typed.
            m_CourseInputField.contentType = InputField.ContentType.IntegerNumber;
            m_CourseInputField.onEndEdit.AddListener(OnCourseInputFieldEndEdit);

            m_CourseButton.onClick.AddListener(OnCourseButtonClickEvent);

            m_CompassButton.onClick.AddListener(OnCompassButtonClickEvent);
            m_CloseCompassDialogButton.onClick.AddListener(OnCloseCompassDialogButtonClickEvent);

            m_QuestionButton.onClick.AddListener(OnQuestionButtonClickEvent);
            m_CloseQuestionDialogButton.onClick.AddListener(OnCloseQuestionDialogButtonClickEvent);
        }

        #region ButtonClickEvent

        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        private void OnCourseInputFieldEndEdit(string value)
        {
            // Any finished edit, even one that fails to parse, stops compass updates until the
            // form is opened again.
            m_EditCourseInputField = true;
            // Text that short cannot hold, such as "" or "40000", keeps the previous m_Yaw. An
            // accepted value is not limited to 0–359, so "-5" stays -5.
            if (short.TryParse(value, out short courseInput))
            {
                m_Yaw = courseInput;
            }

            m_CourseInputField.text = $"{m_Yaw}";
        }

        private void OnCourseButtonClickEvent()
        {
            // When PilotInFlight(true) returns true, only a tip is shown and nothing is sent.
            if(GameEntry.DroneMgr.PilotInFlight(true))
            {
                string mainText = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(mainText, 2.5f);

                return;
            }

            // The start and end ids bound the planes that the command addresses. m_Yaw is the
            // sixth argument, and the other numeric arguments are zero.
            GameEntry.DroneMgr.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
            mavlink_formation_cmd_t mavlink_Formation_Cmd = CommunicationMgr.MavLink.
                GetFormationCmd_AUX_SETUP(startId, endId, 0, 0, 0, m_Yaw, 0);
            GameEntry.DroneMgr.TCP_GroupCastML(mavlink_Formation_Cmd, true);
            // Stored back only after the broadcast, so a blocked send leaves ProcedureMain.Yaw
            // unchanged.
            m_ProcedureMain.Yaw = m_Yaw;

            string text = GameEntry.Localization.GetString("63107");
            GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);
        }

        private void OnCompassButtonClickEvent()
        {
            m_CompassDialog.gameObject.SetActive(true);
        }

        private void OnCloseCompassDialogButtonClickEvent()
        {
            m_CompassDialog.gameObject.SetActive(false);
        }

        private void OnQuestionButtonClickEvent()
        {
            m_QuestionDialog.gameObject.SetActive(true);
        }

        private void OnCloseQuestionDialogButtonClickEvent()
        {
            m_QuestionDialog.gameObject.SetActive(false);
        }

        #endregion
    }
}
