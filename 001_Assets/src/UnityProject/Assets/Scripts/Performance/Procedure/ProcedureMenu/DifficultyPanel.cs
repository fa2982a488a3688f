/*
 * Fills in the menu's difficulty-selection panel with the player's saved results. Initialize
 * blanks the three rows (easy, hard, hardest) and binds each button to a callback from the caller.
 * UpdateDifficultyPanel then recolours the buttons for the chosen ARGameMode. For the balloon and
 * dodge modes it also reads a per-user JSON score file, marks a row as passed when its score is
 * above zero, shows the score and a status sprite, and copies the scores into GameEntry.Setting
 * before saving. Initialize has to run first, because only it hides the panel and binds the
 * buttons; the score and pass fields are shared state that each load overwrites before the display
 * code reads it.
 */
using EnoxSoftware.ARSample2020;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Event;
using System;
using UnityEngine;
using UnityEngine.UI;
namespace GameMain
{
    public class DifficultyPanel : MonoBehaviour
    {
        /// <summary>
        /// Root object of the panel; Initialize hides it, and nothing in this class shows it again.
        /// </summary>
        [SerializeField, Space(5)] private RectTransform m_DifficultyPanel;
        /// <summary>
        /// Status sprites set as overrideSprite on each row's progress background: success when
        /// that row is passed, failure otherwise.
        /// </summary>
        [SerializeField, Space(5)] private Sprite m_SuccessSprite;
        [SerializeField] private Sprite m_FailureSprite;
        [SerializeField, Space(5)] private Button m_EasyModeButton;
        [SerializeField] private Button m_HardModeButton;
        [SerializeField] private Button m_HardestModeButton;
        /// <summary>
        /// The score and rank texts are public; the rank texts are only cleared in Initialize and
        /// never filled in this class.
        /// </summary>
        [SerializeField, Space(5)] public Text m_EasyModeHighestScoreText;
        [SerializeField] public Text m_EasyModeRankText;
        [SerializeField] private Image m_EasyModeProgressBg;
        [SerializeField] private Text m_EasyModeProgressText;
        /// <summary>
        /// Each game mode has one colour set of three button sprites, and UpdateDifficultyPanel
        /// picks the set for the requested mode.
        /// </summary>
        [SerializeField, Space(3)] Sprite m_GreenEasySprite;
        [SerializeField] Sprite m_BlueEasySprite;
        [SerializeField] Sprite m_OrangeEasySprite;
        [SerializeField] Sprite m_YellowEasySprite;
        [SerializeField] Sprite m_RedEasySprite;
        [SerializeField, Space(5)] public Text m_HardModeHighestScoreText;
        [SerializeField] public Text m_HardModeRankText;
        [SerializeField] private Image m_HardModeProgressBg;
        [SerializeField] private Text m_HardModeProgressText;
        [SerializeField, Space(3)] Sprite m_GreenHardSprite;
        [SerializeField] Sprite m_BlueHardSprite;
        [SerializeField] Sprite m_OrangeHardSprite;
        [SerializeField] Sprite m_YellowHardSprite;
        [SerializeField] Sprite m_RedHardSprite;
        [SerializeField, Space(5)] public Text m_HardestModeHighestScoreText;
        [SerializeField] public Text m_HardestModeRankText;
        [SerializeField] private Image m_HardestModeProgressBg;
        [SerializeField] private Text m_HardestModeProgressText;
        [SerializeField, Space(3)] Sprite m_GreenHardestSprite;
        [SerializeField] Sprite m_BlueHardestSprite;
        [SerializeField] Sprite m_OrangeHardestSprite;
        [SerializeField] Sprite m_YellowHardestSprite;
        [SerializeField] Sprite m_RedHardestSprite;

