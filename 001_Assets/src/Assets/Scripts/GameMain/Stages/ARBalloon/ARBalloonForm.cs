/*
 * Runs an AR balloon-shooting mini-game inside a UI form, moving through a tips panel with a start
 * button, a three-second countdown, a timed run phase and an end panel that shows per-color
 * results and a saved best score. During the run it spawns balloon entities and fires bullets from
 * the AR camera. OnUpdate drives everything once the AR module reports CodeHide, dispatching each
 * frame on a GameState value. The countdown moves the state to START, startGame moves it to RUN,
 * and the run timer reaching zero moves it to STOP. Scores come in from outside through
 * AddScoreQueue into three per-color queues, which UpdateGameScore drains every run frame. The
 * difficulty read in initScore sets targets, spawn intervals, speed steps and game length, and
 * best scores are kept in settings and copied to a per-user JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.zalbevia.f09.ar;
using GameFramework;
using GameFramework.Entity;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Application = UnityEngine.Application;
using Text = UnityEngine.UI.Text;
using Time = UnityEngine.Time;
using Vector3 = UnityEngine.Vector3;

namespace GameMain
{
    public class ARBalloonForm : UGuiForm
    {
        /// <summary>
        /// States dispatched by OnUpdate. IDLE rebinds the callbacks, START finds the camera and
        /// moves straight to RUN, RUN advances timers, spawning and scoring, and PAUSE and STOP do
        /// nothing per frame.
        /// </summary>
        public enum GameState
        {
            IDLE,
            START,
            RUN,
            PAUSE,
            STOP
        }

        [Space]
        //AR打气球开始界面
        [SerializeField]
        private GameObject ARBalloonTips;

        [SerializeField] private GameObject ARRun;
        [SerializeField] private GameObject AREnd;
        [SerializeField] private GameObject bg;

        [SerializeField] private Image ImageCode;

        [Header("AR安全警示")]
        [SerializeField]
		private Text m_TitleText;
		[SerializeField]
		private Text m_ContentText;
        [SerializeField]
		private GameObject BalloonTips;

        [SerializeField] private GameObject TipsBg;

        [SerializeField] private Image countdown;
        [SerializeField] private Text txt_countdown;
        /// <summary>
        /// Seconds left in the pre-game countdown. StartClicked resets it to 3, and CountDownTask
        /// lowers it once for each accumulated second.
        /// </summary>
        private int count = 3;
        private float delay_time_count;
        /// <summary>
        /// True only while the countdown runs. OnUpdate calls CountDownTask only when it is set,
        /// and the countdown clears it on reaching zero.
        /// </summary>
        private bool b_startButton;


        [SerializeField]
        private Button button_start;
	    [SerializeField]
		private Text m_StartButtonText;
        [SerializeField]
        private Button button_close;

        public bool StartButton;

        private ARForm aRForm;

        /// <summary>
        /// Invoked by CountDownTask when the countdown reaches zero. idleGame rebinds both
        /// callbacks on every IDLE frame.
        /// </summary>
        private Action count_down_arrived;
         private Action close_click;

         /// <summary>
         /// Replaces both callbacks rather than adding to them, so a later call overwrites whatever
         /// an earlier caller set.
         /// </summary>
         public void SetListener(Action count_down, Action close)
         {
             count_down_arrived = count_down;
             close_click = close;
         }

        /// <summary>
        /// Re-creates rd before the Init methods because InitRunUI reaches TargetScoreNumber, which
        /// draws from it. A paused run is moved to RUN here, but InitStartUI then sets IDLE, so the
        /// form always reopens idle on the tips panel.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            rd = new System.Random();

            m_ShowQRNotFindUI = false;
            if (current_state == GameState.PAUSE)
            {
                current_state = GameState.RUN;
            }
            ChangeUI(true, false, false);

            InitStartUI();
            InitRunUI();
            InitEndUI();

            gameObject.SetLayerRecursively(Constant.Layer.UILayerId);

            // Each handler is removed before it is added so that reopening the form does not
            // register it twice.
            button_start.onClick.RemoveListener(StartClicked);
            button_start.onClick.AddListener(StartClicked);

            btn_close.onClick.RemoveListener(Close_ARGame);
            btn_close.onClick.AddListener(Close_ARGame);
            btn_retry.onClick.RemoveListener(Close_);
            btn_retry.onClick.AddListener(Close_);
        }

        private void InitStartUI()
        {
            end_reward_score_txt.gameObject.SetActive(false);
            // OnUpdate proceeds past its first check only while b_Pause is true, so setting it
            // here enables the per-frame game logic.
            b_Pause = true;
            ARBallonGameUITips();
            current_state = GameState.IDLE;

            b_startButton = false;
            StartButton = false;
        }

        /// <summary>
        /// Difficulties 1 and 2 both use game_time (120 s by default), and any other value uses
        /// game_time_hardest (180 s). This branch runs before initScore reloads BalloonDifficulty
        /// from settings, so it uses the value from the previous load, which is 1 on first use.
        /// </summary>
        private void InitRunUI()
        {
            balloonAddSpeed = 0;
            if (BalloonDifficulty == 1)
            {
                remain_time = game_time;
            }else if (BalloonDifficulty == 2)
            {
                remain_time = game_time;
            }
            else
            {
                remain_time = game_time_hardest;
                
            }
           
            f_delayTime = 1.0f;
            initScore();
            // The run speed rises each time this 30-second counter, decremented in runGame,
            // reaches zero.
            balloonCountTimeAddSpeed = 30f;
        }

        private void InitEndUI()
        {
            // Hides every per-color bonus label on the end panel. UpdateBallonScore shows them
            // again for colors that meet their target.
            for (int i = 0; i < endRewardScore_txt.Length; i++)
            {
                endRewardScore_txt[i].gameObject.SetActive(false);
            }

            endReward = 0;
        }


        /// <summary>
        /// Each frame it returns while b_Pause is false, then finds the ARModule lazily. With
        /// CodeHide set it runs the game behind other UI (sortingOrder -10100, bg shown). Otherwise
        /// it shows the code image on top (sortingOrder 10100) and scales bg to zero.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            ImageCode.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("22111");
          
            if (!b_Pause)
                return;
            if (m_ARModule == null)
            {
                m_ARModule = FindObjectOfType<ARModule>();
                // Returning on the frame the module is found means game logic starts on the next
                // frame at the earliest.
                return;
            }

            if (m_ARModule.CodeHide)
            {
                ImageCode.gameObject.SetActive(false);
                GetComponent<Canvas>().sortingOrder = -10100;
                bg.transform.localScale = Vector3.one;

                if (b_startButton)
                {
                    CountDownTask(elapseSeconds);
                }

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

                // Texts are re-read from Localization every frame, so a language change appears
                // without reopening the form.
                if (ARBalloonTips.activeSelf)
                {
                    this.m_ContentText.text = GameEntry.Localization.GetString("22102");
                    m_StartButtonText.text = GameEntry.Localization.GetString("21116");
                }

                txt_complete_title.text = m_Complete
                    ? GameEntry.Localization.GetString("22107")
                    : GameEntry.Localization.GetString("22106");
                m_TotalScoreText.text = GameEntry.Localization.GetString("22108");
                m_CloseButtonText.text = GameEntry.Localization.GetString("22109");
                m_RetryButtonText.text = GameEntry.Localization.GetString("22110");
            }
            else
            {
                GetComponent<Canvas>().sortingOrder = 10100;
                ImageCode.gameObject.SetActive(true);
                bg.transform.localScale = Vector3.zero;
            }


            // Fire requests are throttled to one per 0.1 s of Time.time, and a click inside that
            // window stays pending until the window passes. Once taken, a request spawns a bullet
            // only while CodeHide is set and the state is RUN; otherwise it is dropped.
            if (b_clickBullet && Time.time - bulletTime >= .1f)
            {
                bulletTime = Time.time;
                b_clickBullet = false;
                if (m_ARModule.CodeHide && current_state == GameState.RUN)
                {
                    if (b_clickBullet == false)
                    {
                        instanceBullet();
                    }
                }
            }
           
        }

        /// <summary>
        /// Unhooks the buttons and resets the values of all three panels. Clearing m_ARModule makes
        /// the next OnUpdate search for the module again.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            button_start.onClick.RemoveListener(StartClicked);
            btn_close.onClick.RemoveListener(Close_ARGame);
            btn_retry.onClick.RemoveListener(Close_);
            InitStartUI();
            InitRunUI();
            InitEndUI();
            m_ARModule = null;
        }

        private void idleGame()
        {
            // Runs on every IDLE frame. The countdown callback sets START and the close callback
            // sets STOP.
            SetListener(() => { current_state = GameState.START; }, () => { current_state = GameState.STOP; });
        }

        private void startGame()
        {
            // Looks up the camera by name once per start. instanceBullet relies on it and on its
            // first child.
            ar_camera = GameObject.Find("ARCamera");
            current_state = GameState.RUN;
        }

        /// <summary>
        /// Every 30 s of run time, balloonAddSpeed grows by 0.1, 0.11 or 0.12 depending on
        /// difficulty. For example, at difficulty 2 it is 0.33 after 90 s. Balloons spawned in the
        /// first 30 s get speed 0, because InitRunUI resets it.
        /// </summary>
        private void runGame(float f_elapseSeconds)
        {
          
            balloonCountTimeAddSpeed -= f_elapseSeconds;
            if (balloonCountTimeAddSpeed <= 0)
            {
                balloonCountTimeAddSpeed = 30f;
                if ( BalloonDifficulty == 1)
                {
                    balloonAddSpeed += 0.1f;
                }
                else if (BalloonDifficulty == 2)
                {
                    balloonAddSpeed += 0.11f;
                }
                else
                {
                    balloonAddSpeed += 0.12f;
                }
            }
            CountCoreFun(f_elapseSeconds);
            insBallon();
            UpdateGameScore();

        }
        

        /// <summary>
        /// Accumulates Time.deltaTime until the total exceeds balloon_ins_delta, then spawns one
        /// balloon and draws the next interval. The upper bound of Next is exclusive, so difficulty
        /// 1 gives 0.8–2.0 s, difficulty 2 gives 0.5–1.5 s and other values give 0.3–1.0 s.
        /// </summary>
        private void insBallon()
        {
            if (ballon_ins_time_delta > balloon_ins_delta)
            {
                ballon_ins_time_delta = 0;
                if (BalloonDifficulty == 1)
                {
                    balloon_ins_delta = rd.Next(8, 21) * 0.1f;
                }
                else if (BalloonDifficulty == 2)
                {
                    balloon_ins_delta = rd.Next(5, 16) * 0.1f;
                }
                else
                {
                    balloon_ins_delta = rd.Next(3, 11) * 0.1f;
                }
                InitBalloon();
            }
            else
            {
                ballon_ins_time_delta += Time.deltaTime;
            }
        }

        /// <summary>
        /// Three spawn points at x = 1.8, 0 and -1.8, all at y = -2. The field is serialized, so
        /// the inspector may override these values.
        /// </summary>
        [SerializeField]
        private Vector3[] start_pos =
        {
            new Vector3(1.8f, -2f, 0),
            new Vector3(0, -2f, 0),
            new Vector3(-1.8f, -2f, 0)
        };

        private void InitBalloon()
        {
            BalloonData balloonData = BalloonData.Create(60000, CampType.Enemy);
            int_start_pos++;
            if (int_start_pos >= 3)
            {
                int_start_pos = 0;
            }

            // The position is drawn at random from the three start_pos entries (Next(0, 3) yields
            // 0–2). The speed is whatever balloonAddSpeed has reached so far.
            balloonData.Position = start_pos[rd.Next(0, 3)];
            balloonData.Speed = balloonAddSpeed;
            GameEntry.Entity.ShowBalloon(balloonData);
        }

        /// <summary>
        /// Public way to end the run. Once STOP is set, runGame no longer ticks the timer or spawns
        /// balloons.
        /// </summary>
        public void GameOver()
        {
            current_state = GameState.STOP;
        }

        [Header("AR分数计数器")]
        public bool b_Pause;

        [SerializeField] private Text txt_time_countdown;
        [SerializeField] private Text[] txt_target_score; //目标分数
        [SerializeField] private Text[] txt_getted_score; //队气球结算
        [SerializeField] private Text txt_total_score; //总的分数
        [SerializeField] private Text txt_add_score; //结算加的分数
        /// <summary>
        /// Whole seconds left in the run. CountCoreFun lowers it by one per accumulated second and
        /// ends the game at zero.
        /// </summary>
        [SerializeField] private int remain_time;
        [SerializeField] private int game_time = 120;
        [SerializeField] private int game_time_hardest = 180;
        /// <summary>
        /// Accumulates elapsed time toward the next one-second decrement of remain_time.
        /// </summary>
        [SerializeField] private float update_game_time;

        private void pauseGame()
        {
        }

        private void stopGame()
        {
        }

        /// <summary>
        /// Returning to IDLE makes idleGame rebind the callbacks on the following frames.
        /// </summary>
        private void StopGame()
        {
            current_state = GameState.IDLE;
        }

        private bool b_clickBullet = false;

        /// <summary>
        /// Only records a request. OnUpdate decides whether and when it becomes a bullet.
        /// </summary>
        public void BulletInsClick()
        {
            b_clickBullet = true;
        }


        //生成子弹
        private void instanceBullet()
        {
            // Places the bullet at the camera's first child and aims it along the camera's forward
            // axis. This needs ar_camera set by startGame and having at least one child.
            BulletData bulletData = BulletData.Create(50000, 10);
            bulletData.Position = ar_camera.transform.GetChild(0).position;
            bulletData.Rotation = ar_camera.transform.rotation;
            bulletData.Direction = ar_camera.transform.forward;
            GameEntry.Entity.ShowBullet(bulletData);
        }

        /// <summary>
        /// ARballon游戏提示
        /// </summary>
        protected void ARBallonGameUITips()
        {
            // Shows the tips background and hides the countdown, the reverse of what StartClicked
            // does when the countdown begins.
            TipsBg.SetActive(true);
            countdown.gameObject.SetActive(false);
            m_TitleText.text = GameEntry.Localization.GetString("22101");
            m_ContentText.text = GameEntry.Localization.GetString("22102");
            m_StartButtonText.text = GameEntry.Localization.GetString("21116");
        }

        /// <summary>
        /// AR打气球开始ui_开始按钮
        /// </summary>
        public void StartClicked()
        {
            // If an ARForm exists and FlyingFun returns false, it shows a localized tip and
            // returns without starting. If no ARForm is found, the countdown starts anyway.
            aRForm = FindObjectOfType<ARForm>();
           
            if (aRForm != null) 
            {
                if (!aRForm.FlyingFun())
                {
                    var dtNow = DateTime.Now;
                    var str = GameEntry.Localization.GetString("22114");
                    // The predicate passed with the tip becomes true 2.5 s after the click time
                    // captured in dtNow.
                    GameEntry.ShowMessageMgr.ShowTip(str,
                        () => { return (DateTime.Now - dtNow).TotalSeconds >= 2.5; },
                        TipItem.TipsLevel.Info);
                    Debug.Log("请起飞");
                    return;
                }
            }



            TipsBg.SetActive(false);
            countdown.gameObject.SetActive(true);
            // Resets the countdown so every start shows 3, 2, 1 from scratch.
            count = 3;
            delay_time_count = 0;
            b_startButton = true;
            StartButton = true;
        }

        /// <summary>
        /// Adds elapsed time until a full second has built up, then lowers count on the next call.
        /// Because the decrementing frame adds no time, each step takes slightly over a second. The
        /// label shows 3, 2, 1 and then 0 on the switching frame.
        /// </summary>
        private void CountDownTask(float elapseSecondsTime) //开始倒计时
        {
            if (delay_time_count >= 1)
            {
                count -= 1;
                delay_time_count = 0f;
            }
            else
            {
                delay_time_count += elapseSecondsTime;
            }

            txt_countdown.text = count.ToString();

            if (count == 0)
            {
                // Clearing the flag stops OnUpdate from calling this method again after the game
                // starts.
                b_startButton = false;
                Debug.Log("开始游戏");
                current_state = GameState.START;
                count_down_arrived?.Invoke();
                ChangeUI(false, true, false);
                // InitRunUI runs initScore, which reloads the difficulty and draws fresh targets
                // for this run.
                InitRunUI();
               
            }
        }

        /// <summary>
        /// When remain_time reaches 0, it hides every entity in the Balloon group, sets STOP,
        /// computes the final score and shows the end panel. The return skips the rest, so the
        /// timer does not go below zero.
        /// </summary>
        private void CountCoreFun(float f_elapseSeconds) //时间倒计时函数
        {
            if (remain_time <= 0)
            {
                foreach (GameFramework.Entity.IEntity hideEntitie in GameEntry.Entity.GetEntityGroup("Balloon")
                    .GetAllEntities())
                {
                    // Each group member is cast to the runtime Entity to reach its Logic, which is
                    // what HideEntity receives.
                    Entity logic = ((UnityGameFramework.Runtime.Entity)hideEntitie).Logic as Entity;

                    GameEntry.Entity.HideEntity(logic);
                }

                GameOver();
                CalcFinalScore();
                ChangeUI(false, false, true);

                return;
            }

            if (update_game_time >= 1)
            {
                remain_time--;
                update_game_time = 0.0f;
            }
            else
            {
                update_game_time += f_elapseSeconds;
            }

            // Minutes and seconds are printed without padding, so 125 s shows as 2:5.
            txt_time_countdown.text = String.Format("{0:D}:{1:D}", remain_time / 60, remain_time % 60);
            // Counts down how long the +score label stays visible. UpdateBallonTotalScore resets
            // it to 1 s on each score, so the label hides one second after the last one.
            f_delayTime -= f_elapseSeconds;
            if (f_delayTime <= 0)
            {
                AddScoreDelay();
            }
        }

        private void AddScoreDelay()
        {
            txt_add_score.gameObject.SetActive(false);
        }


        /// <summary>
        /// Success compares summed totals rather than each color. Targets 50, 55, 55 (160) against
        /// scores 100, 30, 40 (170) count as complete even though two colors fall short.
        /// </summary>
        private void CalcFinalScore()
        {
            int nTarget = target_score[0] + target_score[1] + target_score[2];
            int nGetted = getted_score[0] + getted_score[1] + getted_score[2];


            if (nTarget <= nGetted)
            {
                UpdateFinalScore(true, nGetted);
            }
            else
            {
                UpdateFinalScore(false, nGetted);
            }
        }

        /// <summary>
        /// Writes the same target and score text to the run-panel and end-panel labels. A met color
        /// gets one rich-text color plus a visible +100 label; an unmet color gets the other color
        /// and the label is hidden. color_id must be 0–2.
        /// </summary>
        public void UpdateBallonScore(int color_id, int target, int getted)
        {
            txt_target_score[color_id].text = string.Format("x {0}", target);
            txt_endTarget_score[color_id].text = string.Format("x {0}", target);

            if (target <= getted)
            {
                txt_getted_score[color_id].text = String.Format("(<color=#35F652>{0}</color>)", getted);
                txt_endGetted_score[color_id].text = String.Format("(<color=#35F652>{0}</color>)", getted);
                endRewardScore_txt[color_id].gameObject.SetActive(true);
                endRewardScore_txt[color_id].text = $"(<color=#35F652>+100</color>)";
            }
            else
            {
                endRewardScore_txt[color_id].gameObject.SetActive(false);
                txt_getted_score[color_id].text = String.Format("(<color=#FF0B0B>{0}</color>)", getted);
                txt_endGetted_score[color_id].text = String.Format("(<color=#FF0B0B>{0}</color>)", getted);
            }
        }

        /// <summary>
        /// Drains each color's queue completely within one frame, updating the labels per entry.
        /// The +label therefore ends up showing only the last amount dequeued.
        /// </summary>
        private void UpdateGameScore()
        {
            for (int i = 0; i < 3; i++)
            {
                while (score_queue[i].Count > 0)
                {
                    int last_update_score = score_queue[i].Dequeue();
                    getted_score[i] += last_update_score;
                    UpdateBallonScore(i, target_score[i], getted_score[i]);
                    UpdateBallonTotalScore(getted_score[0] + getted_score[1] + getted_score[2],
                        last_update_score);
                }
            }
        }

        /// <summary>
        /// Scores wait here until the next RUN frame. color_id must be 0–2, and score_queue must
        /// already exist, which initScore ensures.
        /// </summary>
        public void AddScoreQueue(int color_id, int score)
        {
            score_queue[color_id].Enqueue(score);
        }

        /// <summary>
        /// Rebuilds the queues, discarding any pending scores, and reads the difficulty. It then
        /// draws targets totaling 160, 320 or 550 and sets the first spawn interval to 1.5, 1.1 or
        /// 0.8 s.
        /// </summary>
        private void initScore()
        {
            this.BalloonDifficulty = GameEntry.Setting.GetInt("BalloonDifficulty");
            score_queue = new Queue<int>[3];
            for (int i = 0; i < 3; i++)
            {
                score_queue[i] = new Queue<int>();
            }

            if (BalloonDifficulty == 1)
            {
                target_score = TargetScoreNumber(160);
                balloon_ins_delta = 1.5f;
            }else if (BalloonDifficulty == 2)
            {
                target_score = TargetScoreNumber(320);
                balloon_ins_delta = 1.1f;
            }
            else
            {
                target_score = TargetScoreNumber(550);
                balloon_ins_delta = 0.8f;
            }

            getted_score = new int[3];
            for (int i = 0; i < 3; i++)
            {
                UpdateBallonScore(i, target_score[i], getted_score[i]);
            }
            
            // Maps difficulties 1–3 to the level names used in the best-score settings keys.
            difficultyPanel = new[]{"easy","hard","hardest"};
            
            UpdateBallonTotalScore(getted_score[0] + getted_score[1] + getted_score[2], 0);
            txt_add_score.gameObject.SetActive(false);
        }

        /// <summary>
        /// Splits the total three ways. The first two parts are each 31–35% of it, and the third
        /// part takes the remainder. The integer division truncates before RoundToInt sees the
        /// value. For example, 160 with draws 33 and 35 gives 5280/100 = 52 and 5600/100 = 56, then
        /// 160 - 52 - 56 = 52.
        /// </summary>
        private int[] TargetScoreNumber(int numberScore)
        {
            int sub = rd.Next(31, 36);
            int number_2 = Mathf.RoundToInt((numberScore * sub) / 100);
            sub = rd.Next(31, 36);
            int number_1 = Mathf.RoundToInt((numberScore * sub) / 100);
            int number_3 = numberScore - number_2 - number_1;
            return new int[3] { number_2, number_1, number_3 };
        }

        /// <summary>
        /// Besides updating the total, it shows the +amount label and restarts its one-second
        /// visibility timer.
        /// </summary>
        public void UpdateBallonTotalScore(int total_score, int last_geted_score)
        {
            txt_total_score.text = String.Format("{0}", total_score);
            txt_add_score.gameObject.SetActive(true);
            txt_add_score.text = string.Format("+{0}", last_geted_score);
            f_delayTime = 1.0f;
        }

        /// <summary>
        /// Wired to the retry button. It returns the state to IDLE, shows the tips panel and sets
        /// the Balloon group's InstanceCapacity to 0.
        /// </summary>
        public void Close_()
        {
            Debug.Log("结算界面离开和再来一次");
            StopGame();
            ChangeUI(true, false, false);
            InitStartUI();
            GameEntry.Entity.GetEntityGroup("Balloon").InstanceCapacity = 0;
        }

        /// <summary>
        /// 关闭AR打气球
        /// </summary>
        public void Close_ARGame()
        {
            // Caches the ARForm lookup in aRform so later closes skip the search.
            if (aRform == null)
            {
                aRform = FindObjectOfType<ARForm>();
            }

            if (aRform != null)
            {
                aRform.ARQuitARForm();
            }


            GameEntry.Entity.GetEntityGroup("Balloon").InstanceCapacity = 0;
        }

        private int[] target_score;   //目标分数
        public int[] getted_score;   //队气球结算
        private Queue<int>[] score_queue; //队气球分数更新队列
        [NonSerialized]
        private int endReward = 0;
        private bool m_Complete;
        private ARForm aRform;
        /// <summary>
        /// Adds 100 for each color whose own target is met, then saves only when the run is
        /// complete and the difficulty is exactly 1, 2 or 3. For example, a complete run with 170
        /// points and one met color saves 270 if that beats the stored best.
        /// </summary>
        public void UpdateFinalScore(bool is_complete, int final_score)
        {
            endReward = 0;
            this.m_Complete = is_complete;
            for (int i = 0; i < getted_score.Length; ++i)
            {
                //每个颜色分数达到要求加100分
                if (getted_score[i] >= target_score[i])
                {
                    endReward = endReward + 100;

                }
            }

            final_score = final_score + endReward;
            end_reward_score_txt.text = string.Format("(<color=#35F652>+{0}</color>)", endReward);
            // Incomplete runs are never saved, so History_txt keeps whatever visibility the last
            // saving run left it with.
            if (BalloonDifficulty == 1)
            {
                if (is_complete)
                {
                    SaveFinalData(difficultyPanel[0], is_complete, final_score);
                }
            }else if (BalloonDifficulty == 2)
            {
                if (is_complete)
                {
                    SaveFinalData(difficultyPanel[1], is_complete, final_score);
                }
            }else if (BalloonDifficulty == 3)
            {
                if (is_complete)
                {
                    SaveFinalData(difficultyPanel[2], is_complete, final_score);
                }
            }
            Debug.Log($"final_score = {final_score}");
            if (is_complete)
            {

                txt_final_score.text = string.Format("<color=#35F652>{0}</color>",
                    final_score);
            }
            else
            {
                txt_final_score.text = string.Format("<color=#FF0B0B>{0}</color>",
                    final_score);
            }

            if (endReward <= 0)
            {
                end_reward_score_txt.gameObject.SetActive(false);
            }
            else
            {
                end_reward_score_txt.gameObject.SetActive(true);
                end_reward_score_txt.text = string.Format("(<color=#35F652>+{0}</color>)", endReward);
            }
        }

        [SerializeField] private Button btn_close;
        [SerializeField]
        private Text m_CloseButtonText;
        [SerializeField] private Button btn_retry;
        [SerializeField]
        private Text m_RetryButtonText;
        [Header("AR打气球结束界面")]
        [SerializeField]
        private Text txt_complete_title;
        [SerializeField]
        private Text m_TotalScoreText;
        [SerializeField] private Text txt_final_score;
        [SerializeField] private Text[] txt_endTarget_score; //最终界面的目标
        [SerializeField] private Text[] txt_endGetted_score; //最终界面结算
        [SerializeField] private Text[] endRewardScore_txt; //最终界面结算
        [SerializeField] private Text end_reward_score_txt; //最终界面结算
        [SerializeField] private Text History_txt; //最高记录
        private string[] difficultyPanel;

        /// <summary>
        /// Compares against the best stored under "lastFinal_Score_" plus the level name. Only a
        /// strictly higher score is stored and saved, and only then does the record label show.
        /// SaveUserInfo runs in either case.
        /// </summary>
        private void SaveFinalData(string nameLevel, bool is_complete, int finalScore)
        {
            if (finalScore > GameEntry.Setting.GetInt("lastFinal_Score_" + nameLevel))
            {
                History_txt.text = GameEntry.Localization.GetString("22123");
                History_txt.gameObject.SetActive(true);
                GameEntry.Setting.SetInt("lastFinal_Score_" + nameLevel, finalScore);
                GameEntry.Setting.Save();
            }
            else
            {
                History_txt.gameObject.SetActive(false);
            }

            SaveUserInfo();
        }


        /// <summary>
        /// Writes all three stored bests as strings to userScore.json under
        /// persistentDataPath/UserId. WriteAllText overwrites the existing file and throws if that
        /// user folder does not exist.
        /// </summary>
        private void SaveUserInfo()
        {
            var userdata = new UserScoreInfo();
            userdata.lastFinal_Score_easy =
                GameEntry.Setting.GetInt("lastFinal_Score_easy").ToString();
            userdata.lastFinal_Score_hard =
                GameEntry.Setting.GetInt("lastFinal_Score_hard").ToString();
            userdata.lastFinal_Score_hardest =
                GameEntry.Setting.GetInt("lastFinal_Score_hardest").ToString();
            string json = LitJson.JsonMapper.ToJson(userdata);
            string userId = GameEntry.Setting.GetString("UserId");
            var playerInfoPath = $"{Application.persistentDataPath}/{userId}" + "/userScore.json";
            Debug.Log(userId);
            File.WriteAllText(playerInfoPath, json, Encoding.UTF8);
        }

        /// <summary>
        /// Exactly the panels passed as true are active: tips, run and end.
        /// </summary>
        private void ChangeUI(bool b_ARBalloonTips, bool b_ARRun, bool b_AREnd)
        {
            ARBalloonTips.SetActive(b_ARBalloonTips);
            ARRun.SetActive(b_ARRun);
            AREnd.SetActive(b_AREnd);
        }

        /// <summary>
        /// Re-enabling the component resumes a run that OnDisable parked in PAUSE.
        /// </summary>
        private void OnEnable()
        {
            m_ShowQRNotFindUI = false;
            if (current_state == GameState.PAUSE)
            {
                current_state = GameState.RUN;
            }
        }

        /// <summary>
        /// Disabling the component during RUN switches the state to PAUSE, so the RUN branch of
        /// OnUpdate stops ticking.
        /// </summary>
        private void OnDisable()
        {
            m_ShowQRNotFindUI = true;
            if (current_state == GameState.RUN)
            {
                current_state = GameState.PAUSE;
            }
        }

        private void OnDestroy()
        {
            m_ShowQRNotFindUI = false;
        }

        private System.Random rd;
        private GameState current_state = GameState.IDLE;
        [SerializeField] private GameObject ar_camera;

        private ARModule m_ARModule;
        private bool m_ShowQRNotFindUI;


        /// <summary>
        /// Because it is static, the value is shared by all instances and persists across opens.
        /// initScore overwrites it at each run start.
        /// </summary>
        private static float balloon_ins_delta = 1.5f;

        /// <summary>
        /// Time gathered since the last balloon spawn, compared in insBallon against
        /// balloon_ins_delta.
        /// </summary>
        private float ballon_ins_time_delta;
        private float balloonAddSpeed;
        private int int_start_pos;
        private float balloonCountTimeAddSpeed = 30;
        /// <summary>
        /// Time.time of the last fire request taken. OnUpdate requires 0.1 s after it before taking
        /// the next one.
        /// </summary>
        private float bulletTime = .1f;

        public float f_delayTime = 1.0f;
        /// <summary>
        /// Values 1 and 2 select their own branches, and any other value takes the last branch in
        /// spawning, speed, targets and game length. UpdateFinalScore, however, saves only for
        /// exactly 1, 2 or 3.
        /// </summary>
        private int BalloonDifficulty = 1;
    }
}
