/*
 * Drives a gallery screen that lists videos and photos in three modes, either from an aircraft
 * reached over HTTP or from per-user folders under the persistent data path.
 * UpdateAerialBattleAndPictureButtonSprite is the hub: it resets paging and selection, then either
 * scans local files or starts a paged web request whose JSON reply is merged into SnapInfos and
 * handed to the scroll view. Reaching the bottom of the list requests the next page, and a change
 * in link state seen each frame reloads the current mode. The batch-delete selection lives in
 * ToggleOnSnapInfoDict, which item toggles and the garbage panel fill. Deletion removes local
 * files, sends remote delete requests and waits on a response counter before reloading, and the
 * event subscriptions made in OnOpen are removed in OnClose.
 */
using GameFramework;
using GameFramework.Event;
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Application = UnityEngine.Application;

namespace GameMain
{
    public class PhotographsForm : UGuiForm
    {
        /// <summary>
        /// Snaps currently ticked for batch deletion, keyed by snap name so a repeated toggle
        /// replaces an entry rather than adding a second one; its count is also the target the
        /// post-delete wait compares m_DeleteResponseCount against.
        /// </summary>
        public readonly Dictionary<string, SnapInfo> ToggleOnSnapInfoDict = new Dictionary<string, SnapInfo>();

        /// <summary>
        /// Path-to-int caches read and written by the public Contains and Update methods below;
        /// they are cleared only in OnRecycle, not in OnClose, so their entries survive a close and
        /// reopen of the form.
        /// </summary>
        private readonly Dictionary<string, int> m_ThumbDict = new Dictionary<string, int>();
        private readonly Dictionary<string, int> m_PhotoDict = new Dictionary<string, int>();

        /// <summary>
        /// Bounds in seconds for the post-delete wait: it never ends before the minimum and always
        /// ends by the maximum, even if some responses never arrive.
        /// </summary>
        private readonly float m_DeleteMinWaitTime = 1.0f;
        private readonly float m_DeleteMaxWaitTime = 10.0f;
        /// <summary>
        /// Extra delay in seconds added after every web request completes; the refreshing panel is
        /// shown before it and hidden after it, so it stays up at least this long.
        /// </summary>
        private readonly float m_DelayRefreshMaxTime = 2.0f;

        [Header("返回")]
        [SerializeField]
        private Image m_ReturnBackground = null;
        [SerializeField]
        private Button m_ReturnButton = null;


        [Header("视频、照片")]
        [SerializeField]
        private Button m_AerialButton = null;
        [SerializeField]
        private Button m_BattleButton = null;
        [SerializeField]
        private Button m_PictureButton = null;
        [SerializeField]
        private Sprite m_SelectedSprite = null;
        [SerializeField]
        private Sprite m_DefaultSprite = null;
        /// <summary>
        /// Mode whose media is listed; it is cast to byte when passed to cells and the preview
        /// panel, so those receive PhotoMode's byte values.
        /// </summary>
        private PhotoMode m_CurrentMode = PhotoMode.Aerial;
        /// <summary>
        /// Only one listing request coroutine is kept; it is stopped before a new one starts, on an
        /// unlinked mode switch and when the form closes.
        /// </summary>
        private Coroutine m_Coroutine = null;
        /// <summary>
        /// Zero-based page index sent in the listing URL; reset to 0 on every mode switch and
        /// advanced once per reply that reaches parsing.
        /// </summary>
        private int m_NextPage = 0;

        [Header("在iOS系统下同步数据")]
        [SerializeField]
        private Button m_iOSSyncButton = null;
        /// <summary>
        /// True while the iOS sync runs; UpdatePhotoItems holds back link-change reloads until it
        /// is false again.
        /// </summary>
        private bool m_SynchingOniOS = false;

        [Header("视频相册循环滚动区")]
        [SerializeField]
        private PhotoScrollView m_PhotoScrollView = null;

        /// <summary>
        /// Counter passed by reference into RefreshCircularScrollViewCellCount each frame; OnUpdate
        /// loads the current mode when it equals 2, and OnOpen resets it to 0.
        /// </summary>
        private int m_UpdateTimes = 0;
        [SerializeField]
        private RectTransform m_EmptyPhotoRect = null;


        [SerializeField]
        private Sprite m_ToggleOnSprite = null;
        [SerializeField]
        private Sprite m_ToggleOffSprite = null;
        [SerializeField]
        private Sprite m_DownloadSprite = null;
        [SerializeField]
        private Sprite m_DownloadingSprite = null;
        [SerializeField]
        private Sprite m_DownloadedSprite = null;
        [SerializeField]
        private Sprite m_TransparentSprite = null;

        [Header("预览面板")]
        [SerializeField]
        private PreviewPanel m_PreviewPanel = null;


        [Header("编辑面板")]
        [SerializeField]
        private GameObject m_EditorPanel = null;
        [SerializeField]
        private Button m_CloseEditorPanelButton = null;
        [SerializeField]
        private Button m_OpenFolderButton = null;
        [SerializeField]
        private Button m_BatchDeleteButton = null;

        [Header("批量删除面板")]
        [SerializeField]
        private GarbagePanel m_GarbagePanel = null;

