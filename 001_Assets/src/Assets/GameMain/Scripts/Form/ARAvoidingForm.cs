/*
 * Runs a timed AR dodging game as a UI form with three panels: a safety tip with a countdown, a
 * running HUD, and a results screen. OnOpen resets state, loads the level's lane layout from a
 * JSON file in StreamingAssets, and waits for a networked device and a loaded video feed before it
 * restarts the round. OnUpdate then drives a five-state machine. In RUN it spawns rows of props on
 * five lanes at an interval derived from the track speed and ticks the clock once per second.
 * Score events arrive through ARAvoidingScoreEventArgs and update stars, shields, health, combo
 * and the rage meter that powers the clear-all button. GameOver hides every entity in the
 * "ARAvoiding" group, grades stars against three per-level targets and stores a best score for
 * each difficulty.
 */
using System;
using System.Collections.Generic;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;
using GameFramework.Resource;
using System.Collections; 
using System.IO;
using UnityEngine.Networking;
using DG.Tweening;
using com.zalbevia.f09.ar;
using com.zalbevia.f09.videocode;

namespace GameMain
{
    public class ARAvoidingForm : UGuiForm
    {
        /// <summary>
        /// OnUpdate steps this state machine. IDLE waits for the countdown, START places the drone
        /// model and moves straight to RUN, and GameOver leaves the form in STOP.
        /// </summary>
        public enum GameState
        {
            IDLE,       // 空闲
            START,      // 准备开始
            RUN,        // 运行中
            PAUSE,      // 暂停
            STOP        // 停止
        }
        #region 时间提示

        /// <summary>
        /// Three prompts: Tipttem_wifi appears when no networked device exists, Tipttem_image while
        /// a device is present but no successful video load has been reported, and Tipttem_fly once
        /// the video loads, until ARForm reports flight.
        /// </summary>
        [Space]
        //时间长，网络没有恢复或上线。
        [SerializeField] private Image Tipttem_wifi;
        //图传没有恢复或上线
        [SerializeField] private Image Tipttem_fly;
        //图传的图片显示在前面 重复连接5秒
        [SerializeField] private Image Tipttem_image;
        //图传和自己连通检测
        private bool b_NetworkAlive = false;
        //图传读取成功显示
        private bool b_videoLoadSuccess = false;

        /// <summary>
        /// Panel roots toggled together by ChangeUI. Every ChangeUI call in this form turns on at
        /// most one of them.
        /// </summary>
        [SerializeField] private GameObject ARAvoidingTips;
        [SerializeField] private GameObject ARRun;
        [SerializeField] private GameObject AREnd;


        /// <summary>
        /// Reset to unit scale on every frame once the ARModule has been found.
        /// </summary>
        [SerializeField] private GameObject bg;

        /// <summary>
        /// The guide panel opens by itself on the first launch, which a saved setting tracks, or
        /// through GuideButton; cancelButton closes it.
        /// </summary>
        [Header("引导")]
        [Space]
        [SerializeField] private GameObject CenterPanel_tips;

        [SerializeField] private Button GuideButton;
        [SerializeField] private Button cancelButton;

        /// <summary>
        /// GuideButtonFun fills these labels from localization keys each time the guide opens.
        /// </summary>
        [Header("引导里面的文字")]
        [Space]
        [SerializeField] private Text Top_Text_guide;
        [SerializeField] private Text OperateText;
        [SerializeField] private Text BigText;
        [SerializeField] private Text StarText;
        [SerializeField] private Text ShieldText;
        [SerializeField] private Text BloodText;
        [SerializeField] private Text BoomText;
        [SerializeField] private Text ObstacleText;

        #endregion

        #region 第一页UI组件
        
        /// <summary>
        /// First-page widgets. The safety text and start button stay visible until StartClicked
        /// swaps them for the countdown image.
        /// </summary>
        [Header("AR障碍物安全警示")]
        [SerializeField] private Text m_TitleText;
        [SerializeField] private Text m_ContentText;
        [SerializeField] private GameObject TipsBg;
        [SerializeField] private Image countdown;
        [SerializeField] private Text txt_countdown;
        [SerializeField] private Button button_start;
        [SerializeField] private Text m_StartButtonText;
        [SerializeField] private Button button_close;
        /// <summary>
        /// Seconds left in the pre-game countdown. StartClicked sets it to 3, and CountDownTask
        /// lowers it by one per accumulated second; reaching 0 starts the round.
        /// </summary>
        private int count = 3;
        /// <summary>
        /// Round length in seconds, copied into remain_time by InitRunUI. The default 120 shows as
        /// 2:0 on the HUD.
        /// </summary>
        [SerializeField] private int game_time = 120;
        /// <summary>
        /// Digit sprites indexed 0 to 9, used for the tens digit and the units digit of the combo
        /// count.
        /// </summary>
        [SerializeField] private Sprite[] CombomNumberSprite = new Sprite[10];
        /// <summary>
        /// Collects elapsed seconds toward the next countdown step and resets to 0 at each step.
        /// </summary>
        private float delay_time_count = 0f;
        /// <summary>
        /// True while the countdown runs. OnUpdate calls CountDownTask only then, and the
        /// missing-video check skips hiding the panels while it is set.
        /// </summary>
        private bool b_startButton = false;
        /// <summary>
        /// Raised by StartClicked and cleared by InitStartUI.
        /// </summary>
        public bool StartButton = false;
        /// <summary>
        /// SetListener stores these callbacks. The countdown itself switches to START directly
        /// inside CountDownTask.
        /// </summary>
        System.Action count_down_arrived;
        System.Action close_click;
        private GameState current_state;
        [Space]
        private ARForm aRform;

        #endregion

        #region 第二页UI组件
        [Header("运行界面")]
        [SerializeField] private Button button_bigBoom;
        [SerializeField] private Image Image_bigBoom;
        /// <summary>
        /// Rage meter. Each star event adds 3 and each game second adds 1. At 100 or more the
        /// clear-all button turns on, and the button fill is rage × 0.01, so 45 fills 0.45.
        /// </summary>
        private float rageNumber = 0f;
        public GameObject UI_VFX_effect;
        [SerializeField] private Text txt_time_countdown;
        /// <summary>
        /// Three-entry arrays, one entry per star tier, indexed in step with target_score.
        /// </summary>
        [SerializeField] private Text[] txt_target_score;
        [SerializeField] private Text[] txt_getted_score;
        [SerializeField] private Image[] image_pass;
        [SerializeField] private Text txt_total_score;
        [SerializeField] private Text txt_add_score;
        [SerializeField] private Text txt_reduce_score;
        /// <summary>
        /// Seconds left in the round. CountCoreFun lowers it, and GameOver treats a value of 0 or
        /// below as a pass.
        /// </summary>
        [SerializeField] private int remain_time;
        /// <summary>
        /// Collects elapsed time for the one-second game tick.
        /// </summary>
        [SerializeField] private float update_game_time;
        /// <summary>
        /// Combo badge, shown from a combo of 10 upward and hidden again by ResetScoreInfo.
        /// </summary>
        [SerializeField] private Image Image_Combo;
        [SerializeField] private Image COMBO_number_left;
        [SerializeField] private Image COMBOnumber_right;
        #endregion

        #region 第三页UI组件

        /// <summary>
        /// Star backgrounds on the results screen, popped in by StarImageAnimation according to the
        /// tier reached.
        /// </summary>
        [Header("AR结束界面")]
        [Space]
        [SerializeField] private Image StarLeftBackground;
        [SerializeField] private Image StarCenterBackground;
        [SerializeField] private Image StarRightBackground;
        [SerializeField] private Image StatusBackground;
        /// <summary>
        /// Status sprite that GameOver picks: pass when the clock ran out, fail otherwise.
        /// </summary>
        [SerializeField] private Sprite status_pass;
        [SerializeField] private Sprite status_fail;
        [Space]
        [SerializeField] private Image pass_image;
        [SerializeField] private Image pass_image2;
        [SerializeField] private Image pass_image3;
        [SerializeField] private Sprite is_pass;
        [SerializeField] private Sprite is_fail;
        [Space]
        [SerializeField] private Text m_TotalScoreText;
        /// <summary>
        /// During the run this holds the running total. GameOver replaces it with the total plus
        /// the star bonus.
        /// </summary>
        [SerializeField] private Text txt_final_score;
        [SerializeField] private Button btn_close;
        [SerializeField] private Text m_CloseButtonText;
        [SerializeField] private Button btn_retry;
        [SerializeField] private Text m_RetryButtonText;
        /// <summary>
        /// Same target and collected-count texts as on the HUD, written in the same statements so
        /// both screens agree.
        /// </summary>
        [SerializeField] private Text[] txt_endTarget_score;
        [SerializeField] private Text[] txt_endGetted_score;
        /// <summary>
        /// One +100 label per star tier. GameOver shows them cumulatively, so two stars show the
        /// first two labels.
        /// </summary>
        [SerializeField] private Text[] endRewardScore_txt;
        [SerializeField] private Text end_reward_score_txt;
        /// <summary>
        /// New-best label. SaveFinalData shows it only when the saved best for this difficulty is
        /// beaten.
        /// </summary>
        [SerializeField] private Text History_txt;

        /// <summary>
        /// A fresh sequence is built on every open after the old one is killed. StarImageAnimation
        /// inserts and appends the pop-in tweens here.
        /// </summary>
        private DG.Tweening.Sequence m_StarSequence;

        #endregion

