/*
 * Shows a dialog that does one of two things, chosen by Initialize: it broadcasts a new band to
 * every station, or it changes one station's number. Initialize must run first. It sets the mode,
 * the highest allowed number, the numbers already in use and the starting number, and it shows
 * only the matching group. The owner calls OnUpdate to keep the band item children in step with
 * m_Bands and to pass them the selected band. The input field checks each edit before storing it.
 * Confirm sends the message through GameEntry.StationModule, which resets the scan responses one
 * second later, and then closes the dialog.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class ModifyStationPanel : MonoBehaviour
    {
        // 广播模式: STATION_NUMBER_BROADCAST_ALL = 255, STATION_NUMBER_LOCAL_BROADCAST = 254
        // 协议类型: Send_User8_MSG = 2, Send_6DM_All_Station = 3, Send_Single_Send_6DM = 6
        // 指令类型: WRITE = 1, READ = 2 
        // 基站编号: 0: 匿名, 1 - 255: 基站
        // STATION_NUMBER_ANONYMOUS = 0
        // 基站编号占用一个字节
        private byte m_StationNumber = 8;
        // 模块频段类型定义
        /* 1：0x01：250KBPS
         * 2：0x02：850KBPS
         * 3：0x03：6.8MBPS
         * 4：0x04：2.1M_PDOA
         */
        // 频段显示为 1 2 3 4 5 7
        private readonly byte[] m_Bands = new byte[] { 1, 2, 3, 4, 5, 7 };
        /// <summary>
        /// Numbers already held by other devices, set by Initialize. An edited number that matches
        /// one of them is rejected. When this is null, that check is skipped.
        /// </summary>
        private int[] m_StationNumbers = null;
        /// <summary>
        /// True picks the band group and the band send path on confirm; false picks the number
        /// group and the renumber path.
        /// </summary>
        private bool m_EnableStationBandGroup = true;
        /// <summary>
        /// The number the station had when the panel opened. Initialize sets m_AfterStationID to
        /// the same value, so confirming with no accepted edit shows the tip and sends nothing.
        /// </summary>
        private ushort m_PreviousStationID = 0;
        private ushort m_AfterStationID = 0;
        /// <summary>
        /// Holds a band value from m_Bands, not an index, as reported by a clicked item. Initialize
        /// and Shutdown reset it to 1.
        /// </summary>
        private int m_SelectedBand = 1;

        [SerializeField] private Text m_TitleText = null;
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private Button m_ConfirmButton = null;
        [Header("修改基站频段")]
        [SerializeField] private RectTransform m_ModifyStationBandGroup = null;
        [SerializeField] private RectTransform m_StationBandItemsParent = null;
        [SerializeField] private StationBandItem m_StationBandItemPrefab = null;
        /// <summary>
        /// Read again from the parent's children, inactive ones included, on every OnUpdate.
        /// </summary>
        private StationBandItem[] m_StationBandItems = null;
        [Header("修改基站编号")]
        [SerializeField] private RectTransform m_ModifyStationIDGroup = null;
        [SerializeField] private InputField m_StationIDInputField = null;
        [SerializeField] private Text m_TipsText = null;
        /// <summary>
        /// Kept so a new tip can kill the fade that is still running before starting another.
        /// </summary>
        private Tween m_TipsTween = null;

        private void Awake()
        {
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
            // Only limits what can be typed; the range and duplicate checks happen in
            // OnStationIDInputFieldEndEdit.
            m_StationIDInputField.contentType = InputField.ContentType.IntegerNumber;
            m_StationIDInputField.onEndEdit.AddListener(OnStationIDInputFieldEndEdit);
        }

        private void OnCancelButtonClickEvent()
        {
            Shutdown();
        }

        /// <summary>
        /// Both send methods are async void, so Shutdown runs as soon as the first send is issued
        /// and does not wait for their one-second delay.
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            // 修改基站基带/修改基站编号
            if (m_EnableStationBandGroup)
            {
                ModifyStationBand();
            }
            else
            {
                ModifyStationID();
            }
            Shutdown();
        }

        /// <summary>
        /// Builds a WRITE band message with the selected band. It wraps the message with
        /// SendDataByProtocol, passing 255 for both station arguments, which is the broadcast-all
        /// value in the header notes. It sends the bytes, waits one second, then clears the scan
        /// responses.
        /// </summary>
        private async void ModifyStationBand()
        {
            // 根据选择广播发送协议到基站
            // Send_User8_MSG
            byte mode = (byte)StationSendModes.Send_User8_MSG;
            // WRITE
            byte typ = (byte)StationCmdType.WRITE;
            int band = m_SelectedBand;
            var stationBand = new StationMessage.StationBand(typ, mode, (byte)band);
            var data = stationBand.ToBytes();
            byte dataLength = 0;
            var userDataPacks = new List<byte[]>();
            // STATION_NUMBER_BROADCAST_ALL
            var bytes = UWBFirmwareUpdate.FlightCommand.SendDataByProtocol(data, userDataPacks, 255, mode, 255, dataLength);
            GameEntry.StationModule.SendBytes(bytes);
            // The scan responses are cleared only after this delay, so responses that arrive
            // during that second are also dropped.
            await UniTask.Delay(1000);

            GameEntry.StationModule.ResetScanDeviceResponses();
        }

        private async void ModifyStationID()
        {
            // When the number is unchanged, either because no edit was accepted or because the
            // user typed the same value back, the in-use tip is shown and no message is sent.
            if(m_PreviousStationID == m_AfterStationID)
            {
                var text = string.Format(GameEntry.Localization.GetString("60038"), m_AfterStationID);
                m_TipsTween?.Kill();
                m_TipsTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, text, 2f);
                return;
            }

            // Send_User8_MSG
            byte mode =  (byte)StationSendModes.Send_User8_MSG;
            ushort oldNumber = m_PreviousStationID;
            ushort newNumber = m_AfterStationID;
            // The old and new numbers travel in one message that is sent directly, without the
            // SendDataByProtocol wrapping used for bands.
            var stationMessage = new StationMessage.StationOrPlaneNumber(mode, oldNumber, (ushort)newNumber);
            GameEntry.StationModule.SendBytes(stationMessage.ToBytes());
            await UniTask.Delay(1000);

            GameEntry.StationModule.ResetScanDeviceResponses();
        }

        /// <summary>
        /// Accepts only 1 through m_StationNumber that no other device holds. Example with
        /// m_StationNumber 8: "9", "0" or "abc" reverts the field to the previous number; "5" while
        /// 5 is in m_StationNumbers reverts and shows the tip; "3" stores 3. A rejected edit does
        /// not clear a value accepted earlier.
        /// </summary>
        private void OnStationIDInputFieldEndEdit(string value)
        {
            ushort result;
            if (!ushort.TryParse(value, out result) || result <= 0 || result > m_StationNumber)
            {
                m_StationIDInputField.text = string.Format("{0}", m_PreviousStationID);
                return;
            }

            if (m_StationNumbers != null && Array.FindIndex(m_StationNumbers, a => a == result) >= 0)
            {
                m_StationIDInputField.text = string.Format("{0}", m_PreviousStationID);

                var text = string.Format(GameEntry.Localization.GetString("60038"), result);
                m_TipsTween?.Kill();
                m_TipsTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, text, 2f);
                return;
            }

            m_AfterStationID = result;
        }

        /// <summary>
        /// Must be called before the panel is used. It activates the object and resets the
        /// selection and the tip. previousNumber is a byte, so the starting number is at most 255.
        /// </summary>
        public void Initialize(bool enableStationBandGroup, int[] allDeviceNumbers, byte stationNumber, byte previousNumber)
        {
            gameObject.SetActive(true);
            m_EnableStationBandGroup = enableStationBandGroup;
            m_TitleText.text = enableStationBandGroup ? GameEntry.Localization.GetString("63208") : GameEntry.Localization.GetString("63207");
            m_StationNumbers = allDeviceNumbers;
            m_StationNumber = stationNumber;
            m_PreviousStationID = m_AfterStationID = previousNumber;
            m_StationIDInputField.text = string.Format("{0}", previousNumber);
            m_SelectedBand = 1;
            m_TipsTween?.Kill();
            m_TipsTween = null;
            m_TipsText.text = null;
            m_ModifyStationBandGroup.gameObject.SetActive(m_EnableStationBandGroup);
            m_ModifyStationIDGroup.gameObject.SetActive(!m_EnableStationBandGroup);
        }

        /// <summary>
        /// Rebuilds the band item list on each call and then pushes m_SelectedBand to every item.
        /// </summary>
        public void OnUpdate()
        {
            // 显示/隐藏频段设置
            ShowOrHideStationBandItems();

            for (int i = 0; m_StationBandItems != null && i < m_StationBandItems.Length; i++)
            {
                m_StationBandItems[i].OnUpdate(m_SelectedBand);
            }
        }

        /// <summary>
        /// Sets the upper bound to 0, so every edit is rejected until Initialize runs again. The
        /// mode and both station numbers are left as they are; Initialize overwrites them.
        /// </summary>
        public void Shutdown()
        {
            m_StationNumber = 0;
            m_SelectedBand = 1;
            m_StationNumbers = null;
            m_TipsTween?.Kill();
            m_TipsTween = null;
            m_TitleText.text = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// With 6 bands and 4 children, the 4 children are reused and 2 new ones are created. With
        /// 8 children, the first 6 are set up and the last 2 are hidden.
        /// </summary>
        private void ShowOrHideStationBandItems()
        {
            m_StationBandItems = m_StationBandItemsParent.GetComponentsInChildren<StationBandItem>(true);
            var bandsLength = m_Bands.Length;
            var stationBandItemsLength = m_StationBandItems == null ? 0 : m_StationBandItems.Length;
            if (stationBandItemsLength <= bandsLength) ShowStationBandItems(stationBandItemsLength, bandsLength);
            else HideStationBandItems(stationBandItemsLength, bandsLength);
        }

        private void ShowStationBandItems(int stationBandItemsLength, int bandsLength)
        {
            for (int i = 0; i < bandsLength; i++)
            {
                var band = m_Bands[i];
                if (i < stationBandItemsLength)
                {
                    m_StationBandItems[i].gameObject.SetActive(true);
                    m_StationBandItems[i].Initialize(band);
                    // Removing the handler before adding it keeps exactly one subscription per
                    // item, even though this runs on every OnUpdate.
                    m_StationBandItems[i].SelectBandButtonClickEvent -= OnSelectBandButtonClickEvent;
                    m_StationBandItems[i].SelectBandButtonClickEvent += OnSelectBandButtonClickEvent;
                }
                else
                {
                    var stationBandItem = Instantiate(m_StationBandItemPrefab, m_StationBandItemsParent);
                    stationBandItem.Initialize(band);
                    stationBandItem.SelectBandButtonClickEvent -= OnSelectBandButtonClickEvent;
                    stationBandItem.SelectBandButtonClickEvent += OnSelectBandButtonClickEvent;
                }
            }
            // Queried again so the new instances are included in the OnUpdate loop.
            m_StationBandItems = m_StationBandItemsParent.GetComponentsInChildren<StationBandItem>(true);
        }

        private void HideStationBandItems(int stationBandItemsLength, int bandsLength)
        {
            for (int i = 0; i < stationBandItemsLength; i++)
            {
                if (i < bandsLength)
                {
                    var band = m_Bands[i];
                    m_StationBandItems[i].gameObject.SetActive(true);
                    m_StationBandItems[i].Initialize(band);
                    m_StationBandItems[i].SelectBandButtonClickEvent -= OnSelectBandButtonClickEvent;
                    m_StationBandItems[i].SelectBandButtonClickEvent += OnSelectBandButtonClickEvent;
                }
                else
                {
                    // Extra items stay in the hierarchy while hidden, so a later query still
                    // returns them and keeps taking this branch.
                    m_StationBandItems[i].gameObject.SetActive(false);
                    m_StationBandItems[i].Shutdown();
                }
            }
        }

        private void OnSelectBandButtonClickEvent(int band)
        {
            m_SelectedBand = band;
        }
    }
}
