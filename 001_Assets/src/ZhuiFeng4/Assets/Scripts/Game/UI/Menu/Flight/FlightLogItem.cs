/*
 * Displays one flight log as a list row and lets the user fetch it into a per-user folder, while
 * the owner of the row does the download itself. Initialize shows the log's name, date and size,
 * creates the folder if needed and picks the button's starting mode. A file already on disk gives
 * mode 2, otherwise the mode comes from CheckDownloadingEvent, otherwise 0. Clicking download
 * raises RefreshDownloadDictEvent with the local path and the URL and switches the button to mode
 * 1. The owner then calls OnUpdate repeatedly, and it checks the disk until the file appears and
 * then switches to mode 2. Shutdown clears the fields so the row can be initialized again.
 */
using System.IO;
using GameFramework;
using UnityEngine;
using UnityEngine.UI;
using Google.Protobuf;

namespace GameMain
{
    /// <summary>
    /// 飞行日志列表项
    /// </summary>
    public class FlightLogItem : MonoBehaviour
    {
        #region 私有变量
        //飞行日志信息
        private LogInfo m_LogInfo;
        #endregion

        #region 序列化字段
        /// <summary>
        /// 背景按钮
        /// </summary>
        [SerializeField]
        private Button m_BackgroundButton;
        /// <summary>
        /// 下载日志文件名文本
        /// </summary>
        [Space(3f)]
        [SerializeField]
        private Text m_LogNameText;
        /// <summary>
        /// 下载日志文件时间和文件大小文本
        /// </summary>
        [SerializeField]
        private Text m_LogDateTimeText;
        /// <summary>
        /// 飞行日志下载按钮
        /// </summary>
        [SerializeField]
        private Button m_DownloadButton;
        /// <summary>
        /// 下载按钮文本
        /// </summary>
        [SerializeField]
        private Text m_DownloadButtonText;
        #endregion

        #region 私有字段
        //下载日志后的本地路径
        private string m_DownloadedPath;
        //记录日志是否已下载到本地
        private bool m_Downloaded;
        //日志下载按钮精灵
        private Sprite m_DownloadSprite;
        //日志已下载按钮精灵
        private Sprite m_DownloadedSprite;
        #endregion

        #region 委托函数声明
        /// <summary>
        /// The handler gets the local target path and the remote URL; this row only reports the
        /// request and does no transfer itself.
        /// </summary>
        public delegate void RefreshDownloadDictDelegate(string filePath, string url);
        /// <summary>
        /// The handler returns the button mode for a path that is not on disk yet, and Initialize
        /// passes that byte straight to UpdateDownloadButtonAndText.
        /// </summary>
        public delegate byte CheckDownloadingDelegate(string filePath);
        #endregion