        /// <summary>
        /// Number of delete requests answered, or counted without a request; compared against
        /// ToggleOnSnapInfoDict.Count to end the post-delete wait early.
        /// </summary>
        private int m_DeleteResponseCount = 0;

        [Header("刷新面板")]
        [SerializeField]
        private RectTransform m_RefreshingPanel = null;

        private string m_DownloadedFilePath = null;
        private string m_UserID;
        /// <summary>
        /// Link state from the previous check; UpdatePhotoItems compares it with the live state to
        /// detect a connect or a disconnect.
        /// </summary>
        private bool m_Linked = false;

        /// <summary>
        /// Read fresh from GameEntry.DroneMgr on each access, so a null result means no aircraft is
        /// linked at that moment.
        /// </summary>
        private LinkedPlane LinkedPlane
        {
            get
            {
                return GameEntry.DroneMgr.LinkedPlane;
            }
        }

        public PhotoMode CurrentMode
        {
            get
            {
                return m_CurrentMode;
            }
        }

        public Sprite ToggleOnSprite
        {
            get { return m_ToggleOnSprite; }
        }

        public Sprite ToggleOffSprite
        {
            get { return m_ToggleOffSprite; }
        }

        public Sprite DownloadSprite
        {
            get { return m_DownloadSprite; }
        }

        public Sprite DownloadingSprite
        {
            get { return m_DownloadingSprite; }
        }

        public Sprite DownloadedSprite
        {
            get { return m_DownloadedSprite; }
        }

        public Sprite TransparentSprite
        {
            get { return m_TransparentSprite; }
        }

        public GameObject EditorPanel
        {
            get
            {
                return m_EditorPanel;
            }
        }

        public GarbagePanel GarbagePanel
        {
            get
            {
                return m_GarbagePanel;
            }
        }

        /// <summary>
        /// Full list currently shown. From the aircraft it is merged across pages and sorted by
        /// date; without a link it comes from one folder scan. Null means nothing is loaded for the
        /// current mode yet.
        /// </summary>
        public SnapInfo[] SnapInfos { get; private set; }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            ButtonsAddListener();
            // Desktop shows the open-folder button, iPhone shows the sync button and Android shows
            // neither; any other platform keeps whatever the prefab set.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    m_iOSSyncButton.gameObject.SetActive(false);
                    m_OpenFolderButton.gameObject.SetActive(true);
                    break;
                case RuntimePlatform.Android:
                    m_iOSSyncButton.gameObject.SetActive(false);
                    m_OpenFolderButton.gameObject.SetActive(false);
                    break;
                case RuntimePlatform.IPhonePlayer:
                    m_iOSSyncButton.gameObject.SetActive(true);
                    m_OpenFolderButton.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Each subscription here is removed in OnClose, so reopening the form does not stack
            // duplicate handlers.
            m_PhotoScrollView.AtBottomEvent += OnPhotoScrollViewAtTailEvent;
            m_GarbagePanel.SelectMediaEvent += OnGarbagePanelSelectMediaEvent;
            m_GarbagePanel.DeleteMediaEvent += OnGarbagePanelDeleteMediaEvent;
            m_GarbagePanel.RefreshToggleEvent += OnGarbagePanelRefreshToggleEvent;

            FadeInAlpha(0.3f);

            m_Coroutine = null;
            m_DownloadedFilePath = null;
            m_SynchingOniOS = false;
            m_CurrentMode = PhotoMode.Aerial;
            m_UpdateTimes = 0;

            // Taking the link state now keeps UpdatePhotoItems from seeing a change on the first
            // frame; the initial load comes from the m_UpdateTimes check in OnUpdate instead.
            m_Linked = LinkedPlane != null;

            // The user ID names the per-user folder under persistentDataPath that local listing,
            // syncing, folder opening and deletion all use.
            m_UserID = GameEntry.Setting.GetString("UserId", "NullValue");
            m_PreviewPanel.gameObject.SetActive(false);
            m_EditorPanel.SetActive(false);

            m_GarbagePanel.Initialize();
            ShowOrHideRefreshingPanel(false);
            m_PhotoScrollView.InitProperties(this, m_UserID);

            m_DeleteResponseCount = 0;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // Runs before the scroll view's own update and the cell updates, and is the call that
            // changes m_UpdateTimes.
            RefreshCircularScrollViewCellCount(m_PhotoScrollView, ref m_UpdateTimes);
            m_PhotoScrollView.OnUpdate();
            // Loads media for the current mode, which is Aerial after OnOpen, whenever the counter
            // set just above equals 2.
            if (m_UpdateTimes == 2)
            {
                UpdateAerialBattleAndPictureButtonSprite(m_CurrentMode);
            }

            UpdatePhotoItems();

            if (m_GarbagePanel.gameObject.activeSelf)
            {
                m_GarbagePanel.OnUpdate();
            }

