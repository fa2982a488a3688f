/*
 * Drives the pilot screen for the AR mini-games, where a stored setting picks the game: mode 1
 * routes input to an ARBalloonForm and mode 2 to an ARAvoidingForm. Opening and closing the form
 * switch the drone manager's app mode, and pilot setup creates the MAVLink ack listeners that
 * closing disposes. Laser-hit acks from the plane and calls from the game forms change the HP bar.
 * Stick input is turned into manual control values and clamped against the plane's reported flight
 * data. Quitting clears the game mode, saves settings and returns the procedure to its menu.
 */
using com.zalbevia.f09.scene.fighting3;
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using GameFramework.Resource;
using MAVLink;
using GameMain;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using System.Resources;
using UnityEngine.EventSystems;
using Vuplex.WebView.Internal;
using CommunicationMgr;
using static UnityEngine.UI.Image;
using Newtonsoft.Json;
using com.zalbevia.f09.ar;

namespace GameMain
{
    public partial class ARForm :PilotForm
    {
        /// <summary>
        /// Keyed by the ack's cmd byte; created in InitPilotForm and disposed in OnClose, and
        /// passed to the laser-open request so its reply can be received.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;
        /// <summary>
        /// Extended ack listener that carries the HIT message whose payload names the attacker.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> m_PlaneAckExtendListener;

