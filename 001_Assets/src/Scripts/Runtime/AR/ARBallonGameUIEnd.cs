/*
 * Shows the final score in rich-text colour markup, with one colour for a met target and another
 * otherwise, and forwards its close and retry buttons to callbacks supplied by the game.
 */
using GameMain;
using UnityEngine;
using UnityEngine.UI;

namespace com.zalbevia.f09.ar
{
    public class ARBallonGameUIEnd : MonoBehaviour
    {
        [SerializeField] private Text txt_complete_title;
        [SerializeField] private Text txt_final_score;
        [SerializeField] private Button btn_close;
        [SerializeField] private Button btn_retry;

        public void UpdateFinalScore(bool is_complete, int final_score)
        {
            if (is_complete)
            {
                txt_final_score.text = string.Format("<color=#35F652>{0}</color>", final_score);
            }
            else
            {
                txt_final_score.text = string.Format("<color=#FF0B0B>{0}</color>", final_score);
            }
        }

        /// <summary>
        /// Each button runs its callback and then destroys this panel, so one panel serves one
        /// choice. Listeners are added rather than replaced on each call.
        /// </summary>
        public void SetBtnListener(System.Action close, System.Action retry)
        {
            btn_close.onClick.AddListener(()=>{
                close();
                Destroy(this.gameObject);
            });

            btn_retry.onClick.AddListener(()=>{
                retry();
                Destroy(this.gameObject);
            });
        }

        void Start()
        {
        }

        void Update()
        {

        }
    }
}
