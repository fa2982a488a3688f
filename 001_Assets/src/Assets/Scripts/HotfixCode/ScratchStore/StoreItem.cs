/*
 * Drives one entry in the dance step store list: it shows a step's name, type, drone count and
 * duration, fetches its preview image and zip, and gates its buttons on whether the step is on
 * disk. The owner calls Initialize with a DanceStepInfo and then OnUpdate with the store mode.
 * OnUpdate derives the per-user zip, extraction and preview paths, re-derives the downloaded flag
 * from the extraction folder and sets which buttons show. Shutdown clears everything so the item
 * can be reused. Clicks either hand the selection to ProcedureMain, open the simulation form, or
 * raise events for the owning form to handle.
 */
using System;
using System.ComponentModel;
using System.IO;
using DG.Tweening;
using GameFramework;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 舞步库界面的舞步项
    /// </summary>
    public class StoreItem : MonoBehaviour
    {
        /// <summary>
        /// Raised once a step has been chosen with the background button; this item always passes
        /// ignoreFade true and 0.3 seconds.
        /// </summary>
        public delegate void CloseStoreFormDelegate(bool ignoreFade, float duration = 0.3f);
        public event CloseStoreFormDelegate CloseStoreFormEvent = null;
        
        /// <summary>
        /// Raised by the placement button with the extraction folder, the mode and the step info,
        /// always with centered alignment.
        /// </summary>
        public delegate void RefreshPlacementPanelDelegate(string danceStepFolderPath, StoreMode storeMode, DanceStepInfo danceStepInfo, TextAlignment alignment);
        public event RefreshPlacementPanelDelegate RefreshPlacementPanelEvent;
        
        /// <summary>
        /// Raised by the preview button with true and the preview image path; this item never
        /// raises it with false.
        /// </summary>
        public delegate void RefreshGIFRawImageDelegate(bool active, string gifFilePath);
        public event RefreshGIFRawImageDelegate RefreshGIFRawImageEvent = null;
        
        /// <summary>
        /// Raised after the zip and the extraction folder have been deleted.
        /// </summary>
        public delegate void RefreshDanceStepInfosDelegate();
        public event RefreshDanceStepInfosDelegate RefreshDanceStepInfosEvent = null;

        /// <summary>
        /// 舞步信息
        /// </summary>
        private DanceStepInfo m_DanceStepInfo;

        /// <summary>
        /// ZIP文件夹名称(含斜杠)
        /// </summary>
        private string m_ZipFolderName;
        
        /// <summary>
        /// ZIP文件路径(含文件名)
        /// </summary>
        private string m_ZipFilePath;

        /// <summary>
        /// 舞步文件夹路径(含斜杠)
        /// </summary>
        private string m_DanceStepFolderPath;

        /// <summary>
        /// 舞步预览图文件夹名称(含斜杠)
        /// </summary>
        private string m_PreviewFolderName;
        
        /// <summary>
        /// 舞步预览图文件路径(含文件名)
        /// </summary>
        private string m_PreviewFilePath;

        /// <summary>
        /// 是否已经下载
        /// </summary>
        private bool m_Downloaded;
        
        /// <summary>
        /// 是否正在下载
        /// </summary>
        private bool m_Downloading;

        /// <summary>
        /// 正在下载的ZIP文件路径
        /// </summary>
        private string m_DownloadingZipFilePath;

        /// <summary>
        /// 背景按钮
        /// </summary>
        [SerializeField]
        private Button m_BackgroundButton = null;

        /// <summary>
        /// 舞步预览图
        /// </summary>
        [SerializeField, Tooltip("舞步预览图")]
        private RawImage m_GIFPreviewRawImage = null;

        /// <summary>
        /// 默认舞步预览图
        /// </summary>
        [SerializeField]
        private Texture m_DefaultGIFPreviewTexture = null;
        
        /// <summary>
        /// 舞步预览图
        /// </summary>
        private Texture2D m_GIFPreviewTexture = null;
        
        /// <summary>
        /// 摆放图预览按钮
        /// </summary>
        [SerializeField, Tooltip("摆放图预览按钮")]
        private Button m_PlacementButton = null;

        /// <summary>
        /// 预览舞步按钮
        /// </summary>
        [Space(3f), SerializeField, Tooltip("预览舞步按钮")]
        private Button m_GIFPreviewButton = null;
        
        /// <summary>
        /// 下载按钮
        /// </summary>
        [Space(3f), SerializeField, Tooltip("下载按钮")]
        private Button m_DownloadButton = null;

        /// <summary>
        /// 显示下载按钮内的下载图标
        /// </summary>
        [SerializeField, Tooltip("显示下载按钮内的下载图标")]
        private Image m_DownloadImage = null;
        
        /// <summary>
        /// 显示下载按钮内的加载动画
        /// </summary>
        [SerializeField, Tooltip("显示下载按钮内的加载动画")]
        private Image m_LoadingImage = null;
        
        /// <summary>
        /// 仿真按钮
        /// </summary>
        [Space(3f), SerializeField, Tooltip("仿真按钮")]
        private Button m_SimulationButton = null;

        /// <summary>
        /// 删除舞步按钮
        /// </summary>
        [SerializeField, Tooltip("删除舞步按钮")]
        private Button m_DeleteDanceButton = null;

        /// <summary>
        /// 舞步名称
        /// </summary>
        [Space(5f), SerializeField, Tooltip("舞步名称")]
        private Text m_DanceNameText = null;

        /// <summary>
        /// 舞步类型
        /// </summary>
        [SerializeField, Tooltip("舞步类型")]
        private Text m_DanceTypeText = null;

        /// <summary>
        /// 舞步内无人机数量
        /// </summary>
        [SerializeField, Tooltip("舞步内无人机数量")]
        private Text m_DroneNumberText = null;

        /// <summary>
        /// 舞步时长
        /// </summary>
        [SerializeField, Tooltip("舞步时长")]
        private Text m_DanceTimeText = null;

        /// <summary>
        /// 舞步库模式
        /// </summary>
        private StoreMode m_StoreMode = StoreMode.Universal;
        
        /// <summary>
        /// 注册按钮单击事件
        /// </summary>
        private void Awake()
        {
            // Listeners are added once per component; Initialize and Shutdown reuse the item
            // without touching them.
            m_BackgroundButton.onClick.AddListener(OnBackgroundButtonClickEvent);
            m_PlacementButton.onClick.AddListener(OnPlacementButtonClickEvent);
            m_GIFPreviewButton.onClick.AddListener(OnGIFPreviewButtonClickEvent);
            m_DownloadButton.onClick.AddListener(OnDownloadButtonClickEvent);
            m_SimulationButton.onClick.AddListener(OnSimulationButtonClickEvent);
            m_DeleteDanceButton.onClick.AddListener(OnDeleteDanceButtonClickEvent);
        }
        
        /// <summary>
        /// 背景按钮单击事件
        /// </summary>
        private void OnBackgroundButtonClickEvent()
        {
            // Selection needs the step on disk. In Program mode CheckDownloaded always sets this
            // flag; in other modes it follows the extraction folder or a finished download.
            if (!m_Downloaded)
            {
                return;
            }
            // Outside Program mode the zip's MD5 must match the expected one. Otherwise a tip is
            // shown whose predicate turns true 2.5 seconds after startTime, and nothing is
            // selected.
            if (!m_StoreMode.Equals(StoreMode.Program) && !CheckFullFile())
            {
                System.DateTime startTime = System.DateTime.Now;
                string tipText = GameEntry.Localization.GetString("61007");
                GameEntry.ShowMessageMgr.ShowTip(tipText, () => (System.DateTime.Now - startTime).TotalSeconds >= 2.5, TipItem.TipsLevel.Black);
                return;
            }
            // Expects the current procedure to be ProcedureMain; the chosen step, its folder and
            // the mode are stored there for later forms to read.
            ProcedureMain procedureMain = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
            procedureMain.DanceStepInfo = m_DanceStepInfo;
            procedureMain.DanceStepFolderPath = m_DanceStepFolderPath;
            procedureMain.StoreMode = m_StoreMode;
            string danceName = GameEntry.ExternalData.GetDanceStepName(m_DanceStepInfo);
            System.DateTime now = System.DateTime.Now;
            // The localized format receives the display name as {0} and the drone count as {1}.
            string Content = string.Format(GameEntry.Localization.GetString("60075"), danceName, m_DanceStepInfo.dronenum);
            GameEntry.ShowMessageMgr.ShowTip(Content, () => (System.DateTime.Now - now).TotalSeconds >= 2.5, TipItem.TipsLevel.Black);
            CloseStoreFormEvent?.Invoke(true, 0.3f);
        }
        
        /// <summary>
        /// 摆放图预览按钮单击事件
        /// </summary>
        private void OnPlacementButtonClickEvent()
        {
            // Same integrity gate as the background button, but without checking m_Downloaded; the
            // button is shown only once CheckDownloaded has seen the step as downloaded.
            if (!m_StoreMode.Equals(StoreMode.Program) && !CheckFullFile())
            {
                System.DateTime startTime = System.DateTime.Now;
                string tipText = GameEntry.Localization.GetString("61007");
                GameEntry.ShowMessageMgr.ShowTip(tipText, () => (System.DateTime.Now - startTime).TotalSeconds >= 2.5, TipItem.TipsLevel.Black);
                return;
            }
            RefreshPlacementPanelEvent?.Invoke(m_DanceStepFolderPath, m_StoreMode, m_DanceStepInfo, TextAlignment.Center);
        }

        /// <summary>
        /// 显示预览GIF按钮单击事件
        /// </summary>
        private void OnGIFPreviewButtonClickEvent()
        {
            if (!m_StoreMode.Equals(StoreMode.Program) && !CheckFullFile())
            {
                System.DateTime startTime = System.DateTime.Now;
                string tipText = GameEntry.Localization.GetString("61007");
                GameEntry.ShowMessageMgr.ShowTip(tipText, () => (System.DateTime.Now - startTime).TotalSeconds >= 2.5, TipItem.TipsLevel.Black);
                return;
            }
            RefreshGIFRawImageEvent?.Invoke(true, m_PreviewFilePath);
        }
        
        /// <summary>
        /// 下载按钮单击事件
        /// </summary>
        private void OnDownloadButtonClickEvent()
        {
            // A second click while a download runs is ignored, so each item has at most one zip
            // download in flight.
            if (m_Downloading)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_DanceStepInfo.fileUrl))
            {
                Debug.LogError($"舞步库界面,下载舞步界时舞步编号{m_DanceStepInfo.fileUrl}为空值,无法下载!");
                return;
            }
            // Without network only a tip is shown; the flags are left unchanged so the download
            // button stays usable.
            if (!GameEntry.Http.NetworkReachable)
            {
                string tipText = GameEntry.Localization.GetString("30124");
                System.DateTime startTime = System.DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(tipText, () => (System.DateTime.Now - startTime).TotalSeconds >= 2.5, TipItem.TipsLevel.Black);
                return;
            }
            // The zip folder is per user and may not exist before the first download.
            if (!Directory.Exists(m_ZipFolderName))
            {
                Directory.CreateDirectory(m_ZipFolderName);
            }
            m_Downloaded = false;
            m_Downloading = true;
            // Records which zip this download writes, so OnZipFileDownloadCompleted can drop a
            // callback that arrives after the item was refreshed for another step or shut down.
            m_DownloadingZipFilePath = m_ZipFilePath;
            DownloadUtility.WebClientDownloadFileAsync(m_DanceStepInfo.fileUrl, m_ZipFilePath, OnZipFileDownloadCompleted);
        }

        /// <summary>
        /// 仿真按钮单击事件
        /// </summary>
        private void OnSimulationButtonClickEvent()
        {
            // Same integrity gate; then the selection is stored in ProcedureMain, which is also
            // passed as user data to the simulation form.
            if (!m_StoreMode.Equals(StoreMode.Program) && !CheckFullFile())
            {
                System.DateTime startTime = System.DateTime.Now;
                string tipText = GameEntry.Localization.GetString("61007");
                GameEntry.ShowMessageMgr.ShowTip(tipText, () => (System.DateTime.Now - startTime).TotalSeconds >= 2.5, TipItem.TipsLevel.Black);
                return;
            }
            ProcedureMain procedureMain = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
            procedureMain.DanceStepInfo = m_DanceStepInfo;
            procedureMain.DanceStepFolderPath = m_DanceStepFolderPath;
            procedureMain.StoreMode = m_StoreMode;
            GameEntry.UI.OpenUIForm(UIFormId.SimulationForm, procedureMain);
        }
        
        /// <summary>
        /// 删除舞步按钮单击事件
        /// </summary>
        private void OnDeleteDanceButtonClickEvent()
        {
            // Removes both the zip and the extracted folder, so the next CheckDownloaded finds no
            // folder and the item returns to the download state.
            if (File.Exists(m_ZipFilePath))
            {
                File.Delete(m_ZipFilePath);
            }
            if (!string.IsNullOrEmpty(m_DanceStepFolderPath))
            {
                DirectoryInfo danceStepDirectory = new DirectoryInfo(m_DanceStepFolderPath);
                if (danceStepDirectory.Exists)
                {
                    danceStepDirectory.Delete(true);
                }
            }
            m_Downloaded = m_Downloading = false;
            RefreshDanceStepInfosEvent?.Invoke();
        }
        
        /// <summary>
        /// 检查下载的文件是否完整
        /// </summary>
        /// <returns></returns>
        private bool CheckFullFile()
        {
            // Hashes the local zip and compares it with the md5 in DanceStepInfo. An empty value
            // on either side counts as incomplete, so a missing zip or a step without md5 never
            // passes.
            string md5 = FileUtility.GetFileMD5(m_ZipFilePath, 32768, false);
            return !(string.IsNullOrEmpty(md5) || string.IsNullOrEmpty(m_DanceStepInfo.md5) || m_DanceStepInfo.md5 != md5);
        }
        
        /// <summary>
        /// 接收文件下载完成的回调
        /// </summary>
        /// <param name="e"></param>
        private async void OnZipFileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // m_ZipFilePath changes on refresh and is nulled on Shutdown. If it no longer equals
            // the path recorded when the download started, the result belongs to an earlier step
            // and is ignored.
            if (m_ZipFilePath != m_DownloadingZipFilePath)
            {
                return;
            }
            // A null args object is treated as success. An error or cancellation clears the busy
            // flag so the download button works again.
            if (e != null && (e.Error != null || e.Cancelled))
            {
                Debug.LogError($"舞步库界面,ZIP文件下载失败,文件路径:{m_ZipFilePath}!");
                m_Downloading = false;
                return;
            }
            Debug.Log($"舞步库界面,ZIP文件下载完成的回调,文件路径:{m_ZipFilePath}!");
            try
            {
                // The method returns to its caller at this await and resumes here when extraction
                // into the step folder finishes.
                await FileUtility.DecompressedAsync(m_ZipFilePath, m_DanceStepFolderPath, new string[1]{".jpg"});
            }
            catch (Exception)
            {
                // A partly extracted folder is removed because CheckDownloaded counts any existing
                // folder as downloaded.
                if (Directory.Exists(m_DanceStepFolderPath)) Directory.Delete(m_DanceStepFolderPath, true);
                m_Downloading = false;
                return;
            }
            // The flags only change what is on screen at the next OnUpdate, which calls
            // UpdateDownloadIcon.
            m_Downloaded = true;
            m_Downloading = false;
        }
        
        /// <summary>
        /// 预览文件下载完成的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewFileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Both paths through DownloadOrDisplayPreviewImage end here, and the shown texture is
            // set to the default one whatever the download result.
            m_GIFPreviewRawImage.texture = m_DefaultGIFPreviewTexture;
        }

        

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="danceStepInfo"></param>
        public void Initialize(DanceStepInfo danceStepInfo)
        {
            // Resets both flags so state from a previous step does not carry over; paths and
            // labels are filled only by the next OnUpdate.
            m_DanceStepInfo = danceStepInfo;
            m_Downloaded = m_Downloading = false;
            m_GIFPreviewRawImage.texture = m_DefaultGIFPreviewTexture;
        }
        
        /// <summary>
        /// 刷新舞步项状态
        /// </summary>
        public void OnUpdate(StoreMode storeMode)
        {
            // Order matters: RefreshStoreItem derives the folder path that CheckDownloaded tests,
            // and UpdateDownloadIcon reads the flags that CheckDownloaded sets.
            m_StoreMode = storeMode;
            RefreshStoreItem();
            CheckDownloaded();
            UpdateDownloadIcon();
        }

        /// <summary>
        /// 关闭舞步项
        /// </summary>
        public void Shutdown()
        {
            m_DanceStepInfo = new DanceStepInfo();
            m_Downloaded = m_Downloading = false;
            // With m_ZipFilePath null, a late zip callback no longer matches
            // m_DownloadingZipFilePath and is dropped.
            m_ZipFolderName = m_ZipFilePath = m_DanceStepFolderPath = m_PreviewFolderName = m_PreviewFilePath = null;
            // Textures created at runtime are Unity objects that garbage collection does not free,
            // so this one is destroyed here.
            if (m_GIFPreviewTexture != null)
            {
                GameObject.Destroy(m_GIFPreviewTexture);
            }
            m_GIFPreviewTexture = null;
            m_GIFPreviewRawImage.texture = m_DefaultGIFPreviewTexture;
            m_DanceNameText.text = null;
            m_DanceTypeText.text = null;
            m_DroneNumberText.text = null;
            m_DanceTimeText.text = null;
        }
        
        /// <summary>
        /// 刷新舞步库面板节点
        /// </summary>
        private void RefreshStoreItem()
        {
            // Both fields are needed to build the paths; when either is empty, all paths and
            // labels keep their previous values.
            if (string.IsNullOrEmpty(m_DanceStepInfo.fileFullPath) || string.IsNullOrEmpty(m_DanceStepInfo.fileId))
            {
                return;
            }
            UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
            // Files are grouped per user; with no uid they go under a NullValue folder.
            string uId = string.IsNullOrEmpty(userDetailInfo.uid) ? "NullValue" : userDetailInfo.uid;
            // Universal and Authorize steps come as a zip. For a fileFullPath of a/b/dance.zip,
            // the zip is stored at <persistentDataPath>/<uid>/DanceStepZip//dance.zip and
            // extracted to DanceStepZip//dance/.
            if (m_StoreMode == StoreMode.Universal || m_StoreMode == StoreMode.Authorize)
            {
                string fileName = Path.GetFileName(m_DanceStepInfo.fileFullPath);
                m_ZipFolderName = $"{Application.persistentDataPath}/{uId}/DanceStepZip/";
                m_ZipFilePath = m_ZipFolderName + "/" + fileName;
                string folderName = Path.GetFileNameWithoutExtension(fileName);
                string danceStepFolderPath = m_ZipFolderName + "/" + folderName + "/";
                // The folder name comes from DanceStepInfo, so the resolved path must stay
                // strictly inside the zip folder. Otherwise the folder path is nulled,
                // CheckDownloaded then reports not downloaded, and the labels are not filled.
                if (!IsPathInsideFolder(danceStepFolderPath, m_ZipFolderName))
                {
                    m_DanceStepFolderPath = null;
                    return;
                }
                m_DanceStepFolderPath = danceStepFolderPath;
            }
            else
            {
                // Other modes, such as Program, read an existing folder at
                // <persistentDataPath>/<uid>/ScratchDanceSteps//<fileFullPath>. A fileFullPath
                // such as ../x resolves outside that folder and is rejected the same way.
                string danceStepFolderName = $"{Application.persistentDataPath}/{uId}/ScratchDanceSteps/";
                string danceStepFolderPath = danceStepFolderName + "/" + m_DanceStepInfo.fileFullPath;
                if (!IsPathInsideFolder(danceStepFolderPath, danceStepFolderName))
                {
                    m_DanceStepFolderPath = null;
                    return;
                }
                m_DanceStepFolderPath = danceStepFolderPath;
            }
            m_DanceNameText.text = GameEntry.ExternalData.GetDanceStepName(m_DanceStepInfo);
            string fileFullName = Path.GetFileName(m_DanceStepInfo.previewImageFullPath);
            m_PreviewFolderName = $"{Application.persistentDataPath}/{uId}/DanceStepGif/";
            m_PreviewFilePath = m_PreviewFolderName + "/" + fileFullName;
            DownloadOrDisplayPreviewImage();
            // A positionType of 1 selects one localized label, and any other value selects the
            // other.
            bool sensing = m_DanceStepInfo.positionType == 1;
            m_DanceTypeText.text = sensing ? GameEntry.Localization.GetString("60011") : GameEntry.Localization.GetString("60010");
            m_DroneNumberText.text = $"{m_DanceStepInfo.dronenum}";
            // duration is in milliseconds. 3725000 gives 3725 s, which is 1 h, 2 min and 5 s,
            // shown as 01:02:05. 125000 gives 02:05, with no hour field.
            int duration = m_DanceStepInfo.duration / 1000;
            int hours = duration / 3600;
            int minutes = (duration / 60) % 60;
            int seconds = duration % 60;
            if (hours > 0)
            {
                m_DanceTimeText.text = $"{hours:D2}:{minutes:D2}:{seconds:D2}";
            }
            else
            {
                m_DanceTimeText.text = $"{minutes:D2}:{seconds:D2}";
            }
        }

        /// <summary>
        /// 判断路径是否位于指定文件夹之内
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            // Both sides are resolved to full paths, stripped of trailing slashes and given one
            // separator. So folder /a/b matches /a/b/c/ but not /a/bc/, and requiring a longer
            // path also rejects the folder itself.
            string fullFolder = Path.GetFullPath(folder).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            return fullPath.Length > fullFolder.Length && fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
        }

        /// <summary>
        /// 下载预览图或显示预览图
        /// </summary>
        private void DownloadOrDisplayPreviewImage()
        {
            // An existing file or an empty URL skips the download and calls the completion handler
            // directly with null arguments.
            if (File.Exists(m_PreviewFilePath) || string.IsNullOrEmpty(m_DanceStepInfo.previewImageUrl))
            {
                OnPreviewFileDownloadCompleted(null, null);
                return;
            }
            if (!Directory.Exists(m_PreviewFolderName))
            {
                Directory.CreateDirectory(m_PreviewFolderName);
            }
            // The handler runs when the download ends, whatever its outcome.
            DownloadUtility.WebClientDownloadFileAsync(m_DanceStepInfo.previewImageUrl, m_PreviewFilePath, OnPreviewFileDownloadCompleted);
        }

        /// <summary>
        /// 更新下载按钮或加载动画
        /// </summary>
        private void UpdateDownloadIcon()
        {
            // When not downloaded, the download button shows the icon when idle or the loading
            // image while m_Downloading is set, and the buttons that need the files are hidden.
            if (!m_Downloaded)
            {
                m_DownloadButton.gameObject.SetActive(true);
                m_DownloadImage.gameObject.SetActive(!m_Downloading);
                m_LoadingImage.gameObject.SetActive(m_Downloading);
                m_GIFPreviewButton.gameObject.SetActive(false);
                m_SimulationButton.gameObject.SetActive(false);
                m_DeleteDanceButton.gameObject.SetActive(false);
                return;
            }
            m_DownloadButton.gameObject.SetActive(false);
            m_DownloadImage.gameObject.SetActive(false);
            m_LoadingImage.gameObject.SetActive(false);
            //非编程模式下才显示预览舞步按钮
            bool gifPreviewButtonActive = !m_StoreMode.Equals(StoreMode.Program);
            m_GIFPreviewButton.gameObject.SetActive(gifPreviewButtonActive);
            m_SimulationButton.gameObject.SetActive(true);
            m_DeleteDanceButton.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// 显示或隐藏摆放位置预览图按钮
        /// </summary>
        private void ShowOrHideQRLayoutButton(bool downloaded)
        {
            bool active = downloaded;
            // SetActive is called only when the state actually changes.
            if (m_PlacementButton.gameObject.activeSelf != active)
            {
                m_PlacementButton.gameObject.SetActive(active);
            }
        }
        /// <summary>
        /// 检查下载状态
        /// </summary>
        private void CheckDownloaded()
        {
            // This uses m_Downloaded as the previous call left it, before the checks below update
            // it.
            ShowOrHideQRLayoutButton(m_Downloaded);
            // Program mode steps are treated as downloaded, without any folder check.
            if (m_StoreMode.Equals(StoreMode.Program))
            {
                m_Downloaded = true;
                m_Downloading = false;
                return;
            }
            // A null folder path means RefreshStoreItem produced no valid path.
            if (string.IsNullOrEmpty(m_DanceStepFolderPath))
            {
                m_Downloaded = m_Downloading = false;
                return;
            }
            // An item already flagged downloaded keeps its flags, and a missing folder also leaves
            // them unchanged, so a running download keeps its loading state.
            if (m_Downloaded || !Directory.Exists(m_DanceStepFolderPath))
            {
                return;
            }
            // The folder was just seen to exist, so this flags the item as downloaded and clears
            // the busy flag, as for a step extracted in an earlier session.
            bool downloaded = Directory.Exists(m_DanceStepFolderPath);
            m_Downloaded = downloaded;
            m_Downloading = !downloaded;
        }
    }
}
