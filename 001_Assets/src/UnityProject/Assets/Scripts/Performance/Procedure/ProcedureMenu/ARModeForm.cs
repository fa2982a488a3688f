/*
 * Lets the user pick an AR mini-game and difficulty, re-centre the drone camera, and keep
 * per-difficulty scores in step between a local JSON file and the server. OnOpen stores the
 * ProcedureMenu, creates the plane-ack listener, wires buttons and difficulty callbacks,
 * subscribes to three HTTP response events, and, when online and not a visitor, polls ranks every
 * 300 seconds. Clicking the balloon or dodge button shows the difficulty panel over that button
 * and requests ranks and the user's server scores. The score response loads local scores and
 * uploads them if any is higher; otherwise it overwrites the local file with the server values. A
 * difficulty button stores mode and difficulty in settings and closes the form, and OnClose undoes
 * the subscriptions, polling and listener.
 */
using System;
using System.IO;
using System.Text;
using CommunicationMgr;
using GameFramework.Event;
using LitJson;
using MAVLink;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// AR模式界面
    /// </summary>
    public class ARModeForm : UGuiForm
    {
        /// <summary>
        /// Listener for plane ack messages, built with a selector that reads each ack's cmd byte;
        /// created in OnOpen, disposed in OnClose, and handed to the camera reset request.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;

        /// <summary>
        /// Taken from userData in OnOpen; the difficulty handlers notify it and the return button
        /// passes it back to MenuForm.
        /// </summary>
        private ProcedureMenu m_ProcedureMenu;

        [SerializeField] private Button m_ReturnButton;

        [SerializeField] private Button m_ResetCameraButton;

        [SerializeField] private RectTransform m_CameraResettingBg;

        [Space(5)] [SerializeField] private Button m_BalloonButton;

        [SerializeField] private Button m_TrafficButton;

        [SerializeField] private Button m_ThroughButton;

        [SerializeField] private Button m_DodgeButton;

        [SerializeField] private Button m_RescueButton;

        [Space(5)] [SerializeField] private DifficultyPanel m_DifficultyPanel;
        /// <summary>
        /// RectTransform of the game button last clicked; the difficulty panel is moved onto it
        /// every frame, and it stays null until balloon or dodge is clicked.
        /// </summary>
        private RectTransform m_DifficultyPanelParent;

        /// <summary>
        /// Local scores for the current mode, filled by LoadUserScore, compared with the server's
        /// and capped at 9999 before upload.
        /// </summary>
        private int int_lastFinal_Score_easy;
        private int int_lastFinal_Score_hard;
        private int int_lastFinal_Score_hardest;
        /// <summary>
        /// Rank strings from the latest high-score response, shown in OnUpdate; null until the
        /// first response arrives.
        /// </summary>
        private string rank1;
        private string rank2;
        private string rank3;
        /// <summary>
        /// Chooses the game number, the server score fields and the local score file used by every
        /// network and file step.
        /// </summary>
        private ARGameMode m_ARGameMode = ARGameMode.BalloonGame;


        /// <summary>
        /// Shortcut to the drone link used for the camera reset command.
        /// </summary>
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;


        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // 保存 ProcedureMenu 引用
            m_ProcedureMenu = userData as ProcedureMenu;
            // Returning here leaves the form without a listener, button handlers or event
            // subscriptions.
            if (m_ProcedureMenu == null)
            {
                Log.Warning("ProcedureMenu is invalid when open ARModeForm.");
                return;
            }

            FadeInAlpha(0.3f);

            // 创建系统应答监听器
            CreateOrDisposeAckListeners(true);

            // 摄像头复位处理
            ShowOrHideCameraResettingTips(false);

            // Reset on each open so a reopened form starts on the balloon game.
            m_ARGameMode = ARGameMode.BalloonGame;

            m_DifficultyPanel.Initialize(
                OnEasyModeButtonClickEvent,
                OnHardModeButtonClickEvent,
                OnHardestModeButtonClickEvent);

            // Each button's listeners are cleared before adding, so opening the form again does
            // not register a handler twice.
            InitButtons();

            GameEntry.Event.Subscribe(GetARGameScoreResponse.EventId, OnGetARGameScoreResponse);
            GameEntry.Event.Subscribe(AddARGameScoreResponse.EventId, OnAddARGameScoreResponse);
            GameEntry.Event.Subscribe(GetARGameHighScoreResponse.EventId, OnGetARGameHighScoreResponse);
            // Online means the network is reachable and a login session id is stored; offline
            // users and visitors skip rank polling entirely.
            bool isNetworkReachable = GameEntry.Http.NetworkReachable &&
                                      !WebSocketSharp.Ext.IsNullOrEmpty(GameEntry.Setting.GetString("LoginSessid"));
            bool VisitorLogin = GameEntry.Setting.GetBool("VisitorLogin");
            if (!isNetworkReachable || VisitorLogin)
                return;
            // First call runs at once (delay 0), then every 300 seconds until OnClose cancels it;
            // GetARGameRank rechecks the same conditions itself.
            InvokeRepeating(nameof(GetARGameRank), 0, 300);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // When a difficulty's displayed highest score is "0" its rank text is blanked,
            // otherwise it shows the rank string from the last high-score response.
            m_DifficultyPanel.m_EasyModeRankText.text = m_DifficultyPanel.m_EasyModeHighestScoreText.text == "0"
                ? " "
                : rank1;
            m_DifficultyPanel.m_HardModeRankText.text = m_DifficultyPanel.m_HardModeHighestScoreText.text == "0"
                ? ""
                : rank2;
            m_DifficultyPanel.m_HardestModeRankText.text = m_DifficultyPanel.m_HardestModeHighestScoreText.text == "0"
                ? " "
                : rank3;
            // Runs each frame so the panel keeps tracking the chosen button's position.
            UpdateDifficultyPanelAnchoredPosition();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Polling is stopped and the handlers removed, so no response after close touches this
            // form.
            CancelInvoke(nameof(GetARGameRank));
            GameEntry.Event.Unsubscribe(GetARGameScoreResponse.EventId, OnGetARGameScoreResponse);
            GameEntry.Event.Unsubscribe(AddARGameScoreResponse.EventId, OnAddARGameScoreResponse);
            GameEntry.Event.Unsubscribe(GetARGameHighScoreResponse.EventId, OnGetARGameHighScoreResponse);
            // 关闭系统应答监听器
            CreateOrDisposeAckListeners(false);
            // Clearing the parent makes the panel positioning skip until a game button is clicked
            // again.
            m_DifficultyPanelParent = null;
            m_ProcedureMenu = null;
        }

        #region 界面事件处理

        /// <summary>
        /// 创建或销毁响应监听器
        /// </summary>
        /// <param name="create">true表示创建，false表示销毁</param>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create) // 创建相关指令的监听器
            {
                // 创建系统应答监听器
                m_PlaneAckListener =
                    new MavLinkKeyListener<byte, mavlink_plane_ack_t>(mavlink_plane_ack_t => mavlink_plane_ack_t.cmd);
            }
            else // 销毁相关指令的监听器
            {
                // Disposed and nulled; a later create makes a fresh listener.
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;
            }
        }

        // 初始化按键
        private void InitButtons()
        {
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_ResetCameraButton.onClick.RemoveAllListeners();
            m_ResetCameraButton.onClick.AddListener(OnResetCameraButtonClickEvent);

            m_BalloonButton.onClick.RemoveAllListeners();
            m_BalloonButton.onClick.AddListener(OnBalloonButtonClickEvent);

            m_TrafficButton.onClick.RemoveAllListeners();
            m_TrafficButton.onClick.AddListener(OnTrafficButtonClickEvent);

            m_ThroughButton.onClick.RemoveAllListeners();
            m_ThroughButton.onClick.AddListener(OnThroughButtonClickEvent);

            m_DodgeButton.onClick.RemoveAllListeners();
            m_DodgeButton.onClick.AddListener(OnDodgeButtonClickEvent);

            m_RescueButton.onClick.RemoveAllListeners();
            m_RescueButton.onClick.AddListener(OnRescueButtonClickEvent);
        }

        // 按键事件
        private void OnReturnButtonClickEvent()
        {
            // MenuForm is opened with the same ProcedureMenu before this form fades out over 0.3
            // seconds.
            UIExtension.OpenUIForm(GameEntry.UI, UIFormId.MenuForm, m_ProcedureMenu);
            Close(true, 0.3f);
            // 调整 UI 动画到初始状态
            MenuPerformance menuPerformance = FindObjectOfType<MenuPerformance>();
            if (menuPerformance)
                menuPerformance.ResetMenuPerformance();
        }

        // 摄像头复位
        private void OnResetCameraButtonClickEvent()
        {
            // The resetting tip stays visible until the ack callback below hides it.
            ShowOrHideCameraResettingTips(true);
            // Sends the values 0 and 4 through LinkedManager; when a matching plane ack arrives
            // via m_PlaneAckListener, the callback logs its result and hides the tip.
            LinkedManager.UpdatePlaneCameraAngle(0, 4, m_PlaneAckListener, mavlink_plane_ack_t =>
            {
                Debug.Log($"摄像头复位按钮点击事件! result={mavlink_plane_ack_t.result}");
                ShowOrHideCameraResettingTips(false);
            });
        }

        // 打气球
        private void OnBalloonButtonClickEvent()
        {
            m_ARGameMode = ARGameMode.BalloonGame;
            // The panel will sit over the balloon button from the next OnUpdate.
            m_DifficultyPanelParent = m_BalloonButton.image.rectTransform;
            m_DifficultyPanel.gameObject.SetActive(true);
            m_DifficultyPanel.UpdateDifficultyPanel(m_ARGameMode);

            // GetARGameRank reads m_ARGameMode, so the mode must be set first; for the balloon
            // game it asks with game number 1.
            GetARGameRank();
            // The session header is added before queuing the score request, whose reply is handled
            // in OnGetARGameScoreResponse.
            string sessid = GameEntry.Setting.GetString("LoginSessid");
            GameEntry.Http.AddRequestHeader("sendsessid", sessid); // 添加sessid
            GetARGameScoreRequest req = GetARGameScoreRequest.Create();
            GameEntry.Http.AddWebRequest(req);
        }

        // 交通警察
        private void OnTrafficButtonClickEvent()
        {
            // Shows localized tip "20055"; the lambda captures the click time, so its condition
            // becomes true once 2.5 seconds have passed.
            DateTime showDelayTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("20055"),
                () => (DateTime.Now - showDelayTime).TotalSeconds >= 2.5);
        }

        // 穿越障碍赛
        private void OnThroughButtonClickEvent()
        {
            // Same placeholder tip and 2.5-second condition as the traffic button.
            DateTime showDelayTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("20055"),
                () => (DateTime.Now - showDelayTime).TotalSeconds >= 2.5);
        }

        // 躲避障碍
        private void OnDodgeButtonClickEvent()
        {
            // Dodge mode maps to game number 2, the score2_x server fields and
            // userScoreDodgeGame.json.
            m_ARGameMode = ARGameMode.DodgeGame;
            m_DifficultyPanelParent = m_DodgeButton.image.rectTransform;
            m_DifficultyPanel.gameObject.SetActive(true);
            m_DifficultyPanel.UpdateDifficultyPanel(m_ARGameMode);

            Debug.Log($"ARGameMode.DodgeGame = {(byte)m_ARGameMode}");
            GetARGameRank();
            string sessid = GameEntry.Setting.GetString("LoginSessid");
            GameEntry.Http.AddRequestHeader("sendsessid", sessid); // 添加sessid
            GetARGameScoreRequest req = GetARGameScoreRequest.Create();
            GameEntry.Http.AddWebRequest(req);
        }

        // 搜救
        private void OnRescueButtonClickEvent()
        {
            // Same placeholder tip and 2.5-second condition as the traffic button.
            DateTime showDelayTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("20055"),
                () => (DateTime.Now - showDelayTime).TotalSeconds >= 2.5);
        }

        // 显示或隐藏摄像头复位提示
        private void ShowOrHideCameraResettingTips(bool active)
        {
            m_CameraResettingBg.gameObject.SetActive(active);
        }

        #endregion

        #region Difficulty button's response event

        /// <summary>
        /// 跟随隐藏的难度按钮框的位置
        /// </summary>
        private void UpdateDifficultyPanelAnchoredPosition()
        {
            // Skips while the panel is hidden or no button has been chosen; it copies the button's
            // world position rather than setting an anchored position.
            if (!m_DifficultyPanel.gameObject.activeSelf || m_DifficultyPanelParent == null)
                return;
            (m_DifficultyPanel.transform as RectTransform).position = m_DifficultyPanelParent.position;
        }


        /// <summary>
        /// Notifies ProcedureMenu, opens MainForm only if a plane is linked and at least one net
        /// device is known, saves the mode and difficulty 1, then closes the form.
        /// </summary>
        private void OnEasyModeButtonClickEvent()
        {
            Debug.Log($"当前选择的AR模式: {m_ARGameMode}, 难度为入门模式!");
            m_ProcedureMenu.OnARModeDifficultyButtonClickEvent(m_ARGameMode);
            if (GameEntry.DroneMgr.LinkedPlane != null && GameEntry.DroneMgr.NetDeviceDict.Count > 0)
            {
                UIExtension.OpenUIForm(GameEntry.UI, UIFormId.MainForm);
            }

            // The mode is stored as its byte value, and both difficulty keys get the same value
            // whatever the mode is.
            GameEntry.Setting.SetInt("m_ARGameMode", (byte)m_ARGameMode);
            GameEntry.Setting.SetInt("BalloonDifficulty", 1);
            GameEntry.Setting.SetInt("DodgeGame", 1);
            GameEntry.Setting.Save();
            Close(true, 0.3f);
        }

        /// <summary>
        /// Like easy mode but with difficulty 2, and MainForm opens whenever a plane is linked,
        /// without checking the device count.
        /// </summary>
        private void OnHardModeButtonClickEvent()
        {
            Debug.Log($"当前选择的AR模式: {m_ARGameMode}, 难度为困难模式!");
            m_ProcedureMenu.OnARModeDifficultyButtonClickEvent(m_ARGameMode);
            if (GameEntry.DroneMgr.LinkedPlane != null)
            {
                UIExtension.OpenUIForm(GameEntry.UI, UIFormId.MainForm);
            }

            GameEntry.Setting.SetInt("m_ARGameMode", (byte)m_ARGameMode);
            GameEntry.Setting.SetInt("BalloonDifficulty", 2);
            GameEntry.Setting.SetInt("DodgeGame", 2);
            GameEntry.Setting.Save();
            Close(true, 0.3f);
        }

        /// <summary>
        /// Like hard mode but with difficulty 3.
        /// </summary>
        private void OnHardestModeButtonClickEvent()
        {
            Debug.Log($"当前选择的AR模式: {m_ARGameMode}, 难度为大师模式!");
            m_ProcedureMenu.OnARModeDifficultyButtonClickEvent(m_ARGameMode);
            if (GameEntry.DroneMgr.LinkedPlane != null)
            {
                UIExtension.OpenUIForm(GameEntry.UI, UIFormId.MainForm);
            }

            GameEntry.Setting.SetInt("m_ARGameMode", (byte)m_ARGameMode);
            GameEntry.Setting.SetInt("BalloonDifficulty", 3);
            GameEntry.Setting.SetInt("DodgeGame", 3);
            GameEntry.Setting.Save();
            Close(true, 0.3f);
        }

        #endregion

        #region 网络相关

        /// <summary>
        /// Also called by InvokeRepeating and by the game buttons, so online, session and visitor
        /// state are checked on each call.
        /// </summary>
        private void GetARGameRank()
        {
            string sessid = GameEntry.Setting.GetString("LoginSessid");
            bool VisitorLogin = GameEntry.Setting.GetBool("VisitorLogin");
            if (GameEntry.Http.NetworkReachable && !WebSocketSharp.Ext.IsNullOrEmpty(sessid) && !VisitorLogin)
            {
                // Balloon maps to 1 and dodge to 2; any other mode keeps the default 1.
                int gameNumber = 1;
                if (m_ARGameMode == ARGameMode.BalloonGame)
                {
                    gameNumber = 1;
                }
                else if (m_ARGameMode == ARGameMode.DodgeGame)
                {
                    gameNumber = 2;
                }

                Debug.Log($"gameNumber = {gameNumber}");
                // Session header is added before queuing the high-score request.
                GameEntry.Http.AddRequestHeader("sendsessid", sessid); // 添加sessid

                GetARGameHighScoreRequest reqHigh = GetARGameHighScoreRequest.Create(gameNumber);
                GameEntry.Http.AddWebRequest(reqHigh);
                Debug.Log($"排行榜：1打气球 2障碍赛，gameNumber = {gameNumber}");
            }
        }

        /// <summary>
        /// 获取小游戏排行榜
        /// </summary>
        private void OnGetARGameHighScoreResponse(object sender, GameEventArgs e)
        {
            // The cast relies on this handler being subscribed only to the high-score event id.
            GetARGameHighScoreResponse ne = (GetARGameHighScoreResponse)e;
            GetARGameHighScoreResponse.UserARScoreRank serverInfo = ne.data;
            Debug.Log($"38、插入小游戏分数网络反馈! status: {serverInfo.rank1}, tips: {serverInfo.rank2}, data: {serverInfo.rank3}");

            // Overwritten on every response; the strings belong to whichever mode was current when
            // the request was sent.
            rank1 = serverInfo.rank1;
            rank2 = serverInfo.rank2;
            rank3 = serverInfo.rank3;
        }

        /// <summary>
        /// 插入小游戏分数网络反馈
        /// </summary>
        private void OnAddARGameScoreResponse(object sender, GameEventArgs e)
        {
            // Only logs the upload result; local scores are not changed here.
            AddARGameScoreResponse ne = (AddARGameScoreResponse)e;
            // 插入小游戏分数网络反馈
            Debug.Log($"36、插入小游戏分数网络反馈! status: {ne.status}, tips: {ne.tips}, data: {ne.data}, uploadTimes: {ne.uploadTimes}");
        }

        /// <summary>
        /// 37、获取小游戏分数网络反馈
        /// </summary>
        private void OnGetARGameScoreResponse(object sender, GameEventArgs e)
        {
            // Must run first so the comparison below uses the local file of the mode current when
            // the response arrives.
            LoadUserScore();


            GetARGameScoreResponse ne = (GetARGameScoreResponse)e;
            GetARGameScoreResponse.UserARScore serverInfo = ne.data;
            // 获取小游戏分数网络反馈状态信息
            Debug.Log($"获取用户游戏分数的网络反馈状态: {ne.status}, 提示信息: {ne.tips}, 上传时间: {ne.uploadTimes}");

            Debug.Log($"registrantId: {serverInfo.registrantId} score1-1:{serverInfo.score1_1} score1-2:{serverInfo.score1_2} score1-3:{serverInfo.score1_3}" +
                      $"score2-1:{serverInfo.score2_1} score2-2:{serverInfo.score2_2} score2-3:{serverInfo.score2_3}");

            Debug.Log($"int_lastFinal_Score_easy{int_lastFinal_Score_easy}  serverInfo.score1_1{serverInfo.score1_1}");
            // Uploads if any one difficulty beats the server: local 500/300/0 against server
            // 450/700/0 uploads all three local values, including 300.
            if (m_ARGameMode == ARGameMode.BalloonGame)
            {
                if (int_lastFinal_Score_easy > serverInfo.score1_1 ||
                    int_lastFinal_Score_hard > serverInfo.score1_2 ||
                    int_lastFinal_Score_hardest > serverInfo.score1_3)
                {
                    Debug.Log("本地的分数>服务器的分数");
                    UserARBalloonScoreInfo user;
                    user = new UserARBalloonScoreInfo();
                    // 上传时各种难度得到的分数极限为9999
                    if (int_lastFinal_Score_easy >= 9999)
                    {
                        int_lastFinal_Score_easy = 9999;
                    }

                    if (int_lastFinal_Score_hard >= 9999)
                    {
                        int_lastFinal_Score_hard = 9999;
                    }

                    if (int_lastFinal_Score_hardest >= 9999)
                    {
                        int_lastFinal_Score_hardest = 9999;
                    }

                    user.score1_1 = int_lastFinal_Score_easy;
                    user.score1_2 = int_lastFinal_Score_hard;
                    user.score1_3 = int_lastFinal_Score_hardest;
                    string jsonForMap = JsonMapper.ToJson(user);
                    Debug.Log(jsonForMap.ToString());
                    // The JSON body is staged on GameEntry.Http and then the add-score request is
                    // queued.
                    GameEntry.Http.AddRequestBody(jsonForMap);
                    AddARGameScoreRequest req = AddARGameScoreRequest.Create();
                    GameEntry.Http.AddWebRequest(req);
                }
                else
                {
                    Debug.Log("本地的分数<=服务器的分数");
                    // No local score beats the server, so the server values and their pass flags
                    // replace the local file.
                    SaveUserInfo(serverInfo.score1_1, serverInfo.score1_2, serverInfo.score1_3);
                }
            }
            else if (m_ARGameMode == ARGameMode.DodgeGame)
            {
                // Same comparison and upload as the balloon branch, using the score2_x fields and
                // UserARVodingScoreInfo.
                if (int_lastFinal_Score_easy > serverInfo.score2_1 ||
                    int_lastFinal_Score_hard > serverInfo.score2_2 ||
                    int_lastFinal_Score_hardest > serverInfo.score2_3)
                {
                    Debug.Log("本地的分数>服务器的分数");
                    UserARVodingScoreInfo user;
                    user = new UserARVodingScoreInfo();
                    // 上传时各种难度得到的分数极限为9999
                    if (int_lastFinal_Score_easy >= 9999)
                    {
                        int_lastFinal_Score_easy = 9999;
                    }

                    if (int_lastFinal_Score_hard >= 9999)
                    {
                        int_lastFinal_Score_hard = 9999;
                    }

                    if (int_lastFinal_Score_hardest >= 9999)
                    {
                        int_lastFinal_Score_hardest = 9999;
                    }

                    user.score2_1 = int_lastFinal_Score_easy;
                    user.score2_2 = int_lastFinal_Score_hard;
                    user.score2_3 = int_lastFinal_Score_hardest;
                    string jsonForMap = JsonMapper.ToJson(user);
                    Debug.Log(jsonForMap.ToString());
                    GameEntry.Http.AddRequestBody(jsonForMap);
                    AddARGameScoreRequest req = AddARGameScoreRequest.Create();
                    GameEntry.Http.AddWebRequest(req);
                }
                else
                {
                    Debug.Log("本地的分数<=服务器的分数");
                    // Server dodge scores replace the dodge score file.
                    SaveUserInfo(serverInfo.score2_1, serverInfo.score2_2, serverInfo.score2_3);
                }
            }
        }


        #endregion

        #region 本地用户数据存储

        /// <summary>
        /// 保存用户信息
        /// </summary>
        /// <param name="score1_1">入门模式分数</param>
        /// <param name="score1_2">困难模式分数</param>
        /// <param name="score1_3">大师模式分数</param>
        private void SaveUserInfo(int score1_1, int score1_2, int score1_3)
        {
            // Pass thresholds are 460, 620 and 840 for both modes; scores 500, 600 and 900 give
            // passed, not passed, passed.
            bool PassLevel_easy = false;
            bool PassLevel_hard = false;
            bool PassLevel_hardest = false;
            if (score1_1 >= 460)
            {
                PassLevel_easy = true;
            }

            if (score1_2 >= 620)
            {
                PassLevel_hard = true;
            }

            if (score1_3 >= 840)
            {
                PassLevel_hardest = true;
            }

            // Scores are stored as strings; LoadUserScore parses them back with int.Parse.
            UserScoreInfo user = new UserScoreInfo
            {
                lastFinal_Score_easy = score1_1.ToString(),
                lastFinal_Score_hard = score1_2.ToString(),
                lastFinal_Score_hardest = score1_3.ToString(),
                PassLevel_easy = PassLevel_easy,
                PassLevel_hard = PassLevel_hard,
                PassLevel_hardest = PassLevel_hardest
            };
            string jsonForMap = JsonMapper.ToJson(user);
            string userId = GameEntry.Setting.GetString("UserId");
            string userPath = "";
            // For a mode that is neither balloon nor dodge the path stays empty, and
            // File.WriteAllText throws ArgumentException.
            if (m_ARGameMode == ARGameMode.BalloonGame)
            {
                // Files sit in a folder named by the stored UserId; File.WriteAllText does not
                // create that folder, so it must already exist.
                userPath = Application.persistentDataPath + "/" + userId + "/userScore.json";
            }
            else if (m_ARGameMode == ARGameMode.DodgeGame)
            {
                userPath = Application.persistentDataPath + "/" + userId + "/userScoreDodgeGame.json";
            }

            File.WriteAllText(userPath, jsonForMap, Encoding.UTF8);
        }

        /// <summary>
        /// 读取本地用户得分
        /// </summary>
        private void LoadUserScore()
        {
            string userId = GameEntry.Setting.GetString("UserId");
            string userPath = "";
            // Same mode-to-path mapping as SaveUserInfo; both must stay in step.
            if (m_ARGameMode == ARGameMode.BalloonGame)
            {
                userPath = Application.persistentDataPath + "/" + userId + "/userScore.json";
            }
            else if (m_ARGameMode == ARGameMode.DodgeGame)
            {
                userPath = Application.persistentDataPath + "/" + userId + "/userScoreDodgeGame.json";
            }

            Debug.Log("userPath = " + userPath);
            // A missing file, or the empty path, gives local scores of 0, so unless a server score
            // is negative the server values are written to the local file.
            if (File.Exists(userPath))
            {
                string jsonData = File.ReadAllText(userPath, Encoding.UTF8);
                UserScoreInfo user = JsonMapper.ToObject<UserScoreInfo>(jsonData);
                // int.Parse throws FormatException if a stored score string is not a number.
                int_lastFinal_Score_easy = int.Parse(user.lastFinal_Score_easy);
                int_lastFinal_Score_hard = int.Parse(user.lastFinal_Score_hard);
                int_lastFinal_Score_hardest = int.Parse(user.lastFinal_Score_hardest);
            }
            else
            {
                int_lastFinal_Score_easy = 0;
                int_lastFinal_Score_hard = 0;
                int_lastFinal_Score_hardest = 0;
            }
        }

        #endregion
    }
}
