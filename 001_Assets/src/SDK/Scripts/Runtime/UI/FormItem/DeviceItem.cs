/*
 * Shows one network device in a device list: status, drone name, SN and firmware version, with
 * text colors that switch between a default and a selected style. UpdateDeviceItem derives the
 * status by comparing the device with GameEntry.DroneMgr.LinkedPlane. Clicking the item passes the
 * device SN to the callback given there. Shutdown drops the callback and the device and restores
 * the default background.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace GameMain
{
    /// <summary>
    /// 设备菜单项组件
    /// </summary>
    public class DeviceItem : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// 选中按钮背景图
        /// </summary>
        [SerializeField] private Image m_BackgroundImage;

        /// <summary>
        /// 设备状态文本
        /// </summary>
        [Space(5)]
        [SerializeField] private Text m_DeviceStatusText;

        /// <summary>
        /// 无人机名称文本
        /// </summary>
        [SerializeField] private Text m_DroneNameText;

        /// <summary>
        /// SN码文本
        /// </summary>
        [SerializeField] private Text m_SNCodeText;

        /// <summary>
        /// 固件版本文本
        /// </summary>
        [SerializeField] private Text m_FirmwareVersionText;

        /// <summary>
        /// 设备选中通知回调
        /// </summary>
        private UnityAction<string> m_OnClickCallback;

        /// <summary>
        /// 设备
        /// </summary>
        public NetDevice NetDevice { get; private set; }

        /// <summary>
        /// 更新设备菜单项
        /// </summary>
        /// <param name="netDevice">设备</param>
        /// <param name="droneName">无人机名称</param>
        /// <param name="clickCallback">设备选中通知回调</param>
        public void UpdateDeviceItem(NetDevice netDevice, string droneName, UnityAction<string> clickCallback)
        {
            NetDevice = netDevice;

            // A null device blanks the status, SN and firmware texts and returns before the drone
            // name and callback are set. OnPointerClick then ignores clicks because NetDevice is
            // null.
            if (NetDevice == null)
            {
                m_DeviceStatusText.text = null;
                m_SNCodeText.text = null;
                m_FirmwareVersionText.text = null;
                return;
            }

            var linkedPlane = GameEntry.DroneMgr.LinkedPlane;

            m_DroneNameText.text = droneName;

            m_OnClickCallback = clickCallback;

            string deviceStatus;
            bool isBinded;
            // A BindClient of 255 gives the first status text and counts as unbound. A device
            // whose SN equals the linked plane's SN gives the second and is the only bound case.
            // Any other device gives the third. The null-conditionals let the comparison run with
            // no linked plane, in which case it matches only a null SN.
            if (netDevice.BindClient == 255)
            {
                deviceStatus = GameEntry.Localization.GetString("41028");
                isBinded = false;
            }
            else if (netDevice.SN == linkedPlane?.NetDevice?.SN)
            {
                deviceStatus = GameEntry.Localization.GetString("41029");
                isBinded = true;
            }
            else
            {
                deviceStatus = GameEntry.Localization.GetString("41030");
                isBinded = false;
            }
            m_DeviceStatusText.text = deviceStatus;
            // The SN text is a fixed prefix followed by the device SN.
            m_SNCodeText.text = "SN:1952F090" + netDevice.SN;

            if (isBinded)
            {
                var firmwareVersion = netDevice.FirmwareVersion;
                // The firmware number is split into decimal digit groups, so 1234 becomes 1.2.3.4.
                // Digits above the thousands stay in the first part, so 12345 becomes 12.3.4.5.
                var firmwareVersionHigh = firmwareVersion / 1000;
                var firmwareVersionMiddle = (firmwareVersion % 1000) / 100;
                var firmwareVersionLow = (firmwareVersion % 1000 % 100) / 10;
                var firmwareVersionMinor = (firmwareVersion % 1000 % 100) % 10;
                var firmwareVersionString = string.Format("{0}.{1}.{2}.{3}", firmwareVersionHigh, firmwareVersionMiddle, firmwareVersionLow, firmwareVersionMinor);
                m_FirmwareVersionText.text = GameEntry.Localization.GetString("41020") + firmwareVersionString;
            }
            else
            {
                m_FirmwareVersionText.text = GameEntry.Localization.GetString("41020") + "0.0.0.0";
            }
        }

        /// <summary>
        /// 关闭设备菜单项组件
        /// </summary>
        /// <param name="defaultSprite">默认按钮背景图</param>
        /// <param name="selectedSprite">选中状态的按钮背景图</param>
        public void Shutdown(Sprite defaultSprite, Sprite selectedSprite)
        {
            m_OnClickCallback = null;
            NetDevice = null;
            // Restoring the default style leaves the item unselected after Shutdown.
            UpdateBackgroundImageSprite(false, defaultSprite, selectedSprite);
        }

        /// <summary>
        /// 鼠标点击
        /// </summary>
        /// <param name="eventData">指针事件数据</param>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (NetDevice == null)
            {
                return;
            }

            m_OnClickCallback?.Invoke(NetDevice.SN);
        }

        /// <summary>
        /// 更新背景图
        /// </summary>
        /// <param name="selected">是否被选中</param>
        /// <param name="defaultSprite">默认背景图</param>
        /// <param name="selectedSprite">选中背景图</param>
        public void UpdateBackgroundImageSprite(bool selected, Sprite defaultSprite, Sprite selectedSprite)
        {
            // Selected items get the selected sprite and one dark color on all four texts. Default
            // items restore three separate text colors.
            if (selected)
            {
                m_BackgroundImage.overrideSprite = selectedSprite;
                var color = new Color(37f / 255f, 38f / 255f, 54f / 255f, 1f);
                m_SNCodeText.color = m_FirmwareVersionText.color = m_DroneNameText.color = m_DeviceStatusText.color = color;
                return;
            }
            m_BackgroundImage.overrideSprite = defaultSprite;
            m_DeviceStatusText.color = new Color(134f / 255f, 244f / 255f, 222f / 255f, 1f);
            m_DroneNameText.color = new Color(1f, 1f, 254f / 255f, 1);
            m_SNCodeText.color = m_FirmwareVersionText.color = new Color(179f / 255f, 188f / 255f, 209f / 255f, 1);
        }
    }
}