        /// <summary>
        /// Found lazily in OnUpdate. Until it exists, OnUpdate returns before the countdown and the
        /// state machine run.
        /// </summary>
        private ARModule m_ARModule;
        /// <summary>
        /// Created in startGame, which runs on the frame before the first RUN frame. Prop heights
        /// and side obstacles draw from it.
        /// </summary>
        private System.Random rd;
        /// <summary>
        /// Scene object named ARCamera. Its child 1 is the drone model; that model's child 0 is
        /// toggled as the shield and its child 1 as the health-pickup visual.
        /// </summary>
        private GameObject ar_camera;
        /// <summary>
        /// Entity id chosen by the InitGoods overloads. It is a field, so a code that hits no case
        /// keeps the id from the previous call.
        /// </summary>
        private int avoidingId;
        /// <summary>
        /// Pending-shot flag set by BulletInsClick and cleared by OnUpdate.
        /// </summary>
        private bool b_clickBullet = false;
        /// <summary>
        /// Holds the Time.time of the last shot. The 0.1 s spacing itself is a literal in OnUpdate.
        /// </summary>
        private float bulletTime = 0.1f;     // 头顶射击时间间隔
        /// <summary>
        /// Spawn points for the five lanes, indexed 0 to 4 by InitGoods and used for both x and z.
        /// </summary>
        [Header("跑道道具数据")]
        [Space]
        [SerializeField] private Vector3[] start_pos = new Vector3[5];
        /// <summary>
        /// Star thresholds for the current difficulty, set by InitRunUI, e.g. 10, 20 and 30 on
        /// easy.
        /// </summary>
        private int[] target_score;
        public int[] getted_score;
        /// <summary>
        /// Running score. It is floored at 0 after each score event and shown on the HUD.
        /// </summary>
        [SerializeField] private int AvoidingScoreAll;      // 当前积分
        /// <summary>
        /// Stars collected this round, compared against target_score for the tiers. Only
        /// InitStartUI resets it.
        /// </summary>
        [SerializeField] private int starNumberCount;
        /// <summary>
        /// Shields held. When one is already held, a shield pickup turns into points instead, so
        /// single pickups keep the count at one.
        /// </summary>
        [SerializeField] private int ShieldNumber;        // 获得盾牌数量
        /// <summary>
        /// Health, reset to 3. When it is already at 3 or more, a health pack gives points instead.
        /// </summary>
        [SerializeField] private int BloodNumber;         // 获得血包数量
        /// <summary>
        /// Star events since the last hit. Any bomb or obstacle hit sets it back to 0.
        /// </summary>
        private int comboNuber = 0;
        /// <summary>
        /// Seconds until the +/- score labels hide. UpdateAddScore and UpdateReduce set it back to
        /// 1.
        /// </summary>
        public float f_delayTime = 1.0f;
        /// <summary>
        /// Length in seconds of the invulnerability that starts after a hit that did damage.
        /// </summary>
        [SerializeField] private float oneInvincible = 1.0f;
        /// <summary>
        /// Time.time when the current invulnerability began.
        /// </summary>
        float currentInvincible;
        private bool b_Invincible = false;
        private float shakeAmount = 0.15f;    // 抖动幅度
        private float decreaseFactor = 2.0f;  // 抖动持续时间
        /// <summary>
        /// With decreaseFactor 2, the 0.3 set on each hit drains in 0.15 s of jitter.
        /// </summary>
        public float shake = 0.3f;              // 抖动时间
        string messageTipText;  // 显示的提示信息
        /// <summary>
        /// Makes sure the canvas is pushed back only once after a video load, until InitStartUI
        /// clears it.
        /// </summary>
        private bool FirstSortOrder;
        private VideoStreamDecoder videoStreamDecoder;
        /// <summary>
        /// Roll accumulator in degrees, clamped to ±10.
        /// </summary>
        private float xStick = 0f;      // 机身左右
        private float yStick = 0f;      // 机身前后
        /// <summary>
        /// Pitch angle in degrees applied to the drone model and, negated, to its second child.
        /// </summary>
        private float DroneXlocalPosition;  // 飞机本身的 x轴旋转
        private float DroneZlocalPosition;  // 飞机本身的 z轴旋转
        private float hStick = 0f;          // 飞机本身的上下旋转
        //数据
        private int goodsNumber = 200;
        /// <summary>
        /// Time.time when the last row of props was spawned. goodsNumber above is the index of the
        /// next row.
        /// </summary>
        private float goodsTime;
        /// <summary>
        /// Seconds between rows. IntervalTime recomputes it on every RUN frame.
        /// </summary>
        private float initGoodsTime = 0.6f;
        /// <summary>
        /// Run tables built by CalculatelengthFun_2001. The key is the row where a run of one
        /// obstacle code starts in a lane, and the value is the run length. Each table is paired
        /// with a scratch list that holds the indices of the run in progress. The suffixes 1 to 5
        /// are the lanes for code 2001.
        /// </summary>
        private Dictionary<int, int> d_2001_1 = new Dictionary<int, int>();
        private List<int> modelLength_1 = new List<int>();
        private Dictionary<int, int> d_2001_2 = new Dictionary<int, int>();
        private List<int> modelLength_2 = new List<int>();
        private Dictionary<int, int> d_2001_3 = new Dictionary<int, int>();
        private List<int> modelLength_3 = new List<int>();
        private Dictionary<int, int> d_2001_4 = new Dictionary<int, int>();
        private List<int> modelLength_4 = new List<int>();
        private Dictionary<int, int> d_2001_5 = new Dictionary<int, int>();
        private List<int> modelLength_5 = new List<int>();
        //2002路障，木桶
        private Dictionary<int, int> d_2002_1 = new Dictionary<int, int>();
        private List<int> modelLength_2_1 = new List<int>();
        /// <summary>
        /// Code 2002 runs are tracked only on lanes 1 and 2. Lane 2 spawns on the opposite side of
        /// the track.
        /// </summary>
        private Dictionary<int, int> d_2002_2 = new Dictionary<int, int>();
        private List<int> modelLength_2_2 = new List<int>();
        //2003路障，炸药包
        private Dictionary<int, int> d_2003_1 = new Dictionary<int, int>();
        private List<int> modelLength_3_1 = new List<int>();
        private Dictionary<int, int> d_2003_2 = new Dictionary<int, int>();
        private List<int> modelLength_3_2 = new List<int>();
        //2005路障，停车位
        private Dictionary<int, int> d_2005_1 = new Dictionary<int, int>();
        /// <summary>
        /// Code 2005 runs come from lane 1 and lane 5. Only the lane 1 table is read by
        /// InitAvoiding.
        /// </summary>
        private List<int> modelLength_5_1 = new List<int>();
        private Dictionary<int, int> d_2005_2 = new Dictionary<int, int>();
        private List<int> modelLength_5_2 = new List<int>();
        /// <summary>
        /// Numerator of the spawn interval: interval = 4.3 / (speed × 10).
        /// </summary>
        private float frameDistance = 4.3f;

        //路线数据
        private static List<int> tranckID_1 = new List<int>();
        /// <summary>
        /// Per-lane code sequences, one entry per spawn row. ReadListJson replaces them wholesale.
        /// They are static, so every instance of this form shares them.
        /// </summary>
        private static List<int> tranckID_2 = new List<int>();
        private static List<int> tranckID_3 = new List<int>();
        private static List<int> tranckID_4 = new List<int>();
        private static List<int> tranckID_5 = new List<int>();

        // 星星数
        private int ARVoidingDifficultylevel = 1;
        // 运行界面
        private float raceTrackSpeed;
        /// <summary>
        /// Reset to 0 by InitEndUI.
        /// </summary>
        [System.NonSerialized] private int endReward;
        private bool m_Complete;
        /// <summary>
        /// Speed added at the 80 s and 40 s marks. Every difficulty uses 0.2.
        /// </summary>
        private float dodgeGameAddSpeed = 0.1f;
        /// <summary>
        /// Set once the end portal has spawned so it appears only once per round. InitStartUI
        /// clears it.
        /// </summary>
        private bool b_signEnd;
        /// <summary>
        /// Latch that lets the speed bump fire once while remain_time stays at 80 or 40 across many
        /// frames. It is cleared at 79 and 39.
        /// </summary>
        private bool b_raveSpeedAdd;
        
        

        /// <summary>
        /// Shape that LitJson maps the level file onto. The field names must match the JSON keys
        /// TrackID_1 to TrackID_5.
        /// </summary>
        private struct ARAvodingStruct
        {
            public List<int> TrackID_1;  //单元素路线
            public List<int> TrackID_2;  //单元素路线
            public List<int> TrackID_3;  //单元素路线
            public List<int> TrackID_4;  //单元素路线
            public List<int> TrackID_5;  //单元素路
        }
        /// <summary>
        /// Forwards score events to AvoidingCalculateScore. Events of any other type fail the
        /// as-cast and are dropped.
        /// </summary>
        private void OnARAvoidingScoreEventArgs(object sender, GameEventArgs e)
        {
            ARAvoidingScoreEventArgs ne = e as ARAvoidingScoreEventArgs;
            if (ne == null)
            {
                return;
            }
            AvoidingCalculateScore(ne.StarNumber, ne.BloodNumber, ne.ShieldNumber, ne.BombNumber, ne.Obstacle);
        }

        /// <summary>
        /// Records whether the video feed loaded. OnUpdate reads b_videoLoadSuccess each frame to
        /// pick the prompt and, once b_NetworkAlive is set, to restart the round.
        /// </summary>
        private void OnLoadingProgressEventArgs(object sender, GameEventArgs e)
        {
            LoadingProgressEventArgs ne = e as LoadingProgressEventArgs;
            b_videoLoadSuccess = ne.LoadedSuccess;

            Debug.Log(string.Format("监测图传打开的结果事件,ne.LoadedSuccess={0}! {1:HH:mm:ss}", ne.LoadedSuccess, DateTime.Now));

        }
        #region 界面生命周期

        /// <summary>
        /// Order matters here. InitStartUI sets the difficulty before LoadUserScore builds the file
        /// path from it. InitRaceTrack spawns the track entities that AgainGame hides and respawns
        /// once the video connects.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Stores ShowCross as false in settings for as long as this form is open.
            GameEntry.Setting.SetBool("ShowCross",false);

            // Kills the previous sequence so tweens queued during an earlier open stop before a
            // fresh sequence is built.
            m_StarSequence?.Kill();
            m_StarSequence = DOTween.Sequence();      // 星星动画队列
            // Cached ARForm, used for the HP display, the flight check and quitting. Later calls
            // look it up again when it is null.
            aRform = FindObjectOfType<ARForm>();
            // 订阅AR障碍物的监听
            GameEntry.Event.Subscribe(ARAvoidingScoreEventArgs.EventId, OnARAvoidingScoreEventArgs);
            //订阅监听加载是否完成
            GameEntry.Event.Subscribe(LoadingProgressEventArgs.EventId, OnLoadingProgressEventArgs);



            // The guide opens only while the setting still holds its default value. The value is
            // then changed and saved, so later opens hide the panel.
            if (GameEntry.Setting.GetString("第一次进去游戏", "是") == "是")
            {
                Debug.Log("第一次进入游戏");
                GuideButtonFun();
                GameEntry.Setting.SetString("第一次进去游戏", "否");
                GameEntry.Setting.Save();
            }
            else
            {
                CenterPanel_tips.SetActive(false);
            }
            // A round paused by OnDisable is marked as running again. InitStartUI below then sets
            // IDLE for the fresh round.
            if (current_state == GameState.PAUSE)
            {
                current_state = GameState.RUN;
            }

            
            // Resets the three pages in order. InitRunUI depends on the difficulty level that
            // InitStartUI has just read.
            InitStartUI();
            InitRunUI();
            InitEndUI();
            
            // Moves the whole form hierarchy onto the UI layer.
            gameObject.SetLayerRecursively(Constant.Layer.UILayerId);//将窗口对象放到ui层
            // Listeners are cleared before they are added, so reopening the form does not stack
            // duplicate handlers on each button.
            button_start.onClick.RemoveAllListeners();  // 移除所有委托函数
            button_start.onClick.AddListener(StartClicked);// 为这个按钮添加此事件
            btn_close.onClick.RemoveAllListeners();
            btn_close.onClick.AddListener(Close_);
            btn_retry.onClick.RemoveAllListeners();
            btn_retry.onClick.AddListener(AgainGame);
            button_bigBoom.onClick.RemoveAllListeners();
            button_bigBoom.onClick.AddListener(BigBoomClean);
            GuideButton.onClick.RemoveAllListeners();
            GuideButton.onClick.AddListener(GuideButtonFun);
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(CancelButtonFun);

            // Runs as a coroutine. On platforms that use UnityWebRequest the lane tables fill a
            // frame or more later, and until then InitAvoiding returns because tranckID_1 has no
            // row at goodsNumber.
            StartCoroutine(LoadUserScore());

            // 图传
            b_videoLoadSuccess = false;
            // All three prompts start hidden. The checks below and OnUpdate turn on the one that
            // fits the device and video state.
            Tipttem_image.gameObject.SetActive(false);
            Tipttem_fly.gameObject.SetActive(false);
            Tipttem_wifi.gameObject.SetActive(false);
            // No networked device: only the network prompt is shown.
            if (GameEntry.DroneMgr.NetDeviceDict.Count == 0)
            {
                ChangeUI(false, false, false);
                Tipttem_wifi.gameObject.SetActive(true);
            }
            else // 有设备
            {
                // Sorting order -10100 draws this canvas below canvases with a higher order.
                // OnUpdate flips it to 10100 when a prompt has to be on top.
                this.GetComponent<Canvas>().sortingOrder = -10100;//一定要改这个地方，如果不改，改了会写死
                Tipttem_wifi.gameObject.SetActive(false);

                //恢复飞机速度
                var lm = GameEntry.DroneMgr.LinkedManager;
                // Reapplies the saved drone speed (default 2) with 33 as the second argument.
                // OnClose passes 0 there instead.
                var v = GameEntry.Setting.GetInt("DroneMoveSpeed",2);
                lm.SetVelocity((byte)v, 33);
            }