        /// <summary>
        /// Found lazily by OnUpdate; QuitARForm in mode 1 uses it to stop the AR session.
        /// </summary>
        private com.zalbevia.f09.ar.ARModule m_ARModule;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Battle);
            // Cleared so OnUpdate looks the module up again for this opening of the form.
            m_ARModule = null;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            if(m_ARModule == null)
            {
                m_ARModule = GameObject.FindObjectOfType<ARModule>();
            }
            // In the avoiding game the camera rotation controls are hidden and the HP bar is
            // animated toward the target set by ARUpdateHpVolume.
            if (GameEntry.Setting.GetInt("m_ARGameMode") == 2)
            {
                m_CameraRotationGroup.SetActive(false);
                if (b_hpChange == true)
                {
                    // The fraction term divides the fill by itself, so each frame the bar drops by
                    // about Time.deltaTime, which is roughly one full bar per second.
                    m_HpVolumeImage.fillAmount -= Time.deltaTime * m_HpVolumeImage.fillAmount / m_HpVolumeImage.fillAmount;
                    // A negative target leaves b_hpChange set, so the bar keeps draining on later
                    // frames.
                    if (f_fillAmount < 0)
                    {
                        return;
                    }
                    // Once the bar passes the target it is snapped to it and the animation stops.
                    // Example: a target of 0.4 from a full bar is reached after about 0.6 seconds.
                    if (m_HpVolumeImage.fillAmount <= f_fillAmount)
                    {
                        b_hpChange = false;
                        m_HpVolumeImage.fillAmount = f_fillAmount;
                    }
                }

            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Restores the laser state saved in the "DroneLaser" setting, undoing the forced open
            // done in InitPilotForm.
            bool isLaserOpen = GameEntry.Setting.GetBool("DroneLaser", false);
            LinkedManager.OpenOrCloseReserveLaser(isLaserOpen, null, null, null);
            m_VideoStoppedTween?.Kill();
            m_VideoStoppedTween = null;
            m_ARModule = null;
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Other);
            // Disposes both listeners created in InitPilotForm.
            CreateOrDisposeAckListeners(false);
        }

        protected override void OnConnectedDevice(object sender, GameEventArgs e)
        {
        }
        protected override void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
            var disconnect = e as DisConnectedDeviceEventArgs;
            // Only acts when no plane is linked and the device that dropped is the last linked
            // plane; any other disconnect is ignored.
            if (LinkedPlane != null || LastLinkedPlaneSN != disconnect.NetDevice.SN)
            {
                return;
            }
            Debug.Log($"增强现实界面设备断连事件,上一次连接的飞机的SN码:{LastLinkedPlaneSN},断连设备的SN码:{disconnect.NetDevice.SN}! {DateTime.Now:HH:mm:ss:fff}");
            // An opaque white mask covers the video feed while the plane is gone.
            m_VideoMaskImage.color = new Color(1, 1, 1, 1);
        }

        #region General
        //初始化，使用界面类的数据和控制事件提供函数
        protected override void InitPilotForm() //使用界面类的数据和控制事件提供函数
        {
            base.InitPilotForm();
            // The listeners must exist before they are subscribed to and handed to the laser
            // request below.
            CreateOrDisposeAckListeners(true);

            //添加打击回传显示效果
            m_PlaneAckExtendListener.Listen((byte)Define.PlaneMessageACKExtend.HIT, t =>
            {
                GetLaserHit(t);
            });

            // Forces the reserve laser on while this screen is open and logs the ack result;
            // OnClose sets it back from the saved setting.
            LinkedManager.OpenOrCloseReserveLaser(true, m_PlaneAckListener, null,
                t => { Debug.Log($"多人混战界面打开红外激光接收的结果: {t.result}"); });

            InitLinkedPlane();
        }

        /// <summary>
        /// Pass true to build both listeners and false to dispose and clear them; the false branch
        /// calls Dispose on both fields.
        /// </summary>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                m_PlaneAckListener = new MavLinkKeyListener<byte, mavlink_plane_ack_t>(t => t.cmd, false, true);
                m_PlaneAckExtendListener = new MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>(t => t.cmd, false, true);
            }
            else
            {
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;

                m_PlaneAckExtendListener.Dispose();
                m_PlaneAckExtendListener = null;
            }
        }

        private void InitLinkedPlane()
        {
            m_VideoMaskImage.color = new Color(1, 1, 1, 1);
        }


        #endregion



        #region Event

        /// <summary>
        /// Picks how to leave: a plain driving procedure goes straight to its menu, an unstarted
        /// game quits at once, and a running AR game asks for confirmation first.
        /// </summary>
        protected override void OnReturnButtonClickEvent()
        {
            //退出AR改变返回的主界面为控制对象驾驶界面，修改ProcedureMenu

            if (GameEntry.Procedure.CurrentProcedure is ProcedureDriving pd)
            {
                pd.GotoMenu(true);
                Close(true, 0.3f);
                return;
            }

            // In the avoiding game, if the plane is on the ground and the game has not been
            // started, the form quits without a dialog.
            if (m_Flying == false && GameEntry.Setting.GetInt("m_ARGameMode") == 2)
            {
                if (aRAvoidingForm == null)
                {
                    aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                }

                if (aRAvoidingForm != null && aRAvoidingForm.StartButton == false)
                {
                    QuitARForm();
                    return;
                }
            }

            if (GameEntry.Procedure.CurrentProcedure is ProcedureDrivingAR pd1)
            {

                // The balloon game is unpaused here; if it was never started the form quits
                // without a dialog.
                if (GameEntry.Setting.GetInt("m_ARGameMode") == 1)
                {
                    if (ARBalloonForm == null)
                    {
                        ARBalloonForm = FindObjectOfType<ARBalloonForm>();
                    }
                    if (ARBalloonForm != null)
                    {
                        ARBalloonForm.b_Pause = false;
                        if (ARBalloonForm.StartButton == false)
                        {

                            QuitARForm();
                            return;
                        }
                    }
                }

                // Two-button confirm dialog: confirm quits the AR form, cancel pauses the balloon
                // game.
                GameEntry.UI.OpenDialog(new DialogParams()
                {
                    Mode = 2,
                    Title = GameEntry.Localization.GetString("20015"),
                    Message = GameEntry.Localization.GetString("22112"),
                    ConfirmText = GameEntry.Localization.GetString("90002"),
                    CancelText = GameEntry.Localization.GetString("90001"),
                    OnClickConfirm = delegate (object userData)
                    {
                        QuitARForm();
                    },
                    OnClickCancel = delegate (object userData)
                    {
                        if (ARBalloonForm == null)
                        {
                            ARBalloonForm = FindObjectOfType<ARBalloonForm>();
                        }
                        if (ARBalloonForm != null)
                        {
                            ARBalloonForm.b_Pause = true;
                        }
                    },
                });

            }
        }
        /// <summary>
        /// Does nothing outside the AR driving procedure. Otherwise it stops the active game,
        /// resets the stored game mode to 0 and saves it so the next screen does not see a stale
        /// mode, then goes to the menu.
        /// </summary>
        private void QuitARForm()
        {
            if (GameEntry.Procedure.CurrentProcedure is ProcedureDrivingAR pd1)
            {

                if (GameEntry.Setting.GetInt("m_ARGameMode") == 1)
                {
                    m_ARModule.IsArRunning = false;
                }
                if (GameEntry.Setting.GetInt("m_ARGameMode") == 2)
                {
                    if (aRAvoidingForm == null)
                    {
                        aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                    }
                    if (aRAvoidingForm != null)
                    {
                        aRAvoidingForm.GameOver(true);

                    }
                }
                GameEntry.Setting.SetInt("m_ARGameMode", 0);
                GameEntry.Setting.Save();
                pd1.GotoMenu();
            }
        }
        /// <summary>
        /// Quit entry for other forms: on the ground it quits when the current game's form can be
        /// found; while flying it only shows a one-button notice and stays open.
        /// </summary>
        public void ARQuitARForm()
        {
            if (m_Flying == false && GameEntry.Setting.GetInt("m_ARGameMode") == 2)
            {
                if (aRAvoidingForm == null)
                {
                    aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                }
                if (aRAvoidingForm != null)
                {
                    QuitARForm();
                    return;
                }

            }
            if (m_Flying == false && GameEntry.Setting.GetInt("m_ARGameMode") == 1)
            {
                if (ARBalloonForm == null)
                {
                    ARBalloonForm = FindObjectOfType<ARBalloonForm>();
                }
                if (ARBalloonForm != null)
                {
                    QuitARForm();
                    return;
                }
            }
            if (m_Flying == true)
            {
                GameEntry.UI.OpenDialog(new DialogParams()
                {
                    Mode = 1,
                    Title = GameEntry.Localization.GetString("20015"),
                    // ReSharper disable once StringLiteralTypo
                    Message = GameEntry.Localization.GetString("90025"),
                    // ReSharper disable once StringLiteralTypo
                    ConfirmText = GameEntry.Localization.GetString("20052"),
                });

            }
        }
        /// <summary>
        /// Sends the shot to whichever game form matches the mode; the gunshot sound plays in every
        /// mode, including when no game form is found.
        /// </summary>
        protected override void OnFireButtonClickEvent()
        {

            if (GameEntry.Setting.GetInt("m_ARGameMode") == 2)
            {
                if (aRAvoidingForm == null)
                {
                    aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                }
                if (aRAvoidingForm != null)
                {
                    aRAvoidingForm.BulletInsClick();
                }
            }
            else
                if (GameEntry.Setting.GetInt("m_ARGameMode") == 1)
            {
                if (ARBalloonForm == null)
                {
                    ARBalloonForm = FindObjectOfType<ARBalloonForm>();
                }
                if (ARBalloonForm != null)
                {
                    ARBalloonForm.BulletInsClick();
                }
            }
            GameEntry.Sound.PlaySound((int)AudioId.Gunshots);
        }
        /// <summary>
        /// Only in the avoiding game while flying does the right stick also steer the game and
        /// clamp commands against the plane's reported attitude and height.
        /// </summary>
        protected override void UpdateRightStick(Vector2 stick)
        {
            base.UpdateRightStick(stick);
            
            if (GameEntry.Setting.GetInt("m_ARGameMode") == 2 && m_Flying)
            {
                // Right stick X becomes the control message's y value; it is zeroed below when the
                // plane is past ±60 on x and the stick pushes further out.
                m_ManualControlMsg.y = OnCountStickValue(stick.x);
                if (aRAvoidingForm == null)
                {
                    aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                }
                if (aRAvoidingForm != null)
                {
                    mavlink_report_flight_data_t mvINFO = GameEntry.DroneMgr.LinkedPlane.NetDevice.t206;
                    if (m_UseJapaneseHand)
                    {
                        // With the Japanese layout the right stick's Y controls z, which is held
                        // between 80 and 120 of the reported z: at or above 120 upward input is
                        // zeroed, at or below 80 downward input is zeroed.
                        m_ManualControlMsg.z = OnCountStickValue(stick.y);
                        if(mvINFO.z>= 120)
                        {
                            mvINFO.z = 120;
                            if (stick.y > 0)
                            {
                                m_ManualControlMsg.z = 0;
                            }
                        }
                        if (mvINFO.z <= 80)
                        {
                            mvINFO.z = 80;
                            if (stick.y < 0)
                            {
                                m_ManualControlMsg.z = 0;
                            }

                        }
                        aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                        if (stick.y != 0)
                        {
                            aRAvoidingForm.DroneYPosition(stick);
                        }
                        
                    }
                    else
                    {
                        //     * 方向舵左右,-60--60
                        //* 方向舵上下,-60--60
                        if (mvINFO.y < -60 && stick.y < 0)
                        {
                            m_ManualControlMsg.x = 0;
                        }
                        if (mvINFO.y > 60 && stick.y > 0)
                        {
                            m_ManualControlMsg.x = 0;
                        }
                        if (stick.y != 0)
                        {
                            aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                            
                            aRAvoidingForm.DroneZPosition(stick);
                        }
                    }
                    aRAvoidingForm.DroneAnimation(stick.x);
                    // The local mvINFO.x is clamped to ±60 before the camera calls. Example: a
                    // reported 75 becomes 60, so the camera gets 78 after the 1.3 factor.
                    if (mvINFO.x > 60)
                    {
                        mvINFO.x = 60;
                        if (stick.x > 0)
                        {
                            m_ManualControlMsg.y = 0;
                        }
                    }
                    if (mvINFO.x < -60)
                    {
                        mvINFO.x = -60;
                        if (stick.x < 0)
                        {
                            m_ManualControlMsg.y = 0;
                        }

                    }
                    if (stick.x != 0 || stick.y != 0)
                    { 
                        // The camera is only repositioned while a stick is deflected, but the
                        // shake below runs on every call in this branch.
                        aRAvoidingForm.DroneXCamera(mvINFO.x * 1.3f);

                    }

                    aRAvoidingForm.ShakeCamera(mvINFO.x * 1.3f);
                }

            }
        }
        /// <summary>
        /// In the avoiding game the left stick never yaws the plane, since r is forced to 0; in
        /// other modes stick X drives r.
        /// </summary>
        protected override void UpdateLeftStick(Vector2 stick)
        {
            base.UpdateLeftStick(stick);

            if (GameEntry.Setting.GetInt("m_ARGameMode") == 2 && m_Flying)
            {
                mavlink_report_flight_data_t mvINFO = GameEntry.DroneMgr.LinkedPlane.NetDevice.t206;
                if (aRAvoidingForm == null)
                {
                    aRAvoidingForm = FindObjectOfType<ARAvoidingForm>();
                }

                if (aRAvoidingForm != null)
                {
                    // The Japanese layout puts the x channel on the left stick's Y with the same
                    // ±60 stop on y, and also zeroes y.
                    if (m_UseJapaneseHand)
                    {
                        m_ManualControlMsg.x = OnCountStickValue(stick.y);
                        //     * 方向舵左右,-60--60
                        //* 方向舵上下,-60--60
                        if (mvINFO.y < -60 && stick.y < 0)
                        {
                            m_ManualControlMsg.x = 0;
                        }
                        if (mvINFO.y > 60 && stick.y > 0)
                        {
                            m_ManualControlMsg.x = 0;
                        }
                        if (stick.y != 0)
                        {
                            aRAvoidingForm.DroneZPosition(stick);
                        }

                        m_ManualControlMsg.y = 0;
                    }
                    else
                    {
                        // The other layout puts the z channel here with the same 80 to 120 band as
                        // the right stick's Japanese branch.
                        m_ManualControlMsg.z = OnCountStickValue(stick.y);
                        if (mvINFO.z >= 120)
                        {
                            mvINFO.z = 120;
                            if (stick.y > 0)
                            {
                                m_ManualControlMsg.z = 0;
                            }
                        }
                        if (mvINFO.z <= 80)
                        {
                            mvINFO.z = 80;

                            if (stick.y < 0)
                            {
                                m_ManualControlMsg.z = 0;
                            }

                        }
                        if (stick.y != 0)
                        {
                            aRAvoidingForm.DroneYPosition(stick);
                        }
                    }
                }

                m_ManualControlMsg.r = 0;

                return;

            }
            
            // On the ground in the avoiding game only yaw is reset; the other channels are left as
            // they are.
            if(GameEntry.Setting.GetInt("m_ARGameMode") == 2)
            {
                m_ManualControlMsg.r = 0;
                return;
            }
            
            
            // Outside the avoiding game the left stick's Y maps to x or z by layout and its X maps
            // to r.
            if (m_UseJapaneseHand)
            {
                m_ManualControlMsg.x = OnCountStickValue(stick.y);
            }
            else
            {
                m_ManualControlMsg.z = OnCountStickValue(stick.y);
            }
            
            m_ManualControlMsg.r = OnCountStickValue(stick.x);
        }

        /// <summary>
        /// Left empty so the video is not reopened when it stops on this screen.
        /// </summary>
        protected override void ReopenVideoWhenVideoStopped()
        {
        }

        /// <summary>
        /// Decodes the attacker's serial from the ack payload and applies 100 damage. Example:
        /// "ABC123-2" with trailing NULs becomes "ABC123-2" and then "ABC123".
        /// </summary>
        private void GetLaserHit(mavlink_plane_ack_extend_t ack_extend_t)
        {
            //解析
            if (ack_extend_t.extend == null || ack_extend_t.extend.Length == 0) return;
            string fullSNCode = System.Text.Encoding.UTF8.GetString(ack_extend_t.extend).Replace("\0", null);
            string SNCode = fullSNCode.Split("-".ToCharArray())[0];
            Debug.Log($"Attacked! plane_id={ack_extend_t.plane_id}, fullAttackerSNCode={fullSNCode}, attackerSNCode={SNCode}");

            //Behaviour
            if (m_HpSliderValue <= 0 || CompareSNCode(LinkedPlane.NetDevice.SN, SNCode)) return;
            // Hits less than one real-time second apart are dropped, so a burst of acks costs 100
            // HP only once.
            if (Time.realtimeSinceStartup - m_DamageTime < 1f) return;
            m_DamageTime = Time.realtimeSinceStartup;
            UpdateDamageImageAlpha();
            UpdateHpVolume(-100);
        }
        /// <summary>
        /// Same damage path as GetLaserHit with no payload and no serial check.
        /// </summary>
        private void CustomGetLaserHit()
        {
            if (m_HpSliderValue <= 0) return;
            if (Time.realtimeSinceStartup - m_DamageTime < 1f) return;
            m_DamageTime = Time.realtimeSinceStartup;
            UpdateDamageImageAlpha();
            UpdateHpVolume(-100);
        }

        /// <summary>
        /// Serials match only when both are non-empty and equal; an empty or null serial never
        /// counts as a match.
        /// </summary>
        private bool CompareSNCode(string sourceSNCode, string destinationSNCode)
        {
            return !string.IsNullOrEmpty(sourceSNCode) && !string.IsNullOrEmpty(destinationSNCode) &&
                   sourceSNCode == destinationSNCode;
        }
        #endregion
        #region Live Video

        #endregion
        /// <summary>
        /// Adds the signed value, clamps to 0..m_FullHpVolume, and updates bar and text. Example:
        /// with full 500 and 100 left, -100 gives 0, a bar of 0 and text "0/500".
        /// </summary>
        protected override void UpdateHpVolume(int value)
        {
            m_HpSliderValue += value;
            m_HpSliderValue = Mathf.Clamp(m_HpSliderValue, 0, m_FullHpVolume);
            m_HpVolumeImage.fillAmount = m_HpSliderValue * 1f / m_FullHpVolume;
            m_HpVolumeText.text = $"{m_HpSliderValue}/{m_FullHpVolume}";

            // Respawn only starts when HP reaches zero and no respawn tween is already playing, so
            // repeated hits at zero do not stack timers.
            if (m_HpSliderValue > 0 || (m_RespawnTween != null && m_RespawnTween.IsActive() && m_RespawnTween.IsPlaying()))
            {
                return;
            }
            //tooltip
            var time = DateTime.Now;
            // The warning tip closes once 2.5 seconds have passed since it was shown.
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21309"),
                       () => (DateTime.Now - time).TotalSeconds >= 2.5, TipItem.TipsLevel.Warning);

            // After 5 seconds full HP is added back; clamping makes it exactly full, and that call
            // returns early because HP is above zero.
            m_RespawnTween = DOTweenUtility.SingleDOTweenTo(5f, () =>
            {
                UpdateHpVolume(m_FullHpVolume);
            });
        }

        /// <summary>
        /// Used by the AR game forms: it stores the target fraction for OnUpdate's drain animation
        /// and sets the text at once. Example: 40 of 100 gives 0.4.
        /// </summary>
        public void ARUpdateHpVolume(float HPvalue, bool initUI)
        {
            b_hpChange = true;
            // With a zero full value the previous target is kept, avoiding a division by zero.
            if (m_FullHpVolume > 0)
            {
                f_fillAmount = HPvalue / m_FullHpVolume;
            }
            m_HpVolumeText.text = $"{HPvalue}/{m_FullHpVolume}";
            // initUI resets the bar to full so the drain starts from the top.
            if (initUI == true)
            {
                m_HpVolumeImage.fillAmount = 1;
            }
        }
        public bool FlyingFun()
        {
            return m_Flying;
        }
        /// <summary>
        /// Set by ARUpdateHpVolume and cleared by OnUpdate once the bar reaches f_fillAmount.
        /// </summary>
        private bool b_hpChange; 
        private float f_fillAmount;
        /// <summary>
        /// Looked up by type on first need and reused; the game-mode handlers above search again
        /// while it is null.
        /// </summary>
        private ARAvoidingForm aRAvoidingForm;

        private ARBalloonForm ARBalloonForm;
    }
}
