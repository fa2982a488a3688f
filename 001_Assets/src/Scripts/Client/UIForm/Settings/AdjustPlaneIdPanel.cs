/*
 * Reassigns plane IDs for all UDP-linked drones and shows one QR item per drone. RandomPlaneID
 * gives each drone a distinct random ID in 0..n-1 and sends a MAVLink formation CHANGE_ID command
 * over TCP. Each drone's SN and pending ID are stored in a concurrent dictionary. OnFormationAck,
 * registered while the component is enabled, removes entries as the drones acknowledge.
 * RefreshPlaneIDCoroutine waits for the sending coroutine to finish and the dictionary to empty,
 * then turns the progress panel to success. Confirm then colours each QR item by whether its SN is
 * still pending. The owner calls Initialized, OnUpdate and Shutdown; Cancel and Shutdown stop all
 * coroutines and clear the pending state.
 */
using MAVLink;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 机号调整面板
    /// </summary>
    public class AdjustPlaneIdPanel : MonoBehaviour
    {
        // 新的随机机号接口
        private readonly ConcurrentDictionary<string, short> m_NewRandomPlaneIDDict = new ConcurrentDictionary<string, short>();
        // 新的编队排序接口
        private readonly ConcurrentDictionary<string, short> m_NewSortPlaneIDDict = new ConcurrentDictionary<string, short>();
        // 编队ACK回复
        private UnityAction<MAVLinkMessage, EndPoint> m_OnFormationAck;

        // 无人机二维码集合
        [SerializeField] private RectTransform m_QRItemsParent = null;
        // 绿色QR精灵资源
        [SerializeField] private Sprite m_QRGreenSprite = null;
        // 红色QR精灵资源
        [SerializeField] private Sprite m_QRRedSprite = null;

        /// <summary>
        /// Refetched from m_QRItemsParent on every OnUpdate, including inactive children, so item
        /// index i lines up with the i-th drone in sorted order.
        /// </summary>
        private QRItem[] m_QRItems = null;
        // 是否是随机机号，否则就是试飞机号
        private bool m_RandomPlaneID = true;
        // 机号随机按钮
        [SerializeField] private Button m_RandomIdButton = null;
        
        /// <summary>
        /// Sends the ID commands. RefreshPlaneIDCoroutine yields on it, so it must be started
        /// first.
        /// </summary>
        private Coroutine m_RandomIDCoroutine = null;
        // 试飞机号按钮
        [SerializeField] private Button m_FlySortIdButton = null;
        // 编队试飞机号
        private Coroutine m_SortIDCoroutine = null;
        
        // 随机机号面板
        [Header("自动编号中...")]
        [SerializeField] private RectTransform m_UpdatePlaneIDPanel = null;
        // 提示
        [SerializeField] private Text m_TipsText = null;
        
        // 加载环
        [SerializeField] private Image m_LoadingImage = null;
        // 加载计时
        [SerializeField] private Animator m_LoadingAnimator = null;
        // 成功精灵
        [SerializeField] private Sprite m_SuccessSprite = null;
        
        // 确定
        [SerializeField] private Button m_ConfirmButton = null;
        // 取消
        [SerializeField] private Button m_CancelButton = null;

        /// <summary>
        /// Waits for all acks. It is stopped with the other coroutines on cancel, shutdown or a new
        /// random run.
        /// </summary>
        private Coroutine m_RefreshPlaneIDCoroutine = null;

        private void Awake()
        {
            m_RandomIdButton.onClick.AddListener(OnRandomIdButtonClickEvent);
            m_FlySortIdButton.onClick.AddListener(OnFlySortIdButtonClickEvent);
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);
        }

        private void OnEnable()
        {
            // Registering here and removing in OnDisable keeps acks from arriving while the panel
            // is hidden. The returned delegate is stored because removal needs the same instance.
            CreateOrDisposeAckListeners(true);
        }

        private void OnDisable()
        {
            CreateOrDisposeAckListeners(false);
        }

        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                m_OnFormationAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_formation_cmd_ack_t>(OnFormationAck, false);
                return;
            }
            CommunicationMgr.MavLink.RemoveListener<mavlink_formation_cmd_ack_t>(m_OnFormationAck, false);
            m_OnFormationAck = null;
        }

        private void OnFormationAck(mavlink_formation_cmd_ack_t cmd, EndPoint endPoint)
        {
            // A result of 0 is ignored; only a nonzero result with the new ID counts as a
            // confirmation.
            if (cmd.result == 0)
            {
                return;
            }
            short planeId = (short)cmd.id;
            if (m_RandomPlaneID && m_NewRandomPlaneIDDict.Count > 0)
            {
                // 随机编号成功
                string[] keys = m_NewRandomPlaneIDDict.Keys.ToArray();
                // Finds the pending entry whose value is the acknowledged ID by position in the
                // value snapshot. It then removes the key at that same position in the key
                // snapshot. No match leaves the dictionary unchanged.
                int index = Array.FindIndex(m_NewRandomPlaneIDDict.Values.ToArray(), id => id == planeId);
                if (index >= 0)
                {
                    m_NewRandomPlaneIDDict.TryRemove(keys[index], out short temp);
                }
                return;
            }
            // m_RandomPlaneID decides which pending dictionary an ack settles; the other one is
            // not touched.
            if (!m_RandomPlaneID && m_NewSortPlaneIDDict.Count > 0)
            {
                // 编队排序成功
                string[] keys = m_NewSortPlaneIDDict.Keys.ToArray();
                int index = Array.FindIndex(m_NewSortPlaneIDDict.Values.ToArray(), id => id == planeId);
                if (index >= 0)
                {
                    m_NewSortPlaneIDDict.TryRemove(keys[index], out short temp);
                }
            }
        }

        private void OnRandomIdButtonClickEvent()
        {
            // Asks for confirmation first; only the confirm callback starts the renumbering.
            DialogParams dialogParams = new DialogParams
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("62303"),
                Message = GameEntry.Localization.GetString("62304"),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickConfirm = (userData) =>
                {
                    RandomPlaneID();
                },
                OnClickCancel = null
            };
            GameEntry.UI.OpenDialog(dialogParams);
        }

        private void OnFlySortIdButtonClickEvent()
        {
            
        }

        private void OnConfirmButtonClickEvent()
        {
            UpdatePlaneIDPanel(false, false);
            // Only active items bound to a device are coloured. Green means the drone's SN was
            // acknowledged and removed; red means it is still pending.
            for (int i = 0; m_QRItems != null && i < m_QRItems.Length; i++)
            {
                if (!m_QRItems[i].gameObject.activeSelf)
                {
                    continue;
                }
                if (m_QRItems[i].NetDevice == null)
                {
                    continue;
                }
                NetDevice netDevice = m_QRItems[i].NetDevice;
                bool success = m_RandomPlaneID ? !m_NewRandomPlaneIDDict.ContainsKey(netDevice.SN) : !m_NewSortPlaneIDDict.ContainsKey(netDevice.SN);
                m_QRItems[i].OnUpdate(success, m_QRGreenSprite, m_QRRedSprite);
            }
            m_NewRandomPlaneIDDict.Clear();
            m_NewRandomPlaneIDDict.Clear();
        }

        private void OnCancelButtonClickEvent()
        {
            // Stopping a coroutine does not recall commands already sent. Acks may still arrive,
            // but the cleared dictionaries have nothing left to remove.
            if (m_RandomIDCoroutine != null)
            {
                StopCoroutine(m_RandomIDCoroutine);
            }
            m_RandomIDCoroutine = null;
            m_NewRandomPlaneIDDict.Clear();
            if (m_SortIDCoroutine != null)
            {
                StopCoroutine(m_SortIDCoroutine);
            }
            m_SortIDCoroutine = null;
            m_NewSortPlaneIDDict.Clear();
            if (m_RefreshPlaneIDCoroutine != null)
            {
                StopCoroutine(m_RefreshPlaneIDCoroutine);
            }
            m_RefreshPlaneIDCoroutine = null;
            UpdatePlaneIDPanel(false, false);
        }

        public void Initialized()
        {
            // Drops the coroutine handles without stopping them and resets the pending state and
            // the progress panel.
            m_RandomIDCoroutine = null;
            m_SortIDCoroutine = null;
            m_NewRandomPlaneIDDict.Clear();
            m_NewSortPlaneIDDict.Clear();
            UpdatePlaneIDPanel(false, false);
            m_RefreshPlaneIDCoroutine = null;
        }

        public void OnUpdate()
        {
            ShowOrHideQRItems();
        }

        public void Shutdown()
        {
            // Releases every QR item before stopping coroutines and hiding the progress panel.
            for (int i = 0; m_QRItems != null && i < m_QRItems.Length; i++)
            {
                m_QRItems[i].Shutdown();
            }
            if (m_RandomIDCoroutine != null)
            {
                StopCoroutine(m_RandomIDCoroutine);
            }
            m_RandomIDCoroutine = null;
            m_NewRandomPlaneIDDict.Clear();
            if (m_SortIDCoroutine != null)
            {
                StopCoroutine(m_SortIDCoroutine);
            }
            m_SortIDCoroutine = null;
            m_NewSortPlaneIDDict.Clear();
            if (m_RefreshPlaneIDCoroutine != null)
            {
                StopCoroutine(m_RefreshPlaneIDCoroutine);
            }
            m_RefreshPlaneIDCoroutine = null;
            UpdatePlaneIDPanel(false, false);
        }

        /// <summary>
        /// 随机机号
        /// </summary>
        private void RandomPlaneID()
        {
            // Takes a snapshot of the linked drones; with none, nothing is sent and the panel
            // stays as it was.
            LinkedPlane[] linkedPlanes = GameEntry.DroneMgr.UdpPlaneDict.Values.ToArray();
            if (linkedPlanes == null || linkedPlanes.Length == 0)
            {
                return;
            }
            // 标记当前模式是随机编号
            m_RandomPlaneID = true;
            // 清空新的编队集合
            m_NewRandomPlaneIDDict.Clear();
            // Any sort run is stopped and its pending entries cleared, so only random-ID acks are
            // being tracked.
            if (m_SortIDCoroutine != null)
            {
                StopCoroutine(m_SortIDCoroutine);
            }
            m_SortIDCoroutine = null;
            // 停止自动地址
            m_NewSortPlaneIDDict.Clear();
            if (m_RandomIDCoroutine != null)
            {
                StopCoroutine(m_RandomIDCoroutine);
            }
            // 开始自动机号
            m_RandomIDCoroutine = StartCoroutine(RandomIDCoroutine(linkedPlanes));
            UpdatePlaneIDPanel(true, false);
            if (m_RefreshPlaneIDCoroutine != null)
            {
                StopCoroutine(m_RefreshPlaneIDCoroutine);
            }
            m_RefreshPlaneIDCoroutine = StartCoroutine(RefreshPlaneIDCoroutine(m_RandomIDCoroutine));
        }

        /// <summary>
        /// 等待全部飞机回复新的机号后显示成功
        /// </summary>
        private IEnumerator RefreshPlaneIDCoroutine(Coroutine changeIDCoroutine)
        {
            // Yielding a Coroutine waits for it to finish. This keeps an early empty dictionary,
            // before any entry is added, from counting as success.
            yield return changeIDCoroutine;
            // Waits with no timeout; if some drone never acknowledges, the panel stays in loading
            // until Cancel.
            yield return new WaitUntil(() => m_NewRandomPlaneIDDict.Count == 0);
            UpdatePlaneIDPanel(true, true);
            m_RefreshPlaneIDCoroutine = null;
        }

        /// <summary>
        /// 随机机号
        /// </summary>
        /// <param name="linkedPlanes">无人机</param>
        private IEnumerator RandomIDCoroutine(LinkedPlane[] linkedPlanes)
        {
            // The ID pool is 0..n-1, one per drone.
            List<short> planeIDList = new List<short>();
            for (short i = 0; i < linkedPlanes.Length; i++)
            {
                planeIDList.Add(i);
            }
            // 等待时间
            WaitForSeconds waitForSeconds = new WaitForSeconds(0.02f);
            for (int i = 0; i < linkedPlanes.Length; i++)
            {
                LinkedPlane linkedPlane = linkedPlanes[i];
                // Draws without replacement, so the IDs form a permutation. For example, with 3
                // drones the pool {0,1,2} shrinks by one per drone and no ID repeats. Range's
                // upper bound is exclusive for ints.
                int randomIndex = UnityEngine.Random.Range(0, planeIDList.Count);
                short randomPlaneID = planeIDList[randomIndex];
                // The pending entry is added before the command is sent, so an ack that comes back
                // quickly can find it.
                m_NewRandomPlaneIDDict.TryAdd(linkedPlane.SN, randomPlaneID);
                planeIDList.RemoveAt(randomIndex);
                mavlink_formation_cmd_t formationCMD
                    = CommunicationMgr.MavLink.GetFormationCmd_CHANGE_ID(linkedPlane.PlaneID, randomPlaneID);
                linkedPlane.TCP_SendML(formationCMD, true);
                // Spaces the commands 0.02 seconds apart instead of sending them all in one frame.
                yield return waitForSeconds;
            }
        }
        
        /// <summary>
        /// 显示或者隐藏二维码
        /// </summary>
        private void ShowOrHideQRItems()
        {
            if (m_QRItemsParent)
            {
                m_QRItems = m_QRItemsParent.GetComponentsInChildren<QRItem>(true);
            }
            int udpPlaneDictCount = GameEntry.DroneMgr.UdpPlaneDict.Count;
            LinkedPlane[] linkedPlanes = null;
            if (udpPlaneDictCount > 0)
            {
                List<LinkedPlane> linkedPlaneList = new List<LinkedPlane>(GameEntry.DroneMgr.UdpPlaneDict.Values);
                // Sorted by current PlaneID, so QR item i shows the drone with the i-th lowest ID.
                linkedPlaneList.Sort((a, b) =>
                {
                    return a.PlaneID.CompareTo(b.PlaneID);
                });
                linkedPlanes = linkedPlaneList.ToArray();
            }
            int length = m_QRItems == null ? 0 : m_QRItems.Length;
            // When there are no more items than drones, the show path runs. For example, 3 items
            // and 5 drones activate items 0 to 2. With 5 items and 3 drones, the hide path
            // disables items 3 and 4.
            if (length <= udpPlaneDictCount) // 显示
            {
                ShowQRItems(length, udpPlaneDictCount, linkedPlanes);
                return;
            }
            HideQRItems(length, udpPlaneDictCount, linkedPlanes);
        }

        private void ShowQRItems(int length, int udpPlaneDictCount, LinkedPlane[] linkedPlanes)
        {
            int linkLength = linkedPlanes == null ? 0 : linkedPlanes.Length; 
            // At most 25 items are handled. Drones beyond the existing item count get no QR item,
            // since only indices below length are touched.
            udpPlaneDictCount = Mathf.Clamp(udpPlaneDictCount, 0, 25);
            for (int i = 0; i < udpPlaneDictCount; i++)
            {
                // A null plane passes a null NetDevice through the ?. operator.
                LinkedPlane linkedPlane = i >= linkLength ? null : linkedPlanes[i];
                if (i < length) // 显示
                {
                    m_QRItems[i].gameObject.SetActive(true);
                    m_QRItems[i].Initialize(m_QRGreenSprite, linkedPlane?.NetDevice);
                }
            }
            if (m_QRItemsParent)
            {
                m_QRItems = m_QRItemsParent.GetComponentsInChildren<QRItem>(true);
            }
        }

        /// <summary>
        /// 隐藏二维码
        /// </summary>
        private void HideQRItems(int length, int udpPlaneDictCount, LinkedPlane[] linkedPlanes)
        {
            int linkLength = linkedPlanes == null ? 0 : linkedPlanes.Length;
            for (int i = 0; i < length; i++) // 隐藏
            {
                // Items past the drone count are hidden and shut down; the rest are rebound to the
                // drone at the same sorted index.
                if (i >= udpPlaneDictCount)
                {
                    m_QRItems[i].gameObject.SetActive(false);
                    m_QRItems[i].Shutdown();
                }
                else
                {
                    LinkedPlane linkedPlane = i >= linkLength ? null : linkedPlanes[i];
                    m_QRItems[i].gameObject.SetActive(true);
                    m_QRItems[i].Initialize(m_QRGreenSprite, linkedPlane?.NetDevice);
                }
            }
        }

        /// <summary>
        /// 更新机号更换面板
        /// </summary>
        /// <param name="active">机号面板是否展开</param>
        /// <param name="success">是否成功</param>
        private void UpdatePlaneIDPanel(bool active, bool success)
        {
            // Hiding returns early, so the loading and success visuals are left as they were until
            // the next show.
            m_UpdatePlaneIDPanel.gameObject.SetActive(active);
            if (!active)
            {
                return;
            }
            if (!success)
            {
                // Loading state: the spinner animates and only Cancel is offered.
                m_LoadingAnimator.enabled = true;
                m_LoadingImage.sprite = null;
                m_TipsText.text = GameEntry.Localization.GetString("62305");
                m_ConfirmButton.gameObject.SetActive(false);
                m_CancelButton.gameObject.SetActive(true);
                return;
            }
            m_LoadingAnimator.enabled = false;
            // The rotation is reset because turning the animator off leaves the image at whatever
            // angle it had reached.
            m_LoadingImage.transform.rotation = Quaternion.identity;
            m_LoadingImage.sprite = m_SuccessSprite;
            m_TipsText.text = GameEntry.Localization.GetString("62306");
            m_ConfirmButton.gameObject.SetActive(true);
            m_CancelButton.gameObject.SetActive(false);
        }
    }
}
