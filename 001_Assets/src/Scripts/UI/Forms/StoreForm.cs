/*
 * Dance step library screen. It lists entries for the current store mode (universal, program or
 * authorize) and location mode in a circular scroll view, with GIF previews and a placement panel
 * driven by scroll view events. Listings come from an HTTP request when the network is reachable
 * and the mode is not Program, and from locally saved data otherwise or on timeout. A refreshing
 * panel stays up from each request until the data arrives and at least one second has passed.
 * OnOpen subscribes to the response event and the scroll view events; OnClose removes the same
 * handlers and releases cells, placement panel and GIF frames.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Random = UnityEngine.Random;

namespace GameMain
{
    public class StoreForm : UGuiForm
    {
        private ProcedureMain m_ProcedureMain;
        /// <summary>
        /// Taken from the ProcedureMain given at open, or QR when there is none. Listings are
        /// filtered, saved and loaded per location mode.
        /// </summary>
        private LocationMode m_LocationMode = LocationMode.QR;
        /// <summary>
        /// Selected tab, reset to Universal at each open; it is the bookType of requests and of the
        /// response filter.
        /// </summary>
        private StoreMode m_StoreMode = StoreMode.Universal;

        [SerializeField]
        [Tooltip("返回按钮")]
        private Button m_ReturnButton;

        [SerializeField]
        [Tooltip("刷新按钮")]
        private Button m_RefreshButton;
        
        [Header("通用、定制、编程舞步按钮")]
        [SerializeField]
        private Button m_UniversalButton;
        [SerializeField]
        private Button m_ProgramButton;
        [SerializeField]
        private Button m_AuthorizeButton;
        [SerializeField]
        private Sprite m_DefaultSprite;
        [SerializeField]
        private Sprite m_SelectSprite;
        
        [Header("舞步库循环滚动区")]
        [SerializeField]
        private StoreScrollView m_StoreScrollView;
        /// <summary>
        /// Counter advanced through the scroll view cell count helper; the first listing request is
        /// issued when it reads 2.
        /// </summary>
        private int m_UpdateTimes;

        [Header("摆放预览图面板")]
        [SerializeField]
        private PlacementPanel m_PlacementPanel;

        [Header("舞步预览图")]
        [SerializeField]
        private RectTransform m_GIFPreviewPanel;
        [SerializeField]
        [Tooltip("舞步预览图显示载体")]
        private RawImage m_GIFPreviewRawImage;
        [SerializeField]
        [Tooltip("默认舞步预览图")]
        private Texture m_DefaultPreviewTexture;
        [SerializeField]
        private Button m_CloseGIFPreviewPanelButton;
        /// <summary>
        /// Frame textures and colour arrays handed to the GIF decoder coroutine. These same lists
        /// are emptied, and the textures destroyed, when the preview is hidden.
        /// </summary>
        private readonly List<Color32[]> m_ImageColors = new List<Color32[]>();
        private readonly List<Texture2D> m_GIFFrames = new List<Texture2D>();
        private Coroutine m_GIFCoroutine;

        [Header("刷新面板")]
        [SerializeField]
        private RectTransform m_RefreshingPanel;
        private Coroutine m_RefreshingCoroutine;
        /// <summary>
        /// Time of the last listing request. It drives both the one second minimum panel display
        /// and the timeout fallback.
        /// </summary>
        private DateTime m_RequestDateTime;
        /// <summary>
        /// Minimum time in seconds the refreshing panel stays visible after a request.
        /// </summary>
        private readonly float m_GetResponseAndDelayTime = 1f;

        [Header("仅供测试")]
        [SerializeField]
        private RectTransform m_TestFunctionPanel;
        [SerializeField]
        private Text m_NetworkReachableText;
        
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Button listeners are added once here; OnOpen and OnClose only manage the
            // subscriptions that change per opening.
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_UniversalButton.onClick.AddListener(OnUniversalButtonClickEvent);
            m_ProgramButton.onClick.AddListener(OnProgramButtonClickEvent);
            m_AuthorizeButton.onClick.AddListener(OnAuthorizeButtonClickEvent);
            m_RefreshButton.onClick.AddListener(OnRefreshButtonClickEvent);
            m_CloseGIFPreviewPanelButton.onClick.AddListener(OnCloseGIFPreviewPanelButtonClickEvent);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_ProcedureMain = userData as ProcedureMain;
            // Without a ProcedureMain the form still opens, using location mode QR.
            if (m_ProcedureMain == null)
            {
                Log.Warning("ProcedureMain is invalid when open StoreForm.");
            }
            // Every handler added here is removed in OnClose; leaving one attached would make it
            // fire more than once after reopening.
            GameEntry.Event.Subscribe(GetDanceInfoListResponse.EventId,
                OnGetDanceInfoListResponse);
            m_StoreScrollView.CloseStoreFormEvent += Close;
            m_StoreScrollView.RefreshPlacementPanelEvent += OnRefreshPlacementPanelEvent;
            m_StoreScrollView.RefreshGIFRawImageEvent += RefreshGIFPreviewRawImage;
            m_StoreScrollView.RefreshDanceStepInfosEvent += RefreshDanceStepInfosWhenDeleteLocalDanceFile;

            m_LocationMode = m_ProcedureMain == null ? LocationMode.QR : m_ProcedureMain.LocationMode;
            m_StoreMode = StoreMode.Universal;
            m_UpdateTimes = 0;

            // Placement panel and GIF preview start empty. A refresh coroutine left from an
            // earlier opening is stopped so it cannot hide this opening's panel.
            m_PlacementPanel.Initialize();
            RefreshGIFPreviewRawImage(false, null);

            if (m_RefreshingCoroutine != null)
            {
                StopCoroutine(m_RefreshingCoroutine);
            }
            m_RefreshingCoroutine = null;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // Per frame: size the circular view, update it, then update the visible cells with the
            // current store mode.
            this.RefreshCircularScrollViewCellCount<StoreItem, DanceStepInfo>(m_StoreScrollView, ref m_UpdateTimes);
            m_StoreScrollView.OnUpdate();
            RefreshViewCellBundles(false);

            // The first listing request is sent from here when the counter reaches 2, not from
            // OnOpen.
            if (m_UpdateTimes == 2)
            {
                OnUniversalButtonClickEvent();
            }

            // Checked every frame, but it does nothing unless the refreshing panel is showing.
            LoadLocalDanceStepInfosWhenRequestTimeOut();
            ShowOrHideTestFunctionPanel();

            // The placement panel is updated only while it is visible.
            if (m_PlacementPanel.gameObject.activeSelf)
            {
                m_PlacementPanel.OnUpdate();
            }
        }

        protected override void OnCover()
        {
            base.OnCover();

            FadeOutAlpha(0.3f);
        }

        protected override void OnReveal()
        {
            base.OnReveal();

            FadeInAlpha(0.3f);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Unsubscribe(GetDanceInfoListResponse.EventId,
                OnGetDanceInfoListResponse);
            m_StoreScrollView.CloseStoreFormEvent -= Close;
            m_StoreScrollView.RefreshPlacementPanelEvent -= OnRefreshPlacementPanelEvent;
            m_StoreScrollView.RefreshGIFRawImageEvent -= RefreshGIFPreviewRawImage;
            m_StoreScrollView.RefreshDanceStepInfosEvent -= RefreshDanceStepInfosWhenDeleteLocalDanceFile;

            m_ProcedureMain = null;
            RefreshViewCellBundles(true);
            m_PlacementPanel.Shutdown();
            RefreshGIFPreviewRawImage(false, null);

            if (m_RefreshingCoroutine != null)
            {
                StopCoroutine(m_RefreshingCoroutine);
            }
            m_RefreshingCoroutine = null;
        }

        /// <summary>
        /// Handles the HTTP listing reply. If at least m_GetResponseAndDelayTime has passed since
        /// the request the refreshing panel hides at once, otherwise after the remainder: a reply
        /// after 0.4 s schedules the hide 0.6 s later. Any pending hide coroutine is stopped first
        /// so only one remains.
        /// </summary>
        private void OnGetDanceInfoListResponse(object sender, GameFramework.Event.GameEventArgs e)
        {
            GetDanceInfoListResponse response = e as GetDanceInfoListResponse;
            
            Debug.Log($"获取舞步信息列表的网络反馈! status: {response.status}, tips: {response.tips}, data: {response.data}, uploadTimes: {response.uploadTimes}");
            
            // 维持刷新界面显示一秒在隐藏
            TimeSpan timeSpan = DateTime.Now - m_RequestDateTime;
            if (timeSpan.TotalSeconds >= m_GetResponseAndDelayTime)
            {
                if (m_RefreshingCoroutine != null)
                {
                    StopCoroutine(m_RefreshingCoroutine);
                }
                ShowOrHideRefreshingPanel(false);
            }
            else
            {
                if (m_RefreshingCoroutine != null)
                {
                    StopCoroutine(m_RefreshingCoroutine);
                }
                float seconds = (float)(m_GetResponseAndDelayTime - timeSpan.TotalSeconds);
                m_RefreshingCoroutine = this.WaitSeconds(seconds, ()=> ShowOrHideRefreshingPanel(false));
            }
            
            // On status 1, entries are kept only when both positionType and bookType match the
            // location and store modes as bytes. A null dancestep array yields null and hides the
            // list. The filtered array is then written locally for offline and timeout loads.
            if (response.status == 1)
            {
                DanceStepInfo[] dancestep = response.data.dancestep;
                DanceStepInfo[] danceStepInfos = dancestep?.Where(info => info.positionType ==(byte)m_LocationMode && info.bookType == (byte)m_StoreMode).ToArray();
                InitializeStoreScrollView(danceStepInfos);
                
                // 本地化舞步信息
                GameEntry.ExternalData.OverWriteDanceStepInfos(danceStepInfos, m_StoreMode, m_LocationMode);
            }
            else
            {
                // Any other status hides the list; local data is not read here.
                InitializeStoreScrollView(null);
            }
        }
        
        /// <summary>
        /// Forwards to the placement panel; the alignment argument is not passed on, and Center is
        /// used every time.
        /// </summary>
        private void OnRefreshPlacementPanelEvent(string danceStepFolderPath, StoreMode storeMode,
            DanceStepInfo danceStepInfo, TextAlignment alignment)
        {
            m_PlacementPanel.RefreshPlacementPanel(danceStepFolderPath, storeMode, danceStepInfo, TextAlignment.Center);
        }

        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// Each tab button sets the store mode, requests the listing and gives the select sprite
        /// only to its own button.
        /// </summary>
        private void OnUniversalButtonClickEvent()
        {
            m_StoreMode = StoreMode.Universal;
            GetDanceInfos();

            m_UniversalButton.image.overrideSprite = m_SelectSprite;
            m_ProgramButton.image.overrideSprite = m_DefaultSprite;
            m_AuthorizeButton.image.overrideSprite = m_DefaultSprite;
        }

        private void OnProgramButtonClickEvent()
        {
            m_StoreMode = StoreMode.Program;
            GetDanceInfos();

            m_UniversalButton.image.overrideSprite = m_DefaultSprite;
            m_ProgramButton.image.overrideSprite = m_SelectSprite;
            m_AuthorizeButton.image.overrideSprite = m_DefaultSprite;
        }

        private void OnAuthorizeButtonClickEvent()
        {
            m_StoreMode = StoreMode.Authorize;
            GetDanceInfos();

            m_UniversalButton.image.overrideSprite = m_DefaultSprite;
            m_ProgramButton.image.overrideSprite = m_DefaultSprite;
            m_AuthorizeButton.image.overrideSprite = m_SelectSprite;
        }

        private void OnRefreshButtonClickEvent()
        {
            GetDanceInfos();
        }
        
        private void OnCloseGIFPreviewPanelButtonClickEvent()
        {
            RefreshGIFPreviewRawImage(false, null);
        }
        
        /// <summary>
        /// Universal and Authorize modes with a reachable network post a request. Program mode
        /// always loads local data, and so does any mode while offline.
        /// </summary>
        private void GetDanceInfos()
        {
            if (m_StoreMode != StoreMode.Program && GameEntry.Http.NetworkReachable)
            {
                ShowOrHideRefreshingPanel(true);
                m_RequestDateTime = DateTime.Now;
                byte danceStepType = (byte)m_StoreMode;
                // LitJson builds the JSON keys from the field names of StoreBody, Condition and
                // Page, so renaming a field changes the keys sent. One page of int.MaxValue items
                // asks for every entry at once.
                Condition condition = new Condition
                {
                    bookType = danceStepType,
                };
                Page page = new Page
                {
                    currentPage = 1,
                    itemsPerPage = int.MaxValue,
                };
                StoreBody storeBody = new StoreBody(condition, page);
                string json = JsonMapper.ToJson(storeBody);
                GameEntry.Http.AddRequestBody(json);
                GetDanceInfoListRequest request = GetDanceInfoListRequest.Create(danceStepType);
                GameEntry.Http.AddWebRequest(request);
            }
            else
            {
                // Local loads also show the refreshing panel and hide it after
                // m_GetResponseAndDelayTime, so both paths look the same to the user.
                ShowOrHideRefreshingPanel(true);
                m_RequestDateTime = DateTime.Now;
                
                DanceStepInfo[] danceStepInfos =
                    GameEntry.ExternalData.LoadDanceStepInfos(m_StoreMode, m_LocationMode);
                InitializeStoreScrollView(danceStepInfos);
                
                if (m_RefreshingCoroutine != null)
                {
                    StopCoroutine(m_RefreshingCoroutine);
                }
                m_RefreshingCoroutine = this.WaitSeconds(m_GetResponseAndDelayTime, () => ShowOrHideRefreshingPanel(false));
            }
        }

        /// <summary>
        /// Null or empty input hides the scroll view and returns before Initialize, so the previous
        /// listing's cells remain but are hidden.
        /// </summary>
        private void InitializeStoreScrollView(DanceStepInfo[] danceStepInfos)
        {
            if (danceStepInfos == null || danceStepInfos.Length == 0)
            {
                m_StoreScrollView.gameObject.SetActive(false);
                return;
            }
            
            m_StoreScrollView.gameObject.SetActive(true);
            m_StoreScrollView.Initialize(danceStepInfos, false);
        }

        /// <summary>
        /// With shutdown true every cell is shut down, hidden or not; otherwise only active cells
        /// get OnUpdate with the current store mode.
        /// </summary>
        private void RefreshViewCellBundles(bool shutdown)
        {
            foreach (ViewCellBundle<StoreItem> viewCellBundle in m_StoreScrollView.ViewCellBundles)
            {
                foreach (StoreItem storeItem in viewCellBundle.Cells)
                {
                    if (shutdown)
                    {
                        storeItem.Shutdown();
                    }
                    else
                    {
                        if (storeItem.gameObject.activeSelf)
                        {
                            storeItem.OnUpdate(m_StoreMode);
                        }
                    }
                }   
            }
        }

        /// <summary>
        /// Does nothing when no test panel is assigned. The panel follows developer mode, and its
        /// text shows reachability, the address count and the current time to the millisecond.
        /// </summary>
        private void ShowOrHideTestFunctionPanel()
        {
            if (m_TestFunctionPanel != null)
            {
                bool active = GameEntry.DroneMgr.DeveloperMode;
                if (m_TestFunctionPanel.gameObject.activeSelf != active)
                {
                    m_TestFunctionPanel.gameObject.SetActive(active);
                }
                if (m_NetworkReachableText)
                {
                    m_NetworkReachableText.text = $"NetworkReachable={GameEntry.Http.NetworkReachable}@{GameEntry.Http.AddressesLength}@{DateTime.Now:HH:mm:ss:fff}";
                }
            }
        }
        
        private void ShowOrHideRefreshingPanel(bool active)
        {
            if (m_RefreshingPanel.gameObject.activeSelf != active)
            {
                m_RefreshingPanel.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Fallback for a late listing reply, active only while the refreshing panel is visible.
        /// </summary>
        private void LoadLocalDanceStepInfosWhenRequestTimeOut()
        {
            // 已经隐藏刷新界面，不用读取本地数据了
            if (!m_RefreshingPanel.gameObject.activeSelf)
            {
                return;
            }
            
            // 如果当前时间和网络请求时间相差指定秒数，且刷新面板仍在旋转，那么读取本地数据
            int seconds = (DateTime.Now - m_RequestDateTime).Seconds;
            if (seconds >= GameEntry.WebRequest.Timeout)
            {
                ShowOrHideRefreshingPanel(false);
                
                DanceStepInfo[] danceStepInfos = GameEntry.ExternalData.LoadDanceStepInfos(m_StoreMode, m_LocationMode);
                InitializeStoreScrollView(danceStepInfos);
            }
        }
        
        /// <summary>
        /// 刷新 GIF 预览
        /// </summary>
        public void RefreshGIFPreviewRawImage(bool active, string gifFilePath)
        {
            // The panel follows active even when the file is missing below; in that case it shows
            // the default texture.
            m_GIFPreviewPanel.gameObject.SetActive(active);
            if (!active)
            {
                // Hiding stops the decoder first so it cannot add frames while the lists are
                // emptied. Each frame texture is then destroyed from the end of the list and the
                // colour arrays dropped. Finally unused assets are unloaded and the default
                // texture restored.
                if (m_GIFCoroutine != null)
                {
                    StopCoroutine(m_GIFCoroutine);
                }

                m_GIFCoroutine = null;
                for (int i = m_GIFFrames.Count - 1; i >= 0; i--)
                {
                    Destroy(m_GIFFrames[i]);
                    m_GIFFrames.RemoveAt(i);
                }
                for (int i = m_ImageColors.Count - 1; i >= 0; i--)
                {
                    m_ImageColors[i] = null;
                    m_ImageColors.RemoveAt(i);
                }
                
                GameEntry.Resource.ForceUnloadUnusedAssets(false);
                m_GIFPreviewRawImage.texture = m_DefaultPreviewTexture;
                    
                return;
            }

            if (!File.Exists(gifFilePath))
            {
                Debug.LogError($"舞步预览图文件不存在，不能预览舞步!");
                m_GIFPreviewRawImage.texture = m_DefaultPreviewTexture;
                return;
            }
            
            // A running decoder is stopped before a new one starts, so two coroutines never fill
            // the shared frame lists at once.
            if (m_GIFCoroutine !=null)
            {
                StopCoroutine(m_GIFCoroutine);
            }
            m_GIFCoroutine = StartCoroutine(
                GIFDecoderUtility.RawImagePlayGIF(gifFilePath, m_GIFPreviewRawImage, m_GIFFrames, m_ImageColors));
        }

        /// <summary>
        /// 在删除舞步时完全刷新舞步列表（实际上只是删除了本地文件）
        /// </summary>
        public void RefreshDanceStepInfosWhenDeleteLocalDanceFile()
        {
            // When the listing came from the server (network reachable and not Program mode),
            // deleting a local file leaves it unchanged. Otherwise the list is reloaded from local
            // data.
            if (GameEntry.Http.NetworkReachable && m_StoreMode != StoreMode.Program)
            {
                return;
            }
            
            DanceStepInfo[] danceStepInfos = GameEntry.ExternalData.LoadDanceStepInfos(m_StoreMode, m_LocationMode);
            InitializeStoreScrollView(danceStepInfos);
        }

        /// <summary>
        /// Request body for the listing request; pager holds the page passed to the constructor.
        /// </summary>
        public struct StoreBody
        {
            public Condition condition;
            public Page pager;

            public StoreBody(Condition condition, Page page)
            {
                this.condition = condition;
                pager = page;
            }
        }

        public struct Condition
        {
            /// <summary>
            /// Store mode cast to byte in GetDanceInfos, then widened to int here.
            /// </summary>
            public int bookType;
        }

        public struct Page
        {
            public int currentPage;
            public int itemsPerPage;
        }
    }
}