            // Runs every frame, so the sync button follows the garbage panel without extra events:
            // it moves from x -60 to x -220 while that panel is shown.
            RectTransform rt = m_iOSSyncButton.transform as RectTransform;
            rt.anchoredPosition = m_GarbagePanel.gameObject.activeSelf ? new Vector2(-220f, -60f) : new Vector2(-60f, -60f);
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            m_ThumbDict.Clear();
            m_PhotoDict.Clear();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            m_PhotoScrollView.AtBottomEvent -= OnPhotoScrollViewAtTailEvent;
            m_GarbagePanel.SelectMediaEvent -= OnGarbagePanelSelectMediaEvent;
            m_GarbagePanel.DeleteMediaEvent -= OnGarbagePanelDeleteMediaEvent;
            m_GarbagePanel.RefreshToggleEvent -= OnGarbagePanelRefreshToggleEvent;
            // Stopping the listing request keeps its callback from updating the list after the
            // form has closed.
            if (m_Coroutine != null) StopCoroutine(m_Coroutine);
            m_Coroutine = null;
            m_SynchingOniOS = false;
            ToggleOnSnapInfoDict.Clear();
            m_DeleteResponseCount = 0;
            m_DownloadedFilePath = null;
            m_PreviewPanel.Shutdown();
            m_GarbagePanel.Shutdown();
            // With shutdown true every pooled cell, active or not, is shut down instead of
            // updated.
            RefreshViewCellBundles(true);
            m_UserID = null;
        }

        private void OnPhotoScrollViewAtTailEvent(object sender, EventArgs e)
        {
            // Paging applies only to the aircraft list; without a link, the local list is loaded
            // whole in one pass.
            if (LinkedPlane != null)
            {
                LoadLinkedPlaneMediaInfo();
                Debug.Log(string.Format("循环列表拖拽到底部的事件!{0:HH:mm:ss:fff}", DateTime.Now));
            }
        }

        private void OnGarbagePanelSelectMediaEvent(bool selectAll)
        {
            // With nothing listed there is nothing to select, so even a deselect request leaves
            // the selection untouched.
            if (SnapInfos == null || SnapInfos.Length == 0)
            {
                return;
            }

            if (!selectAll)
            {
                ToggleOnSnapInfoDict.Clear();
                return;
            }

            // Names already present are skipped, so selecting all twice, or a list with repeated
            // names, adds each name only once.
            for (int i = 0; i < SnapInfos.Length; i++)
            {
                SnapInfo snapInfo = SnapInfos[i];
                if (!ToggleOnSnapInfoDict.ContainsKey(snapInfo.name))
                {
                    ToggleOnSnapInfoDict.Add(snapInfo.name, snapInfo);
                }
            }
        }

        /// <summary>
        /// Deletes the selection, waits on a worker thread so the UI keeps running, and then
        /// reloads the current mode. The reload also clears the selection and resets paging.
        /// </summary>
        private async void OnGarbagePanelDeleteMediaEvent()
        {
            DeleteSelectedPhotoItems();
            ShowOrHideRefreshingPanel(true);
            await Task.Run(() =>
            {
                DateTime currentTime = DateTime.Now;
                TimeSpan ts;
                // Polls without sleeping. It leaves at 10 seconds at most, or from 1 second on
                // once every selected snap has been counted. For example, with 3 snaps selected
                // and all 3 answered after 0.4 s, it still runs until the 1 second mark.
                while (true)
                {
                    ts = DateTime.Now - currentTime;
                    if (ts.TotalSeconds >= m_DeleteMaxWaitTime)
                    {
                        break;
                    }
                    if (ts.TotalSeconds >= m_DeleteMinWaitTime)
                    {
                        if (m_DeleteResponseCount == ToggleOnSnapInfoDict.Count)
                        {
                            break;
                        }
                    }
                }
            });
            // Must come after the wait, because it clears ToggleOnSnapInfoDict, whose count the
            // wait loop compares against.
            UpdateAerialBattleAndPictureButtonSprite(m_CurrentMode);
        }


        /// <summary>
        /// While batch delete is active the return button is hidden and the three mode buttons stop
        /// receiving clicks, so the mode cannot change under a selection; both entering and leaving
        /// start from an empty selection.
        /// </summary>
        private void OnGarbagePanelRefreshToggleEvent(bool active)
        {
            m_ReturnButton.gameObject.SetActive(!active);
            m_ReturnBackground.gameObject.SetActive(!active);

            bool raycast = !active;
            m_AerialButton.image.raycastTarget = raycast;
            m_BattleButton.image.raycastTarget = raycast;
            m_PictureButton.image.raycastTarget = raycast;

            ToggleOnSnapInfoDict.Clear();
        }

