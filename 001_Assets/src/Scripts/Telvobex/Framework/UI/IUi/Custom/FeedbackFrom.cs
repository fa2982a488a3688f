/*
 * Runs a feedback form panel with a feedback-type toggle group, a flight-log file picker, a
 * question text field and six picture slots loaded from disk. Awake wires every button once; the
 * owner calls Initialized to reset the form, OnUpdate repeatedly to unlock picture slots and
 * restyle the log button, and Shutdown (also used by Return and Submit) to clear the state and
 * hide the panel. The picture state is shared by the per-slot handlers, the loader and OnUpdate:
 * m_CurrentPressedIndex tells the loader which slot to fill, and m_CurrentPictureIndex tells
 * OnUpdate how many slots are open.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class FeedbackPanel : MonoBehaviour
    {
        [SerializeField] private Button m_ReturnButton = null;

        [Header("反馈类型")] [SerializeField] private Toggle m_BugToggle = null;
        [SerializeField] private Toggle m_SoftwareToggle = null;
        [SerializeField] private Toggle m_HardwareToggle = null;
        [SerializeField] private Toggle m_OtherToggle = null;

        [Header("日志下载")] [SerializeField] private Button m_SelectButton = null;
        [SerializeField] private Text m_SelectButtonText = null;
        [SerializeField] private Text m_FlightLogText = null;
        /// <summary>
        /// Set only after a log file is chosen in the dialog, and cleared on every press of the
        /// select button, in Initialized and in Shutdown.
        /// </summary>
        private string m_FlightLogFilePath = null;

        [Header("问题描述")] [SerializeField] private InputField m_QuestionInputField = null;

        [SerializeField] private Sprite m_NormalSprite = null;
        [SerializeField] private Sprite m_SelectSprite = null;
        /// <summary>
        /// Blue fill for the log button while a drone is linked; m_ConnectColor is the orange fill
        /// shown when none is linked.
        /// </summary>
        private Color m_SelectColor = new Color(86f / 255f, 162f / 255f, 1, 1);
        private Color m_ConnectColor = new Color(253f / 255f, 145f / 255f, 56f / 255f, 1);
        /// <summary>
        /// Awake indexes slots 0 to 5 and Initialized indexes m_Pictures by this array's length, so
        /// the inspector array must hold exactly six buttons.
        /// </summary>
        [Header("截图/照片")] [SerializeField] private Button[] m_PictureButtons = new Button[6];
        /// <summary>
        /// Loaded sprite per slot, parallel to m_PictureButtons; null means the slot is empty and
        /// shows m_SelectSprite.
        /// </summary>
        private readonly Sprite[] m_Pictures = new Sprite[6];
        /// <summary>
        /// Highest slot index that OnUpdate makes clickable, kept in 0..5.
        /// </summary>
        private int m_CurrentPictureIndex;
        /// <summary>
        /// Slot whose handler is running; OnPictureButtonClickEvent reads it to know where to store
        /// the loaded sprite.
        /// </summary>
        private int m_CurrentPressedIndex;

        [Space(5f)] [SerializeField] private Button m_SubmitButton = null;

        private void Awake()
        {
            // Clearing first keeps the handlers from stacking up if this setup runs again on the
            // same buttons.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_SelectButton.onClick.RemoveAllListeners();
            m_SelectButton.onClick.AddListener(OnSelectButtonClickEvent);

            // Each slot gets its own handler, because a handler must record its slot index before
            // it calls the shared loader.
            m_PictureButtons[0].onClick.RemoveAllListeners();
            m_PictureButtons[0].onClick.AddListener(OnPictureButton01ClickEvent);

            m_PictureButtons[1].onClick.RemoveAllListeners();
            m_PictureButtons[1].onClick.AddListener(OnPictureButton02ClickEvent);

            m_PictureButtons[2].onClick.RemoveAllListeners();
            m_PictureButtons[2].onClick.AddListener(OnPictureButton03ClickEvent);

            m_PictureButtons[3].onClick.RemoveAllListeners();
            m_PictureButtons[3].onClick.AddListener(OnPictureButton04ClickEvent);

            m_PictureButtons[4].onClick.RemoveAllListeners();
            m_PictureButtons[4].onClick.AddListener(OnPictureButton05ClickEvent);

            m_PictureButtons[5].onClick.RemoveAllListeners();
            m_PictureButtons[5].onClick.AddListener(OnPictureButton06ClickEvent);

            m_SubmitButton.onClick.RemoveAllListeners();
            m_SubmitButton.onClick.AddListener(OnSubmitButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            Shutdown();
        }

        private void OnSelectButtonClickEvent()
        {
            // The previous selection is dropped before anything else, so a cancelled dialog or a
            // missing link leaves no log selected.
            m_FlightLogFilePath = null;
            m_FlightLogText.text = null;
            // With no linked drone, the button sends the user to the Wi-Fi settings instead of
            // opening a file dialog.
            if (GameEntry.DroneMgr.LinkedPlane == null)
            {
                WiFiUtility.OpenWiFiSettings();
            }
            else
            {
                string userId = GameEntry.Setting.GetString("UserId", "NullValue");
                // The dialog starts in a per-user folder under persistentDataPath, using
                // "NullValue" as the folder name when no UserId is saved.
                string path = DialogUtility.OpenLogDialog(Application.persistentDataPath + "/" + userId + "/");
                if (string.IsNullOrEmpty(path)) return;
                m_FlightLogFilePath = path;
                // Only '/' counts as a separator, so "a/b/log.txt" splits into three parts and
                // shows "log.txt".
                string[] flightLogPaths = path.Split("/".ToCharArray());
                int len = flightLogPaths.Length;
                string flightLogFileName = flightLogPaths[len - 1];
                m_FlightLogText.text = flightLogFileName;
            }
        }

        /// <summary>
        /// Slot 0 handler; the five handlers below follow the same steps with indexes 1 to 5.
        /// </summary>
        private void OnPictureButton01ClickEvent()
        {
            int index = 0;
            m_CurrentPressedIndex = index;
            if (OnPictureButtonClickEvent())
            {
                // Each successful load opens one more slot, whichever slot was pressed; after six
                // successes the index stays at 5.
                m_CurrentPictureIndex = Mathf.Clamp(++m_CurrentPictureIndex, 0, 5);
                {
                    m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
                }
            }
            else
            {
                m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
            }
        }

        private void OnPictureButton02ClickEvent()
        {
            int index = 1;
            m_CurrentPressedIndex = index;
            if (OnPictureButtonClickEvent())
            {
                m_CurrentPictureIndex = Mathf.Clamp(++m_CurrentPictureIndex, 0, 5);
                {
                    m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
                }
            }
            else
            {
                m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
            }
        }

        private void OnPictureButton03ClickEvent()
        {
            int index = 2;
            m_CurrentPressedIndex = index;
            if (OnPictureButtonClickEvent())
            {
                m_CurrentPictureIndex = Mathf.Clamp(++m_CurrentPictureIndex, 0, 5);
                {
                    m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
                }
            }
            else
            {
                m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
            }
        }

        private void OnPictureButton04ClickEvent()
        {
            int index = 3;
            m_CurrentPressedIndex = index;
            if (OnPictureButtonClickEvent())
            {
                m_CurrentPictureIndex = Mathf.Clamp(++m_CurrentPictureIndex, 0, 5);
                {
                    m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
                }
            }
            else
            {
                m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
            }
        }

        private void OnPictureButton05ClickEvent()
        {
            int index = 4;
            m_CurrentPressedIndex = index;
            if (OnPictureButtonClickEvent())
            {
                m_CurrentPictureIndex = Mathf.Clamp(++m_CurrentPictureIndex, 0, 5);
                {
                    m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
                }
            }
            else
            {
                m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
            }
        }

        private void OnPictureButton06ClickEvent()
        {
            int index = 5;
            m_CurrentPressedIndex = index;
            if (OnPictureButtonClickEvent())
            {
                m_CurrentPictureIndex = Mathf.Clamp(++m_CurrentPictureIndex, 0, 5);
                {
                    m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
                }
            }
            else
            {
                m_PictureButtons[index].image.overrideSprite = m_Pictures[index] == null ? this.m_SelectSprite : m_Pictures[index];
            }
        }

        /// <summary>
        /// Opens a picture dialog, decodes the returned bytes into a 160x160 sprite and stores it
        /// in the pressed slot, returning false when nothing was picked or the bytes could not be
        /// decoded.
        /// </summary>
        private bool OnPictureButtonClickEvent()
        {
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");
            byte[] bytes = DialogUtility.OpenPictureDialog(Application.persistentDataPath + "/" + userId + "/");
            if (bytes == null || bytes.Length == 0)
            {
                Debug.Log($"加载图片{m_CurrentPressedIndex}失败!");
                return false;
            }
            // The 10x10 size is only a starting size, because LoadImage resizes the texture to the
            // decoded image.
            Texture2D tx = new Texture2D(10, 10, TextureFormat.ARGB32, false);
            if (tx.LoadImage(bytes) == false)
            {
                Debug.Log($"加载图片{m_CurrentPressedIndex}失败!");
                return false;
            }
            // Pictures of any size or aspect ratio are stretched to 160x160 thumbnails.
            tx = ScaleTexture(tx, 160, 160);
            // The sprite covers the whole texture, and a pivot of (0.5, 0.5) centres it.
            Sprite picture = Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), 0.5f * Vector2.one);
            m_Pictures[m_CurrentPressedIndex] = picture;
            Debug.Log($"加载图片{m_CurrentPressedIndex}完成!");


            return picture != null;
        }

        /// <summary>
        /// Resamples source into a new texture of the target size in the same format, one bilinear
        /// sample per target pixel.
        /// </summary>
        private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
        {
            Texture2D sacleTex = new Texture2D(targetWidth, targetHeight, source.format, false);
            for (int i = 0; i < sacleTex.height; i++)
            {
                for (int j = 0; j < sacleTex.width; j++)
                {
                    // The coordinates are normalised: with a width of 160, column 80 samples u =
                    // 0.5 and the last column samples 159/160, so u never reaches 1.
                    Color newColor = source.GetPixelBilinear((float)j / (float)sacleTex.width, (float)i / (float)sacleTex.height);
                    sacleTex.SetPixel(j, i, newColor);
                }
            }
            // Apply sends the SetPixel changes to the GPU; without it the new texture would not
            // show the scaled pixels.
            sacleTex.Apply();
            return sacleTex;
        }

        /// <summary>
        /// Submit closes the panel the same way Return does, clearing the log path and the
        /// pictures.
        /// </summary>
        private void OnSubmitButtonClickEvent()
        {
            Shutdown();
        }

        /// <summary>
        /// Resets the form to its starting state: the bug type selected, an empty log and question,
        /// no pictures, and only the first slot open.
        /// </summary>
        public void Initialized()
        {
            m_BugToggle.isOn = true;
            m_SoftwareToggle.isOn = m_HardwareToggle.isOn = m_OtherToggle.isOn = false;

            m_FlightLogText.text = null;
            m_FlightLogFilePath = null;

            m_QuestionInputField.text = null;

            m_CurrentPictureIndex = m_CurrentPressedIndex = 0;
            for (int i = 0; i < m_PictureButtons.Length; i++)
            {
                m_Pictures[i] = null;
                // Only slot 0 starts clickable with the select sprite; the others show
                // m_NormalSprite and ignore clicks until OnUpdate opens them.
                if (i == 0)
                {
                    m_PictureButtons[i].image.overrideSprite = m_SelectSprite;
                    m_PictureButtons[i].image.raycastTarget = true;
                }
                else
                {
                    m_PictureButtons[i].image.overrideSprite = m_NormalSprite;
                    m_PictureButtons[i].image.raycastTarget = false;
                }
            }
        }

        /// <summary>
        /// Unity does not call this method by itself, so the owner must call it for slots to open
        /// and for the log button to follow the link state.
        /// </summary>
        public void OnUpdate()
        {
            // The loop runs up to and including m_CurrentPictureIndex; at 2, slots 0, 1 and 2 are
            // made clickable and show their picture or the select sprite.
            for (int i = 0; i < m_CurrentPictureIndex + 1; i++)
            {
                if (m_PictureButtons[i].image.raycastTarget == false)
                {
                    m_PictureButtons[i].image.raycastTarget = true;
                }
                if (m_Pictures[i] == null)
                {
                    m_PictureButtons[i].image.overrideSprite = m_SelectSprite;
                }
                else
                {
                    m_PictureButtons[i].image.overrideSprite = m_Pictures[i];
                }
            }

            // 选择日志文件按钮是否颜色正常
            bool isConnnected = GameEntry.DroneMgr.LinkedPlane != null;
            // The colour and the localised label (key "11314" when linked, "11308" when not) are
            // chosen from the same link check.
            m_SelectButton.image.color = isConnnected ? m_SelectColor : m_ConnectColor;
            m_SelectButtonText.text = isConnnected ? GameEntry.Localization.GetString("11314") : GameEntry.Localization.GetString("11308");
        }

        /// <summary>
        /// Clears the log path and all pictures, then hides the panel; the toggles, the question
        /// text and the slot sprites are reset only by Initialized.
        /// </summary>
        public void Shutdown()
        {
            m_FlightLogFilePath = null;
            for (int i = 0; i < m_Pictures.Length; i++)
            {
                m_Pictures[i] = null;
            }
            gameObject.SetActive(false);
        }
    }
}
