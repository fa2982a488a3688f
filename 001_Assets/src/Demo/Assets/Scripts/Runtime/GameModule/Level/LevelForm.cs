/*
 * Drives the in-level HUD of a block-programming game. It listens on the framework event bus for
 * block-count, collected-item, reset and command-clear events, and keeps its own running totals
 * and labels in step with them. Button handlers fire speed, reset and run events back onto the
 * bus, and they open LevelTipsForm prompts whose callbacks finish the action. State shared across
 * these paths is m_Running, the block count, the ten collected counts and the level's LevelInfo
 * targets, which GetSettlementStarsNumber turns into a star score.
 */
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using LevelProgramming;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class LevelForm : CustomForm
    {
        /// <summary>
        /// Upper clamp for the block count; its negation is also passed as a delta to force the
        /// count back to 0.
        /// </summary>
        private const int MaxBlocksNumber = 100;
        /// <summary>
        /// Upper clamp for each collected count; passing its negation as a delta drives any count
        /// in [0, 100] to 0.
        /// </summary>
        private const int MaxCollectNumber = 100;
        /// <summary>
        /// Set from the open userData; stays null if that data is not a ProcedureLevel, and
        /// DisableOrEnableWebForm then does nothing.
        /// </summary>
        private ProcedureLevel m_LevelGame = null;
        /// <summary>
        /// Filled by OnOpenUIFormSuccess once a tips form finishes opening, and cleared by the tips
        /// callbacks, so a stale tips form can be closed before a new one opens.
        /// </summary>
        private LevelTipsForm m_LevelTipsForm = null;
        /// <summary>
        /// Pending tween from the delayed tips overload; it is killed before a new one is stored,
        /// on reset and on close, so at most one deferred open is held.
        /// </summary>
        private Tween m_OpenLevelTipsFormTween = null;

        #region 顶部按钮

        [Space(5f)]
        [SerializeField] private Button m_ReturnButton = null;
        [SerializeField] private Button m_ClearButton = null;
        private Text m_ClearButtonText = null;
        [SerializeField] private Text m_BlocksNumberText = null;

        private int m_CurrentBlocksNumber = 0;

        #endregion

        #region 文本

        private int m_ChapterId = 0;
        private int m_LevelId = 0;
        /// <summary>
        /// Targets for the current level (block minimum, per-item goals, Success flag), reloaded in
        /// InitTexts.
        /// </summary>
        private LevelInfo m_LevelStar = default;
        [Space(5f)]
        [SerializeField] private Text m_LevelNameText = null;

        [Space(3f)]
        [SerializeField] private VerticalLayoutGroup m_VerticalLayoutGroup = null;
        [SerializeField] private Text m_DiamondNumberText = null;
        [SerializeField] private Text m_BackpackNumberText = null;
        [SerializeField] private Text m_SaplingNumberText = null;
        [SerializeField] private Text m_TreeletNumberText = null;
        [SerializeField] private Text m_BigTreeNumberText = null;
        [SerializeField] private Text m_FlorescenceNumberText = null;
        [SerializeField] private Text m_FruiterNumberText = null;
        [SerializeField] private Text m_BasketNumberText = null;
        [SerializeField] private Text m_PhotoNumberText = null;
        [SerializeField] private Text m_ElectroGunNumberText = null;

        private int m_BackpackNumber = 0;
        private int m_DiamondNumber = 0;
        private int m_SaplingNumber = 0;
        private int m_TreeletNumber = 0;
        private int m_BigTreeNumber = 0;
        private int m_FloreScenceNumber = 0;
        private int m_FruiterNumber = 0;
        private int m_FruitBasketNumber = 0;
        private int m_PhotoNumber = 0;
        private int m_ElectroGunNumber = 0;

        #endregion

        #region 底部按钮

        [Space(5f)]
        [SerializeField] private Button m_HelpButton = null;
        [SerializeField] private Button m_SpeedButton = null;
        [SerializeField] private Sprite m_NormalSpeedSprite = null;
        [SerializeField] private Sprite m_DoubleSpeedSprite = null;
        [SerializeField] private Sprite m_TripleSpeedSprite = null;
        [SerializeField] private Button m_ReplayButton = null;

        [Space(5f)]
        [SerializeField] private Button m_RunningButton = null;
        [SerializeField] private Sprite m_RunningSprite = null;
        [SerializeField] private Sprite m_StopSprite = null;

        /// <summary>
        /// Speed step: 1, 2 or 3 map to speeds 1f, 1.5f and 2f in UpdateSpeedText; any other value
        /// wraps back to 1.
        /// </summary>
        private int m_SpeedButtonPressedNumber = 1;
        private float m_CurrentSpeed = 1f;
        /// <summary>
        /// True while the program runs; it dims and disables the clear button in OnUpdate and makes
        /// the run button non-interactable.
        /// </summary>
        private bool m_Running = false;

        #endregion

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // The cast yields null rather than throwing when userData is not a ProcedureLevel.
            m_LevelGame = userData as ProcedureLevel;

            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Subscribe(ModifiedBlocksEventArgs.EventId, OnUpdateBlocksNumber);
            GameEntry.Event.Subscribe(UpdateCollectItemsEventArgs.EventId, OnUpdateCollectItems);
            GameEntry.Event.Subscribe(ResetLevelGameEventArgs.EventId, OnResetLevelGame);
            GameEntry.Event.Subscribe(AllCommandClearEventArgs.EventId, OnAllCommandClear);
            // Fetched before the Init calls, and null-checked in OnUpdate, which restyles the
            // clear button's text each frame.
            m_ClearButtonText = m_ClearButton.GetComponentInChildren<Text>();

            InitOpenLevelTipsFormTween();
            InitButtons();
            InitTexts();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            if (m_ClearButton != null && m_ClearButtonText != null)
            {
                // While running, the clear button and its label stop receiving raycasts and drop
                // to 0.6 alpha, so clear cannot be pressed mid-run.
                m_ClearButton.image.raycastTarget = m_ClearButtonText.raycastTarget = !m_Running;
                m_ClearButton.image.color = m_ClearButtonText.color = m_Running ? new Color(1f, 1f, 1f, 0.6f) : new Color(1f, 1f, 1f, 1f);
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // Mirrors the subscriptions in OnOpen, so handlers do not fire on a closed form.
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Unsubscribe(ModifiedBlocksEventArgs.EventId, OnUpdateBlocksNumber);
            GameEntry.Event.Unsubscribe(UpdateCollectItemsEventArgs.EventId, OnUpdateCollectItems);
            GameEntry.Event.Unsubscribe(ResetLevelGameEventArgs.EventId, OnResetLevelGame);
            GameEntry.Event.Unsubscribe(AllCommandClearEventArgs.EventId, OnAllCommandClear);

			// Kills any deferred tips open so its callback cannot open a tips form after this form
			// has closed.
			m_OpenLevelTipsFormTween?.Kill();
			m_OpenLevelTipsFormTween = null;
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            if (!(e is OpenUIFormSuccessEventArgs args))
            {
                return;
            }

            // Only LevelTipsForm opens are recorded; other UI forms opening are ignored.
            if (!(args.UIForm.Logic is LevelTipsForm form))
            {
                return;
            }

            m_LevelTipsForm = form;
        }

        private void OnUpdateBlocksNumber(object sender, GameEventArgs e)
        {
            if (!(e is ModifiedBlocksEventArgs args))
            {
                return;
            }

            // The event carries an absolute count, which is clamped to 0..MaxBlocksNumber before
            // display.
            UpdateBlocksNumberText(args.BlocksNumber);
        }

        private void OnUpdateCollectItems(object sender, GameEventArgs e)
        {
            if (!(e is UpdateCollectItemsEventArgs args))
            {
                return;
            }

            // These values are added to the running totals as deltas, not assigned, so repeated
            // events accumulate.
            UpdateCollectNumberText(
                args.DiamondNumber,
                args.BackpackNumber,
                args.SaplingNumber,
                args.TreeletNumber,
                args.BigTreeNumber,
                args.FloreScenceNumber,
                args.FruiterNumber,
                args.FruitBasketNumber,
                args.PhotoNumber,
                args.ElectromagneticNumber
            );
        }

        private void OnResetLevelGame(object sender, GameEventArgs e)
        {
            // Skips resets fired by a LevelForm, such as this form's own
            // FireResetLevelGameEventArgs from replay, so only resets from elsewhere reload the
            // texts here.
            if (sender.GetType() == typeof(LevelForm) || !(e is ResetLevelGameEventArgs args))
            {
                return;
            }

            InitOpenLevelTipsFormTween();
            // Passes true so the speed step and block count survive the reset, while level targets
            // and collected counts are reloaded.
            InitTexts(true, args.ChapterId, args.LevelId);
            UpdateRunningButtonSprite(false);
        }

        private void OnAllCommandClear(object sender, GameEventArgs e)
        {
            if (!(e is AllCommandClearEventArgs args))
            {
                return;
            }
            UpdateRunningButtonSprite(false);
        }

        private void InitOpenLevelTipsFormTween()
        {
            m_OpenLevelTipsFormTween?.Kill();
            m_OpenLevelTipsFormTween = null;
        }

        #region 按钮初始化及回调

        private void InitButtons()
        {
            InitTopButtons();
            InitBottomButtons();
        }

        private void InitTopButtons()
        {
            // Listeners are cleared before adding, so reopening the form does not stack duplicate
            // click handlers.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_ClearButton.onClick.RemoveAllListeners();
            m_ClearButton.onClick.AddListener(OnClearButtonClickEvent);

            m_HelpButton.onClick.RemoveAllListeners();
            m_HelpButton.onClick.AddListener(OnHelpButtonClickEvent);

            m_SpeedButton.onClick.RemoveAllListeners();
            m_SpeedButton.onClick.AddListener(OnSpeedButtonClickEvent);

            m_ReplayButton.onClick.RemoveAllListeners();
            m_ReplayButton.onClick.AddListener(OnReplayButtonClickEvent);
        }

        private void InitBottomButtons()
        {
            // Starts in the stopped state, which makes the run button interactable and shows the
            // stop sprite.
            UpdateRunningButtonSprite(false);

            m_RunningButton.onClick.RemoveAllListeners();
            m_RunningButton.onClick.AddListener(OnRunningButtonClickEvent);
        }

        #endregion

        #region 文本更新相关

        private void InitTexts(bool resetLevelGame = false, int chapterId = 0, int levelId = 0)
        {
            // A nonzero argument wins; 0 falls back to the saved setting, so the first open reads
            // the settings and a reset uses the ids from the event.
            m_ChapterId = chapterId != 0 ? chapterId : GameEntry.Setting.GetInt("CurrentChapterId");
            m_LevelId = levelId != 0 ? levelId : GameEntry.Setting.GetInt("CurrentLevelId");
            // Only the part below 1000 is shown; for example chapter 2 with level id 2001 gives
            // 2001 % 1000 = 1 and the label "2-1".
            int subLevelId = m_LevelId % 1000;
            m_LevelNameText.text = $"{m_ChapterId}-{subLevelId}";

            // The dialog opens only for label "2-1", while the stored setting counter is below 3
            // and chapter 2 has fewer than 3 stars.
            if (m_LevelNameText.text == "2-1" &&
                GameEntry.Setting.GetInt("第二章节第一关提示") < 3 &&
                GameEntry.ChapterInfo.GetChapterStarNumber(2) < 3)
            {
                GameEntry.UI.OpenDialog(new DialogParams
                {
                    Mode = 1,
                    Title = GameEntry.Localization.GetString("20015"),
                    Message = GameEntry.Localization.GetString("20061"),
                    ConfirmText = GameEntry.Localization.GetString("90002")
                });
            }

            // Loads the level targets before the block and collect labels are drawn, since both
            // print these targets.
            GameEntry.ChapterInfo.GetLevelStar(m_ChapterId, m_LevelId, out m_LevelStar);
            // On a first open the speed returns to step 1 (UpdateSpeedText(0) keeps the step at 1,
            // giving speed 1f), the speed is broadcast, and the block count is forced to 0 by a
            // -100 delta clamped at 0.
            if (!resetLevelGame)
            {
                m_SpeedButtonPressedNumber = 1;
                UpdateSpeedText(0);
                FireUpdateLevelGameSpeedEventArgs();
                UpdateBlocksNumberText((int)-MaxBlocksNumber);
            }
            ShowOrHideCollectNumberText();
            // Each count gets a -100 delta; for example a diamond count of 3 becomes -97 and
            // clamps to 0, so every total restarts at 0.
            UpdateCollectNumberText((int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber);
        }

        private void UpdateSpeedText(int increasedValue = 1)
        {
            // With the default increment each call advances one step; InitTexts passes 0 to
            // reapply the current step.
            m_SpeedButtonPressedNumber += increasedValue;
            switch (m_SpeedButtonPressedNumber)
            {
                case 1:
                    m_CurrentSpeed = 1f;
                    m_SpeedButton.image.overrideSprite = m_NormalSpeedSprite;
                    break;
                case 2:
                    m_CurrentSpeed = 1.5f;
                    m_SpeedButton.image.overrideSprite = m_DoubleSpeedSprite;
                    break;
                case 3:
                    m_CurrentSpeed = 2f;
                    m_SpeedButton.image.overrideSprite = m_TripleSpeedSprite;
                    break;
                default:
                    // Past step 3, both the step and the speed wrap back to 1; for example a press
                    // at step 3 gives 4, which hits this branch.
                    m_CurrentSpeed = m_SpeedButtonPressedNumber = 1;
                    m_SpeedButton.image.overrideSprite = m_NormalSpeedSprite;
                    break;
            }
        }

        private void UpdateBlocksNumberText(int numbers = 0)
        {
            // Clamp before storing, so m_CurrentBlocksNumber always stays within 0..100; a
            // negative input such as -100 stores 0.
            numbers = Mathf.Clamp(numbers, 0, MaxBlocksNumber);
            m_CurrentBlocksNumber = numbers;
            // The localized format receives the current count and the level's MinBlocks as its two
            // arguments.
            m_BlocksNumberText.text = string.Format(GameEntry.Localization.GetString("20013"), numbers, m_LevelStar.MinBlocks);
        }

        private void ShowOrHideCollectNumberText()
        {
            int count = 0;
            // One flag per item in the same order as the ten text fields below; an item with a
            // target of 0 has its whole parent row hidden.
            bool[] show = new bool[10]
            {
                m_LevelStar.DiamondNumber > 0,
                m_LevelStar.BackpackNumber > 0,
                m_LevelStar.SaplingNumber > 0,
                m_LevelStar.TreeletNumber > 0,
                m_LevelStar.BigTreeNumber > 0,
                m_LevelStar.FloreScenceNumber > 0,
                m_LevelStar.FruiterNumber > 0,
                m_LevelStar.FruitBasketNumber > 0,
                m_LevelStar.PhotoNumber > 0,
                m_LevelStar.ElectroGunNumber > 0
            };

            m_DiamondNumberText.transform.parent.gameObject.SetActive(show[0]);
            m_BackpackNumberText.transform.parent.gameObject.SetActive(show[1]);
            m_SaplingNumberText.transform.parent.gameObject.SetActive(show[2]);
            m_TreeletNumberText.transform.parent.gameObject.SetActive(show[3]);
            m_BigTreeNumberText.transform.parent.gameObject.SetActive(show[4]);
            m_FlorescenceNumberText.transform.parent.gameObject.SetActive(show[5]);
            m_FruiterNumberText.transform.parent.gameObject.SetActive(show[6]);
            m_BasketNumberText.transform.parent.gameObject.SetActive(show[7]);
            m_PhotoNumberText.transform.parent.gameObject.SetActive(show[8]);
            m_ElectroGunNumberText.transform.parent.gameObject.SetActive(show[9]);
            foreach (var item in show)
            {
                if (item)
                {
                    count += 1;
                }
            }

            // Tightens the layout spacing when few rows are visible: 2 rows use -160 and 3 rows
            // use -80; any other count, including 0, 1 or 4 and more, uses -10.
            switch (count)
            {
                case 2:
                    m_VerticalLayoutGroup.spacing = -160;
                    break;
                case 3:
                    m_VerticalLayoutGroup.spacing = -80;
                    break;
                default:
                    m_VerticalLayoutGroup.spacing = -10;
                    break;
            }
        }

        private void UpdateCollectNumberText(
            int diamondNumber = 0,
            int backpackNumber = 0,
            int saplingNumber = 0,
            int treeletNumber = 0,
            int bigTreeNumber = 0,
            int florescenceNumber = 0,
            int fruiterNumber = 0,
            int fruitBasketNumber = 0,
            int photoNumber = 0,
            int electroGunNumber = 0)
        {
            // The compound assignment adds the delta in place and the result is clamped; for
            // example 98 + 5 = 103 stores 100.
            m_DiamondNumber = Mathf.Clamp(m_DiamondNumber += diamondNumber, 0, MaxCollectNumber);
            m_BackpackNumber = Mathf.Clamp(m_BackpackNumber += backpackNumber, 0, MaxCollectNumber);
            m_SaplingNumber = Mathf.Clamp(m_SaplingNumber += saplingNumber, 0, MaxCollectNumber);
            m_TreeletNumber = Mathf.Clamp(m_TreeletNumber += treeletNumber, 0, MaxCollectNumber);
            m_BigTreeNumber = Mathf.Clamp(m_BigTreeNumber += bigTreeNumber, 0, MaxCollectNumber);
            m_FloreScenceNumber = Mathf.Clamp(m_FloreScenceNumber += florescenceNumber, 0, MaxCollectNumber);
            m_FruiterNumber = Mathf.Clamp(m_FruiterNumber += fruiterNumber, 0, MaxCollectNumber);
            m_FruitBasketNumber = Mathf.Clamp(m_FruitBasketNumber += fruitBasketNumber, 0, MaxCollectNumber);
            m_PhotoNumber = Mathf.Clamp(m_PhotoNumber += photoNumber, 0, MaxCollectNumber);
            m_ElectroGunNumber = Mathf.Clamp(m_ElectroGunNumber += electroGunNumber, 0, MaxCollectNumber);

            // Each label reads "collected/target"; a row can still show numbers even when
            // ShowOrHideCollectNumberText has hidden it.
            m_DiamondNumberText.text = $"{m_DiamondNumber}/{m_LevelStar.DiamondNumber}";
            m_BackpackNumberText.text = $"{m_BackpackNumber}/{m_LevelStar.BackpackNumber}";
            m_SaplingNumberText.text = $"{m_SaplingNumber}/{m_LevelStar.SaplingNumber}";
            m_TreeletNumberText.text = $"{m_TreeletNumber}/{m_LevelStar.TreeletNumber}";
            m_BigTreeNumberText.text = $"{m_BigTreeNumber}/{m_LevelStar.BigTreeNumber}";
            m_FlorescenceNumberText.text = $"{m_FloreScenceNumber}/{m_LevelStar.FloreScenceNumber}";
            m_FruiterNumberText.text = $"{m_FruiterNumber}/{m_LevelStar.FruiterNumber}";
            m_BasketNumberText.text = $"{m_FruitBasketNumber}/{m_LevelStar.FruitBasketNumber}";
            m_PhotoNumberText.text = $"{m_PhotoNumber}/{m_LevelStar.PhotoNumber}";
            m_ElectroGunNumberText.text = $"{m_ElectroGunNumber}/{m_LevelStar.ElectroGunNumber}";
        }

        #endregion

        private void OnReturnButtonClickEvent()
        {
            // A level already marked successful returns at once; otherwise the player confirms
            // through tips id 100009.
            if (m_LevelStar.Success)
            {
                ReturnToProcedureSelection();
            }
            else
            {
                // The web form is hidden while the tips form is up; the cancel callback shows it
                // again, and confirm leaves the level instead.
                DisableOrEnableWebForm(true);
                OpenLevelTipsForm(100009, null, (userData) =>
                {
                    ReturnToProcedureSelection();
                }, (userData) =>
                {
                    DisableOrEnableWebForm(false);
                }, null, null);
            }
        }

        private void OnClearButtonClickEvent()
        {
            DisableOrEnableWebForm(true);
            // These raw callbacks do not clear m_LevelTipsForm; on confirm the clear runs and the
            // web form is shown again, and on cancel only the web form is shown again.
            OpenLevelTipsForm(100001, null, (userData) =>
            {
                OpenLevelTipsFormWhenClearButtonClick();
                DisableOrEnableWebForm(false);
            }, (userData) =>
            {
                DisableOrEnableWebForm(false);
            }, null, null);
        }

        private void OnHelpButtonClickEvent()
        {
            DisableOrEnableWebForm(true);
            // The level id doubles as the tips id; only the "understood" callback shows the web
            // form again.
            OpenLevelTipsForm(m_LevelId, null, null, null, (userData) =>
            {
                DisableOrEnableWebForm(false);
            }, null);
        }

        private void OnSpeedButtonClickEvent()
        {
            // The step advances first, so the speed event and the tips text both carry the new
            // step, passed as a string in userData.
            UpdateSpeedText();
            FireUpdateLevelGameSpeedEventArgs();
            OpenLevelTipsForm(100010, $"{m_SpeedButtonPressedNumber}");
        }

        private void OnReplayButtonClickEvent()
        {
            // Totals are zeroed here; the reset event fired below is ignored by this form's own
            // OnResetLevelGame.
            UpdateCollectNumberText((int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber, (int)-MaxCollectNumber);
            UpdateRunningButtonSprite(false);
            FireResetLevelGameEventArgs(false);
            // m_Running was set false just above, so the programming event reports a stop without
            // clearing the programming area.
            FireLevelGameProgrammingEventArgs(false);
        }

        private void OnRunningButtonClickEvent()
        {
            // A program with no blocks is refused with tips id 100003 and nothing is started.
            if (m_CurrentBlocksNumber <= 0)
            {
                OpenLevelTipsForm(100003);
                return;
            }

            // Unity does not raise onClick for a non-interactable button, and the button is
            // non-interactable while running, so in this path the toggle goes from stopped to
            // running.
            UpdateRunningButtonSprite(!m_Running);
            FireLevelGameProgrammingEventArgs(false);
            // Publishes the screen positions of the diamond and backpack labels through static
            // LevelGameUtility fields for use elsewhere.
            LevelGameUtility.DiamondWorldPoint = m_DiamondNumberText.transform.position;
            LevelGameUtility.BackpackWorldPoint = m_BackpackNumberText.transform.position;
        }

        private void ReturnToProcedureSelection()
        {
            // Does nothing unless the current procedure is a ProcedureLevel, so no setting is
            // written and the form stays open.
            if (!(GameEntry.Procedure.CurrentProcedure is ProcedureLevel procedureLevel))
            {
                return;
            }

            // The setting is written before switching procedure, then this form closes itself.
            GameEntry.Setting.SetBool("DirectlyOpenSelectForm", true);
            procedureLevel.GotoSelection();
            Close(true, 0.3f);
        }

        private void UpdateRunningButtonSprite(bool running)
        {
            // The run button is disabled while running; reset, replay, command-clear and
            // clear-confirm are the paths here that set it back to false.
            m_RunningButton.interactable = !running;
            m_Running = running;
            m_RunningButton.image.overrideSprite = m_Running ? m_RunningSprite : m_StopSprite;
        }

        private void FireUpdateLevelGameSpeedEventArgs()
        {
            UpdateLevelGameSpeedEventArgs args = UpdateLevelGameSpeedEventArgs.Create(m_CurrentSpeed);
            // The speed is also stored in a static LevelGameUtility field, so code reading that
            // field sees the value without handling the event.
            LevelGameUtility.LevelGameSpeed = m_CurrentSpeed;
            GameEntry.Event.Fire(this, args);
        }

        private void FireResetLevelGameEventArgs(bool loadNextLevel = false)
        {
            // Carries the current chapter and level ids, which other listeners can use to reload
            // the same level.
            ResetLevelGameEventArgs args = ResetLevelGameEventArgs.Create(loadNextLevel, m_ChapterId, m_LevelId);
            GameEntry.Event.Fire(this, args);
        }

        private void FireLevelGameProgrammingEventArgs(bool resetProgrammingArea)
        {
            RunningLevelButtonClickEventArgs args = RunningLevelButtonClickEventArgs.Create(m_Running, resetProgrammingArea);
            GameEntry.Event.Fire(this, args);
        }

        #region LevelTipsForm

        private void OpenLevelTipsFormWhenClearButtonClick()
        {
            // Stops the run before firing the programming event with true, which asks listeners to
            // reset the programming area, then queues tips id 100002.
            UpdateRunningButtonSprite(false);
            FireLevelGameProgrammingEventArgs(true);
            OpenLevelTipsForm(100002, .3f);
        }

        private void OpenLevelTipsForm(int id, string userData = null, System.Action confirmAction = null)
        {
            // The short overloads wrap confirm so an optional extra action runs and then
            // m_LevelTipsForm is cleared; the other three callbacks only clear the reference.
            OpenLevelTipsForm(id, userData, (a) =>
            {
                OnConfirmButtonClickAction(a, confirmAction);
            }, OnCancelButtonClickAction, OnUnderstoodButtonClickAction, OnCompleteBlackBgAction);
        }

        private void OpenLevelTipsForm(int id, float delaySeconds, string userData = null, System.Action confirmAction = null)
        {
            OpenLevelTipsForm(id, userData, (a) =>
            {
                OnConfirmButtonClickAction(a, confirmAction);
            }, OnCancelButtonClickAction, OnUnderstoodButtonClickAction, OnCompleteBlackBgAction, delaySeconds);
        }

        private void OpenLevelTipsForm(int id, string userData, GameFrameworkAction<object> confirmAction, GameFrameworkAction<object> cancelAction, GameFrameworkAction<object> understoodAction, GameFrameworkAction<object> blackBgAction)
        {
            // An open tips form is closed first, but only when its reference was captured by
            // OnOpenUIFormSuccess and not yet cleared by a callback.
            if (GameEntry.UI.HasUIForm(UIFormId.LevelTipsForm) && m_LevelTipsForm)
            {
                m_LevelTipsForm.Close(true, .3f);
            }
            GameEntry.UI.OpenUIForm(UIFormId.LevelTipsForm, new LevelTipsParams
            {
                Id = id,
                CustomUserData = userData,
                OnClickConfirm = confirmAction,
                OnClickCancel = cancelAction,
                OnClickUnderstood = understoodAction,
                OnBlackBgComplete = blackBgAction,
            });
        }

        private void DisableOrEnableWebForm(bool hideWebForm)
        {
            // Returns quietly when the level procedure or its web form is absent.
            if (m_LevelGame == null || m_LevelGame.WebForm == null)
            {
                return;
            }
            m_LevelGame.WebForm.DisableOrEnableWebForm(hideWebForm, false);
        }

        private void OpenLevelTipsForm(
            int id,
            string userData,
            GameFrameworkAction<object> confirmAction,
            GameFrameworkAction<object> cancelAction,
            GameFrameworkAction<object> understoodAction,
            GameFrameworkAction<object> blackBgAction,
            float delaySeconds)
        {
            // Kills the previous pending open, so rapid calls leave only the latest one queued.
            m_OpenLevelTipsFormTween?.Kill();
            // The open runs from the tween's callback with the given callbacks; the tween is kept
            // so it can be killed before that callback runs.
            m_OpenLevelTipsFormTween = DOTweenUtility.SingleDOTweenTo(1f, () =>
            {
                OpenLevelTipsForm(id, userData, confirmAction, cancelAction, understoodAction, blackBgAction);
            });
        }

        private void OnConfirmButtonClickAction(object userData, System.Action action = null)
        {
            // The extra action runs before the reference is dropped, so it can still reach
            // m_LevelTipsForm.
            action?.Invoke();
            m_LevelTipsForm = null;
        }

        private void OnCancelButtonClickAction(object userData)
        {
            m_LevelTipsForm = null;
        }

        private void OnUnderstoodButtonClickAction(object userData)
        {
            m_LevelTipsForm = null;
        }

        private void OnCompleteBlackBgAction(object userData)
        {
            m_LevelTipsForm = null;
        }

        #endregion

        /// <summary>
        /// Scores 0 to 2 stars: one for using no more blocks than MinBlocks, and one when every
        /// collected count meets its target. For example 5 blocks against MinBlocks 6 earns the
        /// first star, and 2 of 3 diamonds withholds the second, giving 1.
        /// </summary>
        public int GetSettlementStarsNumber()
        {
            int starsNumber = 0;

            if (m_CurrentBlocksNumber <= m_LevelStar.MinBlocks) starsNumber += 1;
            // Items with a target of 0 always pass, since every count is clamped to at least 0.
            if (m_DiamondNumber >= m_LevelStar.DiamondNumber &&
                m_BackpackNumber >= m_LevelStar.BackpackNumber &&
                m_SaplingNumber >= m_LevelStar.SaplingNumber &&
                m_TreeletNumber >= m_LevelStar.TreeletNumber &&
                m_BigTreeNumber >= m_LevelStar.BigTreeNumber &&
                m_FloreScenceNumber >= m_LevelStar.FloreScenceNumber &&
                m_FruiterNumber >= m_LevelStar.FruiterNumber &&
                m_FruitBasketNumber >= m_LevelStar.FruitBasketNumber &&
                m_PhotoNumber >= m_LevelStar.PhotoNumber &&
                m_ElectroGunNumber >= m_LevelStar.ElectroGunNumber)
            {
                starsNumber += 1;
            }

            return starsNumber;
        }
    }
}