        /// <summary>
        /// For each selected snap, deletes its local thumbnail and media file, then, when linked,
        /// sends a remote delete; m_DeleteResponseCount starts at 0 and rises as each request
        /// answers.
        /// </summary>
        private void DeleteSelectedPhotoItems()
        {
            m_DeleteResponseCount = 0;
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            string ip = linkedPlane?.IPAddressString;
            foreach (KeyValuePair<string, SnapInfo> kvp in ToggleOnSnapInfoDict)
            {
                SnapInfo snapInfo = kvp.Value;
                if (!string.IsNullOrEmpty(snapInfo.thumb_path))
                {
                    // The ".thumb" to "thumb" replacement is applied to the snap's thumbnail path
                    // before it is joined under the user folder.
                    var removeSuffix = snapInfo.thumb_path.Replace(".thumb", "thumb");
                    var thumbLocalPath = Application.persistentDataPath + "/" + m_UserID + "/" + removeSuffix;
                    // Deletion happens only when the joined path resolves inside the user folder,
                    // so a path whose ".." segments lead elsewhere is skipped; a file that does
                    // not exist is skipped too.
                    if (IsInsideFolder(Application.persistentDataPath + "/" + m_UserID, thumbLocalPath) && File.Exists(thumbLocalPath))
                    {
                        File.Delete(thumbLocalPath);
                    }
                }

                if (!string.IsNullOrEmpty(snapInfo.path))
                {
                    var photoLocalPath = Application.persistentDataPath + "/" + m_UserID + "/" + snapInfo.path;
                    if (IsInsideFolder(Application.persistentDataPath + "/" + m_UserID, photoLocalPath) && File.Exists(photoLocalPath))
                    {
                        File.Delete(photoLocalPath);
                    }
                }

                if (linkedPlane != null)
                {
                    // Aerial sends del_type=1 and Picture sends del_type=0; Battle sends no
                    // request and is counted at once, so the wait can still end early.
                    var deleteAerialUrl = "http://" + ip + ":12346/http.cgi?del_type=1&filename=" + snapInfo.name;
                    var deleteBattleUrl = "http://" + ip + ":12346/http.cgi?del_type=0&filename=" + snapInfo.name;
                    var url = m_CurrentMode == PhotoMode.Aerial ? (deleteAerialUrl)
                        : m_CurrentMode == PhotoMode.Battle ? null : (deleteBattleUrl);
                    if (url == null)
                    {
                        m_DeleteResponseCount++;
                        continue;
                    }
                    // The callback ignores the reply text, so the counter rises for any reply
                    // SendVideoPhotoWebRequest passes on, whether success or error.
                    StartCoroutine(SendVideoPhotoWebRequest(url, null, (value) =>
                    {
                        m_DeleteResponseCount++;
                    }));
                }
                else
                {
                    // Without a link there are no responses to wait for, so the counter is set
                    // straight to the target and the wait ends at the 1 second minimum.
                    m_DeleteResponseCount = ToggleOnSnapInfoDict.Count;
                }
            }
        }


        /// <summary>
        /// Returns true only when path resolves under baseDir. The separator appended to the base
        /// stops a sibling such as ".../user10" from matching the base ".../user1". Any exception
        /// from path resolution counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Listeners are cleared before adding, so a repeated OnInit cannot attach a handler twice.
        /// </summary>
        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_AerialButton.onClick.RemoveAllListeners();
            m_AerialButton.onClick.AddListener(OnAerialButtonClickEvent);

            m_BattleButton.onClick.RemoveAllListeners();
            m_BattleButton.onClick.AddListener(OnBattleButtonClickEvent);

            m_PictureButton.onClick.RemoveAllListeners();
            m_PictureButton.onClick.AddListener(OnPictureButtonClickEvent);

            m_iOSSyncButton.onClick.RemoveAllListeners();
            m_iOSSyncButton.onClick.AddListener(OniOSSyncButtonClickEvent);

            m_CloseEditorPanelButton.onClick.RemoveAllListeners();
            m_CloseEditorPanelButton.onClick.AddListener(OnCloseEditorPanelButtonClickEvent);

            m_OpenFolderButton.onClick.RemoveAllListeners();
            m_OpenFolderButton.onClick.AddListener(OnOpenFolderButtonClickEvent);

