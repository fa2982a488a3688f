/*
 * Runs an accelerometer calibration dialog for one networked drone passed in when the form opens.
 * Pressing the calibrate button sends an enter-calibration MAVLink command and sets the status to
 * Calibrating. After that, OnUpdate polls the drone manager's latest status text each frame. When
 * that text changes and carries an accepted id, UpdateStepsImageAndProgress turns it into point
 * colours, the example sprite, the progress fill and the tip text. m_Calibrated and m_PointsImage
 * share indexes, one flag per point image. Once calibration has started, closing sends an
 * exit-calibration command a single time, whether the close comes from the close button or from
 * elsewhere.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameMain
{
    public class CalibrateForm : UGuiForm
    {
        private enum IMUCalibrateStatus : byte
        {
            /// <summary>
            /// 准备中
            /// </summary>
            Preparing = 0,
            /// <summary>
            /// 校准中
            /// </summary>
            Calibrating = 1,
            /// <summary>
            /// 校准成功
            /// </summary>
            Success = 2,
            /// <summary>
            /// 校准失败
            /// </summary>
            Failure = 3,
            /// <summary>
            /// 校准完成的
            /// </summary>
            Complete = 4,
        }

        /// <summary>
        /// Drone the form talks to, taken from the open userData. While it is null, OnUpdate
        /// ignores status text and the calibrate button only shows a tip.
        /// </summary>
        private NetDevice m_NetDevice;
        [SerializeField] private Button m_CloseButton = null;
        /// <summary>
        /// Set by the close button so OnClose knows the exit command was already sent and does not
        /// send it a second time.
        /// </summary>
        private bool m_CloseButtonClicked = false;
        /// <summary>
        /// True once an enter-calibration command has gone out; it gates both places that send the
        /// exit command.
        /// </summary>
        private bool m_CalibrateButtonClicked = false;

        [Space(5f)] [SerializeField] private Image m_ExampleImage = null;
        [SerializeField] private Sprite[] m_StepSprites = null;
        /// <summary>
        /// Index of the point whose example sprite is shown; Uncalibrate sets it to -1 once every
        /// point is calibrated.
        /// </summary>
        [SerializeField] private sbyte m_LocalCurrentStep = 0;
        /// <summary>
        /// Step number parsed from the last message ending in "_ok", or -1 when that text held no
        /// parseable number.
        /// </summary>
        [SerializeField] private sbyte m_PlaneCurrentStep = 0;

        [Space(3f)] [SerializeField] private RectTransform m_PointsImageParent = null;
        /// <summary>
        /// Point images gathered once at init. m_Calibrated is rebuilt to the same length on each
        /// open, so index i of both arrays refers to the same point.
        /// </summary>
        private Image[] m_PointsImage = null;
        private bool[] m_Calibrated = null;

        [Space(3f)] [SerializeField] private RectTransform m_ProgressBackground = null;
        [SerializeField] private Image m_ProgressImage = null;
        [SerializeField] private Text m_TipsText = null;
        /// <summary>
        /// Last status text handled, so a message that stays unchanged across frames is applied
        /// only once.
        /// </summary>
        private string m_StatusTextContent = null;

        [Space(3f)] [SerializeField] private Button m_CalibrateButton = null;
        private Text m_CalibrateButtonText = null;

        [SerializeField] private IMUCalibrateStatus m_Status = IMUCalibrateStatus.Preparing;

        /// <summary>
        /// Status text ids this form reacts to; messages with any other id are ignored. The same
        /// ids are passed to the drone manager's reset on close.
        /// </summary>
        private readonly uint[] ValidId = new uint[]
        {
            38, 39, 40, 41,
            42, 45
        };

        private DroneManager DroneManager => GameEntry.DroneMgr;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            {
                ButtonsAddListener();

                // Unity's GetComponentsInChildren also returns an Image on the parent itself, and
                // the array order fixes which image each step index colours.
                m_PointsImage = m_PointsImageParent.GetComponentsInChildren<Image>();
                m_CalibrateButtonText = m_CalibrateButton.GetComponentInChildren<Text>();
            }
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            {
                // The as cast leaves m_NetDevice null for any other userData type.
                m_NetDevice = userData as NetDevice;
                FadeInAlpha(0.3f);

                InitCalibrateForm();
            }
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            {
                if (m_NetDevice == null)
                {
                    return;
                }

                // Skips frames where the latest id is not in ValidId or the text is empty. Only a
                // change from the last handled text triggers an update, so the same message is not
                // re-applied every frame.
                if (Array.FindIndex(ValidId, value => value == DroneManager.StatusTextId) < 0 ||
                    string.IsNullOrEmpty(DroneManager.StatusTextContent))
                {
                    return;
                }

                if (m_StatusTextContent != DroneManager.StatusTextContent)
                {
                    m_StatusTextContent = DroneManager.StatusTextContent;
                    UpdateStepsImageAndProgress(DroneManager.StatusTextContent);
                }
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            {
                // The close button path has already sent the exit command, so this only covers
                // closes that did not go through it, and only after calibration started.
                if (!m_CloseButtonClicked && m_CalibrateButtonClicked && m_NetDevice != null)
                {
                    ushort planeId = m_NetDevice.PlaneID;
                    CommunicationMgr.TCP.SendMavlinkMsg(CommunicationMgr.MavLink.GetFormationCmd_EXIT_CALACC(planeId, planeId), m_NetDevice);
                }

                // Reset so a later open starts clean and treats the first incoming message as new.
                m_CloseButtonClicked = m_CalibrateButtonClicked = false;
                m_StatusTextContent = null;

                DroneManager.ResetStatusTextContentAndId(ValidId);
            }
        }

        private void ButtonsAddListener()
        {
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);
            m_CalibrateButton.onClick.AddListener(OnCalibrateButtonClickEvent);
        }

        private void OnCloseButtonClickEvent()
        {
            m_CloseButtonClicked = true;
            if (m_CalibrateButtonClicked && m_NetDevice != null)
            {
                ushort planeID = m_NetDevice.PlaneID;
                CommunicationMgr.TCP.SendMavlinkMsg(CommunicationMgr.MavLink.GetFormationCmd_EXIT_CALACC(planeID, planeID), m_NetDevice);
            }

            m_Calibrated = null;

            Close(true, 0.3f);
        }

        private void OnCalibrateButtonClickEvent()
        {
            if (m_NetDevice == null)
            {
                // With no device, shows a yellow tip that dismisses itself 2.5 seconds after the
                // click, and nothing is sent.
                DateTime tip = DateTime.Now;
                string tipStr = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowTip(tipStr, () => (DateTime.Now - tip).TotalSeconds >= 2.5, TipItem.TipsLevel.Yellow);
                return;
            }

            switch (m_Status)
            {
                // Preparing and Success start a new round and show the progress bar. The Failure
                // case below does the same but leaves the progress bar's visibility as it already
                // is.
                case IMUCalibrateStatus.Preparing://开始校准状态才进行操作
                case IMUCalibrateStatus.Success:
                {
                    m_Status = IMUCalibrateStatus.Calibrating;
                    m_CalibrateButton.gameObject.SetActive(false);

                    m_ProgressBackground.gameObject.SetActive(true);
                    m_TipsText.text = string.Format(GameEntry.Localization.GetString("12139"), 1);
                    // 2/12 equals 1/6, the same fill UpdateStepsImageAndProgress gives with zero
                    // points calibrated: (0 + 1) / 6.
                    m_ProgressImage.fillAmount = 2f / 12f;

                    //发送校准发起指令
                    if (m_NetDevice != null)
                    {
                        ushort planeId = m_NetDevice.PlaneID;
                        CommunicationMgr.TCP.SendMavlinkMsg(CommunicationMgr.MavLink.GetFormationCmd_ENTER_CALACC(planeId, planeId), m_NetDevice);
                    }

                    // Set after sending, so from now on any close triggers the exit command.
                    m_CalibrateButtonClicked = true;
                    break;
                }
                case IMUCalibrateStatus.Failure:
                {
                    m_Status = IMUCalibrateStatus.Calibrating;
                    m_CalibrateButton.gameObject.SetActive(false);

                    m_TipsText.text = string.Format(GameEntry.Localization.GetString("12139"), 1);
                    m_ProgressImage.fillAmount = 2f / 12f;

                    //发送校准发起指令
                    if (m_NetDevice != null)
                    {
                        ushort planeId = m_NetDevice.PlaneID;
                        CommunicationMgr.TCP.SendMavlinkMsg(CommunicationMgr.MavLink.GetFormationCmd_ENTER_CALACC(planeId, planeId), m_NetDevice);
                    }

                    m_CalibrateButtonClicked = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Puts the form back into its Preparing layout on every open, so points, flags and the
        /// last message from an earlier session do not carry over.
        /// </summary>
        private void InitCalibrateForm()
        {
            m_CloseButtonClicked = m_CalibrateButtonClicked = false;

            m_LocalCurrentStep = 0;
            m_ExampleImage.overrideSprite = m_StepSprites[m_LocalCurrentStep];

            // A new bool array already starts all false; the loop also gives each point image the
            // shared dim colour.
            m_Calibrated = new bool[m_PointsImage.Length];
            var uncalibratedColor = new Color(0f, 0f, 0f, 0.36f);
            for (int i = 0; i < m_PointsImage.Length; i++)
            {
                m_PointsImage[i].color = uncalibratedColor;
                m_Calibrated[i] = false;
            }

            // The button sits at y 170 here. The failure branch raises it to 260, and this line
            // moves it back on the next open.
            m_CalibrateButton.image.rectTransform.anchoredPosition = Vector2.up * 170f;

            m_Status = IMUCalibrateStatus.Preparing;
            m_CalibrateButtonText.text = GameEntry.Localization.GetString("12109");

            m_ProgressBackground.gameObject.SetActive(false);
            m_ProgressImage.fillAmount = 0;
            m_TipsText.text = null;

            m_CalibrateButton.gameObject.SetActive(true);

            m_StatusTextContent = null;
        }

        /// <summary>
        /// Handles one status text. The four checks are independent ifs rather than else-ifs, so
        /// the text passes through every branch whose test it meets.
        /// </summary>
        private void UpdateStepsImageAndProgress(string content)
        {
            Debug.Log("加速度计校准提醒消息: text=" + content);
            if (content.Equals("acc_cal_hold_still"))
            {
                // The tip shows the next point number and the bar shows its share of six; with 2
                // points calibrated it shows 3 and a fill of (2 + 1) / 6 = 0.5.
                byte count = CalibratedSuccessNumber();
                m_TipsText.text = string.Format(GameEntry.Localization.GetString("12139"), $"{count + 1}");
                m_ProgressImage.fillAmount = (count + 1.0f) / 6f;

                m_CalibrateButton.gameObject.SetActive(false);
            }

            if (content.EndsWith("_ok"))
            {
                // Every run of non-digits is removed before parsing, so a text whose only digit is
                // 3 gives step 3. Several digit groups are joined into one number. A text with no
                // digits leaves an empty string, TryParse fails and the step becomes -1.
                m_PlaneCurrentStep = sbyte.TryParse(Regex.Replace(content, "[^0-9]+", string.Empty), out sbyte step) ? step : (sbyte)-1;

                // Re-shows the current sprite only when the drone's step matches the local one and
                // the index fits the sprite array.
                if (m_LocalCurrentStep >= 0 && m_LocalCurrentStep < m_StepSprites.Length && m_LocalCurrentStep == m_PlaneCurrentStep)
                {
                    m_ExampleImage.overrideSprite = m_StepSprites[m_LocalCurrentStep];
                }

                m_Status = IMUCalibrateStatus.Success;
                // A step outside the points range, including -1, skips the marking. The status
                // still becomes Success, and the tip and fill are still recomputed.
                if (m_PlaneCurrentStep >= 0 && m_PlaneCurrentStep < m_PointsImage.Length)
                {
                    m_PointsImage[m_PlaneCurrentStep].color = new Color(134f / 255f, 244f / 255f, 222f / 255f, 1f);
                    m_Calibrated[m_PlaneCurrentStep] = true;

                    // The example advances only when the drone confirms the point being shown. It
                    // moves to the lowest-index point not yet calibrated, so flags [true, false,
                    // true] give 1. When every point is done, Uncalibrate gives -1 and the sprite
                    // stays as it is.
                    if (m_LocalCurrentStep == m_PlaneCurrentStep)
                    {
                        m_LocalCurrentStep = Uncalibrate();
                        if (m_LocalCurrentStep >= 0)
                        {
                            m_ExampleImage.overrideSprite = m_StepSprites[m_LocalCurrentStep];
                        }
                    }
                }

                // Counted after marking, so the tip already names the following point.
                byte count = CalibratedSuccessNumber();
                m_TipsText.text = string.Format(GameEntry.Localization.GetString("12139"), $"{count + 1}");
                m_ProgressImage.fillAmount = (count + 1.0f) / 6f;

                m_CalibrateButtonText.text = GameEntry.Localization.GetString("12109");

                m_CalibrateButton.gameObject.SetActive(false);
            }

            // A failure clears all progress. The status becomes Failure so the button can restart,
            // the button is shown again with another label and a raised position, and every point
            // returns to uncalibrated with the example back at step 0.
            if (content.Equals("acc_cal_failed"))
            {
                m_Status = IMUCalibrateStatus.Failure;
                m_TipsText.text = GameEntry.Localization.GetString("12140");

                m_CalibrateButton.image.rectTransform.anchoredPosition = Vector2.up * 260f;
                m_CalibrateButtonText.text = GameEntry.Localization.GetString("12141");
                m_CalibrateButton.gameObject.SetActive(true);

                m_LocalCurrentStep = 0;
                m_ExampleImage.overrideSprite = m_StepSprites[m_LocalCurrentStep];

                var uncalibratedColor = new Color(0f, 0f, 0f, 0.36f);
                for (int i = 0; i < m_PointsImage.Length; i++)
                {
                    m_PointsImage[i].color = uncalibratedColor;
                    m_Calibrated[i] = false;
                }
            }

            if (content.Equals("acc_cal_passed"))
            {
                m_CalibrateButton.gameObject.SetActive(false);
                m_TipsText.text = GameEntry.Localization.GetString("12142");
            }
        }

        /// <summary>
        /// Counts the true flags in m_Calibrated, giving a value from 0 up to the number of points.
        /// </summary>
        private byte CalibratedSuccessNumber()
        {
            byte count = 0;
            sbyte length = (sbyte)m_Calibrated.Length;

            for (sbyte i = 0; i < length; i++)
            {
                if (m_Calibrated[i])
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the index of the first point still false, or -1 when all are calibrated.
        /// InitCalibrateForm must have filled m_Calibrated before this runs.
        /// </summary>
        private sbyte Uncalibrate()
        {
            sbyte length = (sbyte)m_Calibrated.Length;
            for (sbyte i = 0; i < length; i++)
            {
                if (!m_Calibrated[i])
                {
                    return i;
                }
            }

            return -1; // Return -1 to indicate that no uncalibrated point was found.
        }
    }
}