        /// <summary>
        /// Scores are kept as the strings read from JSON, so they can be shown as they are and also
        /// parsed for the pass check and for saving.
        /// </summary>
        [SerializeField] string lastFinal_Score_easy_balloon;
        [SerializeField] string lastFinal_Score_hard_balloon;
        [SerializeField] string lastFinal_Score_hardest_balloon;
        /// <summary>
        /// Public pass flags, worked out again on every load as "score above zero".
        /// </summary>
        [SerializeField] public bool PassLevel_easy_balloon;
        [SerializeField] public bool PassLevel_hard_balloon;
        [SerializeField] public bool PassLevel_hardest_balloon;

        /// <summary>
        /// Dodge-game copies of the balloon score and pass fields, filled only by
        /// LoadUserScore_dodge.
        /// </summary>
        [SerializeField] public bool PassLevel_easy_DodgeGame;
        [SerializeField] public bool PassLevel_hard_DodgeGame;
        [SerializeField] public bool PassLevel_hardest_DodgeGame;
        [SerializeField] string lastFinal_Score_easy_DodgeGame;
        [SerializeField] string lastFinal_Score_hard_DodgeGame;
        [SerializeField] string lastFinal_Score_hardest_DodgeGame;

        /// <summary>
        /// Sets every row to a neutral state and binds the buttons; call it before
        /// UpdateDifficultyPanel, which does not touch listeners or panel visibility.
        /// </summary>
        public void Initialize(Action easyModeButtonClickEventCallback, Action hardModeButtonClickEventCallback, Action hardestModeButtonClickEventCallback)
        {
            m_DifficultyPanel.gameObject.SetActive(false);
            // Each row starts with empty texts, the success sprite and the localized "22012"
            // string; the balloon and dodge paths overwrite these later.
            m_EasyModeHighestScoreText.text = null;
            m_EasyModeRankText.text = null;
            m_EasyModeProgressBg.overrideSprite = m_SuccessSprite;
            m_EasyModeProgressText.text = GameEntry.Localization.GetString("22012");
            m_HardModeHighestScoreText.text = null;
            m_HardModeRankText.text = null;
            m_HardModeProgressBg.overrideSprite = m_SuccessSprite;
            m_HardModeProgressText.text = GameEntry.Localization.GetString("22012");
            m_HardestModeHighestScoreText.text = null;
            m_HardestModeRankText.text = null;
            m_HardestModeProgressBg.overrideSprite = m_SuccessSprite;
            m_HardestModeProgressText.text = GameEntry.Localization.GetString("22012");

            // Listeners are cleared before adding, so calling Initialize again replaces the
            // handlers instead of stacking them; otherwise one click would fire every callback
            // bound so far.
            m_EasyModeButton.onClick.RemoveAllListeners();
            // The null-conditional call means a null callback makes the button do nothing instead
            // of throwing.
            m_EasyModeButton.onClick.AddListener(() => { easyModeButtonClickEventCallback?.Invoke(); });
            m_HardModeButton.onClick.RemoveAllListeners();
            m_HardModeButton.onClick.AddListener(() => { hardModeButtonClickEventCallback?.Invoke(); });
            m_HardestModeButton.onClick.RemoveAllListeners();
            m_HardestModeButton.onClick.AddListener(() => { hardestModeButtonClickEventCallback?.Invoke(); });
        }

