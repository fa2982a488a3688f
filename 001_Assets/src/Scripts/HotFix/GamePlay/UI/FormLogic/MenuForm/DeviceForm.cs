/*
 * Device-management screen that lists the drones the drone manager currently knows about, lets the
 * user pick one, rename it, and connect to it or disconnect from it. Each frame, OnUpdate rebuilds
 * the list from DroneManager.NetDeviceDict, keeping one DeviceItem per device. It then derives the
 * connect/disconnect button state and name-field editability from m_ShowingDrone and the linked
 * plane. Custom names are kept per user in a JSON file of DeviceInfo records, loaded on open and
 * rewritten whole on every edit. While open, the form turns off the main camera and renders the
 * drone model through a device camera into a RawImage via a RenderTexture that OnClose releases.
 */
using GameFramework;
using GameFramework.Event;
using GameMain;
using LitJson;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameMain
{
    public class DeviceForm : UGuiForm
    {
        /// <summary>
        /// Name shown when nothing is selected, and the fallback when a serial number is shorter
        /// than five characters.
        /// </summary>
        private readonly string m_DefaultDroneName = "Hula-99999";
        [SerializeField] private Button m_ReturnButton;
        [Space(5f), SerializeField] private RectTransform m_DeviceScrollViewBackgroundRectTransform;
        [SerializeField] private Button m_DeviceScrollViewArrowButton;
        [SerializeField] private Sprite m_LeftArrow;
        [SerializeField] private Sprite m_RightArrow;
        [SerializeField] private RectTransform m_DeviceScrollViewRect;
        /// <summary>
        /// True while the list panel is expanded; the arrow button flips it.
        /// </summary>
        private bool m_ShowDeviceScrollView;
       
        [Space(5f), SerializeField] private Button m_FightOrUnfightButton;
        [SerializeField] private Text m_FightText;
        [SerializeField] private Text m_UnfightText;
        [SerializeField] private Sprite m_FightSprite;
        [SerializeField] private Sprite m_UnfightSprite;
        /// <summary>
        /// Mode of the single connect/disconnect button: true means a click connects
        /// m_ShowingDrone, false means a click disconnects the linked plane. Only changes when the
        /// button is set active.
        /// </summary>
        private bool m_Fight;
       
        [Space(5f), SerializeField] private RectTransform m_DeviceItemParent;
        [SerializeField] private DeviceItem m_DeviceItemPrefab;
        /// <summary>
        /// Cached children of m_DeviceItemParent, inactive ones included. It is re-queried every
        /// frame because items may be instantiated on the fly.
        /// </summary>
        private DeviceItem[] m_DeviceViewItems;
        /// <summary>
        /// 存储的设备信息
        /// </summary>
        private DeviceInfo[] m_DeviceInfos;
       
        [Space(3f), SerializeField] private Sprite m_DefaultSprite;
        [SerializeField] private Sprite m_SelectedSprite;
        /// <summary>
        /// Index into m_DeviceViewItems of the highlighted item, or -1 for none. The name field's
        /// end-edit handler uses it to find which device to rename.
        /// </summary>
        private int m_SelectedIndex = -1;
        /// <summary>
        /// Cleared on open. Once the user clicks any item, the per-frame auto-selection of the
        /// linked plane stops, so it no longer overrides the user's choice.
        /// </summary>
        private bool m_DeviceItemClicked = false;
      
        [Space(5f), SerializeField] private RawImage m_DroneRawImage;
        [SerializeField] private DeviceCamera m_DeviceCamera;
        private RenderTexture m_DroneRenderTexture;
        /// <summary>
        /// Remembered so OnClose can re-enable it. Unity's Camera.main returns null when no camera
        /// is tagged MainCamera, hence the truthiness checks.
        /// </summary>
        private Camera m_MenuMainCamera;
        [SerializeField] private Transform m_Drone;
        [SerializeField] private InputField m_DroneNameInputField;
        /// <summary>
        /// Device whose status drives the button and name field. It is set by item clicks or by
        /// auto-selection, and cleared on open and when that device disconnects.
        /// </summary>
        private NetDevice m_ShowingDrone;
       
        [Space(5f), SerializeField] private DeviceSkillsPanel m_SkillsPanel;
       
        [Header("仅供测试"), SerializeField] private RectTransform m_TestPanel;
        [SerializeField] private Text m_NetDeviceText;
        [SerializeField] private Text m_UdpPlaneText;
        [SerializeField] private Button m_MulticastLockButton;

        #region Property
        private DroneManager DroneManager => GameEntry.DroneMgr;

        private LinkedPlane LinkedPlane => DroneManager.LinkedPlane;
        #endregion

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            ButtonsAddListener();
        }

        /// <summary>
        /// Order matters: the saved names are loaded before the first OnUpdate so names resolve at
        /// once, and selection state is reset so a previous session's choice does not carry over.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            GameEntry.Event.Subscribe(DisConnectedDeviceEventArgs.EventId, OnDroneDisConnected);

            FadeInAlpha(0.15f);

            m_DeviceInfos = LoadDeviceInfos();

            ShowOrHideDeviceScrollView(true);

            m_DeviceItemClicked = false;

            m_SelectedIndex = -1;

            m_ShowingDrone = null;

            m_SkillsPanel.Initialize();

            // Moves the drone model onto the dedicated layer so the device camera can render it
            // separately.
            m_Drone.gameObject.SetLayerRecursively(Constant.Layer.DeviceDroneLayerId);

            m_MenuMainCamera = Camera.main;
            if (m_MenuMainCamera) m_MenuMainCamera.enabled = false;

            // The texture is created lazily and nulled in OnClose, so each open gets a fresh
            // 2160x2160 ARGB32 target with a 24-bit depth buffer.
            if (m_DroneRenderTexture == null)
            {
                m_DroneRenderTexture = new RenderTexture(2160, 2160, 24, RenderTextureFormat.ARGB32);
            }

            m_DroneRawImage.texture = m_DroneRenderTexture;
            m_DeviceCamera.Camera.targetTexture = m_DroneRenderTexture;

            m_DeviceCamera.gameObject.SetActive(true);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            UpdateDeviceItemStatusInfo();

            ShowOrHideTestGameObject();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Unsubscribe(DisConnectedDeviceEventArgs.EventId, OnDroneDisConnected);

            m_SkillsPanel.Shutdown();

            // Null before the first OnUpdate has populated the list, so the count falls back to
            // zero.
            int deviceItemCount = m_DeviceViewItems == null ? 0 : m_DeviceViewItems.Length;
            for (int i = 0; i < deviceItemCount; i++)
            {
                m_DeviceViewItems[i].Shutdown(m_DefaultSprite, m_SelectedSprite);
            }

            m_DeviceInfos = null;

            if (m_DeviceCamera.Camera.targetTexture != null)
                m_DeviceCamera.Camera.targetTexture = null;
            // Detaches the texture from the camera first, then releases it and drops the reference
            // so OnOpen allocates a new one next time.
            if (m_DroneRenderTexture != null)
            {
                m_DroneRenderTexture.Release();
                m_DroneRenderTexture.MarkRestoreExpected();
                m_DroneRenderTexture = null;
            }

            if (m_MenuMainCamera) m_MenuMainCamera.enabled = true;
            m_DeviceCamera.gameObject.SetActive(false);
        }

        private void OnDroneDisConnected(object sender, GameEventArgs e)
        {
            DisConnectedDeviceEventArgs ne = e as DisConnectedDeviceEventArgs;
            // Only reacts when the disconnected device is the one being shown. Passing null to the
            // highlight update clears every highlight and resets m_SelectedIndex.
            if (m_ShowingDrone != null && m_ShowingDrone.SN == ne.NetDevice.SN)
            {
                m_ShowingDrone = null;
                UpdateDeviceItemBackgroundWhenClicked(null);
            }
            Debug.Log($"监听设备断开连接的事件, SN:{ne.NetDevice.SN}!");
        }

        /// <summary>
        /// 按钮添加监听
        /// </summary>
        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_DeviceScrollViewArrowButton.onClick.AddListener(OnDeviceScrollViewArrowButtonClickEvent);
            m_FightOrUnfightButton.onClick.AddListener(OnFightOrUnFightButtonClick);
            m_DroneNameInputField.onEndEdit.AddListener(OnDroneNameInputFieldEndEdit);
            m_MulticastLockButton.onClick.AddListener(OnMulticastLockButtonClickEvent);
        }

        /// <summary>
        /// 飞机战斗控制按钮点击事件
        /// </summary>
        private void OnFightOrUnFightButtonClick()
        {
            if (m_Fight)
            {
                OnFightButtonClickEvent();
                return;
            }

            OnUnFightButtonClickEvent();
        }

        /// <summary>
        /// 飞机连接
        /// </summary>
        private void OnFightButtonClickEvent()
        {
            if (m_ShowingDrone == null)
            {
                Debug.Log("当前设备不存在!");
                return;
            }

            DroneManager.TryConnect(m_ShowingDrone);
        }

        /// <summary>
        /// 飞机断连
        /// </summary>
        private void OnUnFightButtonClickEvent()
        {
            // Disconnects only when there is a linked plane with a non-empty IP address; otherwise
            // the click does nothing.
            if (LinkedPlane != null && LinkedPlane.NetDevice != null && !string.IsNullOrEmpty(LinkedPlane.NetDevice.IPAddressString))
            {
                DroneManager.Disconnect(LinkedPlane.NetDevice, 0);
            }
        }

        /// <summary>
        /// 返回按钮点击事件
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// 飞机显示图片的按钮点击事件
        /// </summary>
        private void OnDeviceScrollViewArrowButtonClickEvent()
        {
            ShowOrHideDeviceScrollView(!m_ShowDeviceScrollView);
        }

        /// <summary>
        /// 显示或者隐藏飞机现实列表
        /// </summary>
        /// <param name="active">显示或者隐藏</param>
        private void ShowOrHideDeviceScrollView(bool active)
        {
            m_ShowDeviceScrollView = active;
            if (active)
            {
                m_DeviceScrollViewArrowButton.image.overrideSprite = m_LeftArrow;
                // Expanded and collapsed layouts differ by 240 units horizontally. The background
                // moves from 147 to -93, and both offset edges shift left by 240 (0 to -240, -60
                // to -300), so the rect keeps its width while sliding out of view.
                m_DeviceScrollViewBackgroundRectTransform.anchoredPosition = new Vector2(147f, 0);
                m_DeviceScrollViewRect.offsetMin = Vector2.zero;
                m_DeviceScrollViewRect.offsetMax = new Vector2(-60, -99);
            }
            else
            {
                m_DeviceScrollViewArrowButton.image.overrideSprite = m_RightArrow;
                m_DeviceScrollViewBackgroundRectTransform.anchoredPosition = new Vector2(-93, 0);
                m_DeviceScrollViewRect.offsetMin = new Vector2(-240, 0);
                m_DeviceScrollViewRect.offsetMax = new Vector2(-300, -99);
            }
        }

        /// <summary>
        /// Persists a rename for the highlighted device, keyed by its serial number.
        /// </summary>
        private void OnDroneNameInputFieldEndEdit(string value)
        {
            // Ignores edits when no item is selected or the stored index is out of range of the
            // current item list.
            if (m_SelectedIndex < 0 || m_DeviceViewItems == null || m_SelectedIndex >= m_DeviceViewItems.Length)
            {
                return;
            }

            NetDevice netDevice = m_DeviceViewItems[m_SelectedIndex].NetDevice;
            // 根据SN在本地寻找设备信息
            DeviceInfo deviceInfo = GetDeviceInfoBySNCode(netDevice.SN, out var deviceInfoIndex);
            deviceInfo.SNCode = netDevice.SN;
            deviceInfo.DeviceName = value;

            if (m_DeviceInfos == null)
            {
                // No file was loaded yet, so the new entry becomes the whole array.
                m_DeviceInfos = new[] { deviceInfo };
                OverWriteDeviceInfos(m_DeviceInfos);
                return;
            }

            int index = m_DeviceInfos.Length;
            // Unknown serial: the array grows by one. For example, with 3 stored entries a
            // 4-element array is made, the old 3 copied in, and the new entry placed at index 3.
            if (deviceInfoIndex < 0)
            {
                DeviceInfo[] newDeviceInfos = new DeviceInfo[index + 1];
                Array.Copy(m_DeviceInfos, newDeviceInfos, index);
                newDeviceInfos[index] = deviceInfo;
                m_DeviceInfos = newDeviceInfos;
                OverWriteDeviceInfos(newDeviceInfos);
            }
            else
            {
                m_DeviceInfos[deviceInfoIndex] = deviceInfo;
                OverWriteDeviceInfos(m_DeviceInfos);
            }
        }

        /// <summary>
        /// 释放并创建子网广播，获取子网内的飞机
        /// </summary>
        private void OnMulticastLockButtonClickEvent()
        {
            // The call order is release, then create the multicast lock, then acquire, restarting
            // discovery of drones on the subnet.
            DroneManager.OnReleaseData();

            DroneManager.CreateMulticastLock();

            DroneManager.OnAcquireData();
        }

        /// <summary>
        /// 显示或者隐藏飞机视图UI
        /// </summary>
        /// <param name="netDeviceDictionaryCount"></param>
        private void ShowOrHideDeviceItems(int netDeviceDictionaryCount)
        {
            // Includes inactive children so items hidden earlier are reused rather than
            // duplicated.
            if (m_DeviceItemParent)
            {
                m_DeviceViewItems = m_DeviceItemParent.GetComponentsInChildren<DeviceItem>(true);
            }

            int deviceViewItemsLength = m_DeviceViewItems.Length;
            // For example, 3 items and 5 devices: all 3 are shown and 2 more instantiated. With 5
            // items and 2 devices, the last 3 are hidden. Equal counts take the show path.
            if (deviceViewItemsLength <= netDeviceDictionaryCount)
            {
                ShowDeviceItems(deviceViewItemsLength, netDeviceDictionaryCount);
            }
            else
            {
                HideDeviceItems(deviceViewItemsLength, netDeviceDictionaryCount);
            }
        }

        /// <summary>
        /// 显示设备列表UI
        /// </summary>
        private void ShowDeviceItems(int deviceViewItemsLength, int netDeviceDictionaryCount)
        {
            // Items beyond the existing count are instantiated under the parent. The array is then
            // re-queried so it covers the new ones.
            for (int i = 0; i < netDeviceDictionaryCount; i++)
            {
                if (i < deviceViewItemsLength)
                {
                    m_DeviceViewItems[i].gameObject.SetActive(true);
                }
                else
                {
                    Instantiate(m_DeviceItemPrefab, m_DeviceItemParent);
                }
            }

            if (m_DeviceItemParent)
            {
                m_DeviceViewItems = m_DeviceItemParent.GetComponentsInChildren<DeviceItem>(true);
            }
        }

        /// <summary>
        /// 隐藏设备列表UI
        /// </summary>
        private void HideDeviceItems(int deviceViewItemsLength, int netDeviceDictionaryCount)
        {
            for (int i = 0; i < deviceViewItemsLength; i++)
            {
                if (i < netDeviceDictionaryCount)
                {
                    m_DeviceViewItems[i].gameObject.SetActive(true);
                }
                else
                {
                    // A hidden item also loses its highlight, so if it is reused for another
                    // device it does not show as selected.
                    m_DeviceViewItems[i].gameObject.SetActive(false);
                    m_DeviceViewItems[i].UpdateBackgroundImageSprite(false, m_DefaultSprite, m_SelectedSprite);
                }
            }
        }

        /// <summary>
        /// 更新设备的状态
        /// 1、更新设备名
        /// 2、可以点击，判断是否和对时通信的Drone是一样的：是，highlight，战斗相关Button置为true，否则false
        /// </summary>
        private void UpdateDeviceItemStatusInfo()
        {
            // 获取管理器中维护的设备数量信息
            int netDeviceDictionaryCount = DroneManager.NetDeviceDict.Count;

            bool active = netDeviceDictionaryCount > 0;
            ShowOrHideDeviceItems(netDeviceDictionaryCount);

            // 如果没有设备寻找到，直接return
            if (!active)
            {
                m_DroneNameInputField.interactable = false;
                m_DroneNameInputField.text = m_DefaultDroneName;

                UpdateDeviceStatus(null);
                return;
            }

            // Counts items bound so far. Null dictionary entries are skipped, so items stay packed
            // at the front.
            int tempDeviceItemCount = 0;
            int deviceInfoIndex;
            foreach (var item in DroneManager.NetDeviceDict)
            {
                NetDevice netDevice = item.Value;
                if (netDevice != null)
                {
                    string snCode = netDevice.SN;
                    DeviceInfo deviceInfo = GetDeviceInfoBySNCode(snCode, out deviceInfoIndex);
                    string deviceName = UpdateDeviceName(netDevice, deviceInfo);

                    if (tempDeviceItemCount < m_DeviceViewItems.Length)
                    {
                        // The callback captures this iteration's netDevice. A click marks manual
                        // selection, moves the highlight and makes that device the one shown.
                        m_DeviceViewItems[tempDeviceItemCount].UpdateDeviceItem(netDevice, deviceName, clickedSnCode =>
                        {
                            m_DeviceItemClicked = true;
                            UpdateDeviceItemBackgroundWhenClicked(netDevice);

                            m_ShowingDrone = netDevice;
                        });
                        tempDeviceItemCount++;
                    }
                }
            }

            // Derives button and name-field state from the shown device. That device is looked up
            // again by its IP address in the dictionary so a stale reference is treated as
            // invalid.
            if (m_ShowingDrone == null)
            {
                UpdateDeviceStatus(null);
                m_DroneNameInputField.interactable = false;
                m_DroneNameInputField.text = m_DefaultDroneName;
            }
            else
            {
                string ipAddress = m_ShowingDrone.IPAddressString;
                if (string.IsNullOrEmpty(ipAddress))
                {
                    UpdateDeviceStatus(null);
                    m_DroneNameInputField.interactable = false;
                    m_DroneNameInputField.text = "Invalid Ip";
                }
                else
                {
                    DroneManager.NetDeviceDict.TryGetValue(ipAddress, out NetDevice netDevice);
                    if (netDevice == null)
                    {
                        UpdateDeviceStatus(null);
                        m_DroneNameInputField.interactable = false;
                        m_DroneNameInputField.text = "Invalid Ip";
                    }
                    else
                    {
                        UpdateDeviceStatus(netDevice);
                        // Renaming is allowed when the device is unbound (BindClient equals
                        // byte.MaxValue) or is the linked plane.
                        bool canEdit = netDevice != null && (netDevice.BindClient == byte.MaxValue || netDevice.SN == LinkedPlane?.SN);
                        m_DroneNameInputField.interactable = canEdit;
                    }
                }
            }

            // Auto-selection: until the user clicks an item, the item whose serial number matches
            // the linked plane is highlighted and shown. This overrides the state set above.
            if (!m_DeviceItemClicked && LinkedPlane != null)
            {
                int selectedIndex = -1;
                NetDevice selectedNetDevice = null;
                for (int i = 0; i < m_DeviceViewItems.Length; i++)
                {
                    if (m_DeviceViewItems[i].NetDevice != null && LinkedPlane.SN == m_DeviceViewItems[i].NetDevice.SN)
                    {
                        m_SelectedIndex = selectedIndex = i;
                        selectedNetDevice = m_DeviceViewItems[i].NetDevice;
                        m_DeviceViewItems[selectedIndex].UpdateBackgroundImageSprite(true, m_DefaultSprite, m_SelectedSprite);
                        m_ShowingDrone = selectedNetDevice;
                    }
                    else
                    {
                        m_DeviceViewItems[i].UpdateBackgroundImageSprite(false, m_DefaultSprite, m_SelectedSprite);
                    }
                }

                if (selectedIndex < 0)
                {
                    m_DroneNameInputField.interactable = false;
                    m_DroneNameInputField.text = m_DefaultDroneName;

                    UpdateDeviceStatus(null);
                    return;
                }

                DeviceInfo deviceInfo = GetDeviceInfoBySNCode(LinkedPlane.SN, out deviceInfoIndex);
                m_DroneNameInputField.interactable = true;
                // Skips overwriting the text while the field has focus, so per-frame refreshes do
                // not clobber what the user is typing.
                if (!m_DroneNameInputField.isFocused)
                    m_DroneNameInputField.text = UpdateDeviceName(selectedNetDevice, deviceInfo);

                // The linked plane is selected, so the button is put in active disconnect mode.
                UpdateFightOrUnfightButtonIconAndText(false, true);
            }
        }

        /// <summary>
        /// 更新设备视图的Item列表背景色，根据选中
        /// </summary>
        /// <param name="netDevice"></param>
        private void UpdateDeviceItemBackgroundWhenClicked(NetDevice netDevice)
        {
            if (DroneManager.NetDeviceDict.Count <= 0)
            {
                return;
            }

            // 获取子对象，确保一得到
            var deviceItems = m_DeviceItemParent.GetComponentsInChildren<DeviceItem>();
            if (deviceItems == null || deviceItems.Length < DroneManager.NetDeviceDict.Count)
            {
                return;
            }

            m_SelectedIndex = -1;
            for (int i = 0; i < deviceItems.Length; i++)
            {
                // Matches by serial number. A null argument matches nothing, which clears every
                // highlight.
                if (netDevice != null && deviceItems[i].NetDevice != null && deviceItems[i].NetDevice.SN == netDevice.SN)
                {
                    m_SelectedIndex = i;
                    deviceItems[i].UpdateBackgroundImageSprite(true, m_DefaultSprite, m_SelectedSprite);
                }
                else
                {
                    deviceItems[i].UpdateBackgroundImageSprite(false, m_DefaultSprite, m_SelectedSprite);
                }
            }

            if (m_SelectedIndex < 0)
            {
                return;
            }

            NetDevice selectedNetDevice = deviceItems[m_SelectedIndex].NetDevice;
            if (selectedNetDevice == null)
            {
                return;
            }

            // Called on click, so unlike the per-frame path it sets the field text without
            // checking focus.
            DeviceInfo deviceInfo = GetDeviceInfoBySNCode(selectedNetDevice.SN, out int deviceInfoIndex);
            bool canEdit = selectedNetDevice.BindClient == byte.MaxValue || selectedNetDevice.SN == LinkedPlane?.SN;
            m_DroneNameInputField.interactable = canEdit;
            m_DroneNameInputField.text = UpdateDeviceName(selectedNetDevice, deviceInfo);
        }

        /// <summary>
        /// 更新设备名
        /// </summary>
        /// <param name="netDevice"></param>
        /// <returns></returns>
        private string UpdateDeviceName(NetDevice netDevice, DeviceInfo deviceInfo)
        {
            string snCode = netDevice.SN;
            if (string.IsNullOrEmpty(deviceInfo.DeviceName))
            {
                if (string.IsNullOrEmpty(snCode) || snCode.Length < 5)
                {
                    return m_DefaultDroneName;
                }

                int startIndex = snCode.Length - 5;
                string subSnCode = snCode.Substring(startIndex, 5);
                return $"{"Hula-"}{subSnCode}";
            }

            return deviceInfo.DeviceName;
        }

        /// <summary>
        /// 更新设备状态
        /// </summary>
        /// <param name="netDevice"></param>
        private void UpdateDeviceStatus(NetDevice netDevice)
        {
            if (netDevice == null || string.IsNullOrEmpty(netDevice.SN))
            {
                UpdateFightOrUnfightButtonIconAndText(false, false); 
                return;
            }

            if (netDevice.BindClient == byte.MaxValue)
            {
                UpdateFightOrUnfightButtonIconAndText(true, true);
                return;
            }

            if (netDevice.SN == LinkedPlane?.NetDevice?.SN)
            {
                UpdateFightOrUnfightButtonIconAndText(false, true);
                return;
            }

            UpdateFightOrUnfightButtonIconAndText(false, false);
        }

        /// <summary>
        /// 更新战斗Button的Icon、Text和状态
        /// </summary>
        /// <param name="fight"></param>
        /// <param name="active"></param>
        private void UpdateFightOrUnfightButtonIconAndText(bool fight, bool active)
        {
            if (!active)
            {
                m_FightOrUnfightButton.interactable = false;
                m_FightOrUnfightButton.image.overrideSprite = m_FightSprite;
                m_UnfightText.color = m_FightText.color = new Color(1f, 1f, 1f, 0.6f);
                m_FightText.gameObject.SetActive(true);
                m_UnfightText.gameObject.SetActive(false);
                return;
            }

            m_Fight = fight;
            m_FightOrUnfightButton.interactable = true;
            m_FightOrUnfightButton.gameObject.SetActive(true);
            m_FightOrUnfightButton.image.overrideSprite = fight ? m_FightSprite : m_UnfightSprite;
            m_UnfightText.color = m_FightText.color = new Color(1f, 1f, 1f, 1f); ;
            m_FightText.gameObject.SetActive(fight);
            m_UnfightText.gameObject.SetActive(!fight);
        }

        private void ShowOrHideTestGameObject()
        {
            if (m_TestPanel == null)
            {
                return;
            }

            // The debug panel follows the drone manager's DeveloperMode flag. SetActive is called
            // only when the state differs, and the text is rebuilt only while the panel is
            // visible.
            bool active = GameEntry.DroneMgr.DeveloperMode;
            if (m_TestPanel.gameObject.activeSelf != active)
            {
                m_TestPanel.gameObject.SetActive(active);
            }

            if (!active)
            {
                return;
            }

            UpdateNetDeviceText();
            UpdateUdpPlaneText();
        }

        /// <summary>
        /// Writes one line per device in NetDeviceDict: serial number, BindClient value and whether
        /// a TCP client object exists.
        /// </summary>
        private void UpdateNetDeviceText()
        {
            if (m_NetDeviceText == null)
            {
                return;
            }

            if (DroneManager.NetDeviceDict.Count <= 0)
            {
                m_NetDeviceText.text = "在线飞机数量为0";
                return;
            }

            m_NetDeviceText.fontSize = 24;
            StringBuilder sb = new StringBuilder();
            foreach (var item in DroneManager.NetDeviceDict)
            {
                NetDevice netDevice = item.Value;
                if (netDevice != null)
                {
                    sb.Append("SN:");
                    sb.Append(netDevice.SN);

                    sb.Append(" BindClient:");
                    sb.Append(netDevice.BindClient);

                    sb.Append(" Tcp:");
                    sb.Append(netDevice.tcpClient != null);
                    sb.AppendLine();
                }
            }

            m_NetDeviceText.text = sb.ToString();
        }

        /// <summary>
        /// Same format as the device list, but built from the linked planes in UdpPlaneDict,
        /// skipping entries without a NetDevice.
        /// </summary>
        private void UpdateUdpPlaneText()
        {
            if (m_UdpPlaneText == null)
            {
                return;
            }

            if (DroneManager.UdpPlaneDict.Count <= 0)
            {
                m_UdpPlaneText.text = "在线飞机数量为0";
                return;
            }

            m_UdpPlaneText.fontSize = 33;
            StringBuilder sb = new StringBuilder();
            foreach (var item in DroneManager.UdpPlaneDict)
            {
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane != null && linkedPlane.NetDevice != null)
                {
                    NetDevice netDevice = linkedPlane.NetDevice;
                    sb.Append("SN:");
                    sb.Append(netDevice.SN);

                    sb.Append(" BindClient:");
                    sb.Append(netDevice.BindClient);

                    sb.Append(" Tcp:");
                    sb.Append(netDevice.tcpClient != null);
                    sb.AppendLine();
                }
            }

            m_UdpPlaneText.text = sb.ToString();
        }

        /// <summary>
        /// 加载设备信息
        /// </summary>
        /// <returns>设备信息</returns>
        private DeviceInfo[] LoadDeviceInfos()
        {
            // Files live in a per-user folder under persistentDataPath. The user id comes from
            // settings, with "NullValue" used when none is stored.
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");
            string clearEditorFilePath = $"{Application.persistentDataPath}/{userId}/DeviceInfos.txt";

            // Any DeviceInfos.txt in the same folder is deleted on each load; only the .json file
            // is read.
            if (File.Exists(clearEditorFilePath))
            {
                File.Delete(clearEditorFilePath);
            }

            string deviceInfoFilePath = $"{Application.persistentDataPath}/{userId}/DeviceInfos.json";
            // Null means no saved names. Callers treat a null array as having no entries.
            if (!File.Exists(deviceInfoFilePath))
            {
                return null;
            }

            string json = File.ReadAllText(deviceInfoFilePath, Encoding.UTF8);
            return JsonMapper.ToObject<DeviceInfo[]>(json);
        }

        /// <summary>
        /// Linear search returning the first entry whose SNCode equals snCode, with index set to
        /// its position. Entries with empty codes are skipped. On a miss or empty input it returns
        /// a default struct (null fields) with index -1.
        /// </summary>
        private DeviceInfo GetDeviceInfoBySNCode(string snCode, out int index)
        {
            index = -1;
            if (string.IsNullOrEmpty(snCode) || m_DeviceInfos == null || m_DeviceInfos.Length == 0)
            {
                return default;
            }

            for (int i = 0; i < m_DeviceInfos.Length; i++)
            {
                if (string.IsNullOrEmpty(m_DeviceInfos[i].SNCode))
                {
                    continue;
                }

                if (m_DeviceInfos[i].SNCode.Equals(snCode))
                {
                    index = i;
                    return m_DeviceInfos[i];
                }
            }

            return default;
        }

        /// <summary>
        /// Replaces the whole file with the given array, creating the user folder first if it does
        /// not exist.
        /// </summary>
        private void OverWriteDeviceInfos(DeviceInfo[] deviceInfos)
        {
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");
            string deviceInfoFilePath = $"{Application.persistentDataPath}/{userId}/DeviceInfos.json";
            string json = JsonMapper.ToJson(deviceInfos);
            string userDirectory = $"{Application.persistentDataPath}/{userId}/";
            if (!Directory.Exists(userDirectory))
            {
                Directory.CreateDirectory(userDirectory);
            }
            File.WriteAllText(deviceInfoFilePath, json, Encoding.UTF8);
        }

        /// <summary>
        /// Per-device saved data keyed by serial number. As a value type it is copied on every read
        /// from the array.
        /// </summary>
        private struct DeviceInfo
        {
            public string SNCode;
            public string DeviceName;
        }
    }
}
