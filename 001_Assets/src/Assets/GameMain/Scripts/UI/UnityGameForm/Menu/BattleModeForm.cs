/*
 * Drives a battle-mode menu panel whose buttons lead to other forms and modes, and whose header
 * shows live drone status. OnInit wires every button once, and OnOpen takes the ProcedureMenu from
 * userData and plays a staggered DOTween fade-in. Each frame, OnUpdate reads GameEntry.DroneMgr to
 * refresh the status button, the battery gauge and the Wi-Fi icon. The shared m_FadeSequence and
 * m_FadeOut fields connect the fade code to the per-frame battery refresh, which is suspended
 * while a fade plays and after a fade-out so it cannot overwrite animated alphas. The return
 * button fades the panel out, then opens the main form and closes this one.
 */
using System;
using UnityGameFramework.Runtime;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class BattleModeForm : UGuiForm
    {
        /// <summary>
        /// Set in OnOpen from userData. It stays null if userData is not a ProcedureMenu, and the
        /// return, battle royale, other and scuffle handlers all read it.
        /// </summary>
        private ProcedureMenu m_ProcedureMenu;

        [SerializeField] private RectTransform m_BackgroundRectTransform = null;
        [SerializeField] private Text m_TitleText = null;
        [SerializeField] private Image m_ReturnBackground = null;
        [SerializeField] private Button m_ReturnButton = null;
        [SerializeField] private Button m_BattleRoyaleButton = null;

        [Space(5f)]
        [SerializeField] private Image m_PowerAndSettingBackground = null;
        [SerializeField] private Button m_StatusButton = null;
        /// <summary>
        /// Swapped in each frame by UpdateStatusButtonSprite depending on whether a drone is
        /// linked.
        /// </summary>
        [SerializeField] private Sprite m_ConnectedSprite = null;
        [SerializeField] private Sprite m_DisconnectedSprite = null;

        [Space(3f)]
        [SerializeField] private Image m_PowerBackground = null;
        [SerializeField] private Image m_PowerImage = null;
        [SerializeField] private Text m_PowerText = null;
        [Space(5f)]
        [SerializeField] private Button m_ConnectButton = null;
        [SerializeField] private Button m_WiFiButton = null;
        [SerializeField] private Sprite m_WiFiConnectedSprite = null;
        [SerializeField] private Sprite m_WiFiDisConnectedSprite = null;
        [Space(3f)]
        [SerializeField] private Button m_SettingButton = null;
        [SerializeField] private Button m_DeviceButton = null;

        [Space(5f)]
        [SerializeField] private Button m_ScuffleButton = null;
        [SerializeField] private Button m_PointButton = null;
        [SerializeField] private Button m_FieldButton = null;
        [SerializeField] private Button m_OtherButton = null;

        /// <summary>
        /// Gauge colors are mutable fields rather than constants because their alpha is lowered
        /// during a fade-out and reset to 1 at the next fade-in.
        /// </summary>
        private Color m_GreenPowerColor = new Color(0.5255f, 0.9569f, 0.8706f, 1f);
        private Color m_YellowPowerColor = new Color(1f, 0.7765f, 0.2353f, 1f);
        private Color m_RedPowerColor = new Color(0.9608f, 0.3333f, 0.3333f, 1f);
        /// <summary>
        /// The single running fade. It is killed before a new one is built so two sequences never
        /// animate the same alpha at once.
        /// </summary>
        private Sequence m_FadeSequence;
        /// <summary>
        /// Becomes true once a fade-out starts and stays true until the next fade-in. While it is
        /// true, UpdatePowerImageSprite leaves the gauge alone, so it cannot reset the faded
        /// background to opaque white after the sequence ends.
        /// </summary>
        private bool m_FadeOut;

        /// <summary>
        /// Re-read on every access; null means no drone is currently linked.
        /// </summary>
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Listeners are attached once per form instance here, not on every open.
            InitButtons();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // ProcedureMenu arrives as userData; without it the form logs a warning and skips the
            // fade-in entirely.
            m_ProcedureMenu = userData as ProcedureMenu;
            if (m_ProcedureMenu == null)
            {
                Log.Warning("ProcedureMenu is invalid when open BattleModeForm.");
                return;
            }
            BattleModeFormFadeInOrOut();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // Connection is judged only by whether a linked plane exists.
            bool connected = LinkedPlane != null;
            UpdateStatusButtonSprite(connected);
            UpdatePowerImageSprite();
            UpdateWiFiButtonSprite();
        }

        private void BattleModeFormFadeInOrOut(bool fadeIn = true)
        {
            // Records the direction first so UpdatePowerImageSprite stops touching the gauge from
            // the moment a fade-out begins.
            m_FadeOut = !fadeIn;
            m_FadeSequence?.Kill();
            m_FadeSequence = DOTween.Sequence();
            // Disables raycasts on every interactive image so clicks are ignored while animating.
            // Fade-in restores them in OnComplete, fade-out leaves them off, and m_DeviceButton is
            // not part of this set.
            m_ReturnButton.image.raycastTarget = m_StatusButton.image.raycastTarget =
                m_WiFiButton.image.raycastTarget = m_ConnectButton.image.raycastTarget =
                    m_SettingButton.image.raycastTarget = m_BattleRoyaleButton.image.raycastTarget =
                        m_ScuffleButton.image.raycastTarget = m_PointButton.image.raycastTarget =
                            m_FieldButton.image.raycastTarget = m_OtherButton.image.raycastTarget = false;
            Text returnText = m_ReturnButton.GetComponentInChildren<Text>();
            Text battleRoyaleText = m_BattleRoyaleButton.GetComponentInChildren<Text>();
            Text scuffleText = m_ScuffleButton.GetComponentInChildren<Text>();
            Text pointText = m_PointButton.GetComponentInChildren<Text>();
            Text fieldText = m_FieldButton.GetComponentInChildren<Text>();
            Text otherText = m_OtherButton.GetComponentInChildren<Text>();

            // White with zero alpha, the starting point for the buttons that fade in.
            Color transparentColor = new Color(1f, 1f, 1f, 0f);
            // Target alpha for DOFade: 1 when fading in, set to 0 further down for fading out.
            int fadeOutValue = 1;
            float duration = 0.5f;
            if (fadeIn)
            {

                // Moving the background to the first sibling draws it behind the other children;
                // the fade-out branch moves it last so it covers them.
                m_BackgroundRectTransform.SetAsFirstSibling();

                // Header elements snap straight to opaque; only the four mode buttons below are
                // animated in.
                m_TitleText.color = m_ReturnBackground.color =
                    m_ReturnButton.image.color = returnText.color = Color.white;
                // Battle royale is shown in fixed grey in both fade directions.
                m_BattleRoyaleButton.image.color = battleRoyaleText.color = new Color(0.5f, 0.5f, 0.5f, 1f);

                m_PowerAndSettingBackground.color =
                    m_StatusButton.image.color = m_PowerText.color = m_ConnectButton.image.color = m_WiFiButton.image.color =
                        m_SettingButton.image.color = Color.white;
                // Undoes the zero alpha a previous fade-out left in the gauge colors.
                m_GreenPowerColor.a = m_YellowPowerColor.a = m_RedPowerColor.a = 1f;
                // A translucent grey background marks the gauge as unavailable when no drone is
                // linked.
                m_PowerBackground.color = LinkedPlane == null ? new Color(0.7843f, 0.7843f, 0.7843f, 0.4706f) : Color.white;
                // With no drone the volume is 0, giving an empty red gauge and blank text.
                byte powerVolume = LinkedPlane == null ? (byte)0 : LinkedPlane.BatteryVolume;
                m_PowerImage.fillAmount = powerVolume / 100f;
                // Thresholds: 50 and above is green, 30 to 49 yellow, below 30 red. For example,
                // 42 gives fillAmount 0.42 in yellow.
                m_PowerImage.color = (powerVolume >= 50 ? m_GreenPowerColor : powerVolume >= 30 ? m_YellowPowerColor : m_RedPowerColor);
                m_PowerText.text = LinkedPlane == null ? null : $"{powerVolume}";

                // The four mode buttons start fully transparent so the sequence below can fade
                // them up.
                m_ScuffleButton.image.color = scuffleText.color =
                    m_OtherButton.image.color = otherText.color = transparentColor;
                m_PointButton.image.color = pointText.color =
                    m_FieldButton.image.color = fieldText.color = transparentColor;
                
                // Stagger step: Other starts at 0, Scuffle at 0.08 s, Point at 0.16 s and Field at
                // 0.24 s. With 0.5 s per tween, the whole fade-in takes about 0.74 s.
                float addDelay = 0.08f;

                m_FadeSequence
                    .Join(m_OtherButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(otherText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Insert(addDelay * 1f, m_ScuffleButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Insert(addDelay * 1f, scuffleText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Insert(addDelay * 2f, m_PointButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Insert(addDelay * 2f, pointText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Insert(addDelay * 3f, m_FieldButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Insert(addDelay * 3f, fieldText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    
                    .OnComplete(() =>
                    {
                        // Clicks are enabled again only after the last staggered tween finishes.
                        m_ReturnButton.image.raycastTarget = true;
                        m_StatusButton.image.raycastTarget =
                            m_WiFiButton.image.raycastTarget = m_ConnectButton.image.raycastTarget =
                                m_SettingButton.image.raycastTarget = true;
                        m_BattleRoyaleButton.image.raycastTarget = m_ScuffleButton.image.raycastTarget =
                            m_PointButton.image.raycastTarget = m_FieldButton.image.raycastTarget =
                                m_OtherButton.image.raycastTarget = true;
                    });
                m_FadeSequence.Play();
            }
            else
            {
                // Brings the background to the front so it covers the panel while everything
                // fades.
                m_BackgroundRectTransform.SetAsLastSibling();

                // Every faded element is reset to full alpha first, so the fade-out always starts
                // from opaque even if a fade-in was cut short by Kill.
                m_TitleText.color = m_ReturnBackground.color =
                    m_ReturnButton.image.color = returnText.color = Color.white;

                m_PowerAndSettingBackground.color =
                    m_StatusButton.image.color = m_PowerText.color = m_ConnectButton.image.color = m_WiFiButton.image.color =
                        m_SettingButton.image.color = Color.white;
                m_PowerBackground.color = LinkedPlane == null ? new Color(0.7843f, 0.7843f, 0.7843f, 0.4706f) : Color.white;

                m_ScuffleButton.image.color = scuffleText.color =
                    m_OtherButton.image.color = otherText.color = Color.white;
                m_PointButton.image.color = pointText.color =
                    m_FieldButton.image.color = fieldText.color = Color.white;
                m_BattleRoyaleButton.image.color = battleRoyaleText.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                // From here tweens target alpha 0.
                fadeOutValue = 0;
                // Every tween is joined at time 0, so the whole panel fades together over 0.5 s.
                m_FadeSequence
                    .Join(m_TitleText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_ReturnBackground.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_ReturnButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(returnText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_BattleRoyaleButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(battleRoyaleText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    
                    .Join(m_PowerAndSettingBackground.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_StatusButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_PowerBackground.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_PowerImage.DOFade(fadeOutValue, duration).SetEase(Ease.Linear)
                        .OnUpdate(() =>
                        {
                            // Copies the gauge's current alpha into the three stored colors on
                            // each tween step, so after the fade-out they hold alpha 0 until the
                            // next fade-in resets them.
                            m_GreenPowerColor.a = m_YellowPowerColor.a = m_RedPowerColor.a = m_PowerImage.color.a;
                        }))
                    .Join(m_PowerText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_ConnectButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_WiFiButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_SettingButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_OtherButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(otherText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_ScuffleButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(scuffleText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_PointButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(pointText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(m_FieldButton.image.DOFade(fadeOutValue, duration).SetEase(Ease.Linear))
                    .Join(fieldText.DOFade(fadeOutValue, duration).SetEase(Ease.Linear));
                m_FadeSequence.Play();
            }
        }

        private void InitButtons()
        {
            // Clearing before adding keeps one listener per button if this runs again.
            // UnityEvent.RemoveAllListeners clears only listeners added from code, not ones set in
            // the inspector.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_BattleRoyaleButton.onClick.RemoveAllListeners();
            m_BattleRoyaleButton.onClick.AddListener(OnBattleRoyaleButtonClickEvent);
            m_StatusButton.onClick.RemoveAllListeners();
            m_StatusButton.onClick.AddListener(OnStatusButtonClickEvent);
            m_SettingButton.onClick.RemoveAllListeners();
            m_SettingButton.onClick.AddListener(OnSettingButtonClickEvent);
            m_WiFiButton.onClick.RemoveAllListeners();
            m_WiFiButton.onClick.AddListener(OnWiFiButtonClickEvent);
            m_ConnectButton.onClick.RemoveAllListeners();
            m_ConnectButton.onClick.AddListener(OnConnectButtonClickEvent);
            m_DeviceButton.onClick.RemoveAllListeners();
            m_DeviceButton.onClick.AddListener(OnDeviceButtonClickEvent);
            m_OtherButton.onClick.RemoveAllListeners();
            m_OtherButton.onClick.AddListener(OnOtherButtonClickEvent);
            m_ScuffleButton.onClick.RemoveAllListeners();
            m_ScuffleButton.onClick.AddListener(OnScuffleButtonClickEvent);
            m_PointButton.onClick.RemoveAllListeners();
            m_PointButton.onClick.AddListener(OnPointButtonClickEvent);
            m_FieldButton.onClick.RemoveAllListeners();
            m_FieldButton.onClick.AddListener(OnFieldButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            // Tested through its implicit bool conversion. When present, it animates the scene
            // before the main form opens.
            MenuPerformance menuPerformance = m_ProcedureMenu.MenuPerformance;
            if (menuPerformance)
            {
                // The fade-out runs alongside TurnToLabTable, and the main form opens only in its
                // completion callback.
                BattleModeFormFadeInOrOut(false);
                menuPerformance.TurnToLabTable(false, () =>
                {
                    GameEntry.UI.OpenUIForm(UIFormId.MainForm, m_ProcedureMenu);
                    Close(true, 0.3f);
                });
            }
            else
            {
                // Without MenuPerformance, the main form opens at once with no fade.
                GameEntry.UI.OpenUIForm(UIFormId.MainForm, m_ProcedureMenu);
                Close(true, 0.3f);
            }
        }

        private void OnBattleRoyaleButtonClickEvent()
        {
            // Stores the "OpenRaceModeForm" flag in settings before handing control to
            // ProcedureMenu.
            GameEntry.Setting.SetBool("OpenRaceModeForm", true);
            m_ProcedureMenu.OnRaceModeEvent();
            Close(true, 0.3f);
        }

        private void OnStatusButtonClickEvent()
        {
            // Passes null when no drone is linked, though UpdateStatusButtonSprite keeps this
            // button non-interactable in that case.
            GameEntry.UI.OpenUIForm(UIFormId.SelfStatusForm, LinkedPlane?.NetDevice);
        }

        private void OnConnectButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.DebutForm);
        }

        private void OnWiFiButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        private void OnSettingButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.SettingForm);
        }

        private void OnDeviceButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.DevicesForm);
        }

        private void OnOtherButtonClickEvent()
        {
            // The dialog opens only when a drone is linked and receives this form as userData.
            // WorksForm and the ProcedureMenu call below run in both cases.
            if (LinkedPlane != null)
            {
                GameEntry.UI.OpenUIForm(UIFormId.GeneralDialog, this);
            }
            GameEntry.UI.OpenUIForm(UIFormId.WorksForm);
            m_ProcedureMenu.OnDrivingButtonClickEvent(false);
        }

        private void OnScuffleButtonClickEvent()
        {
            // The tip receives a predicate that becomes true once 2.5 seconds have passed since
            // this click.
            DateTime dateTimeNow1 = DateTime.Now;
            // A missing drone is checked before AP mode; either case shows its tip and keeps this
            // form open.
            if (LinkedPlane == null)
            {
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90020"), () => (DateTime.Now - dateTimeNow1).TotalSeconds >= 2.5);
                return;
            }
            if (GameEntry.DroneMgr.APMode)
            {
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21006"), () => (DateTime.Now - dateTimeNow1).TotalSeconds >= 2.5);
                return;
            }
            // This form closes only when the scuffle form is actually opened.
            GameEntry.UI.OpenUIForm(UIFormId.ScuffleForm, m_ProcedureMenu);
            Close(true, 0.3f);
        }

        private void OnPointButtonClickEvent()
        {
            DateTime dateTimeNow1 = DateTime.Now;
            // The Point and Field buttons show the same localized tip and open nothing.
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("20055"), () => (DateTime.Now - dateTimeNow1).TotalSeconds >= 2.5);
        }

        private void OnFieldButtonClickEvent()
        {
            DateTime dateTimeNow1 = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("20055"), () => (DateTime.Now - dateTimeNow1).TotalSeconds >= 2.5);
        }

        private void UpdateStatusButtonSprite(bool connected)
        {
            // overrideSprite changes what the image displays without replacing its assigned
            // sprite.
            m_StatusButton.image.overrideSprite = (connected ? m_ConnectedSprite : m_DisconnectedSprite);
            // Disabling interaction while disconnected keeps OnStatusButtonClickEvent from running
            // without a drone.
            m_StatusButton.interactable = connected;
        }

        private void UpdatePowerImageSprite()
        {
            // Skipped while the fade sequence is playing and after a fade-out has started, so the
            // per-frame refresh never overwrites tweened colors.
            if ((m_FadeSequence != null && m_FadeSequence.IsActive() && m_FadeSequence.IsPlaying()) || m_FadeOut)
            {
                return;
            }
            if (LinkedPlane == null)
            {
                // Same translucent grey, empty fill and blank text that the fade-in uses for the
                // no-drone case.
                m_PowerBackground.color = new Color(0.7843f, 0.7843f, 0.7843f, 0.4706f);
                m_PowerImage.fillAmount = 0f;
                m_PowerText.text = null;
                return;
            }
            m_PowerBackground.color = Color.white;
            byte batteryVolume = LinkedPlane.BatteryVolume;
            m_PowerImage.fillAmount = batteryVolume / 100f;
            // Uses the same 50 and 30 thresholds as the fade-in, so the gauge color does not jump
            // when the fade completes.
            m_PowerImage.color = (batteryVolume >= 50 ? m_GreenPowerColor : batteryVolume >= 30 ? m_YellowPowerColor : m_RedPowerColor);
            m_PowerText.text = $"{batteryVolume}";
        }

        private void UpdateWiFiButtonSprite()
        {
            // Unlike the status button, the Wi-Fi icon follows NetworkAlive rather than whether a
            // plane is linked.
            bool hasLink = GameEntry.DroneMgr.NetworkAlive;
            m_WiFiButton.image.overrideSprite = hasLink ? m_WiFiConnectedSprite : m_WiFiDisConnectedSprite;
        }
    }
}