            m_BatchDeleteButton.onClick.RemoveAllListeners();
            m_BatchDeleteButton.onClick.AddListener(OnBatchDeleteButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        private void OnAerialButtonClickEvent()
        {
            // Each mode button resets the garbage panel and then runs the shared mode switch,
            // which clears the selection and reloads the list for that mode.
            m_GarbagePanel.Initialize();
            UpdateAerialBattleAndPictureButtonSprite(PhotoMode.Aerial);
        }

        private void OnBattleButtonClickEvent()
        {
            m_GarbagePanel.Initialize();
            UpdateAerialBattleAndPictureButtonSprite(PhotoMode.Battle);
        }

        private void OnPictureButtonClickEvent()
        {
            m_GarbagePanel.Initialize();
            UpdateAerialBattleAndPictureButtonSprite(PhotoMode.Picture);
        }

        /// <summary>
        /// Passes every matching file in the current mode's folder to
        /// FolderUtility.RefreshMediaOniOS on a worker thread. The refreshing panel stays up for at
        /// least 2 seconds, and a localized tip is shown afterwards. A missing folder or an empty
        /// match returns early with only a warning.
        /// </summary>
        private async void OniOSSyncButtonClickEvent()
        {
            // Any other mode falls back to the video folder; Picture matches *.jpg and the other
            // modes match *.mp4, top level only.
            string localfileDir = m_CurrentMode == PhotoMode.Aerial ? (Application.persistentDataPath + "/" + m_UserID + "/" + "video/")
                : m_CurrentMode == PhotoMode.Battle ? (Application.persistentDataPath + "/" + m_UserID + "/" + "battle/")
                : m_CurrentMode == PhotoMode.Picture ? (Application.persistentDataPath + "/" + m_UserID + "/" + "picture/")
                : (Application.persistentDataPath + "/" + m_UserID + "/" + "video/");
            if (!Directory.Exists(localfileDir))
            {
                Debug.LogWarning("文件夹不存在,文件夹路径:" + localfileDir);
                return;
            }

            string localFileExtensionFilter = m_CurrentMode == PhotoMode.Picture ? "*.jpg" : "*.mp4";
            string[] localFilePaths = Directory.GetFiles(localfileDir, localFileExtensionFilter, SearchOption.TopDirectoryOnly);
            if (localFilePaths == null || localFilePaths.Length == 0)
            {
                Debug.LogWarning("文件夹内不存在" + localFileExtensionFilter + "文件,文件夹路径:" + localfileDir);
                return;
            }
            Debug.Log(string.Format("将{0}个{1}媒体文件同步到iOS相册内!", localFilePaths.Length, localFileExtensionFilter));

            m_SynchingOniOS = true;
            ShowOrHideRefreshingPanel(m_SynchingOniOS);
            DateTime syncDateTime = DateTime.Now;
            // Minimum time the refreshing panel stays visible. A sync taking 0.5 s is followed by
            // Task.Delay(1500), while one taking 3 s adds no delay.
            int refreshingMinTime = 2;
            await Task.Run(async () =>
            {
                for (int i = 0; i < localFilePaths.Length; i++)
                {
                    FolderUtility.RefreshMediaOniOS(localFilePaths[i], 0);
                }

                TimeSpan ts = DateTime.Now - syncDateTime;
                double waitTime = refreshingMinTime - ts.TotalSeconds;
                if (waitTime > 0)
                {
                    await Task.Delay((int)(waitTime * 1000d));
                }
            });
            m_SynchingOniOS = false;
            ShowOrHideRefreshingPanel(m_SynchingOniOS);

            var ts2 = DateTime.Now;
            var messageId = GameEntry.Localization.GetString("11209");
            // The tip's predicate turns true once 2.5 seconds have passed since the sync finished.
            GameEntry.ShowMessageMgr.ShowTip(messageId, () => { return (DateTime.Now - ts2).TotalSeconds >= 2.5; }, TipItem.TipsLevel.Normal);
        }

        private void OnCloseEditorPanelButtonClickEvent()
        {
            m_EditorPanel.SetActive(false);
        }

        /// <summary>
        /// Every platform branch resolves to persistentDataPath; the mode then picks the video,
        /// battle or picture subfolder of the user folder, with video as the fallback.
        /// </summary>
        private void OnOpenFolderButtonClickEvent()
        {
            string path;
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    path = Application.persistentDataPath;
                    break;
                case RuntimePlatform.Android:
                    path = Application.persistentDataPath;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    path = Application.persistentDataPath;
                    break;
                default:
                    path = Application.persistentDataPath;
                    break;
            }

            path = m_CurrentMode == PhotoMode.Aerial ? (path + "/" + m_UserID + "/" + "video/")
                    : m_CurrentMode == PhotoMode.Battle ? (path + "/" + m_UserID + "/" + "battle/")
                    : m_CurrentMode == PhotoMode.Picture ? (path + "/" + m_UserID + "/" + "picture/")
                    : (path + "/" + m_UserID + "/" + "video/");
            FolderUtility.OpenFolder(path);
            m_EditorPanel.SetActive(false);
        }

        /// <summary>
        /// Opening batch delete also closes the editor panel, so only one of the two is up.
        /// </summary>
        private void OnBatchDeleteButtonClickEvent()
        {
            m_GarbagePanel.ShowOrHideGarbagePanel(true);
            m_EditorPanel.SetActive(false);
        }


        /// <summary>
        /// Keeps the selection in step with an item's tick and updates the garbage panel's
        /// select-all sprite; a snap without a name is rejected before the dictionary is touched.
        /// </summary>
        public void OnPhotoItemThumbToggleClickEvent(bool toggleOn, SnapInfo snapInfo)
        {
            if (string.IsNullOrEmpty(snapInfo.name))
            {
                Debug.LogError("视频或照片名称为空值!");
                return;
            }

            if (toggleOn)
            {
                if (!ToggleOnSnapInfoDict.ContainsKey(snapInfo.name))
                {
                    ToggleOnSnapInfoDict.Add(snapInfo.name, snapInfo);
                }
                else
                {
                    ToggleOnSnapInfoDict[snapInfo.name] = snapInfo;
                }
                // Gives true only when the selection count equals the listed count and every
                // selected name is in the list. For example, 5 listed and 5 ticked gives true,
                // while 4 ticked gives false. This branch has just added an entry, so All never
                // runs on an empty dictionary.
                bool correct = ToggleOnSnapInfoDict.Keys.All((snapName) =>
                {
                    return SnapInfos != null && ToggleOnSnapInfoDict.Count == SnapInfos.Length && Array.Exists(SnapInfos, b => b.name == snapName);
                });
                m_GarbagePanel.RefreshSelectButtonSprite(correct);
            }
            else
            {
                // Any untick clears the select-all sprite, since the list can no longer be fully
                // selected.
                m_GarbagePanel.RefreshSelectButtonSprite(false);
                if (ToggleOnSnapInfoDict.ContainsKey(snapInfo.name))
                {
                    ToggleOnSnapInfoDict.Remove(snapInfo.name);
                }
            }
        }