            // Hides all three panels until the video feed is confirmed. AgainGame then brings back
            // the tips panel.
            ChangeUI(false, false, false);

            // Spawns the track pieces now. AgainGame hides and respawns them when the video
            // connects.
            InitRaceTrack();
            // After 3 s this arms b_NetworkAlive. OnUpdate then restarts the round once, on the
            // first frame that sees a device and a loaded video.
            DOTweenUtility.SingleDOTweenTo(3f, () =>
            {
                b_NetworkAlive = true;
            });

            
            
        }

        // 初始化前端页面
        public void InitStartUI()
        {
            // Resets everything for a fresh round. It runs on open, on close and on retry.
            FirstSortOrder = false;
            ar_camera = GameObject.Find("ARCamera");
            // A far clip of 1 hides the distant scene until the countdown finishes and raises it
            // to 30.
            ar_camera.GetComponent<Camera>().farClipPlane = 1;
            History_txt.gameObject.SetActive(false);

            StartButton = false;
            b_signEnd = false;
            // Shows the safety tip text and hides the countdown image.
            ARUITips();      // 显示提示信息
            // IDLE keeps the state machine waiting until CountDownTask switches to START.
            current_state = GameState.IDLE;
            b_startButton = false;
            // Spawning restarts from row 0 of the lane tables.
            goodsNumber = 0;
            button_bigBoom.interactable = false;
            UI_VFX_effect.SetActive(false);
            Image_bigBoom.fillAmount = 0f;
            // Alpha 50/255 (about 0.2) dims the clear-all button until the rage meter fills.
            Image_bigBoom.color = new Color(1f, 1f, 1f, 50.0f / 255.0f);
            AvoidingScoreAll = 0;
            txt_add_score.gameObject.SetActive(false);
            txt_reduce_score.gameObject.SetActive(false);
            rageNumber = 0f;
            starNumberCount = 0;
            ResetScoreInfo();   // 重置分数
            

            // The difficulty comes from the DodgeGame setting. Values other than 1, 2 or 3 leave
            // the level and speeds as they already were.
            if(GameEntry.Setting.GetInt("DodgeGame")==1)
            {
                ARVoidingDifficultylevel =1;
                // Starting speeds of 0.4, 0.6 and 0.8 give spawn intervals of 4.3/4 ≈ 1.08 s,
                // 4.3/6 ≈ 0.72 s and 4.3/8 ≈ 0.54 s.
                raceTrackSpeed = 0.4f;
                dodgeGameAddSpeed = 0.2f;                  
            }
            else if(GameEntry.Setting.GetInt("DodgeGame")==2)
            {
                ARVoidingDifficultylevel =2;
                raceTrackSpeed = 0.6f;
                dodgeGameAddSpeed = 0.2f;
            }
            else if(GameEntry.Setting.GetInt("DodgeGame")==3)
            {
                ARVoidingDifficultylevel =3;
                raceTrackSpeed = 0.8f;
                dodgeGameAddSpeed = 0.2f;
            }
            txt_total_score.text = "0";
        }

        /// <summary>
        /// Sets the star counts needed for one, two and three stars. Every level gets game_time
        /// seconds, and any level other than 1 or 2 uses the hardest targets.
        /// </summary>
        private void InitRunUI()
        {
            if(ARVoidingDifficultylevel == 1)
            {
                Debug.Log("简单模式");
                remain_time = game_time;
                target_score = new int[] { 10, 20, 30 };
            }
            else if(ARVoidingDifficultylevel == 2)
            {
                Debug.Log("困难模式");
                remain_time = game_time;
                target_score = new int[] { 15, 25, 35 };
            }
            else
            {
                Debug.Log("大师模式");
                remain_time = game_time;
                target_score = new int[] { 20, 40, 60 };
            }
            // Restarts the timer for hiding the +/- score labels.
            f_delayTime = 1.0f;
            // Writes the same target into the HUD label and the results label, e.g. "x10".
            for (int i = 0; i < 3; i++)
            {
                txt_target_score[i].text = txt_endTarget_score[i].text = "x" + target_score[i].ToString();
            }
            // Collected counts start at 0 and in red, the colour ShowGettedScore uses for unmet
            // tiers.
            txt_endGetted_score[0].text = txt_getted_score[0].text = string.Format("({0})", "<color=#FF0B0B>" + 0 + "</color>");
            txt_endGetted_score[1].text = txt_getted_score[1].text = string.Format("({0})", "<color=#FF0B0B>" + 0 + "</color>");
            txt_endGetted_score[2].text = txt_getted_score[2].text = string.Format("({0})", "<color=#FF0B0B>" + 0 + "</color>");
        }

        /// <summary>
        /// Hides the per-tier reward labels. GameOver shows the ones that were earned.
        /// </summary>
        private void InitEndUI()
        {
            for (int i = 0; i < endRewardScore_txt.Length; i++)
            {
                endRewardScore_txt[i].gameObject.SetActive(false);
            }
            endReward = 0;
        }

        /// <summary>
        /// Runs every frame, even outside a round. It refreshes localized text, picks prompts from
        /// the device and video state, and then steps the countdown and the state machine. Later
        /// checks overwrite the prompt choices of earlier ones within the same frame.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // Tip texts are refreshed only while the tips panel is visible, so a language change
            // shows without reopening the form.
            if (ARAvoidingTips.activeSelf)
            {
                m_ContentText.text = GameEntry.Localization.GetString("22102");
                m_StartButtonText.text = GameEntry.Localization.GetString("21116");
            }

            Tipttem_image.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("22113");
            Tipttem_wifi.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("90019");
            Tipttem_fly.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("22114");
            //过滤 连接上时要把Net图标关掉
            if (GameEntry.DroneMgr.NetDeviceDict.Count > 0)
            {
                Tipttem_wifi.gameObject.SetActive(false);
            }
            // Net连接数超过0 视频关闭的时候（非readMessage开启，非s1开启） 
            if (GameEntry.DroneMgr.NetDeviceDict.Count > 0 && !b_videoLoadSuccess && !b_startButton)
            {
                ChangeUI(false, false, false);
                //如果反馈加载失败 显示不能用提示，持续1秒后消失
                var tmp_time = DateTime.Now;
            }

            // 完全没有事情做
            if (GameEntry.DroneMgr.NetDeviceDict.Count <= 0)
            {
                this.GetComponent<Canvas>().sortingOrder = 10100;           //一定要改这个地方，如果不改，改了会写死
                Tipttem_image.gameObject.SetActive(false);
                Tipttem_fly.gameObject.SetActive(false);
                Tipttem_wifi.gameObject.SetActive(true);

                ChangeUI(false, false, false);
                b_videoLoadSuccess = false;  //视频关闭状态
                //只要发生断网，就强制结束，如果飞机没有电，就不管
                GameOver(true);
            }

            // 连接大于0 视频连接正常，显示飞行界面
            if (GameEntry.DroneMgr.NetDeviceDict.Count > 0 && !b_videoLoadSuccess )
            {
                ChangeUI(false, false, false);
                var tmp_time = DateTime.Now;
                Tipttem_image.gameObject.SetActive(true);
            }

            // 连接数量大于零的时候（Net连接） 视频连接状态为true（readMessage 或者 s1为1）。
            if (GameEntry.DroneMgr.NetDeviceDict.Count > 0 && b_NetworkAlive)
            {
                if (b_videoLoadSuccess)       // 图传链接成功
                {
                    // Pushes the canvas behind once per round start, so it does not keep
                    // overriding later sort changes.
                    if (!FirstSortOrder)            // 避免头顶start无法显示
                    {
                        this.GetComponent<Canvas>().sortingOrder = -10100;    //一定要改这个地方，如果不改，改了会写死
                        FirstSortOrder = true;
                    }
                    Tipttem_image.gameObject.SetActive(false);  // 图传显示
                    Tipttem_fly.gameObject.SetActive(true);

                    b_NetworkAlive = false;
                    AgainGame();
                    var lm = GameEntry.DroneMgr.LinkedManager;
                    var v = GameEntry.Setting.GetInt("DroneMoveSpeed", 2);
                    lm.SetVelocity((byte)v, 33);
                }
                else
                {
                    // Video not loaded after arming: the form is drawn on top with the video
                    // prompt. The flag stays armed, so the restart happens as soon as the load
                    // succeeds.
                    this.GetComponent<Canvas>().sortingOrder = 10100;       // 图传链接失败
                    ChangeUI(false, false, false);
                    var tmp_time = DateTime.Now;
                    Tipttem_image.gameObject.SetActive(true);
                    Tipttem_fly.gameObject.SetActive(false);
                }
            }

            // An ARForm must exist in the scene by this point, because FlyingFun is called on it
            // without a null check.
            if (aRform == null)
            {
                aRform = FindObjectOfType<ARForm>();
            }

            // Once ARForm reports flight, the flight prompt is hidden.
            if (aRform.FlyingFun())     // 飞行中
            {
                Tipttem_fly.gameObject.SetActive(false);
            }

            // Until an ARModule is found, the rest of the frame is skipped, so neither the
            // countdown nor the state machine advances.
            if (m_ARModule == null)
            {
                m_ARModule = FindObjectOfType<ARModule>();
                return;
            }

            bg.transform.localScale = Vector3.one;

            // Advances the countdown only after StartClicked.
            if (b_startButton)
            {
                CountDownTask(elapseSeconds);
            }

            // Each state has its own step. pauseGame and stopGame do nothing, so PAUSE and STOP
            // freeze the round.
            switch (current_state)
            {
                case GameState.IDLE:
                    idleGame();
                    break;
                case GameState.START:
                    startGame();
                    break;
                case GameState.RUN:
                    runGame(elapseSeconds);
                    break;
                case GameState.PAUSE:
                    pauseGame();
                    break;
                case GameState.STOP:
                    stopGame();
                    break;
            }
            // End-screen labels are re-localized every frame.
            m_TotalScoreText.text = GameEntry.Localization.GetString("22108") + ":";
            m_CloseButtonText.text = GameEntry.Localization.GetString("22109");
            m_RetryButtonText.text = GameEntry.Localization.GetString("22110");


