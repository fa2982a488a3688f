/*
 * Runs a timed AR balloon-shooting round as a per-frame state machine: Update calls gameLoop,
 * which dispatches on current_state. IDLE waits on the tips panel's countdown. START resets
 * scores, timer, lists and the random source. RUN spawns, moves and culls balloons and bullets,
 * ticks the clock and applies scores that balloons queue on hit. STOP tears the round down and
 * shows the end panel, whose buttons return to IDLE. The three panels are built lazily under ar_ui
 * and rebuilt after they destroy themselves.
 */
using GameMain;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using com.zalbevia.f09.arModule;
using System.Text;
using GameFramework.Event;

namespace com.zalbevia.f09.ar
{
    public class ARBallonGame : MonoBehaviour
    {
        /// <summary>
        /// insBallon picks index 0 to 2, so at least three spawn anchors are needed.
        /// </summary>
        [SerializeField] private GameObject[] start_pos;
        [SerializeField] private GameObject ballon_prefab;
        /// <summary>
        /// Removals are staged in destoryed_ballon and applied after the move loop, because
        /// removing from a List during foreach throws.
        /// </summary>
        [SerializeField] private List<Ballon> running_ballon;
        private List<Ballon> destoryed_ballon;
        [SerializeField] private GameObject ar_camera;

        /// <summary>
        /// Balloons are culled at this local height. Speed is in units per second, and a spawn
        /// happens once the accumulated time exceeds 1.5 s.
        /// </summary>
        static private float BALLON_MAX_Y = 3.5f;
        static private float BALLON_SPEED = 0.6f;
        static float BALLON_INS_DELTA = 1.5f;

        private int game_time = 120;

        /// <summary>
        /// Set while the component is disabled and read by the tip condition built in OnDisable.
        /// </summary>
        private bool m_ShowQRNotFindUI;
        private enum GameState
        {
            IDLE,
            START,
            RUN,
            PAUSE,
            STOP
        };

        private GameState current_state;
        /// <summary>
        /// Keeps stopGame's teardown to one pass while the state stays STOP over many frames; the
        /// end panel's buttons clear it.
        /// </summary>
        private bool stop_finished;

        // ball
        private float ballon_ins_time_delta = 0.0f;
        System.Random rd;

        [SerializeField] private GameObject bullet_prefab;
        [SerializeField] private List<GameObject> running_bullet;
        private List<GameObject> destoryed_bullet;
        private static float BULLET_MAX_Z = -10;
        private static float BULLET_SPEED = 50.0f;

        private int remain_time;
        private float update_game_time;
        /// <summary>
        /// Per-colour arrays indexed 0 to 2; score_queue holds hit scores until the next RUN frame
        /// applies them.
        /// </summary>
        private int[] target_score;
        private int[] getted_score;
        private Queue<int>[] score_queue;

        // ui
        [SerializeField] private GameObject ar_ui;
        [SerializeField] private GameObject arballon_game_ui_tips_prefab;
        private ARBallonGameUITips arballon_game_ui_tips;
        [SerializeField] private GameObject arballon_game_ui_running_prefab;
        private ARBallonGameUIRunning arballon_game_ui_running;
        [SerializeField] private GameObject arballon_game_ui_end_prefab;
        private ARBallonGameUIEnd arballon_game_ui_end;
       
        private void initBallon()
        {
            running_ballon = new List<Ballon>();
            destoryed_ballon = new List<Ballon>();
        }

