/*
 * Runs a lab menu form with three entry buttons and a popup panel for naming a new program. On
 * open it fades the buttons in with staggered DOTween tweens, blocks clicks until that sequence
 * completes, resets the panel and wires all listeners. The single and team buttons open the panel,
 * which prefills a name from the user's nickname plus a localized suffix; in developer mode, team
 * programs also offer a QR or UWB location choice. Confirm saves the name and location mode to
 * settings, asks the procedure to start the chosen program type, and closes the form. The return
 * and skill buttons open other forms instead, and OnOpen needs a ProcedureMenu as userData or it
 * logs a warning and skips all setup.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class LabForm : UGuiForm
    {
        /// <summary>
        /// Procedure received as userData; the click handlers dereference it, so they rely on
        /// OnOpen having set it, and OnClose clears it.
        /// </summary>
        private ProcedureMenu m_ProcedureMenu = null;

        #region 首页

        [SerializeField] private RectTransform m_BackgroundRectTransform = null;
        [SerializeField] private Text m_TitleText = null;
        [SerializeField] private Button m_ReturnButton = null;

        [Header("单机编程、编队编程、我的作品按钮")]
        [SerializeField] private Button m_SingleButton = null;
        [SerializeField] private Button m_TeamButton = null;
        [SerializeField] private Button m_SkillButton = null;
        /// <summary>
        /// Set by UpdateProgramPanelTitleAndIcon; OnConfirmButtonClickEvent uses it to choose the
        /// team or single path and to decide whether m_LocationMode is saved.
        /// </summary>
        private bool m_SelectedTeamProgram = false;
        /// <summary>
        /// The running fade; it is killed before a new one starts and on close, so no tween keeps
        /// touching these graphics after the form is gone.
        /// </summary>
        private Sequence m_FadeSequence = null;

        #endregion

        #region 新增编程程序面板

        [Header("新增编程程序面板")]
        [SerializeField] private Transform m_ProgramPanelTransform = null;
        [SerializeField] private Text m_ProgramTitleText = null;
        [SerializeField] private InputField m_ProgramNameInputField = null;

        [Header("编队编程组")]
        [SerializeField] private RectTransform m_TeamProgramGroup = null;
        [SerializeField] private Button m_QRLocationButton = null;
        [SerializeField] private Button m_UWBLocationButton = null;
        [SerializeField] private Sprite m_SelectedSprite = null;
        [SerializeField] private Sprite m_DefaultSprite = null;

        [Space(3)]
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private Button m_ConfirmButton = null;
        /// <summary>
        /// Name the confirm button submits; ShowOrHideProgramPanel prefills it and
        /// OnProgramNameInputFieldEndEdit replaces it, and a null or empty value blocks confirm.
        /// </summary>
        private string m_ProgramName = null;
        /// <summary>
        /// Reset to QR on every title update; it is stored only for team programs.
        /// </summary>
        private LocationMode m_LocationMode = LocationMode.QR;


        #endregion

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_ProcedureMenu = userData as ProcedureMenu;
            if (m_ProcedureMenu == null)
            {
                Log.Warning("ProcedureMenu is invalid when open LabForm.");
                return;
            }

            LabFormFadeInOrOut(true);

            // 初始化新增编程程序面板
            InitProgramPanel();

            ButtonsAddListener();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            m_ProcedureMenu = null;
            // Kill(false) stops the sequence without completing it, so a pending fade-in
            // OnComplete is not run.
            m_FadeSequence?.Kill(false);
            m_FadeSequence = null;
            m_ProgramName = null;
        }

        private void LabFormFadeInOrOut(bool fadeIn = true)
        {
            m_FadeSequence?.Kill(false);
            m_FadeSequence = DOTween.Sequence();

            // Clicks are blocked for the whole fade; only the fade-in OnComplete turns them back
            // on, so after a fade-out they stay off.
            m_ReturnButton.image.raycastTarget = m_SingleButton.image.raycastTarget
                = m_TeamButton.image.raycastTarget
                = m_SkillButton.image.raycastTarget
                = false;

            Text returnText = m_ReturnButton.GetComponentInChildren<Text>();
            Text singleText = m_SingleButton.GetComponentInChildren<Text>();
            Text teamText = m_TeamButton.GetComponentInChildren<Text>();
            Text skillText = m_SkillButton.GetComponentInChildren<Text>();

            // Transparent white, so the three entry buttons start invisible and fade up to full
            // white.
            var alpha01 = new Color(1f, 1f, 1f, .0f);
            float duration = .5f;
            // Gives the stagger: Join places the single button at 0s, Insert places team at 1*0.08
            // = 0.08s and skill at 3*0.08 = 0.24s, so the sequence ends at 0.24 + 0.5 = 0.74s.
            float factor = .08f;

            if (fadeIn)
            {
                //...当前界面设为最底层
                m_BackgroundRectTransform.SetAsFirstSibling();

                //...设置初始颜色
                m_TitleText.color = m_ReturnButton.image.color = returnText.color = Color.white;
                // The title and return button are set fully opaque and are not tweened during
                // fade-in.
                m_SingleButton.image.color = singleText.color = m_TeamButton.image.color = teamText.color = m_SkillButton.image.color = skillText.color = alpha01;

                float targetValue = 1f;
                m_FadeSequence.
                    Join(m_SingleButton.image.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(singleText.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Insert(1 * factor, m_TeamButton.image.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Insert(1 * factor, teamText.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Insert(3 * factor, m_SkillButton.image.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Insert(3 * factor, skillText.DOFade(targetValue, duration).SetEase(Ease.Linear));

                m_FadeSequence.OnComplete(() =>
                {
                    m_ReturnButton.image.raycastTarget = m_SingleButton.image.raycastTarget
                        = m_TeamButton.image.raycastTarget
                        = m_SkillButton.image.raycastTarget
                        = true;
                });

                m_FadeSequence.Play();
            }
            else
            {
                //...当前界面设为最顶层
                m_BackgroundRectTransform.SetAsLastSibling();

                //...设置初始颜色
                m_TitleText.color = m_ReturnButton.image.color = returnText.color = Color.white;
                // Fade-out starts every graphic from opaque white, and all nine, title included,
                // fade to zero together over 0.5s.
                m_SingleButton.image.color = singleText.color = m_TeamButton.image.color = teamText.color = m_SkillButton.image.color = skillText.color = Color.white;

                float targetValue = 0f;
                m_FadeSequence.
                    Join(m_TitleText.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(m_ReturnButton.image.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(returnText.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(m_SingleButton.image.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(singleText.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(m_TeamButton.image.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(teamText.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(m_SkillButton.image.DOFade(targetValue, duration).SetEase(Ease.Linear)).
                    Join(skillText.DOFade(targetValue, duration).SetEase(Ease.Linear));

                // No OnComplete here, so raycasts stay disabled while the return path switches
                // forms.
                m_FadeSequence.Play();
            }
        }

        /// <summary>
        /// Each button's listeners are cleared before adding, so opening the form again does not
        /// stack duplicate handlers.
        /// </summary>
        private void ButtonsAddListener()
        {
            // 1. 返回首页按钮
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            // 2. 单机编程按钮
            m_SingleButton.onClick.RemoveAllListeners();
            m_SingleButton.onClick.AddListener(OnSingleButtonClickEvent);

            // 3. 编队编程按钮
            m_TeamButton.onClick.RemoveAllListeners();
            m_TeamButton.onClick.AddListener(OnTeamButtonClickEvent);

            // 4. 我的作品按钮
            m_SkillButton.onClick.RemoveAllListeners();
            m_SkillButton.onClick.AddListener(OnSkillButtonClickEvent);

            m_QRLocationButton.onClick.RemoveAllListeners();
            m_QRLocationButton.onClick.AddListener(OnQRLocationButtonClickEvent);

            m_UWBLocationButton.onClick.RemoveAllListeners();
            m_UWBLocationButton.onClick.AddListener(OnUWBLocationButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            // With a MenuPerformance, the form fades out and the lab table form opens only inside
            // the turn callback; without one, it switches at once. Both paths then close this
            // form.
            MenuPerformance menuPerformance = m_ProcedureMenu.MenuPerformance;
            if (menuPerformance)
            {
                LabFormFadeInOrOut(false);

                menuPerformance.TurnToLabTable(false, () =>
                {
                    GameEntry.UI.OpenUIForm(UIFormId.LabTableForm, m_ProcedureMenu);
                    Close(true, .3f);
                });
            }
            else
            {
                GameEntry.UI.OpenUIForm(UIFormId.LabTableForm, m_ProcedureMenu);
                Close(true, .3f);
            }
        }

        private void OnSingleButtonClickEvent()
        {
            // Passing true to UpdateProgramPanelTitleAndIcon selects the single-program title and
            // hides the team group.
            ShowOrHideProgramPanel(true);
            UpdateProgramPanelTitleAndIcon(true);
        }

        private void OnTeamButtonClickEvent()
        {
            ShowOrHideProgramPanel(true);
            UpdateProgramPanelTitleAndIcon(false);
        }

        /// <summary>
        /// Opens the skill form and closes this one without touching the program panel.
        /// </summary>
        private void OnSkillButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.SkillForm, m_ProcedureMenu);
            Close(true, .3f);
        }

        private void OnQRLocationButtonClickEvent()
        {
            m_LocationMode = LocationMode.QR;
            // Only the button highlight changes here; the mode is saved on confirm.
            RefreshLocationButtonsSpriteAndTextColor(m_LocationMode);
        }

        private void OnUWBLocationButtonClickEvent()
        {
            m_LocationMode = LocationMode.UWB;
            RefreshLocationButtonsSpriteAndTextColor(m_LocationMode);
        }

        private void InitProgramPanel()
        {
            // Panel starts hidden with single-program settings, so state left over from a previous
            // open is cleared.
            ShowOrHideProgramPanel(false);
            UpdateProgramPanelTitleAndIcon(true);
            // Every typed character goes through OnProgramNameInputFieldValidateInput.
            m_ProgramNameInputField.onValidateInput = OnProgramNameInputFieldValidateInput;

            m_ProgramNameInputField.onEndEdit.RemoveAllListeners();
            m_ProgramNameInputField.onEndEdit.AddListener(OnProgramNameInputFieldEndEdit);

            m_CancelButton.onClick.RemoveAllListeners();
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);

            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
        }

        private void ShowOrHideProgramPanel(bool showProgramPanel = false)
        {
            if (!showProgramPanel)
            {
                m_ProgramPanelTransform.gameObject.SetActive(showProgramPanel);
                return;
            }

            // Builds the default name. A nickname such as "Explorer1" (9 chars) is cut to "Explor"
            // before the suffix is added; an empty nickname uses localized string 30007 uncut.
            UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
            string name;
            if (string.IsNullOrEmpty(userDetailInfo.nname))
            {
                name = GameEntry.Localization.GetString("30007");
            }
            else
            {
                name = userDetailInfo.nname;
                name = (name.Length > 6) ? name.Substring(0, 6) : name;  // 最多6个字符
            }
            // Set directly because assigning the field's text below does not raise onEndEdit.
            m_ProgramName = name + GameEntry.Localization.GetString("30008");

            // The field is always prefilled, so the placeholder text object is hidden.
            if (m_ProgramNameInputField.placeholder)
            {
                m_ProgramNameInputField.placeholder.GetComponent<Text>().gameObject.SetActive(false);
            }
            m_ProgramPanelTransform.gameObject.SetActive(showProgramPanel);

            m_ProgramNameInputField.text = m_ProgramName;
        }

        /// <summary>
        /// In developer mode a team program shows the location group and moves the field to y = -30
        /// to make room. Otherwise the field sits at y = 20 with the group hidden, so non-developer
        /// team programs keep QR.
        /// </summary>
        private void UpdateProgramPanelTitleAndIcon(bool single = true)
        {
            // 面板标题名称
            bool developerMode = GameEntry.DroneMgr.DeveloperMode;
            RectTransform rect = m_ProgramNameInputField.transform as RectTransform;
            if (developerMode)
            {
                // Single programs keep the field at y = 20 whatever the mode.
                rect.anchoredPosition = single ? new Vector2(0f, 20f) : new Vector2(0f, -30f);
                m_TeamProgramGroup.gameObject.SetActive(!single);
            }
            else
            {
                rect.anchoredPosition = new Vector2(0f, 20f);
                m_TeamProgramGroup.gameObject.SetActive(false);
            }
            m_SelectedTeamProgram = !single;

            m_ProgramTitleText.text = single ?
                GameEntry.Localization.GetString("30005") :
                GameEntry.Localization.GetString("30009");

            // 定位模式
            m_LocationMode = LocationMode.QR;
            // Keeps the button highlight in step with the mode just reset to QR.
            RefreshLocationButtonsSpriteAndTextColor(m_LocationMode);
        }

        private void RefreshLocationButtonsSpriteAndTextColor(LocationMode locationMode)
        {
            Color selectedColor = new Color(134 / 255f, 242 / 255f, 220 / 255f);
            Color defaultColor = new Color(254 / 255f, 254 / 255f, 254 / 255f);

            // Both labels are looked up on every refresh; exactly one button gets m_SelectedSprite
            // and selectedColor, the other gets the defaults.
            Text qrText = m_QRLocationButton.GetComponentInChildren<Text>();
            Text uwbText = m_UWBLocationButton.GetComponentInChildren<Text>();

            if (locationMode == LocationMode.QR)
            {
                // 渲染二维码定位按钮高亮
                m_QRLocationButton.image.overrideSprite = m_SelectedSprite;
                qrText.color = selectedColor;

                m_UWBLocationButton.image.overrideSprite = m_DefaultSprite;
                uwbText.color = defaultColor;
            }
            else
            {
                m_QRLocationButton.image.overrideSprite = m_DefaultSprite;
                qrText.color = defaultColor;

                m_UWBLocationButton.image.overrideSprite = m_SelectedSprite;
                uwbText.color = selectedColor;
            }
        }

        /// <summary>
        /// Returning '\0' rejects the typed character. The limit checks the text before insertion,
        /// so once it holds 12 characters every further one is dropped; spaces and symbols such as
        /// '_' are always rejected, while char.IsLetterOrDigit accepts any Unicode letter or digit.
        /// </summary>
        private char OnProgramNameInputFieldValidateInput(string text, int charIndex, char addedChar)
        {
            int characterNumber = 12;
            if (text.Length >= characterNumber || !char.IsLetterOrDigit(addedChar))
            {
                return '\0';
            }
            return addedChar;
        }

        private void OnProgramNameInputFieldEndEdit(string programName)
        {
            // An emptied field stores an empty string here, which OnConfirmButtonClickEvent then
            // refuses.
            m_ProgramName = programName;
        }

        private void OnCancelButtonClickEvent()
        {
            // Only hides the panel; the name and mode stay until the panel is opened again.
            ShowOrHideProgramPanel(false);
        }

        private void OnConfirmButtonClickEvent()
        {
            // The warning tip gets a predicate that turns true once 2.5 seconds have passed since
            // startTime.
            if (string.IsNullOrEmpty(m_ProgramName))
            {
                DateTime startTime = DateTime.Now;
                string showText = GameEntry.Localization.GetString("30006");
                GameEntry.ShowMessageMgr.ShowTip(showText, () =>
                {
                    TimeSpan timeSpan = DateTime.Now - startTime;
                    return timeSpan.TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Warning);
                return;
            }

            // Single programs always save 0, and team programs save the byte value of
            // m_LocationMode. Both settings are written before the procedure is called.
            byte locationMode = 0;
            GameEntry.Setting.SetString("LabProgramName", m_ProgramName);
            if (!m_SelectedTeamProgram)
            {
                locationMode = 0;
                GameEntry.Setting.SetInt("ProgramLocationMode", locationMode);

                // The procedure receives the same two flags on either path; only the method
                // differs.
                m_ProcedureMenu.OnSingleProgramButtonClickEvent(true, false);
            }
            else
            {
                locationMode = (byte)m_LocationMode;
                GameEntry.Setting.SetInt("ProgramLocationMode", locationMode);

                m_ProcedureMenu.OnTeamProgramButtonClickEvent(true, false);
            }
            // The panel is hidden before closing, so it is not visible on the next open before
            // InitProgramPanel runs.
            ShowOrHideProgramPanel(false);
            Close(true, .3f);
        }
    }
}