            // 头顶射击
            if (b_clickBullet && Time.time - bulletTime >= 0.1f)
            {
                bulletTime = Time.time;
                b_clickBullet = false;
                if (current_state == GameState.RUN && !b_clickBullet)
                {
                    instanceBullet();
                }

            }

        }

        /// <summary>
        /// Restores the drone velocity and unsubscribes both events that OnOpen subscribed. It then
        /// resets pages and scores and hides all round entities through GameOver.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // 恢复飞机速度
            GameEntry.DroneMgr.LinkedManager.SetVelocity((byte)(GameEntry.Setting.GetInt("DroneMoveSpeed", 2)), 0);

            // 解订事件
            GameEntry.Event.Unsubscribe(ARAvoidingScoreEventArgs.EventId, OnARAvoidingScoreEventArgs);
            //解订监听加载是否完成
            GameEntry.Event.Unsubscribe(LoadingProgressEventArgs.EventId, OnLoadingProgressEventArgs);

            // Sets the frame rate cap back to 60 when the form closes.
            Application.targetFrameRate = 60;
            InitStartUI();
            InitRunUI();
            InitEndUI();
            ResetScoreInfo();
            // Cleared so the next open looks the module up again before running the state machine.
            m_ARModule = null;

            // InitRunUI has just reset remain_time to game_time, so with a positive game_time this
            // ends as a fail and saves nothing. starNumberCount is 0, so no stars are shown.
            GameOver(false);
        }
        #endregion

        #region 阶段执行函数
        /// <summary>
        /// Re-registers the start and quit callbacks on every IDLE frame. The move to START happens
        /// in CountDownTask.
        /// </summary>
        private void idleGame()
        {
            SetListener(() =>
            {
                //点击开始
                current_state = GameState.START;
            }, () =>
            {
                //点击退出
                current_state = GameState.STOP;
            });

        }

        /// <summary>
        /// One-frame state. It creates the random source used for prop heights and side obstacles,
        /// shows and places the drone model, and then moves to RUN.
        /// </summary>
        private void startGame()
        {
            rd = new System.Random();
            if (ar_camera != null)
            {
                ar_camera.transform.GetChild(1)?.gameObject.SetActive(true);
                // Places the drone model 0.8 below and 3.6 in front of the camera, pitched down 10
                // degrees.
                ar_camera.transform.GetChild(1).transform.localPosition = new Vector3(0, -0.8f, 3.6f);
                ar_camera.transform.GetChild(1).transform.localRotation = Quaternion.Euler(new Vector3(-10f, 0f, 0f));
                // With zero input, DroneYPosition keeps the -0.8 height, which is inside its ±0.8
                // clamp, and sets the pitch to -5 degrees.
                DroneYPosition(Vector2.zero);
            }
            else
            {
                Debug.Log(" ar_camera = null");
            }
            current_state = GameState.RUN;
        }

        /// <summary>
        /// Each RUN frame hands the frame time to CountCoreFun, which spawns rows, ticks the clock
        /// and ends the round.
        /// </summary>
        private void runGame(float f_elapseSeconds)
        {
            CountCoreFun(f_elapseSeconds);
        }

        #endregion

        #region 飞机旋转
        /// <summary>
        /// 飞机左右运动动作
        /// </summary>
        /// <param name="stick"></param>
        public void DroneAnimation(float stick)   // 点击
        {
            // Adds roll input to xStick, clamped to ±10 degrees; e.g. 4 plus a stick of 8 gives
            // 12, stored as 10.
            if (ar_camera != null)
            {
                // 机身左右
                xStick += stick;
                // 机身最大物体
                if (xStick > 10f)
                {
                    xStick = 10f;
                }
                if (xStick < -10f)
                {
                    xStick = -10f;
                }
                // 飞机本身自动归0，设定临界值，大于或者小于临界值归零
                if (stick == 0)
                {
                    // With no input the roll decays toward 0 at 10 degrees per second and stops
                    // once it is within 0.02 of zero.
                    if (xStick > 0.02f)
                    {
                        xStick -= Time.deltaTime * 10f;
                    }
                    else if (xStick < -0.02f)
                    {
                        xStick += Time.deltaTime * 10f;
                    }
                }

                // The drone model rolls by -xStick while its two child visuals get +xStick, the
                // opposite sign. Child 1 also gets the opposite pitch.
                ar_camera.transform.GetChild(1).localRotation = Quaternion.Euler(new Vector3(DroneXlocalPosition, 0f, -xStick));
                ar_camera.transform.GetChild(1).GetChild(0).localRotation = Quaternion.Euler(new Vector3(0f, 0f, xStick));
                ar_camera.transform.GetChild(1).GetChild(1).localRotation = Quaternion.Euler(new Vector3(-DroneXlocalPosition, 0f, xStick));
            }
        }

        /// <summary>
        /// 飞机前进后退
        /// </summary>
        /// <param name="stick"></param>
        public void DroneZPosition(Vector2 stick)
        {
            // Moves the drone model along z by stick.y × 0.018, clamped to 2.61–4.61; e.g. stick.y
            // 50 at z 3.6 gives 4.5.
            if (ar_camera != null)
            {
                yStick = ar_camera.transform.GetChild(1).localPosition.z + stick.y * 0.01f * 1.8f;
                // 机身最大物体
                if (yStick > 4.61f)
                {
                    yStick = 4.61f;
                }
                if (yStick < 2.61f)
                {
                    yStick = 2.61f;
                }
                // Keeps the clamped depth for use in DroneYPosition's rotation.
                DroneZlocalPosition = yStick;
                ar_camera.transform.GetChild(1).localPosition = new Vector3(ar_camera.transform.GetChild(1).localPosition.x, ar_camera.transform.GetChild(1).localPosition.y, yStick);
            }
        }

        /// <summary>
        /// 飞机上下运动
        /// </summary>
        /// <param name="stick"></param>
        public void DroneYPosition(Vector2 stick)
        {
            // Moves the drone model up or down by stick.y × 0.04, clamped to ±0.8; e.g. stick.y 10
            // at -0.8 gives -0.4.
            if (ar_camera != null)
            {
                hStick = ar_camera.transform.GetChild(1).localPosition.y + stick.y * 0.01f * 4f;
                // 机身最大物体
                if (hStick > 0.8f)
                {
                    hStick = 0.8f;
                }
                if (hStick < -0.8f)
                {
                    hStick = -0.8f;
                }
                DroneXlocalPosition -= stick.y * 0.5f;
                // The pitch is set to a fixed -5 degrees here, whatever the input.
                DroneXlocalPosition = -5f;
                ar_camera.transform.GetChild(1).localPosition = new Vector3(ar_camera.transform.GetChild(1).localPosition.x, hStick, ar_camera.transform.GetChild(1).localPosition.z);
                ar_camera.transform.GetChild(1).localRotation = Quaternion.Euler(new Vector3(DroneXlocalPosition, 0f, DroneZlocalPosition));
            }
            
        }

        #endregion

        #region 移动相机
        public void DroneXCamera(float flight_data)     // 移动
        {
            // The first call only finds the camera and does not move it. Later calls place it at x
            // = -flight_data / 12, e.g. 24 gives -2, with y and z at 0.
            if (ar_camera == null)
            {
                ar_camera = GameObject.Find("ARCamera");
            }
            else
            {
                ar_camera.transform.position = new Vector3(-flight_data / 12, 0, 0);
            }
        }

        /// <summary>
        /// 防撞时相机抖动
        /// </summary>
        public void ShakeCamera(float flight_dat)   // 抖动
        {
            // While shake is positive, the camera jitters within a sphere of radius 0.15 and shake
            // drains by 2 per second. The camera then returns to the same x mapping as
            // DroneXCamera.
            if (shake > 0)
            {
                ar_camera.transform.localPosition = ar_camera.transform.position + UnityEngine.Random.insideUnitSphere * shakeAmount;     // 改变相机位置
                shake -= Time.deltaTime * decreaseFactor;
            }
            else
            {
                ar_camera.transform.position = new Vector3(-flight_dat / 12, 0, 0);
                shake = 0;
            }
        }

        #endregion

        #region 第二页功能实现
        // 大招清空所有障碍物与炸药
        private void BigBoomClean() // 清除障碍物
        {
            // Spawns effect 76200 above and behind the track, tilted 135 degrees, as feedback for
            // the clear-all.
            EffectData data_BigBoom = EffectData.Create(76200);      // 序号76200聚光灯特效
            data_BigBoom.Position = new Vector3(0, 3.5f, -6);
            data_BigBoom.Rotation = Quaternion.Euler(new Vector3(135, 0, 0));
            GameEntry.Entity.ShowEffect(data_BigBoom);

            UI_VFX_effect.SetActive(false);
            button_bigBoom.interactable = false;
            Image_bigBoom.color = new Color(1f, 1f, 1f, 50.0f / 255.0f);
            // Spending the clear-all empties the rage meter. The button stays disabled until
            // CountCoreFun sees 100 again.
            rageNumber = 0;

            // 清除所有障碍物
            foreach (var item in GameEntry.Entity.GetEntityGroup("ARAvoiding").GetAllEntities())
            {
                // Each framework entity is unwrapped to its Logic component, which is what
                // HideEntity takes.
                var item_entity = ((UnityGameFramework.Runtime.Entity)item).Logic as Entity;
                if (item_entity.name.Contains("Road_avoid") || item_entity.name.Contains("DestroyObstacles") || item_entity.name.Contains("Battery_avoid") || item_entity.name.Contains("Star_avoid") || item_entity.name.Contains("Shield_avoid"))
                {
                    Debug.Log("大招清空障碍物物体、炸弹，不包括跑道，星星、盾牌、血包");
                    continue;
                }
                GameEntry.Entity.HideEntity(item_entity);
            }
        }
        #endregion

        #region initAvoiding方法
        /// <summary>
        /// Spawns the track base at once and the second track piece 2 s later, through a delayed
        /// DOTween callback.
        /// </summary>
        private void InitRaceTrack()
        {
            DestroyObstaclesData data = DestroyObstaclesData.Create(61000, CampType.Enemy);
            data.Position = new Vector3(0,-37, -41);
            data.LocalScale = new Vector3(1,1, 1);
            GameEntry.Entity.ShowADestroyObstacles(data);

            DOTweenUtility.SingleDOTweenTo(2f, () =>
            {
                DestroyObstaclesDataFun();
            });

        }

        private void DestroyObstaclesDataFun()
        {
            // Second track piece: scaled 40 × 20 × 0.3 and tilted 25 degrees about x.
            DestroyObstaclesData data = DestroyObstaclesData.Create(62000, CampType.Enemy);
            data.Position = new Vector3(0,-1.69f, -1);
            data.LocalScale = new Vector3(40,20, 0.3f);
            data.Rotation = Quaternion.Euler(new Vector3(25f, 0f, 0f));
            GameEntry.Entity.ShowADestroyObstacles(data);

        }

        /// <summary>
        /// Spawns one row of the lane tables every initGoodsTime seconds. The row holds small props
        /// for codes 1–1999, obstacle runs from the run tables keyed by the row where a run starts,
        /// the large 2004 prop, and then random side obstacles.
        /// </summary>
        private void InitAvoiding()
        {
            //在100米内生成
            if (Time.time - goodsTime >= initGoodsTime)
            {
                //数据读取完成
                if (goodsNumber >= tranckID_1.Count)
                {
                    return;
                }

                // The row timer restarts only when a row is actually spawned.
                goodsTime = Time.time;
                #region 道具的刷新
                //1G1
                if (tranckID_1[goodsNumber] < 2000 && tranckID_1[goodsNumber] > 0)
                {
                    this.InitGoods(0, tranckID_1[goodsNumber]);
                }
                //1G2
                if (tranckID_2[goodsNumber] < 2000 && tranckID_2[goodsNumber] > 0)
                {
                    this.InitGoods(1, tranckID_2[goodsNumber]);
                }
                //1G3
                if (tranckID_3[goodsNumber] < 2000 && tranckID_3[goodsNumber] > 0)
                {
                    this.InitGoods(2, tranckID_3[goodsNumber]);
                }
                //1G4
                if (tranckID_4[goodsNumber] < 2000 && tranckID_4[goodsNumber] > 0)
                {
                    this.InitGoods(3, tranckID_4[goodsNumber]);
                }
                //1G5
                if (tranckID_5[goodsNumber] < 2000 && tranckID_5[goodsNumber] > 0)
                {
                    this.InitGoods(4, tranckID_5[goodsNumber]);
                }
                //2001 1路障，墩子
                //2001 2路障，墩子
                //2001 3路障，墩子
                //2001 4路障，墩子
                //2001 5路障，墩子
                if (d_2001_1.ContainsKey(goodsNumber))
                {
                    this.InitGoods(0, 2001, d_2001_1[goodsNumber]);
                }
                if (d_2001_2.ContainsKey(goodsNumber))
                {
                    this.InitGoods(1, 2001, d_2001_2[goodsNumber]);
                }
                if (d_2001_3.ContainsKey(goodsNumber))
                {
                    this.InitGoods(2, 2001, d_2001_3[goodsNumber]);
                }
                if (d_2001_4.ContainsKey(goodsNumber))
                {
                    this.InitGoods(3, 2001, d_2001_4[goodsNumber]);
                }
                if (d_2001_5.ContainsKey(goodsNumber))
                {
                    this.InitGoods(4, 2001, d_2001_5[goodsNumber]);
                }
                //2002 1路障，木桶
                if (d_2002_1.ContainsKey(goodsNumber))
                {
                    this.InitGoods(0, 2002, d_2002_1[goodsNumber]);
                }
                // Lane 2 barrels and explosives pass 1 so they sit at x = -1.5 instead of 1.5.
                if (d_2002_2.ContainsKey(goodsNumber))
                {
                    this.InitGoods(1, 2002, d_2002_2[goodsNumber],1);
                }
                //2003 1路障，炸药包
                if (d_2003_1.ContainsKey(goodsNumber))
                {
                    this.InitGoods(0, 2003, d_2003_1[goodsNumber]);
                }
                if (d_2003_2.ContainsKey(goodsNumber))
                {
                    this.InitGoods(1, 2003, d_2003_2[goodsNumber],1);
                }
                //2005 1路障，停车位
                if (d_2005_1.ContainsKey(goodsNumber))
                {
                    this.InitGoods(0, 2005, d_2005_1[goodsNumber]);
                }

                #endregion
                #region 大道具的刷新
                //2004天圆地方
                if (tranckID_1[goodsNumber] == 2004)
                {
                    this.InitGoods(new Vector3(1.5f, 14.6f, start_pos[0].z), tranckID_1[goodsNumber], 3.8f);
                }
                else if (tranckID_2[goodsNumber] == 2004)
                {
                    this.InitGoods(new Vector3(-1.5f, 14.6f, start_pos[0].z), tranckID_2[goodsNumber], 3.8f);
                }
                #endregion

                // Side obstacles are added on every row, whatever the lanes hold.
                InitGoodsObstacle();        //两边的障碍物，不算道具要求
                // Moves to the next row. InitAvoiding stops spawning once this reaches the length
                // of lane 1.
                goodsNumber++;
            }
        }

        /// <summary>
        /// Maps prop codes 1001–1004 to entity ids and scales. The prop is dropped on the lane at a
        /// random height of 0.5 or 2.0, with a conveyor piece added below it.
        /// </summary>
        private void InitGoods(int numberPos, int gooods)
        {
            if (gooods < 1000)
            {
                return;
            }
            switch (gooods)
            {
                case 1001:
                    avoidingId = 61004;
                    break;
                case 1002:
                    avoidingId = 61003;
                    break;
                case 1003:
                    avoidingId = 61005;
                    break;
                case 1004:
                    avoidingId = 61002;
                    break;
                default:
                    break;
            }
            ARAvoidingPropData data = ARAvoidingPropData.Create(avoidingId, 0, CampType.Enemy, null);

            if (avoidingId == 61005 || avoidingId == 61003)
            {
                // Scales: 1.9 × 0.7 = 1.33 for 61005 and 61003, 2.4 × 0.7 = 1.68 for 61004, and
                // 4.5 × 0.7 = 3.15 for 61002.
                data.LocalScale = Vector3.one * 1.9f *0.7f;
            }
            if (avoidingId == 61004)
            {
                data.LocalScale = Vector3.one * 2.4f *0.7f;
            }
            if (avoidingId == 61002)
            {
                data.LocalScale = Vector3.one * 4.5f *0.7f;
            }
            data.Rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            // rd.Next(0, 2) returns 0 or 1, so the prop sits 0.5 or 2.0 above the lane point.
            data.Position = start_pos[numberPos] + new Vector3(0f, 0.5f + rd.Next(0, 2) * 1.5f, 0f);
            // 道具的展示
            GameEntry.Entity.ShowAvoiding(data);

            // 下面的传送带
            ARAvoidingPropData floorData = ARAvoidingPropData.Create(61009, 0, CampType.Enemy, null);
            // Conveyor piece 1.3 below the lane point, flattened to 0.35 × 0.07 × 0.47.
            floorData.Position = start_pos[numberPos] - new Vector3(0f, 1.3f, 0f);
            floorData.LocalScale = new Vector3(0.35f, 0.07f, 0.47f);
            GameEntry.Entity.ShowAvoiding(floorData);
        }
        //大道具
        private void InitGoods(Vector3 numberPos, int gooods, float goods_scale)
        {
            // Large-prop overload. Only code 2004 sets an id here (61014). Scale z is 0.1 less
            // than the given scale, e.g. 3.8 gives 3.8, 3.8 and 3.7.
            if (gooods < 1000)
            {
                return;
            }
            //天圆地方
            if (gooods == 2004)
            {
                avoidingId = 61014;
            }
            ARAvoidingPropData data = ARAvoidingPropData.Create(avoidingId, 0, CampType.Enemy, null);
            data.LocalScale = new Vector3(goods_scale, goods_scale, goods_scale - 0.1f);
            data.Rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            data.Position = numberPos;
            // 道具的展示
            GameEntry.Entity.ShowAvoiding(data);

        }
        //路障
        private void InitGoods(int numberPos, int gooods, int zLlength,int pass = 0)
        {
            // Obstacle overload. The base id plus the run length picks a model of matching length;
            // e.g. a cone run of 3 becomes 61023, and a barrel run of 6 is capped to 61034.
            if (gooods < 1000)
            {
                return;
            }
            switch (gooods)
            {
                //1001 单元素，2001 路障墩子
                case 2001:
                    avoidingId = 61020;
                    break;
                //1001 2元素，2001 路障木桶
                case 2002:
                    avoidingId = 61030;
                    break;
                //1001 3元素，2001 路障，炸药包
                case 2003:
                    avoidingId = 61040;
                    break;
                //1001 5元素，2001 路障，停车位
                case 2005:
                    avoidingId = 61015;
                    break;
                default:
                    break;
            }
            //墩子
            if (avoidingId == 61020)
            {
                // Cone runs longer than 6 use the length-6 model.
                if (zLlength >= 6)
                {
                    zLlength = 6;
                }
                avoidingId = avoidingId + zLlength;   //改变ID
            }
            //木桶和炸药桶
            if (avoidingId == 61030 || avoidingId == 61040)
            {
                // Barrel and explosive runs longer than 4 use the length-4 model.
                if (zLlength >= 4)
                {
                    zLlength = 4;
                }
                avoidingId = avoidingId + zLlength;   //改变ID
            }

            ARAvoidingPropData data = ARAvoidingPropData.Create(avoidingId, 0, CampType.Enemy, null);
            data.Rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            //墩子
            if (avoidingId < 61030)
            {
                // This branch also catches 61015, whose position is replaced further down. Longer
                // cones sit further back and tilt more: length 1 sits at the lane's z, and length
                // 6 sits at z -50.3 tilted -10.5 degrees.
                switch (zLlength)
                {
                    case 1:
                        data.Position = new Vector3(start_pos[numberPos].x, 14.8f, start_pos[numberPos].z);
                        break;
                    case 2:
                        data.Position = new Vector3(start_pos[numberPos].x, 14.7f, -43.14f); 
                        data.Rotation = Quaternion.Euler(new Vector3(-2f, 0f, 0f));
                        break;
                    case 3:
                        data.Position = new Vector3(start_pos[numberPos].x, 14.6f, -45f);
                        data.Rotation = Quaternion.Euler(new Vector3(-4.2f, 0f, 0f));
                        break;
                    case 4:
                        data.Position = new Vector3(start_pos[numberPos].x, 14.5f, -47f);
                        data.Rotation = Quaternion.Euler(new Vector3(-6.4f, 0f, 0f));
                        break;
                    case 5:
                        data.Position = new Vector3(start_pos[numberPos].x, 14.3f, -48.8f);
                        data.Rotation = Quaternion.Euler(new Vector3(-8.5f, 0f, 0f));
                        break;
                    case 6:
                        data.Position = new Vector3(start_pos[numberPos].x, 14.1f, -50.3f);
                        data.Rotation = Quaternion.Euler(new Vector3(-10.5f, 0f, 0f));
                        break;
                    default:
                        break;
                }
            }
            //木桶
            if (avoidingId >= 61030)
            {
                // Barrels and explosives sit beside the track rather than on a lane. pass picks
                // the side: 0 gives x 1.5, and anything else gives -1.5.
                float perX;   // 木桶离跑道的距离
                if (pass == 0)
                {
                    perX = 1.5f;
                }
                else
                {
                    perX = -1.5f;
                }
                switch (zLlength)
                {
                    case 1:
                        data.Position = new Vector3(perX, 14.6f, start_pos[numberPos].z);
                        break;
                    case 2:
                        data.Position = new Vector3(perX, 14.3f, -43.14f); 
                        data.Rotation = Quaternion.Euler(new Vector3(-2f, 0f, 0f));
                        break;
                    case 3:
                        data.Position = new Vector3(perX, 14.1f, -45f);
                        data.Rotation = Quaternion.Euler(new Vector3(-4.36f, 0f, 0f));
                        break;
                    case 4:
                        data.Position = new Vector3(perX, 13.6f, -47f);
                        data.Rotation = Quaternion.Euler(new Vector3(-6.4f, 0f, 0f));
                        break;
                    default:
                        break;
                }
                // Every barrel and explosive model is scaled by 1.3.
                data.LocalScale = Vector3.one * 1.3f;
            }
            // 障碍停车位
            if (avoidingId == 61015)
            {
                // The parking obstacle always sits at one fixed place and angle, whatever the lane
                // or run length.
                data.Position = new Vector3(0, 11.37f, -56.7f);
                data.Rotation = Quaternion.Euler(new Vector3(-18.49f, 0f, 0f));
            }
            // 出现道具
            GameEntry.Entity.ShowAvoiding(data);
        }

        /// <summary>
        /// Adds 1 to 3 mirrored pairs of side obstacles per row. The width (a + b) × 0.05, with a
        /// and b from 1 to 4, ranges from 0.1 to 0.4. An offset h from 0.5 to 3.0 moves each pair
        /// outward and back: x = ±(10 + h), z = h - 43.
        /// </summary>
        private void InitGoodsObstacle()
        {
            //两边障碍物随机生成1-3个
            int leftObstacleNumber = rd.Next(1, 4);
            for (int i = 0; i < leftObstacleNumber; i++)
            {
                float f_width_side = (rd.Next(1, 5) * 0.1f + rd.Next(1, 5) * 0.1f) * 0.5f;      // 两侧障碍物宽度随机生成
                float f_height = rd.Next(1, 7) * 0.5f; // 两侧随机障碍物出现的高度
                // 左边
                ARAvoidingPropData avoidingData1 = ARAvoidingPropData.Create(61027, 0, CampType.Enemy, null);
                avoidingData1.LocalScale = new Vector3(0.7f, f_width_side, 0.35f);
                avoidingData1.Position = new Vector3(10 + f_height, 13.5f, f_height - 43);
                GameEntry.Entity.ShowAvoiding(avoidingData1);

                // 右边
                ARAvoidingPropData avoidingData2 = ARAvoidingPropData.Create(61027, 0, CampType.Enemy, null);
                avoidingData2.LocalScale = new Vector3(0.7f, f_width_side, 0.35f);
                avoidingData2.Position = new Vector3(-10 - f_height, 13.5f, f_height - 43);
                GameEntry.Entity.ShowAvoiding(avoidingData2);
            }
        }

        #endregion

        #region 游戏结束

        //防撞代码
        public void GameOver(bool isQuit = false)
        {
            // Ends the round. It hides all round entities and grades the stars; unless quitting,
            // it then sets pass or fail and saves on a pass.
            StopGame();
            int star_avoid1 = 0;
            if (ar_camera == null)
            {
                ar_camera = GameObject.Find("ARCamera");
            }
            // Far clip 1 hides the distant scene again, as before the countdown.
            ar_camera.GetComponent<Camera>().farClipPlane = 1;
            GameEntry.Entity.GetEntityGroup("ARAvoiding").InstanceCapacity = 0;
            // 障碍物隐藏
            foreach (var item in GameEntry.Entity.GetEntityGroup("ARAvoiding").GetAllEntities())
            {
                Entity item_entity = ((UnityGameFramework.Runtime.Entity)item).Logic as Entity;
                GameEntry.Entity.HideEntity(item_entity);
            }
            // STOP replaces the IDLE that StopGame just set, so the state machine idles until
            // AgainGame.
            current_state = GameState.STOP;
            if (ar_camera == null)
            {
                ar_camera = GameObject.Find("ARCamera");
            }
            else
            {
                // Hides the drone model and its shield visual until startGame shows the model
                // again.
                ar_camera.transform.GetChild(1)?.gameObject.SetActive(false);
                ar_camera.transform.GetChild(1).GetChild(0).gameObject.SetActive(false);         // 盾牌隐藏
            }


            // Star tiers by starNumberCount: each threshold met adds 100. E.g. with the easy
            // targets 10, 20 and 30, 25 stars land in the middle tier, two stars and +200.
            if (starNumberCount >= target_score[0] && starNumberCount < target_score[1])
            {
                StarImageAnimation(StarLeftBackground, false);
                StarImageAnimation(StarCenterBackground, true);
                StarImageAnimation(StarRightBackground, false);
                endRewardScore_txt[0].gameObject.SetActive(true);
                endRewardScore_txt[1].gameObject.SetActive(false);
                endRewardScore_txt[2].gameObject.SetActive(false);
                endRewardScore_txt[0].text = "<color=#35F652>+100</color>";
                end_reward_score_txt.text = "<color=#35F652>+100</color>";
                txt_final_score.text = (AvoidingScoreAll + 100).ToString();
                star_avoid1 = 100;
            }
            else if (starNumberCount >= target_score[1] && starNumberCount < target_score[2])
            {
                StarImageAnimation(StarCenterBackground, true);
                // The left star pops 0.2 s after the centre one, and in the top tier the right
                // star pops 0.4 s after.
                DOTweenUtility.SingleDOTweenTo(0.2f, () =>
                 {
                     StarImageAnimation(StarLeftBackground, true);
                 });

                StarImageAnimation(StarRightBackground, false);
                endRewardScore_txt[0].gameObject.SetActive(true);
                endRewardScore_txt[1].gameObject.SetActive(true);
                endRewardScore_txt[2].gameObject.SetActive(false);
                endRewardScore_txt[1].text = "<color=#35F652>+100</color>";
                end_reward_score_txt.text = "<color=#35F652>+200</color>";
                txt_final_score.text = (AvoidingScoreAll + 200).ToString();
                star_avoid1 = 200;
            }
            else if (starNumberCount >= target_score[2])
            {
                StarImageAnimation(StarCenterBackground, true);
                DOTweenUtility.SingleDOTweenTo(0.2f, () =>
                 {
                     StarImageAnimation(StarLeftBackground, true);
                 });

                DOTweenUtility.SingleDOTweenTo(0.4f, () =>
                  {
                      StarImageAnimation(StarRightBackground, true);
                  });
                endRewardScore_txt[0].gameObject.SetActive(true);
                endRewardScore_txt[1].gameObject.SetActive(true);
                endRewardScore_txt[2].gameObject.SetActive(true);
                endRewardScore_txt[2].text = "<color=#35F652>+100</color>";
                end_reward_score_txt.text = "<color=#35F652>+300</color>";
                txt_final_score.text = (AvoidingScoreAll + 300).ToString();
                star_avoid1 = 300;
            }
            else if (starNumberCount < target_score[0])
            {
                StarCenterBackground.gameObject.SetActive(false);
                StarLeftBackground.gameObject.SetActive(false);
                StarRightBackground.gameObject.SetActive(false);
                endRewardScore_txt[0].gameObject.SetActive(false);
                endRewardScore_txt[1].gameObject.SetActive(false);
                endRewardScore_txt[2].gameObject.SetActive(false);
                txt_final_score.text = AvoidingScoreAll.ToString();
            }

            // The total-bonus label shows only when at least one star was earned.
            if (starNumberCount < target_score[0])
            {
                end_reward_score_txt.gameObject.SetActive(false);
            }
            else
            {
                end_reward_score_txt.gameObject.SetActive(true);
            }

            // A quit stops here, so the status sprite and the best score stay as they were.
            if (isQuit)
            {
                return;
            }

            // Only running out the clock counts as a pass; losing all health leaves remain_time
            // above 0 and shows fail. The saved score includes the star bonus, e.g. 150 + 200 =
            // 350.
            if (remain_time <= 0)
            {
                StatusBackground.sprite = status_pass;
                SaveFinalData(ARVoidingDifficultylevel.ToString(), true, AvoidingScoreAll + star_avoid1);
            }
            else
            {
                StatusBackground.sprite = status_fail;
            }

        }

        #endregion

        #region 状态机操作

        private void pauseGame()
        {

        }

        private void stopGame()
        {

        }

        /// <summary>
        /// Sets IDLE. GameOver follows it with STOP, while AgainGame leaves it at IDLE for the next
        /// countdown.
        /// </summary>
        private void StopGame()
        {
            current_state = GameState.IDLE;
        }

        /// <summary>
        /// Shows or hides a star. A shown star pops from scale 0 to 1.2 in 0.3 s; a callback 0.3 s
        /// later appends a shrink back to 1.0 over 0.2 s onto the shared sequence.
        /// </summary>
        private void StarImageAnimation(Image starImage, bool showStarImage = true)
        {
            starImage.gameObject.SetActive(showStarImage);
            starImage.rectTransform.localScale = Vector3.zero;
            if (!showStarImage)
            {
                return;
            }
            m_StarSequence.Insert(0, starImage.rectTransform.DOScale(Vector3.one * 1.2f, 0.3f).SetEase(Ease.Linear));
            DOTweenUtility.SingleDOTweenTo(0.3f, () =>
           {
               m_StarSequence.Append(starImage.rectTransform.DOScale(Vector3.one, 0.2f).SetEase(Ease.Linear));
           });
        }

        #endregion

        #region BULLET方法
        /// <summary>
        /// Only raises a flag. OnUpdate spawns the bullet, keeping its 0.1 s spacing.
        /// </summary>
        public void BulletInsClick()              // 胜利界面头顶子弹射击按钮
        {
            b_clickBullet = true;
        }

        /// <summary>
        /// Spawns bullet entity 60000 at the drone model's world position with the camera's
        /// rotation, moving along +z.
        /// </summary>
        private void instanceBullet()       // 生成子弹
        {
            BulletData bulletData = BulletData.Create(60000, 10);
            bulletData.Position = ar_camera.transform.GetChild(1).position;
            bulletData.Rotation = ar_camera.transform.rotation;
            Debug.Log(bulletData.Position);
            bulletData.Direction = new Vector3(0, 0, 1);
            GameEntry.Entity.ShowBullet(bulletData);
        }
        #endregion

        #region UI方法

        /// <summary>
        /// 加载固定路线guid
        /// </summary>
        private IEnumerator LoadUserScore()
        {
            // Clears the static lane lists and run tables before loading, so a failed read leaves
            // no stale rows behind.
            tranckID_1.Clear();
            tranckID_2.Clear();
            tranckID_3.Clear();
            tranckID_4.Clear();
            tranckID_5.Clear();
            d_2001_1.Clear();
            d_2001_2.Clear();
            d_2001_3.Clear();
            d_2001_4.Clear();
            d_2001_5.Clear(); 
            d_2002_1.Clear();
            d_2002_2.Clear(); 
            d_2003_1.Clear();
            d_2003_2.Clear(); 
            d_2005_1.Clear();
            d_2005_2.Clear(); 
            
            string contents;
            // Picks ARAvoiding_1, _2 or _3.json by difficulty. Any level other than 1 or 2 uses
            // the third file.
            string filePath = Application.streamingAssetsPath + "/CustomFolder";
            if (ARVoidingDifficultylevel == 1)
            {
                filePath = filePath + "/ARAvoiding_1.json";
            }

            else if (ARVoidingDifficultylevel == 2)
            {
                filePath = filePath + "/ARAvoiding_2.json";
            }
            else
            {
                filePath = filePath + "/ARAvoiding_3.json";
            }
            Debug.Log("filePath json路劲 = " + filePath);
            // On Android, StreamingAssets sits inside the package and has to be read through
            // UnityWebRequest. The same request is used on Windows, while other platforms read the
            // file directly.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer ||
                 Application.platform == RuntimePlatform.WindowsEditor)
            {
                //对 ARAvoidingInfo.json 文件进行解析
                UnityWebRequest webrequest = UnityWebRequest.Get(filePath);
                yield return webrequest.SendWebRequest();
                // Parses whatever text the request returned once it is done.
                if (webrequest.isDone)
                {
                    contents = webrequest.downloadHandler.text;
                    Debug.Log("ARAvoidingInfo.json = " + contents);
                    ReadListJson(contents);
                }
            }
            else
            {
                contents = System.IO.File.ReadAllText(filePath);
                ReadListJson(contents);
                Debug.Log("ARAvoidingInfo.json = " + contents);   
                yield return null;
            }
        }

        /// <summary>
        /// Replaces the five static lane lists with the parsed ones and builds the obstacle run
        /// tables. Each row of lane 1 is used to index all five lanes.
        /// </summary>
        private void ReadListJson(string contents)
        {
            //将json转为List
            ARAvodingStruct data = LitJson.JsonMapper.ToObject<ARAvodingStruct>(contents.ToString());
            tranckID_1 = data.TrackID_1;
            tranckID_2 = data.TrackID_2;
            tranckID_3 = data.TrackID_3;
            tranckID_4 = data.TrackID_4;
            tranckID_5 = data.TrackID_5;
            for (int i = 0; i < tranckID_1.Count; i++)
            {
                // Cones are tracked on all five lanes, barrels and explosives on lanes 1 and 2,
                // and parking runs on lanes 1 and 5.
                CalculatelengthFun_2001(tranckID_1[i], i, ref d_2001_1, modelLength_1, 2001);
                CalculatelengthFun_2001(tranckID_2[i], i, ref d_2001_2, modelLength_2, 2001);
                CalculatelengthFun_2001(tranckID_3[i], i, ref d_2001_3, modelLength_3, 2001);
                CalculatelengthFun_2001(tranckID_4[i], i, ref d_2001_4, modelLength_4, 2001);
                CalculatelengthFun_2001(tranckID_5[i], i, ref d_2001_5, modelLength_5, 2001);
                CalculatelengthFun_2001(tranckID_1[i], i, ref d_2002_1, modelLength_2_1, 2002);
                CalculatelengthFun_2001(tranckID_2[i], i, ref d_2002_2, modelLength_2_2, 2002);
                CalculatelengthFun_2001(tranckID_1[i], i, ref d_2003_1, modelLength_3_1, 2003);
                CalculatelengthFun_2001(tranckID_2[i], i, ref d_2003_2, modelLength_3_2, 2003);
                CalculatelengthFun_2001(tranckID_1[i], i, ref d_2005_1, modelLength_5_1, 2005);
                CalculatelengthFun_2001(tranckID_5[i], i, ref d_2005_2, modelLength_5_2, 2005);
            }
            Debug.Log(string.Format("d_2005_1={0}", d_2005_1));
        }

        /// <summary>
        /// One run-length step. A matching code adds its index; the first non-matching code records
        /// the finished run as start index → length and clears the list. E.g. [0, 2001, 2001, 2001,
        /// 7] adds key 1 with value 3 at i = 4.
        /// </summary>
        private Dictionary<int, int> CalculatelengthFun_2001(int tranckID,int i,ref Dictionary<int, int> d2000, List<int> modelLength,int txt_id)
        {
            if (tranckID == txt_id)
            {
                modelLength.Add(i);
            }
            else
            {
                if (modelLength.Count > 0)
                {
                    d2000.Add(i - modelLength.Count, modelLength.Count);
                }
                modelLength.Clear();
            }
            return d2000;
        }

        /// <summary>
        /// Shows the tip background with localized title, body and start-button text, and hides the
        /// countdown image.
        /// </summary>
        protected void ARUITips()
        {
            TipsBg.SetActive(true);
            countdown.gameObject.SetActive(false);

            m_TitleText.text = GameEntry.Localization.GetString("22101");
            m_ContentText.text = GameEntry.Localization.GetString("22102");
            m_StartButtonText.text = GameEntry.Localization.GetString("21116");
        }

        /// <summary>
        /// Swaps the tip for the countdown and starts CountDownTask from 3 by setting
        /// b_startButton.
        /// </summary>
        public void StartClicked()
        {
            StartButton = true;
            TipsBg.SetActive(false);
            countdown.gameObject.SetActive(true);
            count = 3;
            delay_time_count = 0.0f;
            b_startButton = true;
            if (aRform == null)
            {
                aRform = FindObjectOfType<ARForm>();
            }
        }

        /// <summary>
        /// Keeps the start and quit callbacks passed in by idleGame.
        /// </summary>
        public void SetListener(System.Action count_down, System.Action close)
        {
            count_down_arrived = count_down;
            close_click = close;
        }

        /// <summary>
        /// Lowers count once per accumulated second. The frame that takes a step does not add its
        /// own elapsed time, so each step lasts slightly over a second. At 0 the run panel appears,
        /// scores reset, the state becomes START and the far plane opens to 30.
        /// </summary>
        private void CountDownTask(float elapseSecondsTime)
        {

            if (delay_time_count >= 1)
            {
                count -= 1;
                delay_time_count = 0.0f;
            }
            else
            {
                delay_time_count += elapseSecondsTime;
            }
            txt_countdown.text = count.ToString();

            if (count == 0)
            {
                b_startButton = false;
                ChangeUI(false, true, false);

                InitRunUI();
                ResetScoreInfo();
                current_state = GameState.START;
                if (ar_camera == null)
                {
                    ar_camera = GameObject.Find("ARCamera");
                }
                ar_camera.GetComponent<Camera>().farClipPlane = 30;
                // Saves that an AR game has started, so the setting persists across app restarts.
                GameEntry.Setting.SetBool("startARGame",true);                                // 状态改变后防止  工具箱失效
                GameEntry.Setting.Save();
            }
        }

        // 分数复位
        private void ResetScoreInfo()
        {
            // Health 3 is sent to ARForm as an initial HP of 300. The star count is not reset
            // here; InitStartUI does that.
            BloodNumber = 3;
            ShieldNumber = 0;
            AvoidingScoreAll = 0;
            BloodImageInfo(BloodNumber, true);
            Image_Combo.gameObject.SetActive(false);
            comboNuber = 0;
        }

        /// <summary>
        /// Public hook that breaks the combo from outside without touching score or health.
        /// </summary>
        public void ResetCombo()
        {
            comboNuber = 0;
        }
        
        // AR分数
        private void AvoidingCalculateScore(int starNumber, int bloodNumber, int shieldNumber, int bombNumber, int obstacle)
        {
            // 吃到星星加分
            if (starNumber > 0)
            {
                // Each star event gives +10 per star, +3 rage whatever the count, and +1 combo.
                UpdateAddScore();
                AvoidingScoreAll += starNumber * 10;
                starNumberCount += starNumber;
                rageNumber += 3f;
                comboNuber++;
                // From 10 up the combo shows as two digits; e.g. 23 uses CombomNumberSprite[2] and
                // [3].
                if (comboNuber >= 10)
                {
                    Image_Combo.gameObject.SetActive(true);
                    Image_Combo.GetComponent<Animator>().Play("combo", -1, 0.0f);

                    COMBO_number_left.sprite = CombomNumberSprite[comboNuber / 10];
                    COMBOnumber_right.sprite = CombomNumberSprite[comboNuber % 10];
                }

            }

            // A shield already held turns the pickup into points inside ShieldNumberInfo.
            if (shieldNumber > 0)// 获得盾牌
            {
                ShieldNumberInfo(shieldNumber);
            }

            // Health pack: the pickup visual shows for 1.2 s.
            if (bloodNumber > 0) // 吃血包
            {
                BloodNumberInfo(bloodNumber);
                ar_camera.transform.GetChild(1).GetChild(1).gameObject.SetActive(true);
                DOTweenUtility.SingleDOTweenTo(1.2f, () => ar_camera.transform.GetChild(1).GetChild(1).gameObject.SetActive(false));
            }

            // Any hit shows the minus label, restarts the 0.3 shake and breaks the combo. Damage
            // applies only outside the 1 s invulnerability, which CountCoreFun clears while
            // running.
            if (bombNumber > 0 || obstacle > 0) // 踩障碍停车场减分
            {
                UpdateReduce();
                shake = 0.3f;
                comboNuber = 0;
                if (!b_Invincible)
                {
                    BombNumber(bombNumber);
                    Obstacle(obstacle);
                    b_Invincible = true;
                    currentInvincible = Time.time;
                }
                
            }

            // HP is sent as 100 per health point, e.g. 2 gives 200.
            BloodImageInfo(BloodNumber, false); // 血包数量传给aRform 利用方法ARUpdateHpVolume显示血量变化


            // The shield visual follows the shield count after every event.
            if (ShieldNumber >= 1)
            {
                ar_camera.transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                ar_camera.transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
            }

            // Bomb and obstacle penalties can push the score negative, so it is floored at 0
            // before display.
            if (AvoidingScoreAll < 0)
            {
                AvoidingScoreAll = 0;
            }

            txt_total_score.text = AvoidingScoreAll.ToString();

            // Health at 0 or below ends the round as a non-quit. remain_time is still positive, so
            // the status is fail.
            if (BloodNumber <= 0)
            {
                GameOver();
                ChangeUI(false, false, true);
            }
        }

        // 显示最终获得分数
        private void ShowGettedScore(int number)
        {
            // Colours each tier's collected count green once its target is met and red otherwise,
            // and sets the matching pass marks. A number below the first target marks all three as
            // failed.
            if (number < target_score[0])
            {
                txt_endGetted_score[0].text = txt_getted_score[0].text = string.Format("({0})", "<color=#FF0B0B>" + number + "</color>");
                txt_endGetted_score[1].text = txt_getted_score[1].text = string.Format("({0})", "<color=#FF0B0B>" + number + "</color>");
                txt_endGetted_score[2].text = txt_getted_score[2].text = string.Format("({0})", "<color=#FF0B0B>" + number + "</color>");

                image_pass[0].gameObject.SetActive(false);
                image_pass[1].gameObject.SetActive(false);
                image_pass[2].gameObject.SetActive(false);

                pass_image.sprite = is_fail;
                pass_image2.sprite = is_fail;
                pass_image3.sprite = is_fail;
            }
            if (number >= target_score[0] && number < target_score[1])
            {
                txt_endGetted_score[0].text = txt_getted_score[0].text = string.Format("({0})", "<color=#35F652>" + number + "</color>");
                txt_endGetted_score[1].text = txt_getted_score[1].text = string.Format("({0})", "<color=#FF0B0B>" + number + "</color>");
                txt_endGetted_score[2].text = txt_getted_score[2].text = string.Format("({0})", "<color=#FF0B0B>" + number + "</color>");

                image_pass[0].gameObject.SetActive(true);
                image_pass[1].gameObject.SetActive(false);
                image_pass[2].gameObject.SetActive(false);
                pass_image.sprite = is_pass;
                pass_image2.sprite = is_fail;
                pass_image3.sprite = is_fail;
            }
            else if (number >= target_score[1] && number < target_score[2])
            {
                txt_endGetted_score[0].text = txt_getted_score[0].text = string.Format("({0})", "<color=#35F652>" + number + "</color>");
                txt_endGetted_score[1].text = txt_getted_score[1].text = string.Format("({0})", "<color=#35F652>" + number + "</color>");
                txt_endGetted_score[2].text = txt_getted_score[2].text = string.Format("({0})", "<color=#FF0B0B>" + number + "</color>");

                image_pass[0].gameObject.SetActive(true);
                image_pass[1].gameObject.SetActive(true);
                image_pass[2].gameObject.SetActive(false);
                pass_image.sprite = is_pass;
                pass_image2.sprite = is_pass;
                pass_image3.sprite = is_fail;

            }
            else if (number >= target_score[2])
            {
                txt_endGetted_score[0].text = txt_getted_score[0].text = string.Format("({0})", "<color=#35F652>" + number + "</color>");
                txt_endGetted_score[1].text = txt_getted_score[1].text = string.Format("({0})", "<color=#35F652>" + number + "</color>");
                txt_endGetted_score[2].text = txt_getted_score[2].text = string.Format("({0})", "<color=#35F652>" + number + "</color>");

                image_pass[0].gameObject.SetActive(true);
                image_pass[1].gameObject.SetActive(true);
                image_pass[2].gameObject.SetActive(true);

                pass_image.sprite = is_pass;
                pass_image2.sprite = is_pass;
                pass_image3.sprite = is_pass;
            }

        }

        // 显示血量
        private void BloodImageInfo(int m_BloodNumber, bool initUI)
        {
            // Looks the ARForm up again if needed. Without one, the HP update is skipped.
            if (aRform == null)
            {
                aRform = FindObjectOfType<ARForm>();
            }


            if (aRform != null)
            {
                aRform.ARUpdateHpVolume(100 * (m_BloodNumber), initUI);
            }
        }

        //盾牌数量
        private void ShieldNumberInfo(int shieldNumber)
        {
            // With a shield already held, each extra shield is worth 10 points and shows the plus
            // label.
            if (ShieldNumber >= 1)
            {
                AvoidingScoreAll += shieldNumber * 10;
                UpdateAddScore();
            }
            else
            {
                ShieldNumber += shieldNumber;
            }
        }

        // 血包值
        private void BloodNumberInfo(int bloodNumber)
        {
            // At 3 or more health a pack converts to 10 points each. Below 3 it adds health, so
            // two packs at 2 give 4.
            if (BloodNumber >= 3)
            {
                AvoidingScoreAll += bloodNumber * 10;
                UpdateAddScore();
            }
            else
            {
                BloodNumber += bloodNumber;
            }
        }

        // 碰到炸药包
        private void BombNumber(int bombNumber)
        {
            // Shields absorb bombs one for one and never go below 0. Without a shield, each bomb
            // costs 10 points and 1 health.
            if (ShieldNumber >= 1)
            {
                ShieldNumber -= bombNumber;
                if (ShieldNumber <= 0)
                {
                    ShieldNumber = 0;
                }
            }
            else
            {
                AvoidingScoreAll -= bombNumber * 10;
                BloodNumber -= bombNumber;
            }
        }

        private void Obstacle(int obstacle) // 碰到停车场
        {
            // Same rule for obstacles: shields absorb them first; otherwise each costs 10 points
            // and 1 health.
            if (ShieldNumber >= 1)
            {
                ShieldNumber -= obstacle;

                if (ShieldNumber <= 0)
                {
                    ShieldNumber = 0;

                }
            }
            else
            {
                AvoidingScoreAll -= obstacle * 10;
                BloodNumber -= obstacle;
            }
        }
        //防撞代码
        private void CountCoreFun(float f_elapseSeconds)
        {
            //碰到停车场加减分,无敌1秒
            if (b_Invincible && Time.time - currentInvincible >= oneInvincible)
            {
                // Invulnerability ends oneInvincible seconds after the hit that started it.
                currentInvincible = Time.time;
                b_Invincible = false;
            }


            // Spawning runs before the interval is recomputed, so a speed bump takes effect from
            // the next row.
            InitAvoiding();
            #region 调节游戏速度

            // The interval follows the current speed, which IntervalTime may have raised this
            // frame.
            initGoodsTime = IntervalTime(ARVoidingDifficultylevel, remain_time, f_elapseSeconds);

            #endregion
            // 最后出现传送门
            if (remain_time - 30 / (raceTrackSpeed*10) <= 0 && !b_signEnd)
            {
                // The portal appears once, when remain_time ≤ 30 / (speed × 10). At speed 0.8 that
                // is 3.75, so it appears with 3 s left.
                b_signEnd = true;
                ARAvoidingPropData data = ARAvoidingPropData.Create(61052, 0, CampType.Enemy, null);
                data.Rotation = Quaternion.Euler(new Vector3(-1.86f, 0f, 0f));
                data.Position = new Vector3(0, 11, -27.8f);
                GameEntry.Entity.ShowAvoiding(data);
            }

            if (remain_time <= 0) // 时间为0
            {
                // Pushes the canvas behind before the results panel is shown.
                this.GetComponent<Canvas>().sortingOrder = -10100;  //一定要改这个地方，如果不改，改了会写死
                GameOver();
                ChangeUI(false, false, true);
                return;
            }

            // Each accumulated second takes one second off the clock and adds 1 rage and 1 score.
            if (update_game_time >= 1)
            {
                remain_time -= 1;
                update_game_time = 0;

                rageNumber += 1f;
                AvoidingScoreAll += 1;
                txt_total_score.text = AvoidingScoreAll.ToString();
                txt_final_score.text = AvoidingScoreAll.ToString();
            }
            else
            {
                update_game_time += f_elapseSeconds;
            }

            // Minutes and seconds without zero padding: 65 shows as 1:5.
            txt_time_countdown.text = string.Format("{0:D}:{1:D}", remain_time / 60, remain_time % 60);
            // The +/- labels hide once this reaches 0. A new score event sets it back to 1.
            f_delayTime -= f_elapseSeconds;
            if (f_delayTime <= 0)
            {
                AddScoreDelay();
            }

            // 大招充能完成
            if (rageNumber >= 100)
            {
                // Rage of 100 or more enables the button at full opacity with its effect. Values
                // above 100 still fill the image completely.
                Image_bigBoom.color = new Color(1f, 1f, 1f, 1f);
                button_bigBoom.interactable = true;
                UI_VFX_effect.SetActive(true);
            }
            Image_bigBoom.fillAmount = rageNumber * 0.01f;
            ShowGettedScore(starNumberCount);
        }
        /// <summary>
        /// All three difficulties use the same rule: add dodgeGameAddSpeed once at 80 s left and
        /// once at 40 s, then return 4.3 / (speed × 10). On easy the speed goes 0.4 → 0.6 → 0.8, so
        /// rows shorten from 1.075 s to 0.717 s to 0.538 s. The method also writes initGoodsTime
        /// itself.
        /// </summary>
        private float IntervalTime(int level, float remain_time_, float elapseSeconds_)
        {
            if (level == 1)
            {
                if(!b_raveSpeedAdd)
                {
                    if (remain_time_ == 80 || remain_time_ == 40)         // 速度每秒变大
                    {
                        raceTrackSpeed += dodgeGameAddSpeed;
                        b_raveSpeedAdd = true;
                    }
                }
                if(remain_time_ == 79||remain_time_ == 39)
                {
                    b_raveSpeedAdd = false;
                }
               
            }
            if (level == 2)
            {
                if(!b_raveSpeedAdd)
                {
                    if (remain_time_ == 80 || remain_time_ == 40)  
                    {
                        raceTrackSpeed += dodgeGameAddSpeed;
                        b_raveSpeedAdd = true;
                    }
                }                
                if(remain_time_ == 79||remain_time_ == 39)
                {
                    b_raveSpeedAdd = false;
                }
                
            }
            if (level == 3)
            {
                if(!b_raveSpeedAdd)
                {
                    if (remain_time_ == 80 || remain_time_ == 40)
                    {
                        raceTrackSpeed += dodgeGameAddSpeed;
                        b_raveSpeedAdd = true;
                    }
                }
                if(remain_time_ == 79||remain_time_ == 39)
                {
                    b_raveSpeedAdd = false;
                }
                
            }
            initGoodsTime = frameDistance / (raceTrackSpeed * 10);
            return initGoodsTime;
        }

        /// <summary>
        /// Hides both score labels once the delay has run out.
        /// </summary>
        private void AddScoreDelay()
        {
            txt_add_score.gameObject.SetActive(false);
            txt_reduce_score.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the plus label for one second, replacing any minus label.
        /// </summary>
        public void UpdateAddScore()
        {
            txt_add_score.gameObject.SetActive(true);
            txt_reduce_score.gameObject.SetActive(false);
            f_delayTime = 1.0f;
        }

        /// <summary>
        /// Shows the minus label for one second, replacing any plus label.
        /// </summary>
        public void UpdateReduce()
        {
            txt_add_score.gameObject.SetActive(false);
            txt_reduce_score.gameObject.SetActive(true);
            f_delayTime = 1.0f;
        }

        /// <summary>
        /// 退出游戏
        /// </summary>
        public void Close_()
        {
            // Hands leaving the game to ARForm.ARQuitARForm when an ARForm can be found.
            if (aRform == null)
            {
                aRform = FindObjectOfType<ARForm>();
            }


            if (aRform != null)
            {
                aRform.ARQuitARForm();
            }
        }
        /// <summary>
        /// 再来一次
        /// </summary>
        public void AgainGame()
        {
            // Clears all round entities, returns to IDLE with the tips panel, resets the start UI
            // and respawns the track. The countdown then has to be started again from the tips
            // panel.
            GameEntry.Entity.GetEntityGroup("ARAvoiding").InstanceCapacity = 0;
            // 障碍物隐藏
            foreach (var item in GameEntry.Entity.GetEntityGroup("ARAvoiding").GetAllEntities())
            {
                Entity item_entity = ((UnityGameFramework.Runtime.Entity)item).Logic as Entity;
                GameEntry.Entity.HideEntity(item_entity);
            }
            Debug.Log("结算界面再来一次");

            StopGame();

            ChangeUI(true, false, false);
            InitStartUI();
            InitRaceTrack();    // 启动跑道
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="nameLevel"></param>
        /// <param name="is_complete"></param>
        /// <param name="finalScore"></param>
        private void SaveFinalData(string nameLevel, bool is_complete, int finalScore)
        {
            // Stores a new best per difficulty under DodgeGamelastFinal_Score_ plus the level
            // number. The JSON file is rewritten on every save with all three stored bests.
            if (finalScore > GameEntry.Setting.GetInt("DodgeGamelastFinal_Score_" + nameLevel)) // Key未来要修改
            {
                History_txt.text = GameEntry.Localization.GetString("22123");
                History_txt.gameObject.SetActive(true);
                GameEntry.Setting.SetInt("DodgeGamelastFinal_Score_" + nameLevel, finalScore);
                GameEntry.Setting.Save();
            }
            else
            {
                History_txt.text = GameEntry.Localization.GetString("22123");
                History_txt.gameObject.SetActive(false);
            }
            SaveUserInfo();

        }
        /// <summary>
        /// 3个关卡数据保存
        /// </summary>
        private void SaveUserInfo()
        {
            string userDataJson = LitJson.JsonMapper.ToJson(new UserScoreInfo()
            {
                lastFinal_Score_easy = GameEntry.Setting.GetInt("DodgeGamelastFinal_Score_1").ToString(),
                lastFinal_Score_hard = GameEntry.Setting.GetInt("DodgeGamelastFinal_Score_2").ToString(),
                lastFinal_Score_hardest = GameEntry.Setting.GetInt("DodgeGamelastFinal_Score_3").ToString()
            });
            string userId = GameEntry.Setting.GetString("UserId");
            // The userId folder must already exist, because File.WriteAllText creates the file but
            // not its directory.
            string path = Application.persistentDataPath + "/" + userId + "/userScoreDodgeGame.json";
            Debug.Log(userId);
            File.WriteAllText(path, userDataJson, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Sets the tips, run and results panels in one call.
        /// </summary>
        private void ChangeUI(bool b_ARBalloonTips, bool b_ARRun, bool b_AREnd)
        {
            ARAvoidingTips.SetActive(b_ARBalloonTips);
            ARRun.SetActive(b_ARRun);
            AREnd.SetActive(b_AREnd);
        }

        /// <summary>
        /// Resumes a round that OnDisable paused.
        /// </summary>
        private void OnEnable()
        {
            // 暂停后恢复游戏继续运行
            if (current_state == GameState.PAUSE)
            {
                current_state = GameState.RUN;
            }
        }

        /// <summary>
        /// Disabling the object mid-round pauses it, and the empty pauseGame step keeps it frozen.
        /// </summary>
        private void OnDisable()
        {
            // 暂停游戏
            if (current_state == GameState.RUN)
            {
                current_state = GameState.PAUSE;
            }
        }

        /// <summary>
        /// Opens the guide panel and fills every label from localization.
        /// </summary>
        private void GuideButtonFun()
        {
            CenterPanel_tips.SetActive(true);
            Top_Text_guide.text = GameEntry.Localization.GetString("22115");
            OperateText.text = GameEntry.Localization.GetString("22116");
            BigText.text = GameEntry.Localization.GetString("22118");
            StarText.text = GameEntry.Localization.GetString("22117");
            ShieldText.text = GameEntry.Localization.GetString("22119");
            BloodText.text = GameEntry.Localization.GetString("22121");
            BoomText.text = GameEntry.Localization.GetString("22122");
            ObstacleText.text = GameEntry.Localization.GetString("22120");

        }

        /// <summary>
        /// Closes the guide panel without changing the saved first-launch setting.
        /// </summary>
        private void CancelButtonFun()
        {
            CenterPanel_tips.SetActive(false);
        }





        #endregion








    }
}
