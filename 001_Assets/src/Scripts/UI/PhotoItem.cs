/*
 * Drives one snapshot cell of a PhotographsForm for the form's current mode, where 0, 1 and 2
 * select the video, battle and photo path fields. Initialize builds local paths under
 * persistentDataPath/uid, queues the thumbnail download through GameEntry.Download and sets the
 * toggle and download-button looks. The form then calls OnUpdate, which polls the disk until the
 * thumbnail and full file appear, loads the thumbnail into a sprite and switches the button to its
 * finished look. Download serial ids are kept in the form's dictionaries, so a re-bound cell can
 * reuse a running download.
 */
using GameFramework.Resource;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GameMain
{
    public class PhotoItem : MonoBehaviour
    {
        private PhotographsForm m_PhotographsForm;
        private SnapInfo m_SnapInfo;

        /// <summary>
        /// Copied from the form in Initialize; the click handlers treat 0 as video, 1 as battle and
        /// any other value as photo.
        /// </summary>
        private int m_CurrentMode;

        /// <summary>
        /// Local thumbnail path per mode; InitializeThumbnail compares the newly built path with
        /// these to tell a re-bound snapshot from a new one.
        /// </summary>
        private string m_VideoThumbDownloadedPath, m_BattleThumbDownloadedPath, m_PhotoThumbDownloadedPath;
        /// <summary>
        /// Once true, CheckThumbnailFileDownloaded returns at once; InitializeThumbnail resets it
        /// for each binding.
        /// </summary>
        private bool m_ThumbDownloaded;
        private Coroutine m_LoadThumbTextureCoroutine;
        private Sprite m_ThumbSprite;

        private string m_VideoDownloadedPath, m_BattleDownloadedPath, m_PhotoDownloadedPath;
        /// <summary>
        /// Once true, CheckVideoPhotoFileDownloaded returns at once, so the finished look is
        /// applied a single time per binding.
        /// </summary>
        private bool m_FileDownloaded;
        /// <summary>
        /// Hash of the "Downloading" animator state, replayed from its start when the button enters
        /// the in-progress look.
        /// </summary>
        private readonly int PlayingHash = Animator.StringToHash("Downloading");

        [SerializeField]
        private CustomButton m_ThumbButton;

        [SerializeField]
        private Image m_ToggleImage;
        
        /// <summary>
        /// Time of the last update in which the thumb button was not held; ShowEditorPanel measures
        /// the long press from here.
        /// </summary>
        protected float m_RealtimeSinceStartupWhenPressThumbButton;

        public SnapInfo SnapInfo => m_SnapInfo;

        private bool m_ToggleOn;
        public bool ToggleOn=> m_ToggleOn;


        [SerializeField]
        private Button m_DownloadButton;

        [SerializeField]
        private Animator m_DownloadingAnimator;

        [SerializeField]
        private Text m_DateTimeText;
        [SerializeField]
        private Text m_SizeText;

        private void Awake()
        {
            // Clearing first leaves exactly one handler on each button, even if listeners were set
            // up elsewhere beforehand.
            m_ThumbButton.onClick.RemoveAllListeners();
            m_ThumbButton.onClick.AddListener(OnThumbButtonClickEvent);
            m_DownloadButton.onClick.RemoveAllListeners();
            m_DownloadButton.onClick.AddListener(OnDownloadButtonClickEvent);
        }

        private void OnDestroy()
        {
            // The sprite and its texture are created at runtime in LoadThumbTexture, so they are
            // destroyed by hand with the cell.
            if (m_ThumbSprite != null)
            {
                Destroy(m_ThumbSprite.texture);
                Destroy(m_ThumbSprite);
            }
        }

        #region Event

        private void OnThumbButtonClickEvent()
        {
            // An open garbage panel puts the cell in selection mode, where a tap toggles selection
            // instead of opening the file.
            if(m_PhotographsForm.GarbagePanel.gameObject.activeSelf)
            {
                if(!m_ToggleImage.gameObject.activeSelf)
                {
                    m_ToggleImage.gameObject.SetActive(true);
                }
                // Selection is read from the form's dictionary keyed by snapshot name, so a
                // nameless snapshot always counts as unselected and a tap reports it as selected.
                bool isToggleOn = !string.IsNullOrEmpty(m_SnapInfo.name) && m_PhotographsForm.ToggleOnSnapInfoDict.Count > 0 && m_PhotographsForm.ToggleOnSnapInfoDict.ContainsKey(m_SnapInfo.name);
                m_ToggleOn = !isToggleOn;
                m_ToggleImage.overrideSprite = m_ToggleOn ? m_PhotographsForm.ToggleOnSprite : m_PhotographsForm.ToggleOffSprite;
                m_PhotographsForm.OnPhotoItemThumbToggleClickEvent(m_ToggleOn, m_SnapInfo);
            }
            else
            {
                // Outside selection mode the full file opens only if it is already on disk;
                // otherwise the tap does nothing.
                string tempDownloadedPath = m_CurrentMode == 0 ? m_VideoDownloadedPath : m_CurrentMode == 1 ? m_BattleDownloadedPath : m_PhotoDownloadedPath;

                if (!Downloaded(tempDownloadedPath))
                {
                    return;
                }

                m_PhotographsForm.OnPhotoItemThumbButtonClickEvent(tempDownloadedPath);
            }

        }

        private void OnDownloadButtonClickEvent()
        {
            string tempDownloadedPath = m_CurrentMode == 0 ? m_VideoDownloadedPath : m_CurrentMode == 1 ? m_BattleDownloadedPath : m_PhotoDownloadedPath;
            // The returned serial id is stored with the form so a later Initialize for the same
            // path can find and check this download.
            int serialId = GameEntry.Download.AddDownload(tempDownloadedPath, m_SnapInfo.PathUrl);
            m_PhotographsForm.UpdatePathDict(tempDownloadedPath, serialId);
            UpdateDownloadButtonSprite(1);
        }

        #endregion

        #region PublicMethod

        public void Initialize(PhotographsForm photographsForm, string uid, SnapInfo snapInfo)
        {
            m_PhotographsForm = photographsForm;
            m_CurrentMode = (byte)photographsForm.CurrentMode;
            m_SnapInfo = snapInfo;

            if(m_LoadThumbTextureCoroutine != null)
            {
                StopCoroutine(m_LoadThumbTextureCoroutine);
            }
            m_LoadThumbTextureCoroutine = null;

            // Resetting the press time keeps hold time from an earlier binding from opening the
            // editor panel right away.
            m_RealtimeSinceStartupWhenPressThumbButton = Time.realtimeSinceStartup;

            bool isGarbagePanelActive = photographsForm.GarbagePanel.gameObject.activeSelf;
            // Selection is shown only while the garbage panel is open; otherwise the toggle image
            // is hidden and reads as off.
            m_ToggleOn = isGarbagePanelActive && !string.IsNullOrEmpty(snapInfo.name) && m_PhotographsForm.ToggleOnSnapInfoDict.Count > 0 && m_PhotographsForm.ToggleOnSnapInfoDict.ContainsKey(snapInfo.name);
            m_ToggleImage.gameObject.SetActive(isGarbagePanelActive);
            m_ToggleImage.overrideSprite = m_ToggleOn ? m_PhotographsForm.ToggleOnSprite : m_PhotographsForm.ToggleOffSprite;

            // These run after m_SnapInfo is set, since each builds paths or text from it.
            InitializeThumbnail((byte)photographsForm.CurrentMode, uid);
            InitializeTimeAndSizeText();
            InitializeDownloadButtonSprite((byte)photographsForm.CurrentMode, uid);
        }

        public void OnUpdate(int mode)
        {
            // Unbound cells, or a form without an editor panel, skip all polling.
            if (m_PhotographsForm == null || m_PhotographsForm.EditorPanel == null) { return; }

            ShowEditorPanel();

            CheckThumbnailFileDownloaded(mode);

            CheckVideoPhotoFileDownloaded(mode);
        }

        public void Shutdown()
        {
            if (m_LoadThumbTextureCoroutine != null)
            {
                StopCoroutine(m_LoadThumbTextureCoroutine);
            }
            m_LoadThumbTextureCoroutine = null;

            m_RealtimeSinceStartupWhenPressThumbButton = Time.realtimeSinceStartup;
        }
        public void UpdateToggleImage(bool active)
        {
            if (m_ToggleImage.gameObject.activeSelf != active)
            {
                m_ToggleImage.gameObject.SetActive(active);
            }

            m_ToggleOn = !string.IsNullOrEmpty(m_SnapInfo.name) && m_PhotographsForm.ToggleOnSnapInfoDict.Count > 0 && m_PhotographsForm.ToggleOnSnapInfoDict.ContainsKey(m_SnapInfo.name);
            m_ToggleImage.overrideSprite = m_ToggleOn ? m_PhotographsForm.ToggleOnSprite : m_PhotographsForm.ToggleOffSprite;

        }
        #endregion

        #region PrivateMethod
        private void ShowEditorPanel()
        {
            // While the button is not held the timestamp follows the clock, so the gap stays near
            // zero; once held it freezes. Example: the last unheld update is at 10.0 and an update
            // at 10.6 gives 0.6 >= 0.5, which opens the editor panel.
            if (!m_ThumbButton.Pressing)
            {
                m_RealtimeSinceStartupWhenPressThumbButton = Time.realtimeSinceStartup;
            }

            // A long press does nothing while the panel is already shown or the cell is in
            // selection mode.
            if (m_PhotographsForm.EditorPanel.activeSelf || m_ToggleImage.gameObject.activeSelf)
            {
                return;
            }

            if (Time.realtimeSinceStartup - m_RealtimeSinceStartupWhenPressThumbButton >= 0.5f)
            {
                m_PhotographsForm.EditorPanel.SetActive(true);
            }
        }


        private void CheckThumbnailFileDownloaded(int mode)
        {
            if (m_ThumbDownloaded)
            {
                return;
            }

            // Only file existence is checked; an unknown mode falls back to the video path.
            m_ThumbDownloaded = mode switch
            {
                0 => Downloaded(m_VideoThumbDownloadedPath),
                1 => Downloaded(m_BattleThumbDownloadedPath),
                2 => Downloaded(m_PhotoThumbDownloadedPath),
                _ => Downloaded(m_VideoThumbDownloadedPath)
            };

            if (m_ThumbDownloaded)
            {
                if (m_LoadThumbTextureCoroutine != null)
                {
                    StopCoroutine(m_LoadThumbTextureCoroutine);
                }

                // The load coroutine runs on the form's MonoBehaviour rather than on this cell.
                m_LoadThumbTextureCoroutine = m_PhotographsForm.StartCoroutine(LoadThumbTexture(mode));
            }
        }

        private void CheckVideoPhotoFileDownloaded(int mode)
        {
            if (m_FileDownloaded)
            {
                return;
            }

            m_FileDownloaded = mode switch
            {
                0 => Downloaded(m_VideoDownloadedPath),
                1 => Downloaded(m_BattleDownloadedPath),
                2 => Downloaded(m_PhotoDownloadedPath),
                _ => Downloaded(m_VideoDownloadedPath)
            };

            
            if (m_FileDownloaded)
            {
                // The download button moves to the finished look before the full local path is
                // passed to FolderUtility.RefreshMediaOnAndroid.
                UpdateDownloadButtonSprite(2);
                string downloadPath = mode switch
                {                    
                    0 => m_VideoDownloadedPath,
                    1 => m_BattleDownloadedPath,
                    2 => m_PhotoDownloadedPath,
                    _ => m_VideoDownloadedPath
                }; 
                FolderUtility.RefreshMediaOnAndroid(downloadPath);
            }
        }

        private void InitializeThumbnail(int mode, string uid)
        {
            // Reset so OnUpdate polls again for the snapshot being bound.
            m_ThumbDownloaded = false;

            string thumbDownloadedPath = mode switch
            {
                0 => m_VideoThumbDownloadedPath,
                1 => m_BattleThumbDownloadedPath,
                2 => m_PhotoThumbDownloadedPath,
                _ => m_PhotoThumbDownloadedPath
            };

            // Example: thumb_path "snap/a.thumb.jpg" gives persistentDataPath/uid/snap/athumb.jpg,
            // because ".thumb" becomes "thumb".
            string tempPath = Application.persistentDataPath + "/" + uid + "/" + m_SnapInfo.thumb_path.Replace(".thumb", "thumb");

            // An unchanged path means the same snapshot is re-bound. If the file exists it is
            // loaded at once; if not, nothing is queued here and OnUpdate loads it once the file
            // shows up.
            if (thumbDownloadedPath == tempPath)
            {
                m_ThumbDownloaded = Downloaded(thumbDownloadedPath);
                if (m_ThumbDownloaded)
                {
                    if (m_LoadThumbTextureCoroutine != null)
                    {
                        StopCoroutine(m_LoadThumbTextureCoroutine);
                    }

                    m_LoadThumbTextureCoroutine = m_PhotographsForm.StartCoroutine(LoadThumbTexture(mode));
                    return;
                }
            }
            else
            {
                // A new path is stored so OnUpdate polls the right file for this mode.
                switch (mode)
                {
                    case 0:
                        m_VideoThumbDownloadedPath = tempPath;
                        break;

                    case 1:
                        m_BattleThumbDownloadedPath = tempPath;
                        break;

                    case 2:
                        m_PhotoThumbDownloadedPath = tempPath;
                        break;

                    default:
                        break;
                }
                // With no thumbnail URL no download is queued, though the path is still stored.
                if (string.IsNullOrEmpty(m_SnapInfo.ThumbPathUrl))
                {
                    return;
                }

                // An existing serial id is kept while the download framework still reports it
                // valid; an invalid one is replaced by a fresh download and its new id.
                if (m_PhotographsForm.ContainsThumbPath(tempPath, out int serialId))
                {
                    GameFramework.DownloadInfo downloadInfo = GameEntry.Download.GetDownloadInfo(serialId);
                    if (!downloadInfo.IsValid)
                    {
                        serialId = GameEntry.Download.AddDownload(tempPath, m_SnapInfo.ThumbPathUrl);
                        m_PhotographsForm.UpdateThumbPathDict(tempPath, serialId);
                    }
                }
                else
                {
                    serialId = GameEntry.Download.AddDownload(tempPath, m_SnapInfo.ThumbPathUrl);
                    m_PhotographsForm.UpdateThumbPathDict(tempPath, serialId);
                }

            }
        }

        private void InitializeTimeAndSizeText()
        {
            // An empty date blanks both labels, even when a size is present.
            if (string.IsNullOrEmpty(m_SnapInfo.date))
            {
                m_DateTimeText.text = m_SizeText.text = null;
            }
            else
            {
                m_DateTimeText.text = m_SnapInfo.date ?? "";
                m_SizeText.text = m_SnapInfo.size ?? "";
            }

        }

        private IEnumerator LoadThumbTexture(int mode)
        {
            string tempThumbDownloadedPath = mode == 0 ? m_VideoThumbDownloadedPath : mode == 1 ? m_BattleThumbDownloadedPath : m_PhotoThumbDownloadedPath;
            UnityWebRequest request = UnityWebRequestTexture.GetTexture("file://" + tempThumbDownloadedPath);

            yield return request.SendWebRequest();

            switch (request.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    // Failures are only logged and leave the current thumbnail in place.
                    Debug.Log("加载缩略图文件失败! " + request.error + ", ThumbPath:" + tempThumbDownloadedPath);
                    break;

                case UnityWebRequest.Result.Success:
                    Texture2D texture = DownloadHandlerTexture.GetContent(request);
                    // Unity objects made at runtime are not freed by garbage collection, so the
                    // previous sprite and texture are destroyed before replacement.
                    if (m_ThumbSprite != null)
                    {
                        Destroy(m_ThumbSprite.texture);
                        Destroy(m_ThumbSprite);
                    }
                    // The sprite covers the whole texture with its pivot at the centre.
                    Sprite thumbSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
                    m_ThumbSprite = thumbSprite;
                    m_ThumbButton.image.overrideSprite = thumbSprite;
                    break;
            }
        }

        private void InitializeDownloadButtonSprite(int mode, string uid)
        {
            // Every platform branch builds the same path, persistentDataPath/uid/path.
            string applicationPath = Application.platform switch
            {
                RuntimePlatform.Android => Application.persistentDataPath + "/" + uid + "/" + m_SnapInfo.path,
                RuntimePlatform.IPhonePlayer => Application.persistentDataPath + "/" + uid + "/" + m_SnapInfo.path,
                RuntimePlatform.OSXPlayer => Application.persistentDataPath + "/" + uid + "/" + m_SnapInfo.path,
                RuntimePlatform.WindowsPlayer => Application.persistentDataPath + "/" + uid + "/" + m_SnapInfo.path,
                _ => Application.persistentDataPath + "/" + uid + "/" + m_SnapInfo.path
            };
            string tempDownloadedPath = applicationPath;
            switch (mode)
            {
                case 0:
                    if (m_VideoDownloadedPath != tempDownloadedPath)
                    {
                        m_VideoDownloadedPath = tempDownloadedPath;
                    }
                    break;

                case 1:
                    if (m_BattleDownloadedPath != tempDownloadedPath)
                    {
                        m_BattleDownloadedPath = tempDownloadedPath;
                    }
                    break;

                case 2:
                    if (m_PhotoDownloadedPath != tempDownloadedPath)
                    {
                        m_PhotoDownloadedPath = tempDownloadedPath;
                    }
                    break;

                default:
                    break;
            }

            // A file on disk gives the finished look. Otherwise a serial id held by the form picks
            // idle (0) when the framework reports it invalid, so the user can retry, or in
            // progress (1) when it is still valid; with no serial id the default argument gives
            // idle.
            m_FileDownloaded = Downloaded(tempDownloadedPath);

            if (m_FileDownloaded)
            {
                UpdateDownloadButtonSprite(2);
                FolderUtility.RefreshMediaOnAndroid(tempDownloadedPath);
            }
            else
            {
                if (m_PhotographsForm.ContainsPath(tempDownloadedPath, out int serialId))
                {
                    GameFramework.DownloadInfo downloadInfo = GameEntry.Download.GetDownloadInfo(serialId);
                    if (!downloadInfo.IsValid)
                    {
                        UpdateDownloadButtonSprite(0);
                    }
                    else
                    {
                        UpdateDownloadButtonSprite(1);
                    }
                }
                else
                {
                    UpdateDownloadButtonSprite();
                }
               
            }

        }

        private bool Downloaded(string filePath)
        {
            // A null or empty path returns false without touching the file system.
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
        }

        /// <summary>
        /// 0 is idle and clickable, 1 is in progress and 2 is finished; the button is not
        /// interactable in 1 and 2.
        /// </summary>
        public void UpdateDownloadButtonSprite(int downloadMode = 0)
        {
            switch (downloadMode)
            {
                case 0:
                    m_DownloadingAnimator.enabled = false;
                    // Resets the button to upright after the animator is disabled.
                    m_DownloadButton.transform.rotation = Quaternion.identity;
                    m_DownloadButton.image.sprite = m_PhotographsForm.DownloadSprite;
                    m_DownloadButton.interactable = true;
                    break;

                case 1:
                    // The state restarts from its first frame only when the animator was off, so
                    // repeated calls during one download do not restart it.
                    if (!m_DownloadingAnimator.enabled)
                    { 
                        m_DownloadingAnimator.Play(PlayingHash, 0, 0f);
                        m_DownloadingAnimator.enabled = true;
                    }
                    m_DownloadButton.image.sprite = m_PhotographsForm.DownloadingSprite;
                    m_DownloadButton.interactable = false;
                    break;

                case 2:
                    m_DownloadingAnimator.enabled = false;
                    m_DownloadButton.transform.rotation = Quaternion.identity;
                    // Modes 0 and 1 show the downloaded sprite; any higher mode shows a
                    // transparent one.
                    m_DownloadButton.image.sprite = (m_CurrentMode <= 1) ? m_PhotographsForm.DownloadedSprite : m_PhotographsForm.TransparentSprite;
                    m_DownloadButton.interactable = false;
                    break;
            }

        }


        #endregion

    }

}
