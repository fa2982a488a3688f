/*
 * Shows a single local file in one panel, as either an image or a video, and hides it again when
 * the return button is pressed. Initialize picks the branch: mode 2 turns on the RawImage and
 * starts a coroutine that loads the file as a texture, and any other mode turns on the video
 * display and passes the path to the video helper. Shutdown stops any image load still running,
 * shuts the video helper down and deactivates the panel.
 */
using RenderHeads.Media.AVProVideo;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GameMain
{
    public class PreviewPanel : MonoBehaviour
    {
        /// <summary>
        /// 预览面板返回按钮
        /// </summary>
        [SerializeField] private Button m_ReturnButton;

        /// <summary>
        /// 图片预览组件
        /// </summary>
        [Space(5)]
        [SerializeField] private RawImage m_PreviewRawImage;
        /// <summary>
        /// 视频预览组件
        /// </summary>
        [SerializeField] private DisplayUGUI m_DisplayUGUI;
        [SerializeField] private VideoPlayerHelper m_VideoPlayerHelper;

        /// <summary>
        /// Holds the running image-load coroutine, or null. PreviewPhoto and Shutdown use it to
        /// stop an unfinished load.
        /// </summary>
        private Coroutine m_Coroutine;

        /// <summary>
        /// 面板唤醒!!!
        /// </summary>
        void Awake()
        {
            // This clears listeners added at runtime so that, from code, the return button has
            // only the Shutdown handler.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
        }

        /// <summary>
        /// 预览面板初始化
        /// </summary>
        /// <param name="mode">预览类型 2图片，其余为视频</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="mediaPathType">视频路径类型</param>
        /// <param name="scaleMode">StretchToFill = 铺满 IGNORE_ASPECT_RATIO</param>
        public void Initialize(int mode, string filePath, MediaPathType mediaPathType = MediaPathType.RelativeToPersistentDataFolder, ScaleMode scaleMode = ScaleMode.StretchToFill)
        {
            //视频
            if (mode != 2)
            {
                // Any mode other than 2, such as 0, 1 or 3, is treated as video.
                m_PreviewRawImage.gameObject.SetActive(false);
                m_DisplayUGUI.gameObject.SetActive(true);
                m_DisplayUGUI.ScaleMode = scaleMode;
                // mediaPathType tells the helper how to resolve filePath. The image branch below
                // ignores it.
                m_VideoPlayerHelper.Initialized(filePath, mediaPathType);
            }
            //图片
            else
            {
                m_PreviewRawImage.gameObject.SetActive(true);
                m_DisplayUGUI.gameObject.SetActive(false);
                PreviewPhoto(filePath);
            }
        }

        /// <summary>
        /// 预览面板关闭
        /// </summary>
        public void Shutdown()
        {
            if (m_Coroutine != null)
                StopCoroutine(m_Coroutine);
            m_Coroutine = null;
            // The video helper is shut down even when the panel was showing an image.
            m_VideoPlayerHelper.Shutdown();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 返回按钮点击事件
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            Shutdown();
        }

        /// <summary>
        /// 预览图片
        /// </summary>
        /// <param name="filePath">文件路径</param>
        private void PreviewPhoto(string filePath)
        {
            if (m_Coroutine != null)
                StopCoroutine(m_Coroutine);
            // Stopping the previous load first means that, after rapid calls, only the latest path
            // can set the texture.
            m_Coroutine = StartCoroutine(LoadThumbTexture(filePath));
        }

        private IEnumerator LoadThumbTexture(string filePath)
        {
            UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture("file://" + filePath);
            yield return webRequest.SendWebRequest();
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture2D = DownloadHandlerTexture.GetContent(webRequest);
                m_PreviewRawImage.texture = texture2D;
            }
            else if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError || webRequest.result == UnityWebRequest.Result.DataProcessingError)
            {
                // On failure only an error is logged, and the RawImage keeps whatever texture it
                // had before.
                Debug.LogError("预览图片失败");
            }
        }
    }
}
