/*
 * Formats the running round's clock, per-colour targets and gains, and total score, with a
 * one-second "+n" popup for the latest hit. ARBallonGame pushes every value; this panel only
 * displays them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.zalbevia.f09.ar
{
    public class ARBallonGameUIRunning : MonoBehaviour
    {
        [SerializeField] private Text m_TimeTileText;
        [SerializeField] private Text txt_time;

        [SerializeField] private Text m_TargetTileText;
        [SerializeField] private Text[] txt_target_score;
        [SerializeField] private Text[] txt_getted_score;

        [SerializeField] private Text m_TotalTileText;
        [SerializeField] private Text txt_total_score;
        [SerializeField] private Text txt_add_score;

        public void UpdateTime(int remain_time)
        {
            // Shows minutes and zero-padded seconds, so 125 becomes 2:05.
            txt_time.text = string.Format("{0:D}:{1:D2}", remain_time/60, remain_time%60);
        }
        
        /// <summary>
        /// color_id indexes both text arrays, so each needs three entries. The gain switches colour
        /// once it reaches the target.
        /// </summary>
        public void UpdateBallonScore(int color_id, int target, int getted)
        {
            txt_target_score[color_id].text = string.Format("{0}", target);
            if(target <= getted)
            {
                txt_getted_score[color_id].text = string.Format("(<color=#35F652>{0}</color>)", getted);
            }
            else
            {
                txt_getted_score[color_id].text = string.Format("(<color=#FF0B0B>{0}</color>)", getted);
            }
        }

        public void UpdateBallonTotalScore(int total_score, int last_geted_score)
        {
            txt_total_score.text = string.Format("{0}", total_score);
            // Each call starts its own coroutine, which shows the popup and hides it one second
            // later.
            StartCoroutine(startAddScoreTask(last_geted_score));
        }

        private IEnumerator startAddScoreTask(int last_score)
        {
            txt_add_score.gameObject.SetActive(true);
            txt_add_score.text = string.Format("+{0}", last_score);

            yield return new WaitForSeconds(1.0f);
            txt_add_score.gameObject.SetActive(false);
        }

        private void InitUI()
        {
            txt_add_score.gameObject.SetActive(false);
        }

        /// <summary>
        /// Start runs after the first UpdateBallonTotalScore made right after instantiation, so it
        /// hides the "+0" popup that call showed.
        /// </summary>
        void Start()
        {
            InitUI();
        }

        /// <summary>
        /// Re-reads the localized titles every frame, so a language change appears without
        /// rebuilding the panel.
        /// </summary>
        void Update()
        {
            m_TimeTileText.text = GameMain.GameEntry.Localization.GetString("22103");
            m_TargetTileText.text = GameMain.GameEntry.Localization.GetString("22104");
            m_TotalTileText.text = GameMain.GameEntry.Localization.GetString("22105");
        }
    }
}
