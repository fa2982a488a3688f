/*
 * One scroll cell of the album, together with its data record and the Snap entry it shows.
 * InitItemData binds a cell to an AlbumScrollItemData, then loads the cached thumbnail or queues
 * its download. The cell's download badge comes from the local file and the shared DownloadDict.
 * Downloads run through the framework's download component; every cell subscribes to its global
 * success and failure events and reacts only to serial ids it started itself. Pointer handlers
 * time each press to tell a click from a long press, and pass the result to the callbacks
 * AlbumLayer placed in the data record.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
namespace Modules.RealMachine
{
    public class AlbumScrollItem : DynamicScrollRect.ScrollItem<AlbumScrollItemData>, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler
    {
        [SerializeField] RawImage m_Icon;
        [SerializeField] RawImage m_DownloadState;
        [SerializeField] Text txt_Name;
        [SerializeField] Button m_Btn_Download;
        [SerializeField] Texture m_Img_Download;
        [SerializeField] Texture m_Img_Downloading;
        [SerializeField] Texture m_Img_VDownloaded;
        [SerializeField] Texture m_Img_PDownloaded;
        [SerializeField] MedioViewer m_MedioViewer;
        public Snap Snap;
        /// <summary>
        /// Shared by all cells and keyed by a snap's http URL, so a cell rebound to a snap still
        /// knows about a download another cell started. An entry is added when a file download
        /// starts and removed on its success or failure event.
        /// </summary>
        static public Dictionary<string, int> DownloadDict = new Dictionary<string, int>();
        UnityWebRequest unityWebRequest;
        public bool m_isDownloaded;
        public bool m_isDownloading;
        Action<PointerEventData> m_OnClick;
        Action<AlbumScrollItem, PointerEventData> m_OnLongClick;

        /// <summary>
        /// 0 means no thumbnail download is pending; any other value is the serial id AddDownload
        /// returned.
        /// </summary>
        private int m_downloadThumbIndex;
        /// <summary>
        /// Serial id of the last full-file download this cell started; success and failure events
        /// are matched against it.
        /// </summary>
        private int m_downloadFileIndex;
        private Texture2D m_LoadedTexture;

        DateTime m_ClickTime;
        bool m_IsExit;

        bool m_IsSelected;
        bool m_IsVideo;
        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                // Color.blue/2 is (0, 0, 0.5, 0.5), so a selected icon is tinted dark blue and
                // made half transparent.
                m_Icon.color = value ? Color.blue/2 : Color.white;
                m_IsSelected = value;
            }
        }

        void Awake()
        {
            // Replaces the serialized m_Icon with the RawImage on this object.
            m_Icon = gameObject.GetComponent<RawImage>();
            // Subscribed in Awake, so the cell hears every download in the app and the handlers
            // filter by serial id.
            GameMain.GameEntry.Event.Subscribe(UnityGameFramework.Runtime.DownloadSuccessEventArgs.EventId, OnDownLoadSuccessed);
            GameMain.GameEntry.Event.Subscribe(UnityGameFramework.Runtime.DownloadFailureEventArgs.EventId, OnDownLoadFailed);
            m_Btn_Download.onClick.AddListener(DownLoadingFile);

            var btn = this.GetComponent<Button>();
            btn?.onClick.AddListener(OnVeiwButtonClick);
        }
        /// <summary>
        /// Runs on each data binding. It clears the old icon and overwrites the snap, callbacks and
        /// flags, so nothing from the previous snap shows while the new thumbnail loads.
        /// </summary>
        protected override void InitItemData(AlbumScrollItemData data)
        {
            this.Index = data.Index;
            m_Icon.texture = null;
            Snap = data.Snap;

            txt_Name.text = Snap.name;

            IsSelected = false;
            m_OnClick = data.OnClick;
            m_OnLongClick = data.OnLongClick;
            m_IsVideo = data.isVideo;
            // Both flags come from disk and DownloadDict rather than from this cell's history,
            // which keeps the badge correct after rebinding.
            CheckDownloadStatus(out m_isDownloaded, out m_isDownloading);
            UpdateDownLoadState();


            string thumbPath = Application.persistentDataPath + Snap.thumb_path;
            // Every ".thumb" in the path becomes "thumb", so "/DCIM/.thumb/a.jpg" is stored
            // locally as "/DCIM/thumb/a.jpg".
            if (thumbPath.Contains(".thumb")) {
                thumbPath = thumbPath.Replace(".thumb", "thumb");
            }
            // A path that resolves outside the persistent data folder, such as one climbing out
            // with "..", leaves the icon empty and starts no download.
            if (!IsInsideDataPath(thumbPath)) {
                return;
            }
            if (File.Exists(thumbPath)) {
                SetIcon(thumbPath);
            }
            else {
                // A thumbnail request still pending from an earlier binding is cancelled before
                // the new one is queued, keeping at most one thumbnail download per cell.
                if (m_downloadThumbIndex != 0) GameMain.GameEntry.Download.RemoveDownload(m_downloadThumbIndex);
                m_downloadThumbIndex = GameMain.GameEntry.Download.AddDownload(thumbPath, Snap.httpthumbPath);
            }
        }

        /// <summary>
        /// Public so AlbumLayer's menu can start the download. The status is re-read first, and a
        /// download is queued only when the file is neither on disk nor listed in DownloadDict.
        /// That check also keeps Dictionary.Add from meeting a duplicate key.
        /// </summary>
        public void DownLoadingFile() {
            CheckDownloadStatus(out m_isDownloaded, out m_isDownloading);
            string downloadPath = Application.persistentDataPath + Snap.path;
            if (!m_isDownloaded && !m_isDownloading && IsInsideDataPath(downloadPath)) {
                m_downloadFileIndex = GameMain.GameEntry.Download.AddDownload(downloadPath, Snap.httpPath);
                DownloadDict.Add(Snap.httpPath, m_downloadFileIndex);
                m_isDownloading = true;
            }
            UpdateDownLoadState();
        }

        /// <summary>
        /// Bound to a Button on the same object, if one exists; it does nothing until the file has
        /// been downloaded.
        /// </summary>
        private void OnVeiwButtonClick() {
            if (!m_isDownloaded)
                return;
            string downloadPath = Application.persistentDataPath + Snap.path;
            if(m_IsVideo)
                m_MedioViewer.VeiwLocalVideo(downloadPath);
            else
                m_MedioViewer.VeiwPhoto(downloadPath);
        }
        /// <summary>
        /// Downloaded means the file exists inside the persistent data folder. Only when it does
        /// not is DownloadDict consulted, so the two flags are never both true.
        /// </summary>
        private void CheckDownloadStatus(out bool isDownloaded, out bool isDownloading) {

            isDownloading = false;
            string downloadPath = Application.persistentDataPath + Snap.path;
            isDownloaded = IsInsideDataPath(downloadPath) && File.Exists(downloadPath);
            if (!isDownloaded) {
                isDownloading = DownloadDict.ContainsKey(Snap.httpPath);
            }
        }

        /// <summary>
        /// Resolves both paths and requires the file path to start with the data folder plus one
        /// separator. The appended separator stops a sibling such as "/data/app2" from matching
        /// "/data/app", and "/data/app/../x" resolves to "/data/x" and fails. Any exception during
        /// path resolution yields false.
        /// </summary>
        private static bool IsInsideDataPath(string filePath) {
            try {
                string basePath = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(basePath, StringComparison.Ordinal);
            }
            catch (Exception) {
                return false;
            }
        }

        private void OnDownLoadSuccessed(object sender, GameFramework.Event.GameEventArgs e) {
            var de = e as UnityGameFramework.Runtime.DownloadSuccessEventArgs;
            // A thumbnail match resets the pending id to 0 and loads the icon from the path the
            // download wrote.
            if (de.SerialId == m_downloadThumbIndex)
            {
                m_downloadThumbIndex = 0;
                SetIcon(de.DownloadPath);
            }
            
            // For the full file, the shared entry is removed. The badge changes only if the
            // finished URL is still this cell's snap, since the cell may have been rebound in the
            // meantime.
            if (de.SerialId == m_downloadFileIndex)
            {
                if (DownloadDict.ContainsKey(de.DownloadUri))
                    DownloadDict.Remove(de.DownloadUri);
                else
                    Debug.LogError("字典数据出错");

                if (de.DownloadUri == Snap.httpPath)
                {
                    m_isDownloaded = true;
                    UpdateDownLoadState();
                }
            }
        }

        private void OnDownLoadFailed(object sender, GameFramework.Event.GameEventArgs e) {
            var de = e as UnityGameFramework.Runtime.DownloadFailureEventArgs;
            if (de.SerialId == m_downloadFileIndex)
            {
                // Removing an absent key just returns false for Dictionary. Clearing the flag
                // brings the download button back.
                DownloadDict.Remove(de.DownloadUri);
                if (de.DownloadUri == Snap.httpPath)
                {
                    m_isDownloading = false;
                    UpdateDownLoadState();
                }
            }
        }

        private void SetIcon(string path) {
            // Stops any LoadTexture still running and disposes its request, so a late result
            // cannot overwrite the new icon.
            StopAllCoroutines();
            if(unityWebRequest != null)
                unityWebRequest.Dispose();
            StartCoroutine(LoadTexture(path));
        }

        private void UpdateDownLoadState() {
            if (m_isDownloaded)
            {
                m_DownloadState.texture = m_IsVideo ? m_Img_VDownloaded : m_Img_PDownloaded;
                m_Btn_Download.gameObject.SetActive(false);
            }
            else if (m_isDownloading)
            {
                m_DownloadState.texture = m_Img_Downloading;
                m_Btn_Download.gameObject.SetActive(false);
            }
            else
            {
                m_DownloadState.texture = m_Img_Download;
                m_Btn_Download.gameObject.SetActive(true);
            }
        }

        IEnumerator LoadTexture(string downloadPath)
        {
            unityWebRequest = UnityWebRequestTexture.GetTexture("file://" + downloadPath);

            yield return unityWebRequest.SendWebRequest();
            if (unityWebRequest.result == UnityWebRequest.Result.Success)
            {
                // The previous texture is destroyed before being replaced, because Unity textures
                // created this way are not freed just by dropping the reference.
                if (m_LoadedTexture != null)
                    Destroy(m_LoadedTexture);
                m_LoadedTexture = DownloadHandlerTexture.GetContent(unityWebRequest);
                m_Icon.texture = m_LoadedTexture;
            }
            else
            {
                // A failed load shows the request's error text as a 2.5-second tip and leaves the
                // icon unchanged.
                DateTime startTime = DateTime.Now;
                GameMain.GameEntry.ShowMessageMgr.ShowTip(unityWebRequest.error, () =>
                {
                    return (DateTime.Now - startTime).TotalSeconds >= 2.5d;
                }, GameMain.TipItem.TipsLevel.Normal);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_IsExit = true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            m_IsExit = false;
            m_ClickTime = DateTime.Now;
        }

        /// <summary>
        /// Ignored if the pointer left the cell after going down. A press held 0.4 seconds or
        /// longer counts as a long press: down at 0 s and up at 0.5 s opens the menu, while up at
        /// 0.3 s counts as a click.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (m_IsExit)
                return;
            if (m_ClickTime.AddSeconds(0.4f) <= DateTime.Now)
            {
                m_OnLongClick.Invoke(this, eventData);
                return;
            }
            m_OnClick.Invoke(eventData);
        }
    }

    /// <summary>
    /// Record that AlbumLayer.Init fills for each list entry; the cell copies these fields in
    /// InitItemData.
    /// </summary>
    public class AlbumScrollItemData : DynamicScrollRect.ScrollItemData
    {
        public bool isVideo;
        public Snap Snap;
        public Action<PointerEventData> OnClick;
        public Action<AlbumScrollItem, PointerEventData> OnLongClick;
        public AlbumScrollItemData(int index) : base(index)
        {
        }
    }

    public class Snap
    {
        /// <summary>
        /// 无人机指定的缩略图地址
        /// </summary>
        public string thumb_path { get; private set; }

        /// <summary>
        /// 无人机指定的数据地址
        /// </summary>
        public string path {  get; private set; }

        /// <summary>
        /// 记录创建时间
        /// </summary>
        public string date { get; private set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public string size { get; private set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string name { get; private set; }

        public string httpPath {get; private set;}
        public string httpthumbPath { get; private set; }
        public Snap(string planeip, JToken jo)
        {
            path = jo["path"]?.Value<string>();
            thumb_path = jo["thumb_path"]?.Value<string>();
            date = jo["date"]?.Value<string>();
            size = jo["size"]?.Value<string>();
            name = jo["name"]?.Value<string>();
            if (path.StartsWith("/sdcard"))
                path = path.Replace("/sdcard","");
            if (thumb_path.StartsWith("/sdcard"))
                thumb_path = thumb_path.Replace("/sdcard","");
            httpPath = "http://";
            httpPath += planeip;
            httpPath += ":12346";
            httpPath += path;
            httpthumbPath = "http://";
            httpthumbPath += planeip;
            httpthumbPath += ":12346";
            httpthumbPath += thumb_path;
        }

        public Snap()
        {
        }
    }

}