        /// <summary>
        /// The path is kept and given to the preview panel as relative to the persistent data
        /// folder, together with the current mode as a byte.
        /// </summary>
        public void OnPhotoItemThumbButtonClickEvent(string downloadedFilePath)
        {
            m_DownloadedFilePath = downloadedFilePath;
            m_PreviewPanel.gameObject.SetActive(true);
            m_PreviewPanel.Initialize((byte)m_CurrentMode, m_DownloadedFilePath, MediaPathType.RelativeToPersistentDataFolder, ScaleMode.StretchToFill);
        }

        #region 照片、视频相关业务

        /// <summary>
        /// Reacts to a connect or a disconnect by reloading the current mode, then runs the
        /// per-frame update on visible cells.
        /// </summary>
        private void UpdatePhotoItems()
        {
            var linked = LinkedPlane != null;
            if (m_Linked != linked)
            {
                // During the iOS sync the stored state is left unchanged, so the same change is
                // detected again and handled once the sync ends.
                if (!m_SynchingOniOS)
                {
                    m_Linked = linked;
                    // The stored state is updated even when the editor or garbage panel is open,
                    // so a change seen while a panel is up triggers no reload later.
                    if (!m_EditorPanel.activeSelf && !m_GarbagePanel.gameObject.activeSelf)
                    {
                        UpdateAerialBattleAndPictureButtonSprite(m_CurrentMode);
                    }
                }

            }

            RefreshViewCellBundles(false);
        }

        /// <summary>
        /// Walks every cell in every bundle of the scroll view. With shutdown true it shuts all of
        /// them down; otherwise it updates only active cells with the current mode.
        /// </summary>
        private void RefreshViewCellBundles(bool shutdown)
        {
            foreach (ViewCellBundle<PhotoItem> bundle in m_PhotoScrollView.ViewCellBundles)
            {
                foreach (PhotoItem item in bundle.Cells)
                {
                    if (shutdown)
                    {
                        item.Shutdown();
                        continue;
                    }
                    if (item.gameObject.activeSelf)
                    {

                        item.OnUpdate((byte)m_CurrentMode);
                    }
                }
            }
        }

        /// <summary>
        /// Shared mode switch used by the buttons, by link changes, after deletion and on the first
        /// update. It highlights the chosen button, resets paging and selection, and hides the
        /// editor and the list. It then loads from local folders when unlinked, or from the
        /// aircraft when linked.
        /// </summary>
        private void UpdateAerialBattleAndPictureButtonSprite(PhotoMode selectedMode)
        {
            m_AerialButton.image.overrideSprite = selectedMode == PhotoMode.Aerial ? m_SelectedSprite : m_DefaultSprite;
            m_BattleButton.image.overrideSprite = selectedMode == PhotoMode.Battle ? m_SelectedSprite : m_DefaultSprite;
            m_PictureButton.image.overrideSprite = selectedMode == PhotoMode.Picture ? m_SelectedSprite : m_DefaultSprite;
            m_CurrentMode = selectedMode;
            m_NextPage = 0;
            ToggleOnSnapInfoDict.Clear();
            m_EditorPanel.SetActive(false);
            // The list stays hidden until ShowOrHidePhotoItems shows it with new data, so cells
            // from the previous mode are not shown while loading.
            m_PhotoScrollView.gameObject.SetActive(false);

            if (LinkedPlane == null)
            {
                if (m_Coroutine != null)
                    StopCoroutine(m_Coroutine);
                m_Coroutine = null;
                LoadLocalDownloadedFiles(selectedMode);
                ShowOrHideRefreshingPanel(false);
            }
            else
            {
                // Clearing SnapInfos makes the first reply start a new list instead of merging
                // into the previous mode's entries.
                SnapInfos = null;
                m_EmptyPhotoRect.gameObject.SetActive(false);
                LoadLinkedPlaneMediaInfo();
            }
        }

        /// <summary>
        /// Requests page m_NextPage for the current mode: Aerial asks for media_type=1 and Picture
        /// for media_type=0. Battle sends no request and loads the local battle folder only if
        /// nothing is loaded yet.
        /// </summary>
        private void LoadLinkedPlaneMediaInfo()
        {
            LinkedPlane linkedPlane = LinkedPlane;
            string ip = linkedPlane?.IPAddressString;
            string aerialUrl = string.Format("http://{0}:12346/http.cgi?media_type=1&page={1}", ip, m_NextPage);
            string battleUrl = string.Format("http://{0}:12346/http.cgi?media_type=0&page={1}", ip, m_NextPage);
            string url = m_CurrentMode == PhotoMode.Aerial ? aerialUrl
            : m_CurrentMode == PhotoMode.Battle ? null : battleUrl;
            // Any earlier listing request is stopped, so only the newest reply is parsed.
            if (m_Coroutine != null)
                StopCoroutine(m_Coroutine);
            if (url == null)
            {
                m_Coroutine = null;
                ShowOrHideRefreshingPanel(false);
                if (SnapInfos == null)
                    LoadLocalDownloadedFiles(m_CurrentMode);
                return;
            }
            // The refreshing panel is shown for the request and hidden when the reply arrives, and
            // the reply text goes to AnalyzeDownloadHandlerText.
            m_Coroutine = StartCoroutine(SendVideoPhotoWebRequest(url, ShowOrHideRefreshingPanel, AnalyzeDownloadHandlerText));
        }