        #region 事件
        public event RefreshDownloadDictDelegate RefreshDownloadDictEvent;
        /// <summary>
        /// If nothing subscribes, Initialize falls back to mode 0 (not downloaded).
        /// </summary>
        public event CheckDownloadingDelegate CheckDownloadingEvent;
        #endregion
        private void Awake()
        {
            //背景按钮点击事件
            m_BackgroundButton.onClick.RemoveAllListeners();
            // The listeners are cleared first, so a click runs only this handler.
            m_BackgroundButton.onClick.AddListener(OnBackgroundButtonClickEvent);
            //下载按钮点击事件
            m_DownloadButton.onClick.RemoveAllListeners();
            m_DownloadButton.onClick.AddListener(OnDownloadButtonClickEvent);
        }
        //日志存储的父级文件夹
        private string GetRootFolder()
        {
            // On Android logs go to a fixed shared Download path; every other platform uses
            // persistentDataPath.
            var rootFolder = Application.platform switch
            {
                RuntimePlatform.IPhonePlayer => Application.persistentDataPath,
                RuntimePlatform.WindowsPlayer => Application.persistentDataPath,
                RuntimePlatform.Android => "/storage/emulated/0/Download/Hula/",
                RuntimePlatform.WindowsEditor => Application.persistentDataPath,
                _ => Application.persistentDataPath
            };
            var userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
            // Users without a uid share the "NullValue" subfolder. The result always ends in
            // "log/", which Initialize relies on when it appends the file name directly.
            var folder = string.IsNullOrEmpty(userDetailInfo.uid) ? "NullValue" : userDetailInfo.uid;
            string filePath = Utility.Text.Format("{0}/{1}/log/", rootFolder, folder);
            return filePath;
        }
        /// <summary>
        /// 背景按钮点击事件
        /// </summary>
        private void OnBackgroundButtonClickEvent()
        {
            string filePath = GetRootFolder();
            // Opens the same folder that Initialize builds download paths under.
            FolderUtility.OpenFolder(filePath);
        }
        /// <summary>
        /// 日志下载按钮点击事件
        /// </summary>
        private void OnDownloadButtonClickEvent()
        {
            // The button goes to mode 1 as soon as the request is raised, before any data arrives;
            // only OnUpdate seeing the file moves it on to mode 2.
            RefreshDownloadDictEvent?.Invoke(m_DownloadedPath, m_LogInfo.PathUrl);
            //刷新显示按钮和文本的样式
            UpdateDownloadButtonAndText(1);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize(LogInfo logInfo, Sprite downloadSprite, Sprite downloadedSprite)
        {
            m_LogInfo = logInfo;
            m_DownloadSprite = downloadSprite;
            m_DownloadedSprite = downloadedSprite;
            m_LogNameText.text = logInfo.name;
            m_LogDateTimeText.gameObject.SetActive(true);
            // The date and the size are shown on two separate lines of one text.
            m_LogDateTimeText.text = logInfo.date + "\n" + logInfo.size;
            var rootFolder = GetRootFolder();
            //判断文件夹是否存在
            if (!Directory.Exists(rootFolder))
            {
                // Created up front so the later download has a folder to write into and the
                // background click has a folder to open.
                Directory.CreateDirectory(rootFolder);
            }
            //判断文件是否下载到本地
            m_DownloadedPath = rootFolder + logInfo.name;
            m_Downloaded = Downloaded(m_DownloadedPath);
            // ?? binds tighter than ?:, so the order is: a file on disk gives 2, else the
            // handler's answer, else 0 when no handler is subscribed.
            var downloadMode = m_Downloaded ? (byte)2 : CheckDownloadingEvent?.Invoke(m_DownloadedPath) ?? (byte)0;
            UpdateDownloadButtonAndText(downloadMode);
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public void OnUpdate(Sprite downloadSprite, Sprite downloadedSprite)
        {
            // The sprites are stored on every call, but an already downloaded row returns before
            // redrawing, so new sprites show only on a later mode change.
            m_DownloadSprite = downloadSprite;
            m_DownloadedSprite = downloadedSprite;
            if (m_Downloaded)
            {
                // Once the file is seen, checking stops; only Initialize or Shutdown resets
                // m_Downloaded.
                return;
            }
            //判断文件是否下载到本地完成
            m_Downloaded = Downloaded(m_DownloadedPath);
            if (m_Downloaded)
            {
                //刷新显示按钮和文本的样式
                UpdateDownloadButtonAndText(2);
                //刷新媒体库
                FolderUtility.RefreshMediaOnAndroid(m_DownloadedPath);
            }
        }
        /// <summary>
        /// 关闭飞行日志列表项
        /// </summary>
        public void Shutdown()
        {
            m_LogInfo = default;
            m_DownloadedPath = null;
            m_Downloaded = false;
            m_DownloadSprite = m_DownloadedSprite = null;
        }
        //判断日志是否已下载到本地
        private bool Downloaded(string path)
        {
            // A null or empty path (before Initialize or after Shutdown) counts as not downloaded
            // and skips the file system check.
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
        //刷新显示按钮和文本的样式
        private void UpdateDownloadButtonAndText(int downloadMode = 0)
        {
            // Mode 0 enables the button with the download sprite and dark text. Modes 1 and 2
            // disable it with the downloaded sprite and white text and differ only in the
            // localized label. Any other value leaves the button unchanged.
            switch (downloadMode)
            {
                //未下载
                case 0:
                    m_DownloadButton.interactable = true;
                    m_DownloadButton.image.overrideSprite = m_DownloadSprite;
                    m_DownloadButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
                    m_DownloadButtonText.text = GameEntry.Localization.GetString("12305");
                    break;
                //已点击下载，正在下载文件到本地
                case 1:
                    m_DownloadButton.interactable = false;
                    m_DownloadButton.image.overrideSprite = m_DownloadedSprite;
                    m_DownloadButtonText.color = Color.white;
                    m_DownloadButtonText.text = GameEntry.Localization.GetString("12312");
                    break;
                //已下载到本地
                case 2:
                    m_DownloadButton.interactable = false;
                    m_DownloadButton.image.overrideSprite = m_DownloadedSprite;
                    m_DownloadButtonText.color = Color.white;
                    m_DownloadButtonText.text = GameEntry.Localization.GetString("12334");
                    break;
            }
        }
    }
}
