/*
 * Shows the end-of-level result screen. It reads a star count from the "Settlement" setting, picks
 * win or lose art and text, and animates the earned stars in one DOTween sequence. When that
 * sequence completes, it stores the level result and, when a user id exists and the network is
 * reachable, queues a level-pass web request; then it starts looping pulses on the interactable
 * buttons. Opening hides the web form, and closing kills every sequence and drops the event
 * subscription. The next chapter and level ids are worked out once on open and used by the Next
 * button and the reset event.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameFramework.Event;
using LevelProgramming;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class SettlementForm : UGuiForm
    {
        /// <summary>
        /// Level form passed in as userData; closed together with this form when returning to the
        /// selection screen.
        /// </summary>
        private LevelForm m_LevelForm;

        [Space(5)]
        [SerializeField] private Image m_StarLeftImage;
        [SerializeField] private Image m_StarCenterImage;
        [SerializeField] private Image m_StarRightImage;

        [Space(5)]
        [SerializeField] private Image m_Background;
        [SerializeField] private Sprite m_SuccessSprite;
        [SerializeField] private Sprite m_FailureSprite;

        [Space(5)]
        [SerializeField] private Image m_StatusImage;
        [SerializeField] private Sprite m_WinSprite;
        [SerializeField] private Sprite m_LoseSprite;

        [Space(5)]
        [SerializeField] private Button m_ReturnButton;
        [SerializeField] private Button m_ReplayButton;
        [SerializeField] private Button m_NextButton;

        [Space(5)]
        [SerializeField] private Text m_Description;
        /// <summary>
        /// Placeholder texts, overwritten with localized strings in OnOpen before they are shown.
        /// </summary>
        private string m_DontGiveUp = "别放弃!再来一次~!";
        private string m_Pass = "恭喜过关!";
        private string m_Congratulation = "恭喜满星过关!";

        // 当前关卡
        private int m_CurrentChapterId;
        private int m_CurrentLevelId;
        // 下一关卡
        private int m_NextChapterId;
        private int m_NextLevelId;

        /// <summary>
        /// Every sequence is killed and nulled in OnClose so no tween outlives the form.
        /// </summary>
        private Sequence m_StarSequence;
        private Sequence m_ReturnButtonSequence;
        private Sequence m_ReplayButtonSequence;
        private Sequence m_NextButtonSequence;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_LevelForm = userData as LevelForm;
            // On a bad userData the form stays open but is left blank: nothing is subscribed,
            // animated or wired to the buttons.
            if (m_LevelForm == null)
            {
                Log.Warning("ProcedureLevel is invalid when open SettlementForm.");
                return;
            }

            GameEntry.Event.Subscribe(LevelPassResponse.EventId, OnLevelPassResponse);

            m_DontGiveUp = GameEntry.Localization.GetString("20021");
            m_Pass = GameEntry.Localization.GetString("20020");
            m_Congratulation = GameEntry.Localization.GetString("20057");

            DisableOrEnableWebForm(true);

            // Must run before the buttons are used, because it sets the current and next ids that
            // the click handlers read.
            int starNumber = InitStarBackground();

            InitStatusDescription(starNumber);
            InitButtons();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // Runs even when OnOpen returned early without subscribing.
            GameEntry.Event.Unsubscribe(LevelPassResponse.EventId, OnLevelPassResponse);

            m_StarSequence?.Kill();
            m_StarSequence = null;

            m_ReturnButtonSequence?.Kill();
            m_ReturnButtonSequence = null;

            m_ReplayButtonSequence?.Kill();
            m_ReplayButtonSequence = null;

            m_NextButtonSequence?.Kill();
            m_NextButtonSequence = null;
        }

        private void OnLevelPassResponse(object sender, GameEventArgs e)
        {
            LevelPassResponse ne = e as LevelPassResponse;
            if (ne == null)
            {
                return;
            }

            // The server response is only logged; nothing on screen depends on it.
            Debug.Log($"闯关游戏关卡通关的网络反馈! status: {ne.status}, tips: {ne.tips}, data: {ne.data}, uploadTimes: {ne.uploadTimes}");
        }

        private int InitStarBackground()
        {
            m_CurrentChapterId = GameEntry.Setting.GetInt(Constant.Setting.CurrentChapterId);
            m_CurrentLevelId = GameEntry.Setting.GetInt(Constant.Setting.CurrentLevelId);

            int starNumber = GameEntry.Setting.GetInt("Settlement", 0);
            // Keeps the count within 0 to 3, so a saved 5 shows three stars and -1 shows none.
            starNumber = Mathf.Clamp(starNumber, 0, 3);

            // Placed after the current ids are read, because GetInteractable looks them up and
            // also sets the next ids.
            m_NextButton.interactable = GetInteractable(starNumber);

            m_StarSequence?.Kill();
            m_StarSequence = DOTween.Sequence();

            float starInsertTime = 0f;
            float starIncreaseTime = 0.2f;
            float starAnimationTime = starIncreaseTime;

            // Left needs 2 stars, center 1 and right 3. Each shown star starts 0.2s after the
            // previous one, so with 2 stars the left grows at 0, the center at 0.2, the right
            // stays hidden, and starInsertTime ends at 0.4.
            StarImageAnimation(m_StarLeftImage, ref starInsertTime, starIncreaseTime, starNumber >= 2);
            StarImageAnimation(m_StarCenterImage, ref starInsertTime, starIncreaseTime, starNumber >= 1);
            StarImageAnimation(m_StarRightImage, ref starInsertTime, starIncreaseTime, starNumber >= 3);

            if (starNumber >= 1)
            {
                // With 1 or 2 stars, a 0.2s logging tween pads the end of the sequence. With 3
                // stars starInsertTime reaches 0.6 and no pad is added.
                if (starInsertTime <= 0.4f)
                {
                    m_StarSequence.Insert(starInsertTime, DOTweenUtility.SingleDOTweenTo(starAnimationTime, () => Debug.Log($"当前星星数量{starNumber}小于等于2个!")));
                }
            }
            else
            {
                // With no stars the sequence has no tweens, so a 0.6s tween gives it a length
                // before OnComplete fires.
                m_StarSequence.Join(DOTweenUtility.SingleDOTweenTo(0.6f, () => Debug.Log($"当前星星数量{starNumber}等于0个!")));
            }
            m_StarSequence.Play();

            // Adding the callback after Play still works, because the sequence runs over later
            // frames.
            m_StarSequence.OnComplete(() =>
            {
                SyncOrOverWriteChapterInfos(starNumber);
                MultiButtonAnimation();
            });

            return starNumber;
        }

        /// <summary>
        /// A hidden star still has its scale reset to zero. A shown one grows to 1.2 over 0.3s at
        /// insertTime, then shrinks back over 0.2s, added at the current end of the sequence. For
        /// the first star that is 0.3 to 0.5, so the shrinks of later stars queue one after
        /// another.
        /// </summary>
        private void StarImageAnimation(Image starImage, ref float insertTime, float increaseTime, bool showStarImage = true)
        {
            starImage.gameObject.SetActive(showStarImage);
            starImage.rectTransform.localScale = Vector3.zero;
            if (showStarImage == false)
            {
                return;
            }

            m_StarSequence.Insert(insertTime, starImage.rectTransform.DOScale(Vector3.one * 1.2f, 0.3f).SetEase(Ease.Linear));
            m_StarSequence.Append(starImage.rectTransform.DOScale(Vector3.one, 0.2f).SetEase(Ease.Linear));
            insertTime += increaseTime;
        }

        private void InitStatusDescription(int starNumber)
        {
            // Zero stars means failure; 1–2 stars give the plain pass text and 3 give the
            // full-star text.
            if (starNumber <= 0)
            {
                m_Background.overrideSprite = m_FailureSprite;
                m_StatusImage.overrideSprite = m_LoseSprite;
                m_Description.text = m_DontGiveUp;
                return;
            }

            m_Background.overrideSprite = m_SuccessSprite;
            m_StatusImage.overrideSprite = m_WinSprite;
            m_Description.text = starNumber <= 2 ? m_Pass : m_Congratulation;
        }

        private void SyncOrOverWriteChapterInfos(int starNumber)
        {
            string userID = GameEntry.Setting.GetString(Constant.Setting.UserId, Constant.Setting.NullValue);
            bool isDefaultUserId = userID == Constant.Setting.NullValue;
            bool isDeveloperMode = GameEntry.DroneMgr.DeveloperMode;
            // Without a stored user id the result is dropped, unless developer mode is on.
            if (isDefaultUserId && !isDeveloperMode)
            {
                return;
            }

            GameEntry.ChapterInfo.GetLevelStar(m_CurrentChapterId, m_CurrentLevelId, out LevelProgramming.LevelInfo levelInfo);

            string currentLevelBlockJsonData;
            // A failed attempt keeps the stored block JSON. A pass takes the JSON from the
            // programming adapter in the scene, falling back to the stored JSON if there is none.
            if (starNumber < 1)
            {
                currentLevelBlockJsonData = levelInfo.BlockJsonData;
            }
            else
            {
                LevelGameProgrammingAdapter levelGameProgrammingAdapter = FindObjectOfType<LevelGameProgrammingAdapter>();
                currentLevelBlockJsonData = levelGameProgrammingAdapter ? levelGameProgrammingAdapter.BlockJsonData : levelInfo.BlockJsonData;
            }

            GameEntry.ChapterInfo.UpdateChapterInfos(m_CurrentChapterId, m_CurrentLevelId, starNumber, currentLevelBlockJsonData);

            // In developer mode without a user id, the result is saved locally but no request is
            // sent.
            if (GameEntry.Http.NetworkReachable && !isDefaultUserId)
            {
                // Read after UpdateChapterInfos, so the chapter total already includes this
                // result.
                int chapterStarNumber = GameEntry.ChapterInfo.GetChapterStarNumber(m_CurrentChapterId);
                // The last argument is 1 for a pass and 0 for a failure.
                LevelPassRequest levelPassRequest = LevelPassRequest.Create(userID, (byte)m_CurrentChapterId, (ushort)chapterStarNumber, (ushort)m_CurrentLevelId, (ushort)starNumber, currentLevelBlockJsonData, (byte)(starNumber > 0 ? 1 : 0));
                GameEntry.Http.AddWebRequest(levelPassRequest);
            }
        }

        private void InitButtons()
        {
            // Removing old listeners first stops a reopened form from firing each handler several
            // times.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_ReplayButton.onClick.RemoveAllListeners();
            m_ReplayButton.onClick.AddListener(OnReplayButtonClickEvent);

            m_NextButton.onClick.RemoveAllListeners();
            m_NextButton.onClick.AddListener(OnNextButtonClickEvent);
        }

        /// <summary>
        /// Also sets m_NextChapterId and m_NextLevelId as a side effect. Next is enabled only when
        /// the level is passed and the current chapter has a later level. Example: the current
        /// level is index 4 of 5. Then nextLevelInfoIndex is 5, the button is disabled, and if the
        /// next chapter has ChapterState 1 the next ids point to that chapter's first level. A
        /// level id not in the list gives index -1, so the next level becomes the chapter's first.
        /// </summary>
        private bool GetInteractable(int starNumber)
        {
            bool isPassCurrentLevel = starNumber >= 1;

            List<ChapterInfo> chapterInfos = GameEntry.ChapterInfo.GetChapterStarList();
            List<LevelInfo> levelInfos = GameEntry.ChapterInfo.GetLevelStarList(m_CurrentChapterId);
            int chapterInfoIndex = chapterInfos.FindIndex(chapterStar => chapterStar.ChapterID == m_CurrentChapterId);
            int levelInfoIndex = levelInfos.FindIndex(levelStar => levelStar.LevelID == m_CurrentLevelId);

            int nextChapterInfoIndex = chapterInfoIndex + 1;
            int nextLevelInfoIndex = levelInfoIndex + 1;

            bool arriveLastLevel = nextLevelInfoIndex >= levelInfos.Count;
            bool arriveNextUnlockChapter = nextChapterInfoIndex < chapterInfos.Count && chapterInfos[nextChapterInfoIndex].ChapterState == 1;
            bool arriveLastChapter = arriveLastLevel && arriveNextUnlockChapter;
            m_NextChapterId = arriveLastChapter ? chapterInfos[nextChapterInfoIndex].ChapterID : m_CurrentChapterId;

            List<LevelInfo> nextLevelInfos = arriveLastChapter ? GameEntry.ChapterInfo.GetLevelStarList(m_NextChapterId) : null;
            bool arriveNextUnlockLevel = nextLevelInfoIndex < levelInfos.Count;
            m_NextLevelId = arriveNextUnlockLevel ? (levelInfos[nextLevelInfoIndex].LevelID) : arriveLastChapter && nextLevelInfos != null ? nextLevelInfos[0].LevelID : m_CurrentLevelId;

            bool interactable = isPassCurrentLevel && arriveNextUnlockLevel;
            return interactable;
        }

        private void MultiButtonAnimation()
        {
            ButtonAnimation(m_ReturnButton, ref m_ReturnButtonSequence);
            ButtonAnimation(m_ReplayButton, ref m_ReplayButtonSequence);
            ButtonAnimation(m_NextButton, ref m_NextButtonSequence);
        }

        /// <summary>
        /// Resets the scale so a killed pulse does not leave the button enlarged; a disabled button
        /// gets no pulse. Each endless cycle grows to 1.2 over 0.5s, shrinks over 0.3s and holds
        /// for 2s, 2.8s in all.
        /// </summary>
        private void ButtonAnimation(Button button, ref Sequence sequence)
        {
            sequence?.Kill();
            button.transform.localScale = Vector3.one;
            if (button.interactable == false)
            {
                sequence = null;
                return;
            }

            sequence = DOTween.Sequence();
            sequence.Append(button.transform.DOScale(Vector3.one * 1.2f, 0.5f).SetEase(Ease.Linear));
            sequence.Append(button.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.Linear));
            sequence.Append(button.transform.DOScale(Vector3.one, 2).SetEase(Ease.Linear));
            sequence.SetLoops(-1);
            sequence.Play();
        }

        private void OnReturnButtonClickEvent()
        {
            GoToProcedureSelection();
            // The form closes even if GoToProcedureSelection did nothing.
            Close(true, 0.3f);
        }

        private void OnReplayButtonClickEvent()
        {
            // Replay keeps the programming area (false) and fires the reset without loading the
            // next level.
            FireResetLevelGameEventArgs();
            FireLevelGameProgrammingEventArgs(false);
            DisableOrEnableWebForm(false);
            Close(true, 0.3f);
        }

        private void OnNextButtonClickEvent()
        {
            // The current-level settings are written first, so the next settlement reads the new
            // level as current.
            GameEntry.Setting.SetInt(Constant.Setting.CurrentChapterId, m_NextChapterId);
            GameEntry.Setting.SetInt(Constant.Setting.CurrentLevelId, m_NextLevelId);

            FireLevelGameProgrammingEventArgs(true);
            FireResetLevelGameEventArgs(true);
            DisableOrEnableWebForm(false);
            Close(true, 0.3f);
        }

        /// <summary>
        /// Does nothing unless the level procedure is running. The flag is set before switching, so
        /// the selection step can read it.
        /// </summary>
        private void GoToProcedureSelection()
        {
            if (GameEntry.Procedure.CurrentProcedure is not ProcedureLevel procedureLevel)
            {
                return;
            }

            GameEntry.Setting.SetBool(Constant.Setting.DirectlyOpenSelectForm, true);
            procedureLevel.GotoSelection();

            if (m_LevelForm)
            {
                m_LevelForm.Close(true, 0.3f);
                m_LevelForm = null;
            }
        }

        /// <summary>
        /// true hides and false shows; only the first loaded WebForm found is changed.
        /// </summary>
        private void DisableOrEnableWebForm(bool hideWebForm)
        {
            UIForm[] uiForms = GameEntry.UI.GetAllLoadedUIForms();
            foreach (UIForm uiForm in uiForms)
            {
                if (uiForm.Logic is WebForm webForm)
                {
                    webForm.DisableOrEnableWebForm(hideWebForm, false);
                    break;
                }
            }
        }

        private void FireResetLevelGameEventArgs(bool loadNextLevel = false)
        {
            // The next ids are sent even on replay, where loadNextLevel is false.
            ResetLevelGameEventArgs ne = ResetLevelGameEventArgs.Create(loadNextLevel, m_NextChapterId, m_NextLevelId);
            GameEntry.Event.Fire(this, ne);
        }

        private void FireLevelGameProgrammingEventArgs(bool resetProgrammingArea)
        {
            // The first flag is always false; the second is true only when moving to the next
            // level.
            RunningLevelButtonClickEventArgs levelGameProgramming = RunningLevelButtonClickEventArgs.Create(false, resetProgrammingArea);
            GameEntry.Event.Fire(this, levelGameProgramming);
        }
    }
}