        /// <summary>
        /// Builds SnapInfos from one folder scan: each file gets a relative media path, a matching
        /// thumbnail path, a display time and a size, and the list is then shown without resetting
        /// its position.
        /// </summary>
        private void LoadLocalDownloadedFiles(PhotoMode selectedMode = PhotoMode.Aerial)
        {
            string path;
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    path = Application.persistentDataPath;
                    break;
                case RuntimePlatform.Android:
                    path = Application.persistentDataPath;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    path = Application.persistentDataPath;
                    break;
                default:
                    path = Application.persistentDataPath;
                    break;
            }
            string localFileDir = selectedMode == PhotoMode.Aerial ? (path + "/" + m_UserID + "/" + "video/")
                : selectedMode == PhotoMode.Battle ? (path + "/" + m_UserID + "/" + "battle/")
                : selectedMode == PhotoMode.Picture ? (path + "/" + m_UserID + "/" + "picture/")
                : (path + "/" + m_UserID + "/" + "video/");
            // A missing or empty folder shows the empty placeholder and leaves SnapInfos as it
            // was.
            if (!Directory.Exists(localFileDir))
            {
                m_EmptyPhotoRect.gameObject.SetActive(true);
                return;
            }
            string localFileExtensionFilter = selectedMode == PhotoMode.Picture ? "*.jpg" : "*.mp4";
            string[] localFiles = Directory.GetFiles(localFileDir, localFileExtensionFilter);
            int num = localFiles == null ? 0 : localFiles.Length;
            if (num == 0)
            {
                m_EmptyPhotoRect.gameObject.SetActive(true);
                return;
            }
            string thumb = "thumb", picture = "picture", video = "video", battle = "battle";
            string selectedPath = selectedMode == PhotoMode.Aerial ? (video)
                    : selectedMode == PhotoMode.Battle ? (battle)
                    : (picture);

            SnapInfos = new SnapInfo[num];
            for (int i = 0; i < num; i++)
            {
                FileInfo fileInfo = new FileInfo(localFiles[i]);
                // For a file "a.mp4" in Aerial mode this gives "/video/a.mp4" and the thumbnail
                // "/thumb/video/a.jpg"; a .jpg name keeps its extension in the thumbnail path.
                string path1 = "/" + selectedPath + "/" + fileInfo.Name;
                string path2 = "/" + thumb + "/" + selectedPath + "/" + fileInfo.Name.Replace(".mp4", ".jpg");
                // A name in the form eight digits, underscore, six digits, underscore, one digit
                // is parsed as the capture time; any other name falls back to the file's creation
                // time. Both are shown as yyyy-MM-dd HH:mm:ss.
                bool success = DateTime.TryParseExact(Path.GetFileNameWithoutExtension(fileInfo.Name), "yyyyMMdd_HHmmss_f", System.Globalization.DateTimeFormatInfo.CurrentInfo, System.Globalization.DateTimeStyles.None, out DateTime datetime);
                string readableTime = success ? (string.Format("{0:yyyy-MM-dd HH:mm:ss}", datetime)) : (string.Format("{0:yyyy-MM-dd HH:mm:ss}", fileInfo.CreationTime));
                // Converts bytes to megabytes with two decimals; for example, 3,145,728 bytes
                // gives "3.00MB".
                float sizeInMB = fileInfo.Length / 1024f / 1024f;
                string stringSize = string.Format("{0:F2}MB", sizeInMB);
                SnapInfos[i].Initialize(path1, path2, readableTime, stringSize, fileInfo.Name, null, null);
            }