        /// <summary>
        /// Swaps the three button sprites to the mode's colour; only BalloonGame and DodgeGame go
        /// on to load and show scores.
        /// </summary>
        public void UpdateDifficultyPanel(ARGameMode mode)
        {
            switch (mode)
            {
                case ARGameMode.BalloonGame:
                    m_EasyModeButton.image.overrideSprite = m_GreenEasySprite;
                    m_HardModeButton.image.overrideSprite = m_GreenHardSprite;
                    m_HardestModeButton.image.overrideSprite = m_GreenHardestSprite;
                    BalloonGameFun();
                    break;
                // Traffic, Through and Rescue only recolour the buttons, so the row texts and
                // progress sprites keep whatever Initialize or an earlier balloon or dodge call
                // left; a value not listed in the switch changes nothing.
                case ARGameMode.TrafficGame:
                    m_EasyModeButton.image.overrideSprite = m_BlueEasySprite;
                    m_HardModeButton.image.overrideSprite = m_BlueHardSprite;
                    m_HardestModeButton.image.overrideSprite = m_BlueHardestSprite;
                    break;
                case ARGameMode.ThroughGame:
                    m_EasyModeButton.image.overrideSprite = m_OrangeEasySprite;
                    m_HardModeButton.image.overrideSprite = m_OrangeHardSprite;
                    m_HardestModeButton.image.overrideSprite = m_OrangeHardestSprite;
                    break;
                case ARGameMode.DodgeGame:
                    m_EasyModeButton.image.overrideSprite = m_YellowEasySprite;
                    m_HardModeButton.image.overrideSprite = m_YellowHardSprite;
                    m_HardestModeButton.image.overrideSprite = m_YellowHardestSprite;
                    DodgeGameFun();
                    break;
                case ARGameMode.RescueGame:
                    m_EasyModeButton.image.overrideSprite = m_RedEasySprite;
                    m_HardModeButton.image.overrideSprite = m_RedHardSprite;
                    m_HardestModeButton.image.overrideSprite = m_RedHardestSprite;
                    break;
            }
        }

