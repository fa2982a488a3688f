/*
 * Shows the linked drone's album as a scrolling list of photos or forward videos, and lets the
 * user view, download or delete an entry. A mode button sets m_Mode and calls OnPhotoBtnClick,
 * which requests the matching JSON list from the plane's address. AnalysisAlbumJson parses the
 * reply's "snaplist" array, and Init turns each entry into scroll item data that carries click and
 * long-click callbacks. A long press stores the pressed item in m_SelectItem and opens the menu
 * bar; its view, download and delete buttons all act on that stored item. A delete reply raises a
 * tip and fetches the list again, so the scroll view is rebuilt from the plane's current contents.
 */
using CCommon;
using DynamicScrollRect;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Modules.RealMachine
{
    public class AlbumLayer : MonoBehaviour
    {
        [SerializeField] ScrollContent content;
        [SerializeField] MedioViewer m_MedioViewer;

        [SerializeField] Button m_AlbumLayerBg; // 界面背景按钮

        // 切换模式视频、照片
        [SerializeField] Button m_Album_SwitchToFVideo;
        [SerializeField] Button m_Album_SwitchToBVideo;
        [SerializeField] Button m_Album_SwitchToPhoto;
        // 空面板
        [SerializeField] RectTransform m_EmptyPanel;

        // Item操作面板
        [SerializeField] RectTransform m_AlbumMenuBar;
        [SerializeField] Button VeiwBtn; // view
        [SerializeField] Button DeleteBtn; // delete
        [SerializeField] Button DownLoadBtn; // Download


        /// <summary>
        /// Current album mode, held as a byte cast of AlbumMedioType. Only OnSwitchModeBtnClick
        /// writes it. The list request, the delete request, the viewer choice and each item's
        /// isVideo flag all read it.
        /// </summary>
        byte m_Mode;

        /// <summary>
        /// Read on every access, so each URL is built from whichever plane DroneMgr links at that
        /// moment.
        /// </summary>
        protected LinkedPlane myPlane => GameMain.GameEntry.DroneMgr?.LinkedPlane;
        /// <summary>
        /// Item of the latest long press. The view, download and delete handlers use it, and only
        /// the next long press replaces it.
        /// </summary>
        AlbumScrollItem m_SelectItem;

        void Awake()
        {
            // Tapping the background closes the item menu; OnAlbumItemClick ignores the null event
            // argument.
            m_AlbumLayerBg.onClick.AddListener(() => {
                OnAlbumItemClick(null);
            });
            m_Album_SwitchToFVideo.onClick.AddListener(() => {
                OnSwitchModeBtnClick((byte)UnityGameFramework.Runtime.AlbumMedioType.ForwardVideo);
            });
            m_Album_SwitchToBVideo.onClick.AddListener(() => {
                OnSwitchModeBtnClick((byte)UnityGameFramework.Runtime.AlbumMedioType.BackwardVideo);
            });
            m_Album_SwitchToPhoto.onClick.AddListener(() => {
                OnSwitchModeBtnClick((byte)UnityGameFramework.Runtime.AlbumMedioType.Photo);
            });

            //DownLoadPanel按钮
            VeiwBtn.onClick.AddListener(OnVeiwButtonClick);
            DownLoadBtn.onClick.AddListener(OnDownLoadBtnClick);
            DeleteBtn.onClick.AddListener(OnDeleteBtnClick);
        }

        /// <summary>
        /// Builds one data record per snaplist entry and uses the loop index as the item index, so
        /// a list of three entries yields indices 0, 1 and 2. The whole list then goes to the
        /// scroll content in one call.
        /// </summary>
        internal void Init(JToken snaplist)
        {
            var scrollDatas = new List<ScrollItemData>();
            for (int i = 0; i < snaplist.Count(); i++)
            {
                var data = new AlbumScrollItemData(i);
                data.Snap = new Snap(myPlane.IPAddressString, snaplist[i]);
                // Every mode value other than 2 marks the entries as video, which decides whether
                // an item's own click opens the video viewer or the photo viewer.
                data.isVideo = m_Mode != 2;
                data.OnClick = OnAlbumItemClick;
                data.OnLongClick = OnAlbumItemLongClick;
                scrollDatas.Add(data);
            }
            content.InitScrollContent(scrollDatas);
        }

        /// <summary>
        /// A BackwardVideo request returns at once and leaves the mode and buttons untouched. For
        /// any other mode, the chosen mode's button becomes non-interactable, the others are
        /// re-enabled, and the list is reloaded.
        /// </summary>
        public void OnSwitchModeBtnClick(byte mode)
        {
            if (mode == (byte)UnityGameFramework.Runtime.AlbumMedioType.BackwardVideo)
            {
                return;
            }
            m_Mode = mode;
            m_Album_SwitchToFVideo.interactable = m_Mode != (byte)UnityGameFramework.Runtime.AlbumMedioType.ForwardVideo;
            m_Album_SwitchToBVideo.interactable = m_Mode != (byte)UnityGameFramework.Runtime.AlbumMedioType.BackwardVideo;
            m_Album_SwitchToPhoto.interactable = m_Mode != (byte)UnityGameFramework.Runtime.AlbumMedioType.Photo;
            OnPhotoBtnClick(this);
        }

        /// <summary>
        /// Hides the menu and the old list first, so nothing stale stays visible while the request
        /// runs. The list reappears only when AnalysisAlbumJson gets a non-empty reply with
        /// entries. The coroutine runs on the passed host, so a caller can supply an active
        /// MonoBehaviour even while this layer's object is inactive.
        /// </summary>
        public void OnPhotoBtnClick(MonoBehaviour mono)
        {
            m_AlbumMenuBar.gameObject.SetActive(false);
            content.gameObject.SetActive(false);
            string url = "";
            if (m_Mode == (byte)UnityGameFramework.Runtime.AlbumMedioType.Photo)
            {
                url = CommunicationMgr.HTTP.PictureJsonAdress(myPlane.IPAddressString);
            }
            else if (m_Mode == (byte)UnityGameFramework.Runtime.AlbumMedioType.ForwardVideo)
            {
                url = CommunicationMgr.HTTP.VideoJsonAdress(myPlane.IPAddressString);
            }
            mono.StartCoroutine(CommunicationMgr.HTTP.GetHttpJson(url, AnalysisAlbumJson));
        }

        private void OnVeiwButtonClick()
        {
            m_AlbumMenuBar.gameObject.SetActive(false);
            var item = m_SelectItem;
            // A file that is not on the device yet only raises a tip, whose predicate turns true
            // 2.5 seconds after it is shown; the viewer is not opened.
            if (!item.m_isDownloaded)
            {
                var st = DateTime.Now;
                GameMain.GameEntry.ShowMessageMgr.ShowTip("该文件未下载", () => { return (DateTime.Now - st).TotalSeconds >= 2.5d; }, GameMain.TipItem.TipsLevel.Normal);
                return;
            }

            // Same local path AlbumScrollItem downloads to: the persistent data path plus the
            // snap's path with "/sdcard" removed.
            string downloadPath = Application.persistentDataPath + item.Snap.path;
            if (m_Mode == (byte)UnityGameFramework.Runtime.AlbumMedioType.Photo)
                m_MedioViewer.VeiwPhoto(downloadPath);
            else
                m_MedioViewer.VeiwLocalVideo(downloadPath);
        }

        private void OnDownLoadBtnClick()
        {
            m_AlbumMenuBar.gameObject.SetActive(false);
            var item = m_SelectItem;
            // Starting the download is left to the item, which also refuses to start it twice.
            if (item != null) item.DownLoadingFile();
        }

        private void OnDeleteBtnClick()
        {
            m_AlbumMenuBar.gameObject.SetActive(false);
            var item = m_SelectItem;

            // Only the file name goes into the delete request; the mode decides whether the photo
            // endpoint or the video endpoint receives it.
            var name = item.Snap.name;

            string url = "";
            if (m_Mode == (byte)UnityGameFramework.Runtime.AlbumMedioType.Photo)
            {
                url = CommunicationMgr.HTTP.DeletePictureAddress(myPlane.IPAddressString, name);
            }
            else if (m_Mode == (byte)UnityGameFramework.Runtime.AlbumMedioType.ForwardVideo)
            {
                url = CommunicationMgr.HTTP.DeleteVideoAddress(myPlane.IPAddressString, name);
            }
            StartCoroutine(CommunicationMgr.HTTP.GetHttpJson(url, AnalysisAlbumDeleteJson));
        }

        private void OnAlbumItemClick(PointerEventData obj)
        {
            m_AlbumMenuBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Records the pressed item and moves the menu bar by +100 on x and −125 on y from the
        /// value GetMouseRectPostion returns. For example, a press at (300, 400) places the menu at
        /// (400, 275).
        /// </summary>
        private void OnAlbumItemLongClick(AlbumScrollItem item, PointerEventData data)
        {
            m_SelectItem = item;
            Vector3 vector = data.GetMouseRectPostion(GetComponent<RectTransform>());
            vector.x += 100;
            vector.y -= 125;
            m_AlbumMenuBar.position = vector;
            m_AlbumMenuBar.gameObject.SetActive(true);
        }

        #region 消息解析

        /// <summary>
        /// Handles the list reply and activates the layer first. An empty reply shows only the
        /// empty panel, and the list stays hidden from OnPhotoBtnClick.
        /// </summary>
        private void AnalysisAlbumJson(string text)
        {
            gameObject.SetActive(true);
            if (string.IsNullOrEmpty(text))
            {
                m_EmptyPanel.gameObject.SetActive(true);
                return;
            }
            m_EmptyPanel.gameObject.SetActive(false);
            content.gameObject.SetActive(true);
            var root = JToken.Parse(text);
            var result = root["snaplist"];
            // A parsed reply with zero entries swaps back to the empty panel and raises a
            // 2.5-second tip instead of calling Init.
            if (result.Count() == 0)
            {
                content.gameObject.SetActive(false);
                m_EmptyPanel.gameObject.SetActive(true);
                var st = DateTime.Now;
                GameMain.GameEntry.ShowMessageMgr.ShowTip("暂无文件", () => { return (DateTime.Now - st).TotalSeconds >= 2.5d; }, GameMain.TipItem.TipsLevel.Normal);
                return;
            }
            Init(result);
        }

        /// <summary>
        /// A "result" of 0 counts as success and anything else as failure. In both cases the list
        /// is requested again, so the view matches the plane.
        /// </summary>
        private void AnalysisAlbumDeleteJson(string text)
        {
            var root = JToken.Parse(text);
            var result = root["result"].Value<int>() == 0;

            var st = DateTime.Now;
            GameMain.GameEntry.ShowMessageMgr.ShowTip(result ? "删除成功" : "删除失败", () => { return (DateTime.Now - st).TotalSeconds >= 2.5d; }, GameMain.TipItem.TipsLevel.Normal);

            Debug.Log(root["del_type"]);
            Debug.Log(root["filename"]);
            OnPhotoBtnClick(this);
        }
        #endregion
    }
}