            ShowOrHidePhotoItems(SnapInfos, false);
        }


        /// <summary>
        /// Calls SetActive only on a real change; it also serves as the show/hide callback of the
        /// listing request.
        /// </summary>
        public void ShowOrHideRefreshingPanel(bool active)
        {
            if (m_RefreshingPanel.gameObject.activeSelf != active)
                m_RefreshingPanel.gameObject.SetActive(active);
        }

        /// <summary>
        /// Shows the refreshing panel, sends a GET, then waits m_DelayRefreshMaxTime more before
        /// reading the result. On success and on each of the three error results it hides the panel
        /// and passes the body text on, so callers are called back even on failure.
        /// </summary>
        private IEnumerator SendVideoPhotoWebRequest(string url, Action<bool> showOrHideCallback = null, Action<string> callback = null)
        {
            showOrHideCallback?.Invoke(true);
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            yield return new WaitForSeconds(m_DelayRefreshMaxTime);
            UnityWebRequest.Result result = request.result;
            if (result == UnityWebRequest.Result.Success || result == UnityWebRequest.Result.ConnectionError || result == UnityWebRequest.Result.DataProcessingError || result == UnityWebRequest.Result.ProtocolError)
            {
                showOrHideCallback?.Invoke(false);
                callback?.Invoke(request.downloadHandler.text);
            }
        }

        /// <summary>
        /// Parses one page of the aircraft's JSON list and merges it into SnapInfos; only the first
        /// page, where m_NextPage is 0, resets the scroll position.
        /// </summary>
        private void AnalyzeDownloadHandlerText(string content)
        {
            // Empty text shows the placeholder only when nothing has loaded yet; an empty later
            // page keeps the list already shown.
            if (string.IsNullOrEmpty(content))
            {
                if (SnapInfos == null)
                {
                    m_PhotoScrollView.gameObject.SetActive(false);
                    m_EmptyPhotoRect.gameObject.SetActive(true);
                }
                return;
            }

            try
            {
                bool animateLocation = m_NextPage == 0;
                // The page index advances before parsing, so a reply that fails to parse still
                // moves paging forward.
                m_NextPage++;
                SnapInfoList snapInfoList = LitJson.JsonMapper.ToObject<SnapInfoList>(content);
                SnapInfo[] currentPageSnapInfos = snapInfoList.snaplist;
                int currentPageSnapCount = currentPageSnapInfos == null ? 0 : currentPageSnapInfos.Length;
                if (currentPageSnapCount > 0)
                {
                    var tempInfos = SnapInfos == null || SnapInfos.Length == 0 ? (new List<SnapInfo>()) : new List<SnapInfo>(SnapInfos);
                    for (int i = 0; i < currentPageSnapCount; i++)
                    {
                        // Entries that CompareTo matches against the list are skipped, so
                        // overlapping pages add nothing twice; for example, 20 listed plus a page
                        // of 20 with 3 overlaps gives 37.
                        int index = tempInfos.FindIndex((tempInfo) => { return tempInfo.CompareTo(currentPageSnapInfos[i]); });
                        if (index < 0)
                        {
                            tempInfos.Add(currentPageSnapInfos[i].ConvertSnapInfo());
                        }
                    }
                    SnapInfos = tempInfos.ToArray();
                    if (SnapInfos != null && SnapInfos.Length >= 2)
                    {
                        // Sorted by date, descending, after every merge, so entries from a new
                        // page may land anywhere in the list, not only at its end.
                        Array.Sort(SnapInfos, (a, b) =>
                        {
                            return b.date.CompareTo(a.date);
                        });
                    }
                }

                // Also runs for a page with no entries: it redisplays the current list, or shows
                // the placeholder when nothing has loaded.
                ShowOrHidePhotoItems(SnapInfos, animateLocation);
            }
            catch (Exception ex)
            {
                // A parse failure hides the list and shows the placeholder, even if earlier pages
                // were on screen.
                Debug.LogError(string.Format("拍摄视频和照片列表解析异常,Exception={0}", ex));
                m_PhotoScrollView.gameObject.SetActive(false);
                m_EmptyPhotoRect.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Null or empty input shows the placeholder; otherwise the list is shown and rebuilt, with
        /// its position reset when resetPosition is true.
        /// </summary>
        private void ShowOrHidePhotoItems(SnapInfo[] snapInfos, bool resetPosition)
        {
            int num = snapInfos == null ? 0 : snapInfos.Length;
            if (num == 0)
            {
                m_PhotoScrollView.gameObject.SetActive(false);
                m_EmptyPhotoRect.gameObject.SetActive(true);
                return;
            }

            m_PhotoScrollView.gameObject.SetActive(true);
            m_EmptyPhotoRect.gameObject.SetActive(false);
            m_PhotoScrollView.Initialize(snapInfos, resetPosition);
        }

        /// <summary>
        /// Looks up the thumbnail cache; value is 0 whenever false is returned, including for a
        /// null or empty key.
        /// </summary>
        public bool ContainsThumbPath(string key, out int value)
        {
            value = 0;
            if (!string.IsNullOrEmpty(key))
            {
                if (m_ThumbDict.ContainsKey(key))
                {
                    value = m_ThumbDict[key];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts or overwrites. A null or empty key is ignored, matching ContainsThumbPath, which
        /// never finds such keys.
        /// </summary>
        public void UpdateThumbPathDict(string key, int value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (m_ThumbDict.ContainsKey(key))
            {
                m_ThumbDict[key] = value;
            }
            else
            {
                m_ThumbDict.Add(key, value);
            }
        }

        /// <summary>
        /// Same lookup as ContainsThumbPath, over the media cache.
        /// </summary>
        public bool ContainsPath(string key, out int value)
        {
            value = 0;
            if (!string.IsNullOrEmpty(key))
            {
                if (m_PhotoDict.ContainsKey(key))
                {
                    value = m_PhotoDict[key];
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Same insert-or-overwrite as UpdateThumbPathDict, over the media cache.
        /// </summary>
        public void UpdatePathDict(string key, int value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (m_PhotoDict.ContainsKey(key))
            {
                m_PhotoDict[key] = value;
            }
            else
            {
                m_PhotoDict.Add(key, value);
            }
        }

        #endregion

        /// <summary>
        /// These byte values are what cells and the preview panel receive; Aerial is the mode after
        /// opening and the folder fallback.
        /// </summary>
        public enum PhotoMode : byte
        {
            Aerial = 0,
            Battle = 1,
            Picture = 2,
        }
    }
}