        /// <summary>
        /// Runs in a fixed order: load the scores into the fields, show each row from them, then
        /// copy them into settings and save.
        /// </summary>
        private void BalloonGameFun()
        {
            // Must come first, since every branch below reads the pass flags and score strings
            // this call sets.
            LoadUserScore();
            if (PassLevel_easy_balloon)
            {
                m_EasyModeProgressBg.overrideSprite = m_SuccessSprite;
                m_EasyModeProgressText.text = GameEntry.Localization.GetString("22011");
            }
            else
            {
                m_EasyModeProgressBg.overrideSprite = m_FailureSprite;
                m_EasyModeProgressText.text = GameEntry.Localization.GetString("22012");
            }

            // Shows the stored string as it is, for example "120".
            m_EasyModeHighestScoreText.text = lastFinal_Score_easy_balloon;
            Debug.Log("lastFinal_Score_easy =" + lastFinal_Score_easy_balloon);
            if (PassLevel_hard_balloon)
            {
                m_HardModeProgressBg.overrideSprite = m_SuccessSprite;
                m_HardModeProgressText.text = GameEntry.Localization.GetString("22011");
            }
            else
            {
                m_HardModeProgressBg.overrideSprite = m_FailureSprite;
                m_HardModeProgressText.text = GameEntry.Localization.GetString("22012");
            }
            m_HardModeHighestScoreText.text = lastFinal_Score_hard_balloon;
            Debug.Log("lastFinal_Score_hard =" + lastFinal_Score_hard_balloon);
            if (PassLevel_hardest_balloon)
            {
                m_HardestModeProgressBg.overrideSprite = m_SuccessSprite;
                m_HardestModeProgressText.text = GameEntry.Localization.GetString("22011");
            }
            else
            {
                m_HardestModeProgressBg.overrideSprite = m_FailureSprite;
                m_HardestModeProgressText.text = GameEntry.Localization.GetString("22012");
            }
            m_HardestModeHighestScoreText.text = lastFinal_Score_hardest_balloon;
            Debug.Log("lastFinal_Score_hardest =" + lastFinal_Score_hardest_balloon);

            // Parses each score back to an int for settings under the balloon keys; the strings
            // are already known to be integer text, because the load step either parsed them or
            // set them to "0".
            GameEntry.Setting.SetInt("lastFinal_Score_easy", int.Parse(lastFinal_Score_easy_balloon));
            GameEntry.Setting.SetInt("lastFinal_Score_hard", int.Parse(lastFinal_Score_hard_balloon));
            GameEntry.Setting.SetInt("lastFinal_Score_hardest", int.Parse(lastFinal_Score_hardest_balloon));

            // Writes the updated settings out, so the three values set above are kept.
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Same three steps as BalloonGameFun, but using the dodge fields, the dodge score file and
        /// settings keys with a dodge prefix.
        /// </summary>
        private void DodgeGameFun()
        {
            LoadUserScore_dodge();
            if (PassLevel_easy_DodgeGame)
            {
                m_EasyModeProgressBg.overrideSprite = m_SuccessSprite;
                m_EasyModeProgressText.text = GameEntry.Localization.GetString("22011");
            }
            else
            {
                m_EasyModeProgressBg.overrideSprite = m_FailureSprite;
                m_EasyModeProgressText.text = GameEntry.Localization.GetString("22012");
            }

            m_EasyModeHighestScoreText.text = lastFinal_Score_easy_DodgeGame;
            Debug.Log("lastFinal_Score_easy_DodgeGame =" + lastFinal_Score_easy_DodgeGame);
            if (PassLevel_hard_DodgeGame)
            {
                m_HardModeProgressBg.overrideSprite = m_SuccessSprite;
                m_HardModeProgressText.text = GameEntry.Localization.GetString("22011");
            }
            else
            {
                m_HardModeProgressBg.overrideSprite = m_FailureSprite;
                m_HardModeProgressText.text = GameEntry.Localization.GetString("22012");
            }
            m_HardModeHighestScoreText.text = lastFinal_Score_hard_DodgeGame;
            Debug.Log("lastFinal_Score_hard_DodgeGame =" + lastFinal_Score_hard_DodgeGame);
            if (PassLevel_hardest_DodgeGame)
            {
                m_HardestModeProgressBg.overrideSprite = m_SuccessSprite;
                m_HardestModeProgressText.text = GameEntry.Localization.GetString("22011");
            }
            else
            {
                m_HardestModeProgressBg.overrideSprite = m_FailureSprite;
                m_HardestModeProgressText.text = GameEntry.Localization.GetString("22012");
            }
            m_HardestModeHighestScoreText.text = lastFinal_Score_hardest_DodgeGame;
            Debug.Log("lastFinal_Score_hardest_DodgeGame =" + lastFinal_Score_hardest_DodgeGame);

            // The dodge keys are numbered 1, 2 and 3 for easy, hard and hardest.
            GameEntry.Setting.SetInt("DodgeGamelastFinal_Score_1", int.Parse(lastFinal_Score_easy_DodgeGame));
            GameEntry.Setting.SetInt("DodgeGamelastFinal_Score_2", int.Parse(lastFinal_Score_hard_DodgeGame));
            GameEntry.Setting.SetInt("DodgeGamelastFinal_Score_3", int.Parse(lastFinal_Score_hardest_DodgeGame));

            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Reads the current user's balloon score file and sets the three score strings and pass
        /// flags.
        /// </summary>
        private void LoadUserScore()
        {
            string userId = GameEntry.Setting.GetString("UserId");
            // Each user has a folder, for example persistentDataPath + "/" + userId +
            // "/userScore.json", so switching the "UserId" setting reads a different file.
            string userScorePath = Application.persistentDataPath + "/" + userId + "/userScore.json";

            if (System.IO.File.Exists(userScorePath))
            {
                // 获取文件的所有文本
                string contents = System.IO.File.ReadAllText(userScorePath, System.Text.Encoding.UTF8);

                // LitJson maps the JSON object onto UserScoreInfo, whose
                // lastFinal_Score_easy/hard/hardest members hold the scores as strings.
                UserScoreInfo userScoreInfo = LitJson.JsonMapper.ToObject<UserScoreInfo>(contents);

                lastFinal_Score_easy_balloon = userScoreInfo.lastFinal_Score_easy;
                lastFinal_Score_hard_balloon = userScoreInfo.lastFinal_Score_hard;
                lastFinal_Score_hardest_balloon = userScoreInfo.lastFinal_Score_hardest;
                // Flags are reset before the checks, so a passed state from an earlier load cannot
                // remain when the new score is not positive.
                PassLevel_easy_balloon = false;
                PassLevel_hard_balloon = false;
                PassLevel_hardest_balloon = false;
                // Int32.Parse throws on null or non-numeric text, which ends UpdateDifficultyPanel
                // before any row is changed; for "0" or "-5" the flag stays false, for "35" it
                // becomes true.
                if (Int32.Parse(lastFinal_Score_easy_balloon) > 0)
                {
                    PassLevel_easy_balloon = true;
                }
                if (Int32.Parse(lastFinal_Score_hard_balloon) > 0)
                {
                    PassLevel_hard_balloon = true;
                }
                if (Int32.Parse(lastFinal_Score_hardest_balloon) > 0)
                {
                    PassLevel_hardest_balloon = true;
                }
            }
            else
            {
                // Without a file, all three rows become "0" and not passed, which also lets the
                // later int.Parse calls save 0 for each key.
                lastFinal_Score_easy_balloon = "0";
                lastFinal_Score_hard_balloon = "0";
                lastFinal_Score_hardest_balloon = "0";
                PassLevel_easy_balloon = false;
                PassLevel_hard_balloon = false;
                PassLevel_hardest_balloon = false;
            }

        }

        /// <summary>
        /// Dodge-game version of LoadUserScore: same per-user folder and same UserScoreInfo shape,
        /// but reading userScoreDodgeGame.json and setting the dodge fields.
        /// </summary>
        private void LoadUserScore_dodge()
        {
            string userId = GameEntry.Setting.GetString("UserId");
            string userScorePath = Application.persistentDataPath + "/" + userId + "/userScoreDodgeGame.json";

            if (System.IO.File.Exists(userScorePath))
            {
                // 获取文件的所有文本
                string contents = System.IO.File.ReadAllText(userScorePath, System.Text.Encoding.UTF8);
                // Logs the raw file text before parsing, so a malformed file can be seen in the
                // log before LitJson or Int32.Parse fails on it.
                Debug.Log("contents ar障碍赛 = " + contents);
                UserScoreInfo userScoreInfo = LitJson.JsonMapper.ToObject<UserScoreInfo>(contents);

                lastFinal_Score_easy_DodgeGame = userScoreInfo.lastFinal_Score_easy;
                lastFinal_Score_hard_DodgeGame = userScoreInfo.lastFinal_Score_hard;
                lastFinal_Score_hardest_DodgeGame = userScoreInfo.lastFinal_Score_hardest;
                PassLevel_easy_DodgeGame = false;
                PassLevel_hard_DodgeGame = false;
                PassLevel_hardest_DodgeGame = false;
                // Same rule as the balloon loader: a row counts as passed only when its parsed
                // score is greater than zero.
                if (Int32.Parse(lastFinal_Score_easy_DodgeGame) > 0)
                {
                    PassLevel_easy_DodgeGame = true;
                }
                if (Int32.Parse(lastFinal_Score_hard_DodgeGame) > 0)
                {
                    PassLevel_hard_DodgeGame = true;
                }
                if (Int32.Parse(lastFinal_Score_hardest_DodgeGame) > 0)
                {
                    PassLevel_hardest_DodgeGame = true;
                }
            }
            else
            {
                // A missing dodge file gives three "0" scores and no passes, so DodgeGameFun still
                // shows and saves valid values.
                lastFinal_Score_easy_DodgeGame = "0";
                lastFinal_Score_hard_DodgeGame = "0";
                lastFinal_Score_hardest_DodgeGame = "0";
                PassLevel_easy_DodgeGame = false;
                PassLevel_hard_DodgeGame = false;
                PassLevel_hardest_DodgeGame = false;
            }

        }

    }
}
