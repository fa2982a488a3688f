/*
 * Runs the in-flight screen of a multiplayer laser battle. It shows the linked plane's video,
 * fires and receives infrared laser hits, and tracks hit points with a respawn timer. It also
 * takes photos and records video on the plane, and switches the layout for special motions and
 * calibration. InitPilotForm creates two acknowledgement listeners that every plane command here
 * reuses to receive its result. OnClose disposes them and stops any recording after a short delay,
 * and OnOpen cancels that delay if the form is reopened first. Photo and video state is held in
 * two flags: the chosen mode and whether a recording is running.
 */
using DG.Tweening;
using GameFramework.Event;
using MAVLink;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class FlightForm : PilotForm
    {
        /// <summary>
        /// Acknowledgement listeners keyed by the ack's cmd byte. They exist from InitPilotForm
        /// until OnClose, and are passed to every plane command below so its result callback can be
        /// matched.
        /// </summary>
        private CommunicationMgr.MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;
        private CommunicationMgr.MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> m_PlaneAckExtendListener;

        [SerializeField] private Image m_ReturnButtonBackground;

        [Header("相册和视频")]
        [SerializeField] private Button m_PhotographButton;// 相册按钮
        [SerializeField] private RectTransform m_PhotoOrVideoBgRect;// 拍照/录像面板背景
        [SerializeField] private Button m_PhotoOrVideoModeButton;// 拍照/录像模式切换按钮
        [SerializeField] private Sprite m_PhotoModeSprite;// 拍照模式图片
        [SerializeField] private Sprite m_VideoModeSprite;// 录像模式图片
        /// <summary>
        /// Selected capture mode only; it does not mean a recording is running.
        /// </summary>
        private bool m_VideoRecordMode = false;// 是否是录像模式

        [SerializeField, Tooltip("拍照或录像按钮")] private Button m_PhotoOrVideoButton;// 拍照/录像按钮
        [SerializeField] private Sprite m_PhotoSprite;// 拍照图片
        [SerializeField] private Sprite m_VideoSprite;// 录像图片
        [SerializeField] private Sprite m_VideoingSprite;// 录像中图片
        [SerializeField, Tooltip("录像时间")] private RectTransform m_VideoTimePanel;// 录像时间面板
        [SerializeField] private Text m_VideoTimeText;// 录像时间
        /// <summary>
        /// Accumulates frame time while recording and is reset to zero whenever no recording is
        /// running.
        /// </summary>
        private float m_VideoCurrentTime;// 录像时间(单位:秒)
        /// <summary>
        /// Set true only after a start-recording ack with result 1. It can stay true after
        /// switching to photo mode, so a later photo first stops the recording.
        /// </summary>
        private bool m_VideoRecording = false;// 正在录像

        /// <summary>
        /// Created in OnClose and killed in OnOpen, so a form reopened within 0.5 s does not have
        /// its new session's recording stopped by the previous close.
        /// </summary>
        private DG.Tweening.Tween m_StopVideoRecordTween;// 离开界面时停止录像的缓动值

        [Header("巡线、追踪和准星校准功能面板")]
        [SerializeField] private SpecialMotionsPanel m_SpecialMotionsPanel;

        [Header("顶部/底部面板")]
        [SerializeField] private RectTransform m_TopPanelRectTransform;
        [SerializeField] private RectTransform m_BottomPanelRectTransform;
        [SerializeField] private RectTransform m_StickPanelRectTransform;// 摇杆面板(在全局时隐藏)

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Battle);

            // Kill(false) discards the pending tween without completing it, so the delayed
            // stop-recording call from the last close does not run.
            m_StopVideoRecordTween?.Kill(false);
            m_StopVideoRecordTween = null;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            UpdateVideoTimePanel(elapseSeconds);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // Undoes the Battle mode set in OnOpen.
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Other);

            // Disposes both ack listeners, so any plane command issued after this point has no
            // listener to report through.
            CreateOrDisposeAckListeners(false);

            // 退出巡线时如果需要，同步关闭画中画
            m_SpecialMotionsPanel.Shutdown();
            m_SpecialMotionsPanel.QuitSpecialMotionsEvent -= QuitSpecialMotionsCallback;

            // 关闭视频
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false);

            // 是否关闭录像(避免录像期间误点返回，录像还未停止的情况)
            m_StopVideoRecordTween = DOTweenUtility.SingleDOTweenTo(0.5f, () =>
            {
                LinkedManager.PlaneStopRecording();
            });
        }

        /// <summary>
        /// Reopens the video whenever a device connects. A failed load also sets m_VideoPlayError
        /// after the shared failure handling.
        /// </summary>
        protected override void OnConnectedDevice(object sender, GameEventArgs e)
        {
            // 打开连接飞机的视频
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true, LoadedVideoSuccessCallback, () =>
            {
                LoadedVideoFailureCallback();
                m_VideoPlayError = true;
            });
        }

        protected override void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
            DisConnectedDeviceEventArgs disConnectedDeviceEventArgs = e as DisConnectedDeviceEventArgs;
            // Continues only when no plane is linked now and the lost device's SN equals the last
            // linked SN. A device that was never linked, or a drop while another plane is linked,
            // is ignored.
            if (LinkedPlane != null || LastLinkedPlaneSN != disConnectedDeviceEventArgs.NetDevice.SN) return;// 不是本机上一次连接的飞机

            Debug.Log($"多人混战界面设备断连事件,上一次连接的飞机的SN码:{LastLinkedPlaneSN},断连设备的SN码:{disConnectedDeviceEventArgs.NetDevice.SN}! {DateTime.Now:HH:mm:ss:fff}");

            // 恢复视频遮罩的颜色
            m_VideoMaskImage.color = new Color(1f, 1f, 1f, 1f);

            // 关闭连接飞机的视频
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false);
        }

        /// <summary>
        /// Order matters here: the listeners must exist before Listen and OpenOrCloseReserveLaser
        /// receive them, and the laser-hit handler is registered before reception is switched on.
        /// </summary>
        protected override void InitPilotForm()
        {
            base.InitPilotForm();

            CreateOrDisposeAckListeners(true);// 创建或销毁应答监听器

            // Routes every extended ack whose cmd byte is 7 to GetLaserHit.
            m_PlaneAckExtendListener.Listen(7, GetLaserHit);// 接收红外激光红外线接收器接收到的对方信息

            LinkedManager.OpenOrCloseReserveLaser(true, m_PlaneAckListener, null, ack_t => Debug.Log($"多人混战界面打开红外激光接收的结果: {ack_t.result}"));// 必须要开启红外激光接收器的射线接收功能才能接收到射线方的信息

            // Persists the laser setting as on straight away with Save.
            GameEntry.Setting.SetBool("DroneLaser", true);
            GameEntry.Setting.Save();

            InitLinkedPlane();// 初始化连接飞机

            #region 初始化特殊飞行面板
            // The special motions panel starts hidden. QuitSpecialMotionsCallback restores the
            // full layout when it exits.
            m_SpecialMotionsPanel.gameObject.SetActive(false);
            m_SpecialMotionsPanel.Initialize();
            m_SpecialMotionsPanel.QuitSpecialMotionsEvent += QuitSpecialMotionsCallback;


            ShowAllButtonsAndSliders();
            #endregion

            #region 初始化拍照录像按钮
            // Resets capture UI to photo mode, not recording, whatever state a previous session
            // left.
            UpdatePhotoOrVideoModeButtonSprite(false);
            m_VideoRecording = false;
            UpdatePhotoOrVideoButtonSprite(false);
            #endregion

            #region 初始化左右摇杆可交互性
            UpdateStickAndOptionsButtonInteractive(true);
            #endregion
        }

        /// <summary>
        /// The dispose branch calls Dispose on both fields directly, so it relies on InitPilotForm
        /// having created them first.
        /// </summary>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)// 创建
            {
                m_PlaneAckListener = new CommunicationMgr.MavLinkKeyListener<byte, mavlink_plane_ack_t>(ack_t => ack_t.cmd, false, true);
                m_PlaneAckExtendListener = new CommunicationMgr.MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>(ack_extend => ack_extend.cmd, false, true);
            }
            else// 销毁
            {
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;
                m_PlaneAckExtendListener.Dispose();
                m_PlaneAckExtendListener = null;
            }
        }

        private void InitLinkedPlane()
        {
            // 确保恢复视频遮罩的颜色
            m_VideoMaskImage.color = new Color(1f, 1f, 1f, 1f);

            m_VideoDecodeSample.gameObject.SetActive(true);

            // 当存在连接的飞机时，打开视频
            if (LinkedPlane != null)
            {
                LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true, LoadedVideoSuccessCallback, () =>
                {
                    LoadedVideoFailureCallback();
                    m_VideoPlayError = true;
                });
            }
        }

        protected override void InitButtonsAndSliders()
        {
            base.InitButtonsAndSliders();

            // Listeners are cleared before adding, so repeated initialisation never stacks
            // duplicate click handlers.
            m_PhotographButton.onClick.RemoveAllListeners();
            m_PhotographButton.onClick.AddListener(OnPhotographButtonClickEvent);

            m_PhotoOrVideoModeButton.onClick.RemoveAllListeners();
            m_PhotoOrVideoModeButton.onClick.AddListener(OnRecordOrPhotoModeButtonClickEvent);

            m_PhotoOrVideoButton.onClick.RemoveAllListeners();
            m_PhotoOrVideoButton.onClick.AddListener(OnRecordOrPhotoButtonClickEvent);
        }

        protected override void OnReturnButtonClickEvent()
        {
            // Only a driving procedure can route back to the menu. In either branch the form
            // closes with the same 0.3 argument, and the other branch also logs an error.
            if (GameEntry.Procedure.CurrentProcedure is ProcedureDriving procedureDriving)
            {
                procedureDriving.GotoMenu(true);
                Close(true, 0.3f);
            }
            else
            {
                Debug.LogError($"多人混战界面返回时,游戏当前流程{GameEntry.Procedure.CurrentProcedure}不是{nameof(ProcedureDriving)}!");
                Close(true, 0.3f);
            }
        }

        private void OnPhotographButtonClickEvent()
        {
            // 进入相册界面
            GameEntry.UI.OpenUIForm(UIFormId.PhotoForm);
        }

        private void OnRecordOrPhotoModeButtonClickEvent()
        {
            UpdatePhotoOrVideoModeButtonSprite(!m_VideoRecordMode);
        }

        /// <summary>
        /// On low memory every capture press is refused, including one that would stop a running
        /// recording. It only shows a tip that closes itself 2.5 s after it was raised.
        /// </summary>
        private void OnRecordOrPhotoButtonClickEvent()
        {
            if (DroneManager.LowMemory)
            {
                DateTime currentDateTime = DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("50113"), () => (DateTime.Now - currentDateTime).TotalSeconds >= 2.5f, TipItem.TipsLevel.Prompt);
                return;
            }

            UpdateRecordingOrTakePhotoCommand();
        }

        protected override void OnFireButtonClickEvent()
        {
            // A pilot with zero HP cannot fire until the respawn tween refills HP.
            if (m_HpSliderValue <= 0) return;

            // 向对手发射射线
            SoundExtension.PlaySound(GameEntry.Sound, (int)AudioId.Gunshots);

            // 单次发射激光
            LinkedManager.SingleLaser();
        }

        /// <summary>
        /// Handles an incoming hit report. The extend bytes are read as UTF-8, NULs are removed and
        /// the text is split on '-'. The first segment is taken as the attacker's SN; for example,
        /// "A1-B2" gives "A1".
        /// </summary>
        private void GetLaserHit(mavlink_plane_ack_extend_t ack_extend_t)
        {
            if (ack_extend_t.extend == null || ack_extend_t.extend.Length == 0) return;

            string extendString = Encoding.UTF8.GetString(ack_extend_t.extend).Replace("\0", null);
            string[] extends = extendString.Split("-".ToCharArray());
            string attackSNCode = extends[0];

            Debug.Log($"当前连接飞机被击中! 本机SN码:{LinkedPlane?.SN}. 攻击方信息:{extendString},SN码:{attackSNCode}");

            // Hits are ignored while dead and when the attacker's SN equals the linked plane's own
            // SN.
            if (m_HpSliderValue <= 0 || CompareSNCode(LinkedPlane.SN, attackSNCode)) return;// 自己叉自己的情况需要避免

            // Two-second invulnerability after each accepted hit. For example, a hit at 10.0 s is
            // taken, one at 11.5 s is dropped, and one at 12.1 s is taken and restarts the window.
            if (Time.realtimeSinceStartup - m_DamageTime < 2) return;// 在没有重生前，不接受子弹击中
            m_DamageTime = Time.realtimeSinceStartup;

            UpdatePilotLight();
            UpdateDamageImageAlpha();
            // Each accepted hit removes 100 HP, so the number of hits to reach zero depends on
            // m_FullHpVolume.
            UpdateHpVolume(-100);
        }

        private void CustomGetLaserHit()
        {
            if (m_HpSliderValue <= 0) return;

            if (Time.realtimeSinceStartup - m_DamageTime < 2) return;// 在没有重生前，不接受子弹击中
            m_DamageTime = Time.realtimeSinceStartup;

            UpdatePilotLight();
            UpdateDamageImageAlpha();
            UpdateHpVolume(-100);
        }

        /// <summary>
        /// Returns false when either SN is null or empty, so a missing SN is never treated as a
        /// self-hit.
        /// </summary>
        private bool CompareSNCode(string sourceSNCode, string destinationSNCode)
        {
            if (string.IsNullOrEmpty(sourceSNCode) || string.IsNullOrEmpty(destinationSNCode)) return false;
            return sourceSNCode == destinationSNCode;
        }

        /// <summary>
        /// Adds value to HP and clamps the result to 0..full. With a full value of 300 and HP 100,
        /// adding -100 gives 0: the fill is 0 and the text reads "0/300".
        /// </summary>
        protected override void UpdateHpVolume(int value)
        {
            m_HpSliderValue += value;
            m_HpSliderValue = Mathf.Clamp(m_HpSliderValue, 0, (int)m_FullHpVolume);

            m_HpVolumeImage.fillAmount = m_HpSliderValue * 1f / m_FullHpVolume;
            m_HpVolumeText.text = $"{m_HpSliderValue}/{m_FullHpVolume}";

            // Respawn is scheduled only on reaching zero and only if no respawn tween is already
            // playing, so repeated zero updates start one timer.
            if (m_HpSliderValue > 0 || (m_RespawnTween != null && m_RespawnTween.IsActive() && m_RespawnTween.IsPlaying())) return;

            DateTime currentDateTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21309"), () => (DateTime.Now - currentDateTime).TotalSeconds >= 2.5f, TipItem.TipsLevel.Prompt);

            // 播放缓动动画
            m_RespawnTween = DOTweenUtility.SingleDOTweenTo(5f, () =>
            {
                UpdateHpVolume(m_FullHpVolume);
            });
        }

        /// <summary>
        /// 退出巡线和追踪
        /// </summary>
        private void QuitSpecialMotionsCallback(MavlinkCommandType mavlinkCommandType)
        {
            m_SpecialMotionsPanel.gameObject.SetActive(false);
            UpdateStickAndOptionsButtonInteractive(true);
            ShowAllButtonsAndSliders();
        }

        /// <summary>
        /// Enables the sticks, switches to the calibration layout, then tells the panel to run the
        /// calibration command.
        /// </summary>
        public void CalibrateCallback()
        {
            UpdateStickAndOptionsButtonInteractive(true);
            ShowOrHideButtonsInCalibrationType();
            m_SpecialMotionsPanel.RefreshMavlinkCommand(MavlinkCommandType.Calibration);
        }

        /// <summary>
        /// Uses the same index for both sticks, so the left and right sticks must have equal
        /// numbers of child Images and stick-image entries. Only the first Image found in each
        /// stick's hierarchy has raycastTarget toggled.
        /// </summary>
        private void UpdateStickAndOptionsButtonInteractive(bool interactable)
        {
            Image[] leftImages = m_LeftStick.GetComponentsInChildren<Image>();
            Image[] rightImages = m_RightStick.GetComponentsInChildren<Image>();

            leftImages[0].raycastTarget = rightImages[0].raycastTarget = interactable;
            if (interactable)
            {
                for (int i = 0; i < leftImages.Length; i++)
                {
                    leftImages[i].color = rightImages[i].color = Color.white;
                }

                // Interactive look: white child images and slightly translucent stick graphics.
                Color color = new Color(1f, 1f, 0.9961f, 0.8f);
                for (int i = 0; i < m_LeftStickImages.Length; i++)
                {
                    m_LeftStickImages[i].color = m_RightStickImages[i].color = color;
                }
            }
            else
            {
                // Disabled look: grey child images, with the stick graphics grey at the same 0.8
                // alpha.
                Color color = new Color(0.549f, 0.549f, 0.549f, 1f);
                for (int i = 0; i < leftImages.Length; i++)
                {
                    leftImages[i].color = rightImages[i].color = color;
                }

                color = new Color(0.549f, 0.549f, 0.549f, 0.8f);
                for (int i = 0; i < m_LeftStickImages.Length; i++)
                {
                    m_LeftStickImages[i].color = m_RightStickImages[i].color = color;
                }
            }
        }

        #region 射击页面UI显示模式
        /// <summary>
        /// 显示所有按钮和摇杆
        /// </summary>
        private void ShowAllButtonsAndSliders()
        {
            m_ReturnButtonBackground.gameObject.SetActive(true);
            m_ReturnButton.gameObject.SetActive(true);
            m_CrossImage.gameObject.SetActive(true);
            m_PhotoOrVideoBgRect.gameObject.SetActive(true);
            m_LeftLoopUpOrDownBgRect.gameObject.SetActive(true);
            m_Skill01Button.gameObject.SetActive(true);
            m_Skill02Button.gameObject.SetActive(true);
            m_Skill03Button.gameObject.SetActive(true);
            m_Skill04Button.gameObject.SetActive(true);
            m_RightLoopUpOrDownBgRect.gameObject.SetActive(true);
            m_CameraRotationGroup.SetActive(true);
            m_VerticalLayoutBgRect.gameObject.SetActive(true);

            m_TopPanelRectTransform.gameObject.SetActive(true);
            m_BottomPanelRectTransform.gameObject.SetActive(true);
            m_StickPanelRectTransform.gameObject.SetActive(true);
        }

        /// <summary>
        /// 根据校准类型决定是否显示或隐藏按钮
        /// </summary>
        private void ShowOrHideButtonsInCalibrationType()
        {
            m_ReturnButtonBackground.gameObject.SetActive(false);
            m_ReturnButton.gameObject.SetActive(false);

            m_CrossImage.gameObject.SetActive(true);
            m_PhotoOrVideoBgRect.gameObject.SetActive(false);

            m_Skill01Button.gameObject.SetActive(false);
            m_Skill02Button.gameObject.SetActive(false);
            m_Skill03Button.gameObject.SetActive(false);
            m_Skill04Button.gameObject.SetActive(false);

            m_VerticalLayoutBgRect.gameObject.SetActive(false);

            m_TopPanelRectTransform.gameObject.SetActive(false);
        }
        #endregion

        #region 处理拍照和录像
        /// <summary>
        /// Sets the mode and both button images. In video mode the shoot button also reflects
        /// whether a recording is already running; m_VideoRecording itself is not changed.
        /// </summary>
        private void UpdatePhotoOrVideoModeButtonSprite(bool videoMode)
        {
            m_VideoRecordMode = videoMode;

            if (m_VideoRecordMode)
            {
                m_PhotoOrVideoModeButton.image.overrideSprite = m_VideoModeSprite;
                m_PhotoOrVideoButton.image.overrideSprite = m_VideoRecording ? m_VideoingSprite : m_VideoSprite;
            }
            else
            {
                m_PhotoOrVideoModeButton.image.overrideSprite = m_PhotoModeSprite;
                m_PhotoOrVideoButton.image.overrideSprite = m_PhotoSprite;
            }
        }

        /// <summary>
        /// Changes m_VideoRecording only in video mode. In photo mode it just shows the photo
        /// image, so callers that must clear the flag do it themselves.
        /// </summary>
        private void UpdatePhotoOrVideoButtonSprite(bool videoing)
        {
            if (m_VideoRecordMode)
            {
                m_VideoRecording = videoing;
                m_PhotoOrVideoButton.image.overrideSprite = videoing ? m_VideoingSprite : m_VideoSprite;
            }
            else
            {
                m_PhotoOrVideoButton.image.overrideSprite = m_PhotoSprite;
            }
        }

        /// <summary>
        /// Called every frame from OnUpdate. When no recording is running it clears the timer and
        /// hides the panel, only touching the panel when it is still active.
        /// </summary>
        private void UpdateVideoTimePanel(float elapseSeconds)
        {
            if (!m_VideoRecording)
            {
                m_VideoCurrentTime = 0;
                m_VideoTimeText.text = null;
                if (m_VideoTimePanel.gameObject.activeSelf)
                {
                    m_VideoTimePanel.gameObject.SetActive(false);
                }

                return;
            }

            // If the plane is gone, the button is reset, which in video mode also clears the
            // recording flag.
            if (LinkedPlane == null && m_VideoRecording)
            {
                UpdatePhotoOrVideoButtonSprite(false);
            }

            // On low memory the recording is stopped automatically. The flag is cleared explicitly
            // because the sprite update only clears it in video mode.
            if (DroneManager.LowMemory && m_VideoRecording)
            {
                UpdatePhotoOrVideoButtonSprite(false);
                m_VideoRecording = false;

                LinkedManager.PlaneStopRecording(m_PlaneAckListener, m_PlaneAckExtendListener, extend => Debug.Log($"低存储空间时自动停止录像的结果: {extend.result}"));

                DateTime currentDateTime = DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("50113"), () => (DateTime.Now - currentDateTime).TotalSeconds >= 2.5f, TipItem.TipsLevel.Prompt);
            }

            if (!m_VideoTimePanel.gameObject.activeSelf)
            {
                m_VideoTimePanel.gameObject.SetActive(true);
            }

            // Uses game elapsed time, so the clock follows the frame's elapseSeconds value.
            m_VideoCurrentTime += elapseSeconds;

            // Splits total seconds into hours, minutes and seconds. For example, 3725 s gives hour
            // 1, minute 62 % 60 = 2 and second 5, shown as "01:02:05".
            uint videoHour = (uint)(m_VideoCurrentTime / 3600);
            byte videoMinute = (byte)((m_VideoCurrentTime / 60) % 60);
            byte videoSecond = (byte)(m_VideoCurrentTime % 60);
            m_VideoTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", videoHour, videoMinute, videoSecond);
        }

        /// <summary>
        /// Video mode toggles recording based on m_VideoRecording. Photo mode stops any running
        /// recording first and then takes a photo. Each ack result picks a localized tip, and any
        /// result other than 0 to 3 gives a null tip.
        /// </summary>
        private void UpdateRecordingOrTakePhotoCommand()
        {
            if (m_VideoRecordMode)
            {
                if (!m_VideoRecording)
                {
                    LinkedManager.PlaneStartRecording(m_PlaneAckListener, m_PlaneAckExtendListener,
                        extend =>
                        {
                            #region 显示提示语
                            string tip = extend.result switch
                            {
                                0 => GameEntry.Localization.GetString("50106"),
                                1 => GameEntry.Localization.GetString("50107"),
                                2 => GameEntry.Localization.GetString("50108"),
                                3 => GameEntry.Localization.GetString("50115"),
                                _ => null
                            };

                            DateTime currentDateTime = DateTime.Now;
                            GameEntry.ShowMessageMgr.ShowTip(tip, () => (DateTime.Now - currentDateTime).TotalSeconds >= 2.5f, TipItem.TipsLevel.Prompt);
                            #endregion

                            // Only result 1 marks recording as started. Other results leave the
                            // button and flag in the not-recording state.
                            if (extend.result == 1)
                            {
                                UpdatePhotoOrVideoButtonSprite(true);
                            }
                        });
                }
                else
                {
                    LinkedManager.PlaneStopRecording(m_PlaneAckListener, m_PlaneAckExtendListener,
                        extend =>
                        {
                            #region 显示提示语
                            string tip = extend.result switch
                            {
                                0 => GameEntry.Localization.GetString("50109"),
                                1 => GameEntry.Localization.GetString("50110"),
                                2 => GameEntry.Localization.GetString("50109"),
                                3 => GameEntry.Localization.GetString("50115"),
                                _ => null
                            };

                            DateTime currentDateTime = DateTime.Now;
                            GameEntry.ShowMessageMgr.ShowTip(tip, () => (DateTime.Now - currentDateTime).TotalSeconds >= 2.5f, TipItem.TipsLevel.Prompt);
                            #endregion

                            // Any result of 1 or more clears the recording state. Result 0 leaves
                            // it marked as recording.
                            if (extend.result >= 1)
                            {
                                UpdatePhotoOrVideoButtonSprite(false);
                            }
                        });
                }
            }
            else
            {
                // The shutter sound plays before the command is sent and depends only on the saved
                // setting, not on the result.
                if (GameEntry.Setting.GetBool("ShutterSetting"))
                {
                    SoundExtension.PlaySound(GameEntry.Sound, (int)AudioId.Shutter);
                }

                // The flag is cleared at once, without waiting for the stop ack, so the photo
                // below is sent as if no recording is running.
                if (m_VideoRecording)
                {
                    LinkedManager.PlaneStopRecording(m_PlaneAckListener, m_PlaneAckExtendListener,
                        extend =>
                        {
                            #region 显示提示语
                            string tip = extend.result switch
                            {
                                0 => GameEntry.Localization.GetString("50109"),
                                1 => GameEntry.Localization.GetString("50110"),
                                2 => GameEntry.Localization.GetString("50109"),
                                3 => GameEntry.Localization.GetString("50115"),
                                _ => null
                            };

                            DateTime currentDateTime = DateTime.Now;
                            GameEntry.ShowMessageMgr.ShowTip(tip, () => (DateTime.Now - currentDateTime).TotalSeconds >= 2.5f, TipItem.TipsLevel.Prompt);
                            #endregion
                        });

                    m_VideoRecording = false;
                }

                // Photo mode always shows the photo image here, whatever the recording state was
                // before.
                UpdatePhotoOrVideoButtonSprite(false);
                LinkedManager.PlaneTakePhoto(m_PlaneAckListener, m_PlaneAckExtendListener,
                    extend =>
                    {
                        #region 显示提示语
                        string tip = extend.result switch
                        {
                            0 => GameEntry.Localization.GetString("50112"),
                            1 => GameEntry.Localization.GetString("50111"),
                            2 => GameEntry.Localization.GetString("50112"),
                            3 => GameEntry.Localization.GetString("50115"),
                            _ => null
                        };

                        DateTime currentDateTime = DateTime.Now;
                        GameEntry.ShowMessageMgr.ShowTip(tip, () => (DateTime.Now - currentDateTime).TotalSeconds >= 2.5f, TipItem.TipsLevel.Prompt);
                        #endregion
                    });
            }
        }
        #endregion
    }
}
