/*
 * Shows the base-station WiFi screen. It displays two fixed network name/password pairs through a
 * localized template, opens the device WiFi settings, shows and hides a station reset dialog, and
 * sends a router name and password to the station over TCP. The send path checks both inputs,
 * builds a quoted ssid/passwd string, and awaits TcpSendData under a 10-second timeout.
 * TcpSendData gets a connection through GetClientAlive, which reuses m_TcpClient while it reports
 * online and otherwise connects a new client, guarded by m_Connecting so only one connect runs at
 * a time. OnClose closes and drops the client, so the next send after reopening connects afresh.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using GameFramework;
using GameFramework.Event;
using Modules.Communication;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 基站WiFi界面
    /// </summary>
    public class StationWiFiForm : UGuiForm
    {
        /// <summary>
        /// The station address bytes are read once per form instance, from the
        /// DRONE_STATION_ADDRESS environment variable when it is set and otherwise from the
        /// built-in default.
        /// </summary>
        private readonly byte[] m_IPAddressBytes = IPAddress.Parse(Environment.GetEnvironmentVariable("DRONE_STATION_ADDRESS") ?? "192.168.1.1").GetAddressBytes();

        /// <summary>
        /// TCP port the station connection uses.
        /// </summary>
        private readonly int m_Port = 8889;

        [SerializeField] private Button m_ReturnButton;

        [SerializeField] private Button m_WiFiButton;

        [SerializeField] private Text m_WiFi01Text;
        [SerializeField] private Text m_WiFi02Text;

        [Header("基站复位")] [SerializeField] private Button m_ResetStationButton;

        [SerializeField] private RectTransform m_ResetStationDialog;

        [SerializeField] private Button m_CloseResetStationDialogButton;
        
        [Header("路由器名称和密码")]
        [SerializeField] private InputField m_RouterNameInputField;
        [SerializeField] private InputField m_RouterPasswordInputField;
        [SerializeField] private Button m_ModifyButton;

        private Coroutine m_WaitconnectedCoroutine;
        private bool m_Connected;
        private TcpClient m_TcpClient;
        /// <summary>
        /// Set while a ConnectAsync is in flight; GetClientAlive waits on it so concurrent callers
        /// do not start parallel connects.
        /// </summary>
        private bool m_Connecting;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Click listeners are added once per instance here rather than in OnOpen, so reopening
            // does not stack handlers.
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Both labels use the same localized format, with a name and a password argument each.
            m_WiFi01Text.text = string.Format(GameEntry.Localization.GetString("63019"), "AAAAA", "123456");
            m_WiFi02Text.text = string.Format(GameEntry.Localization.GetString("63019"), "Brirelix-Battle", "HG888888");
            m_ResetStationDialog.gameObject.SetActive(false);
            m_RouterNameInputField.text = null;
            m_RouterPasswordInputField.text = null;
            m_WaitconnectedCoroutine = null;
            // Clears the connection flags so each opening starts from a known state.
            m_Connected = m_Connecting = false;
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            m_RouterNameInputField.text = null;
            m_RouterPasswordInputField.text = null;
            if (m_WaitconnectedCoroutine != null) StopCoroutine(m_WaitconnectedCoroutine);
            m_WaitconnectedCoroutine = null;
            // Closing and nulling the client forces GetClientAlive to connect anew the next time a
            // send is made.
            m_TcpClient?.Close();
            m_TcpClient = null;
        }


        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_WiFiButton.onClick.AddListener(OnWiFiButtonClickEvent);
            m_ResetStationButton.onClick.AddListener(OnResetStationButtonClickEvent);
            m_CloseResetStationDialogButton.onClick.AddListener(OnCloseResetStationDialogButtonClickEvent);
            m_ModifyButton.onClick.AddListener(OnModifyButtonClickEvent);
        }

        /// <summary>
        /// 返回键 点击事件
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            Close(true);
        }


        /// <summary>
        /// 打开WiFi设置 点击事件
        /// </summary>
        private void OnWiFiButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        /// <summary>
        /// 基站复位 点击事件
        /// </summary>
        private void OnResetStationButtonClickEvent()
        {
            m_ResetStationDialog.gameObject.SetActive(true);
        }

        /// <summary>
        /// 基站复位弹出框 点击事件
        /// </summary>
        private void OnCloseResetStationDialogButtonClickEvent()
        {
            m_ResetStationDialog.gameObject.SetActive(false);
        }

        private async void OnModifyButtonClickEvent()
        {
            //从虚拟键盘输入获得
            var routerName = m_RouterNameInputField.text;
            var routerPassword = m_RouterPasswordInputField.text;
            
            // Both fields must be non-empty; the tip's predicate returns true once 2.5 seconds
            // have passed since the click.
            if (string.IsNullOrEmpty(routerName) || string.IsNullOrEmpty(routerPassword))
            {
                var content = GameEntry.Localization.GetString("90027");
                var dateTime = DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(content, () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; });
                return;
            }

            // The payload keeps the surrounding quotes, e.g. name Home and password abc give
            // "ssid:Home,passwd:abc" including the quote characters, and is then encoded as UTF-8.
            var routerInfo = "\"ssid:" + routerName + ",passwd:" + routerPassword + "\"";
            // Only the name is logged, and the password stays out of the log.
            Debug.Log("routerName=" + routerName);
            var sendBytes = Encoding.UTF8.GetBytes(routerInfo);

            // Bounded to 10 seconds by UniTask's Timeout; TcpSendData itself turns connect and
            // write failures into tips.
            await TcpSendData(sendBytes).Timeout(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// 更新Tcp客户端
        /// </summary>
        private async UniTaskVoid UpdateTcpClient(CancellationToken token)
        {
            m_Connected = false;
            var ipAddress = new IPAddress(m_IPAddressBytes);
            while (true)
            {
                try
                {
                    m_TcpClient = await GetClientAlive(ipAddress, m_Port);
                    if (!m_Connected)
                    {
                        Debug.Log("连接成功");
                        GameEntry.ShowMessageMgr.ShowBlackTip(GameEntry.Localization.GetString("63029"));
                    }

                    m_Connected = true;
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                    m_Connected = false;
                }

                await UniTask.WaitForSeconds(0.2f, cancellationToken: token);
            }
        }

        /// <summary>
        /// 获取一个连接正常的TcpClient
        /// </summary>
        /// <returns></returns>
        private async UniTask<TcpClient> GetClientAlive(IPAddress ipAddress, int port)
        {
            // Yields frame by frame while another caller is connecting, so a second connect is not
            // started in parallel.
            while (m_Connecting)
            {
                await UniTask.Yield();
            }

            // IsOnline decides whether the client is reused; a new client is created only when it
            // reports false.
            if (!m_TcpClient.IsOnline())
            {
                m_Connecting = true;
                var tcpClient = new TcpClient();
                try
                {
                    await tcpClient.ConnectAsync(ipAddress, m_Port);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // Cleared in finally so a failed connect does not leave waiting callers
                    // looping forever.
                    m_Connecting = false;
                }

                // Stored only after a successful connect; on failure the exception propagates and
                // m_TcpClient keeps its previous value.
                m_TcpClient = tcpClient;
            }

            return m_TcpClient;
        }

        private async UniTask TcpSendData(byte[] buffer)
        {
            var ipAddress = new IPAddress(m_IPAddressBytes);
            try
            {
                var tcpClient = await GetClientAlive(ipAddress, m_Port);
                using (var ns = tcpClient.GetStream())
                {
                    // The success tip is shown right after the synchronous write, without waiting
                    // for any reply from the station.
                    ns.Write(buffer, 0, buffer.Length);

                    //提示已修改WiFi名称和密码
                    var content = GameEntry.Localization.GetString("90029");
                    GameEntry.ShowMessageMgr.ShowBlackTip(content);
                }
            }
            catch (Exception e)
            {
                // Any failure, whether from connecting or writing, is logged and shown as a single
                // failure tip.
                Debug.LogError($"修改WiFi名称和密码失败,{e}");

                //提示无法连接网络
                var content = GameEntry.Localization.GetString("90028");
                GameEntry.ShowMessageMgr.ShowBlackTip(content);
            }
        }
    }
}
