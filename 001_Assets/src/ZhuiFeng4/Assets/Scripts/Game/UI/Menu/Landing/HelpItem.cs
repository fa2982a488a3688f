/*
 * Displays one tutorial video as a list row, with its file name and a muted, looping preview
 * played by an AVPro MediaPlayer. Initialize stores the URL and starts the PreviewVideo coroutine.
 * OnUpdate(pause) disposes the player when paused and restarts the preview when resumed. Shutdown
 * stops and disposes everything. The display stays transparent until playback has really started.
 * A background click passes the URL to the owner.
 */
using System.Collections;
using System.IO;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 新手指引列表单项
    /// </summary>
    public class HelpItem : MonoBehaviour
    {
        /// <summary>
        /// Applied to the display on each Initialize.
        /// </summary>
        [SerializeField]
        private ScaleMode m_ScaleMode = ScaleMode.ScaleToFit;
        #region 私有变量
        // 视频网址
        private string m_Url;
        /// <summary>
        /// Handle of the running preview; each start stops the previous one, so at most one runs.
        /// </summary>
        private Coroutine m_Coroutine;
        #endregion
        /// <summary>
        /// 背景按钮点击事件
        /// </summary>
        public delegate void BackgroundButtonClickDelegate(string url);
        /// <summary>
        /// 背景按钮点击事件
        /// </summary>
        public event BackgroundButtonClickDelegate BackgroundButtonClickEvent;
        #region 序列化字段
        /// <summary>
        /// 背景按钮
        /// </summary>
        [SerializeField]
        private Button m_Background;
        /// <summary>
        /// 视频文件名
        /// </summary>
        [SerializeField]
        private Text m_VideoNameText;
        #region 视频组件
        [Header("视频")]
        [SerializeField]
        private DisplayUGUI m_DisplayUGUI;
        [SerializeField]
        private MediaPlayer m_MediaPlayer;
        #endregion
        #endregion

        private void Awake()
        {
            // The lambda reads m_Url at click time, so it gives the latest Initialize value, or
            // null after Shutdown.
            m_Background.onClick.AddListener(() => BackgroundButtonClickEvent?.Invoke(m_Url));
        }
        /// <summary>
        /// 初始化新手指引列表单项
        /// </summary>
        /// <param name="url">视频保存的本地网址</param>
        public void Initialize(string url)
        {
            m_Url = url;
            // Hidden until PreviewVideo sees playback start.
            m_DisplayUGUI.color = Color.clear;
            m_DisplayUGUI.ScaleMode = m_ScaleMode;
            if (string.IsNullOrEmpty(url))
            {
                // With an empty URL the name is cleared and the method returns before touching any
                // preview already running.
                Debug.LogWarning("新手指引视频网址不能为空值!");
                m_VideoNameText.text = null;
                return;
            }
            // For example "/videos/intro.mp4" gives "intro.mp4".
            string fileName = Path.GetFileName(url);
            m_VideoNameText.text = fileName ?? "";
            //关闭视频
            if (m_Coroutine != null) StopCoroutine(m_Coroutine);
            //预览视频
            m_Coroutine = StartCoroutine(PreviewVideo());
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public void OnUpdate(bool pause)
        {
            // A non-null Control is taken to mean the player is open. Pausing disposes the media
            // fully, and resuming reopens it from m_Url. Repeated calls with the same flag do
            // nothing.
            if (pause && m_MediaPlayer.Control != null)
            {
                if (m_Coroutine != null) StopCoroutine(m_Coroutine);
                m_Coroutine = null;
                m_MediaPlayer.ForceDispose();
            }
            else if (!pause && m_MediaPlayer.Control == null)
            {
                if (m_Coroutine != null) StopCoroutine(m_Coroutine);
                m_Coroutine = StartCoroutine(PreviewVideo());
            }
        }
        /// <summary>
        /// 关闭新手指引单项
        /// </summary>
        public void Shutdown()
        {
            m_Url = null;
            m_VideoNameText.text = null;
            //关闭视频
            if (m_Coroutine != null) StopCoroutine(m_Coroutine);
            m_Coroutine = null;
            m_MediaPlayer.ForceDispose();
            m_DisplayUGUI.color = Color.clear;
        }
        /// <summary>
        /// 播放视频
        /// </summary>
        private IEnumerator PreviewVideo()
        {
            m_DisplayUGUI.color = Color.clear;
            m_MediaPlayer.AutoOpen = true;
            // With AutoStart off and autoPlay false in OpenMedia, the Play call below is the only
            // thing that starts playback.
            m_MediaPlayer.AutoStart = false;
            m_MediaPlayer.Loop = true;
            m_MediaPlayer.AudioMuted = true;
            m_MediaPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, m_Url, false);
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
            m_MediaPlayer.Play();
            //判断视频是否在播放
            while (!m_MediaPlayer.Control.IsPlaying())
                yield return endOfFrame;
            // Revealed only after the first played frame, so no empty frame is shown.
            m_DisplayUGUI.color = Color.white;
        }
    }
}
