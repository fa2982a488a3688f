/*
 * Start panel that runs a three-step countdown and reports its end or a close through callbacks
 * set by SetListener. The start button begins the countdown. Update ticks it and refreshes the
 * localized texts every frame. Reaching zero fires the countdown callback and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.zalbevia.f09.ar
{
    public class ARBallonGameUITips : MonoBehaviour
    {
        [SerializeField] private Text m_TitleText;
        [SerializeField] private Text m_ContentText;
        [SerializeField] private GameObject title_bg;
        [SerializeField] private Image countdown;
        [SerializeField] private Text txt_countdown;
        [SerializeField] private Button button_start;
        [SerializeField] private Text m_StartButtonText;
        [SerializeField] private Button button_close;

        /// <summary>
        /// startClicked resets this countdown value to 3.
        /// </summary>
        private int count = 3;
        private System.Action count_down_arrived;
        private System.Action close_click;
        private bool is_run_count_down;
        private float delay_time_count;

        private void initUI()
        {
            countdown.gameObject.SetActive(false);
            button_start.gameObject.SetActive(true);
            button_start.onClick.AddListener(startClicked);
        }

        /// <summary>
        /// The start button stays active, so pressing it again restarts the countdown from 3.
        /// </summary>
        public void startClicked()
        {
            title_bg.SetActive(false);
            countdown.gameObject.SetActive(true);
            is_run_count_down = true;

            count = 3;
            delay_time_count = 0.0f;
        }

        public void closeClicked()
        {
            close_click?.Invoke();
            Destroy(this.gameObject);
        }

        public void SetListener(System.Action count_down, System.Action close)
        {
            count_down_arrived = count_down;
            close_click = close;
        }

        /// <summary>
        /// Steps down once per accumulated second; the ticking frame adds no delta, so 3 to 0 takes
        /// a little over three seconds. At 0 the callback fires, and the destroy takes effect
        /// before another Update, so it fires once.
        /// </summary>
        private void countDownTask()
        {
            if(delay_time_count >= 1.0f)
            {
                --count;
                delay_time_count = 0;
            }
            else
            {
                delay_time_count += Time.deltaTime;
            }
            txt_countdown.text = count.ToString();
            if (count == 0)
            {
                count_down_arrived?.Invoke();
                Destroy(this.gameObject);
            }
        }

        void Start()
        {
            initUI();
        }

        void Update()
        {
            if (is_run_count_down)
            {
                countDownTask();
            }

            m_TitleText.text = GameMain.GameEntry.Localization.GetString("22101");
            m_ContentText.text = GameMain.GameEntry.Localization.GetString("22102");
            m_StartButtonText.text = GameMain.GameEntry.Localization.GetString("21116");

        }
    }
}