        /// <summary>
        /// Stages balloons that were destroyed elsewhere (Unity's bool test is false for them) or
        /// that reached BALLON_MAX_Y, and moves the rest by speed times frame time.
        /// </summary>
        private void ballonSport()
        {
            foreach(var ballon in running_ballon)
            {
                if (!ballon)
                {
                    destoryed_ballon.Add(ballon);
                }
                else
                {
                    if(ballon.transform.localPosition.y >= BALLON_MAX_Y)
                    {
                        destoryed_ballon.Add(ballon);
                    }
                    else
                    {
                        ballon.transform.transform.Translate(transform.up * BALLON_SPEED * Time.deltaTime);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the staged removals outside the iteration and destroys objects that still exist;
        /// clearing the list keeps entries from being handled twice.
        /// </summary>
        private void ballonDestory()
        {
            foreach(var ballon in destoryed_ballon)
            {
                running_ballon.Remove(ballon);
                if (ballon)
                {
                    Destroy(ballon.gameObject);
                }
            }
            destoryed_ballon.Clear();
        }

        /// <summary>
        /// Spawns one balloon once the accumulated frame time exceeds 1.5 s, then restarts from
        /// zero; at 60 fps that is about every 91 frames. Each balloon gets a random colour id and
        /// a weighted score.
        /// </summary>
        private void insBallon()
        {
            if (ballon_ins_time_delta > BALLON_INS_DELTA)
            {
                var go = Instantiate(ballon_prefab, start_pos[rd.Next(0,3)].transform.position, transform.rotation, transform);
                Ballon ballon = go.GetComponent<Ballon>();
                ballon.InitBallon(this, randomColorIDGenerate(), randomScoreGenerate());
                running_ballon.Add(ballon);
                ballon_ins_time_delta = 0.0f;
            }
            else
            {
                ballon_ins_time_delta += Time.deltaTime;
            }
        }

        /// <summary>
        /// Nulls both lists at the end, so initBallon must run before the next round uses them.
        /// </summary>
        private void clearAllBallon()
        {
            if(running_ballon != null)
            {
                foreach (var ballon in running_ballon)
                {
                    destoryed_ballon.Add(ballon);
                }
                running_ballon.Clear();
            }

            if(destoryed_ballon != null)
            {
                foreach (var ballon in destoryed_ballon)
                {
                    if (ballon)
                    {
                        Destroy(ballon.gameObject);
                    }
                }
                destoryed_ballon.Clear();
            }

            running_ballon = null;
            destoryed_ballon = null;
        }

        private void initBullet()
        {
            running_bullet = new List<GameObject>();
            destoryed_bullet = new List<GameObject>();
        }

        /// <summary>
        /// Parenting to this object puts the bullet in the same space that bulletSport's local-z
        /// check reads.
        /// </summary>
        private void instanceBullet()
        {
            GameObject bullet = Instantiate(bullet_prefab, ar_camera.transform.position, ar_camera.transform.rotation, transform);
            running_bullet.Add(bullet);
        }

        /// <summary>
        /// Uses the same stage-then-remove pattern as balloons: bullets that are gone or at local z
        /// of -10 or lower are staged, and the rest move along this object's forward.
        /// </summary>
        private void bulletSport()
        {
            foreach (var bullet in running_bullet)
            {
                if (!bullet)
                {
                    destoryed_bullet.Add(bullet);
                }
                else
                {
                    if (bullet.transform.localPosition.z <= BULLET_MAX_Z)
                    {
                        destoryed_bullet.Add(bullet);
                    }
                    else
                    {
                        bullet.transform.transform.Translate(transform.forward * BULLET_SPEED * Time.deltaTime);
                    }
                }
            }
        }

        private void bulletDestory()
        {
            foreach (var bullet in destoryed_bullet)
            {
                running_bullet.Remove(bullet);
                if (bullet)
                {
                    Destroy(bullet);
                }
            }
            destoryed_bullet.Clear();
        }

        private void clearAllBullet()
        {
            if(running_bullet != null)
            {
                foreach (var bullet in running_bullet)
                {
                    destoryed_bullet.Add(bullet);
                }
                running_bullet.Clear();
            }
            
            if(destoryed_bullet != null)
            {
                foreach (var bullet in destoryed_bullet)
                {
                    Destroy(bullet);
                }
                destoryed_bullet.Clear();
            }

            running_bullet = null;
            destoryed_bullet = null;
        }

        private void intGameTime()
        {
            remain_time = game_time;
        }

        /// <summary>
        /// At zero the state switches to STOP on the following frame, so the panel shows 0:00
        /// first. A tick happens each time the accumulator reaches 1.0, and the ticking frame
        /// resets it without adding its delta.
        /// </summary>
        private void updateGameTime()
        {
            if(remain_time <= 0)
            {
                current_state = GameState.STOP;
                return;
            }

            if (update_game_time >= 1.0f)
            {
                --remain_time;
                update_game_time = 0;
            }
            else
            {
                update_game_time += Time.deltaTime;
            }
            getARBallonGameUIRunning().UpdateTime(remain_time);
        }

        /// <summary>
        /// Called by a hit balloon. color_id must be 0 to 2, and initScore must already have
        /// created the queues.
        /// </summary>
        public void AddScoreQueue(int color_id, int score)
        {
            score_queue[color_id].Enqueue(score);
        }

        /// <summary>
        /// Maps a roll of 0 to 99 onto scores 1 to 8 with weights of 6, 11, 15, 18, 18, 15, 11 and
        /// 6 percent. For example, a roll of 40 falls in 32 to 49 and returns 4.
        /// </summary>
        private int randomScoreGenerate()
        {
            // 1 - 8
            int score_random = rd.Next(0, 100);
            if (score_random < 6)
            {
                return 1;
            }
            if (score_random >= 6 && score_random < 17)
            {
                return 2;
            }
            if (score_random >= 17 && score_random < 32)
            {
                return 3;
            }
            if (score_random >= 32 && score_random < 50)
            {
                return 4;
            }
            if (score_random >= 50 && score_random < 68)
            {
                return 5;
            }
            if (score_random >= 68 && score_random < 83)
            {
                return 6;
            }
            if (score_random >= 83 && score_random < 94)
            {
                return 7;
            }
            return 8;
        }

        private int randomColorIDGenerate()
        {
            return rd.Next(0, 3);
        }

        /// <summary>
        /// Creating the arrays here also builds the running panel through its getter, which then
        /// shows targets of 30 and gains of 0.
        /// </summary>
        private void initScore()
        {
            score_queue = new Queue<int>[3] {
                new Queue<int>(),
               new Queue<int>(),
               new Queue<int>()
            };
            target_score = new int[3] { 30, 30, 30 };
            getted_score = new int[3];

            for(int color_id = 0; color_id < 3; ++color_id)
            {
                getARBallonGameUIRunning().UpdateBallonScore(color_id, target_score[color_id], getted_score[color_id]);
            }

            getARBallonGameUIRunning().UpdateBallonTotalScore(getted_score[0] + getted_score[1] + getted_score[2], 0);
        }

        /// <summary>
        /// Applies queued hits one by one, refreshing the colour line and the total after each, so
        /// the popup shows the last hit's score.
        /// </summary>
        private void updateGameScore()
        {
            for(int color_id = 0; color_id < 3; ++color_id)
            {
                while (score_queue[color_id].Count > 0)
                {
                    int score = score_queue[color_id].Dequeue();
                    getted_score[color_id] += score;
                    getARBallonGameUIRunning().UpdateBallonScore(color_id, target_score[color_id], getted_score[color_id]);
                    getARBallonGameUIRunning().UpdateBallonTotalScore(getted_score[0] + getted_score[1] + getted_score[2], score);
                }
            }
        }

        /// <summary>
        /// The null check covers a close from the tips panel before any round has set up scores.
        /// Otherwise completion needs the summed gains to reach the summed targets of 90; for
        /// example, 28 + 35 + 30 = 93 counts as completed.
        /// </summary>
        private void calcFinalScore()
        {
            if (target_score == null || getted_score == null)
            {
                getARBallonGameUIEnd().UpdateFinalScore(false, 0);
                return;
            }
            int total_target = target_score[0] + target_score[1] + target_score[2];
            int total_getted = getted_score[0] + getted_score[1] + getted_score[2];
            if (total_target <= total_getted)
            {
                getARBallonGameUIEnd().UpdateFinalScore(true, total_getted);
            }
            else
            {
                getARBallonGameUIEnd().UpdateFinalScore(false, total_getted);
            }
        }

        public void BulletInsClick()
        {
            if(current_state == GameState.RUN)
            {
                instanceBullet();
            }
        }

        /// <summary>
        /// Runs on every IDLE frame: it creates the tips panel on first use and reassigns its
        /// callbacks. The countdown's end leads to START, and a close leads to STOP.
        /// </summary>
        private void idleGame()
        {
            getARBallonGameUITips().SetListener(() =>
            {
                current_state = GameState.START;
            },
            () =>
            {
                current_state = GameState.STOP;
            });
        }

        /// <summary>
        /// initScore comes first because it builds the running panel that later updates use. rd
        /// must exist before the first RUN frame calls insBallon. The camera is found by object
        /// name and replaces the serialized reference.
        /// </summary>
        private void startGame()
        {
            initScore();
            intGameTime();
            initBallon();
            initBullet();
            rd = new System.Random();
            ar_camera = GameObject.Find("ARCamera");
            current_state = GameState.RUN;
        }

        /// <summary>
        /// Spawning and moving come before culling, so items staged this frame are removed in the
        /// same frame; scores are applied last.
        /// </summary>
        private void runGame()
        {
            insBallon();
            ballonSport();
            bulletSport();
            ballonDestory();
            bulletDestory();
            updateGameTime();
            updateGameScore();
        }

        private void pauseGame()
        {
            
        }

        /// <summary>
        /// Destroying the running panel lets the next round's getter build a fresh one.
        /// </summary>
        private void stopGame()
        {
            if (stop_finished)
            {
                return;
            }
            stop_finished = true;
            clearAllBallon();
            clearAllBullet();
            Destroy(getARBallonGameUIRunning().gameObject);

            calcFinalScore();
            getARBallonGameUIEnd().SetBtnListener(()=>{
                stop_finished = false;
                current_state = GameState.IDLE;
            },
            ()=>{
                stop_finished = false;
                current_state = GameState.IDLE;
            });
        }

        private void gameLoop()
        {
            switch (current_state)
            {
                case GameState.IDLE:
                    idleGame();
                    break;
                case GameState.START:
                    startGame();
                    break;
                case GameState.RUN:
                    runGame();
                    break;
                // PAUSE is set only in OnDisable, and Update does not run while disabled.
                case GameState.PAUSE:
                    pauseGame();
                    break;
                case GameState.STOP:
                    stopGame();
                    break;
                default:
                    break;
            }
        }

        //-------- ui --------

        private ARBallonGameUITips getARBallonGameUITips()
        {
            // Unity's == treats a destroyed component as null, so after a panel destroys itself
            // the next call instantiates a new one.
            if(arballon_game_ui_tips == null)
            {
                arballon_game_ui_tips = Instantiate(arballon_game_ui_tips_prefab, ar_ui.transform).GetComponent<ARBallonGameUITips>();
            }
            return arballon_game_ui_tips;
        }

        private ARBallonGameUIRunning getARBallonGameUIRunning()
        {
            if (arballon_game_ui_running == null)
            {
                arballon_game_ui_running = Instantiate(arballon_game_ui_running_prefab, ar_ui.transform).GetComponent<ARBallonGameUIRunning>();
            }
            return arballon_game_ui_running;
        }

        private ARBallonGameUIEnd getARBallonGameUIEnd()
        {
            if (arballon_game_ui_end == null)
            {
                arballon_game_ui_end = Instantiate(arballon_game_ui_end_prefab, ar_ui.transform).GetComponent<ARBallonGameUIEnd>();
            }
            return arballon_game_ui_end;
        }

        private void Start()
        {
            current_state = GameState.IDLE;
        }

        private void OnEnable()
        {
            m_ShowQRNotFindUI = false;
            if (current_state == GameState.PAUSE)
            {
                current_state = GameState.RUN;
            }
        }

        private void Update()
        {
            gameLoop();
        }

        /// <summary>
        /// Passes a localized tip with a condition that turns true once the component is re-enabled
        /// or destroyed, or the current procedure is not ProcedureDrivingAR. A running round is
        /// paused.
        /// </summary>
        private void OnDisable()
        {
            m_ShowQRNotFindUI = true;
            GameMain.GameEntry.ShowMessageMgr.ShowTip(GameMain.GameEntry.Localization.GetString("22111"),
                                                      delegate { return !m_ShowQRNotFindUI || GameMain.GameEntry.Procedure.CurrentProcedure == null || !(GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureDrivingAR); }
                                                      , TipItem.TipsLevel.NORMAL);
            if (current_state == GameState.RUN)
            {
                current_state = GameState.PAUSE;
            }
        }

        private void OnDestroy()
        {
            m_ShowQRNotFindUI = false;
        }
    }
}
