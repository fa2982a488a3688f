/*
 * Sends game web requests and turns their replies into typed response events. Initialize scans
 * this assembly for WebAttribute types keyed by Id, starts a background DNS poll that sets
 * NetworkReachable, schedules repeating login-status and network-time checks, and subscribes to
 * the web request success event. AddWebRequest prefixes Url and passes the packet itself as user
 * data; OnWebRequestSuccess reads that packet back, looks up the response type at its Id plus one,
 * deserializes the reply and fires it as an event. RefreshOfficialUrl must set Url before requests
 * are added, and Shutdown undoes the subscription and stops the DNS loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameFramework;
using GameFramework.Event;
using GameFramework.Localization;
using Modules.RealMachine.Game;
using UnityEngine;
using UnityEngine.Networking;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class HttpComponent : GameFrameworkComponent
    {
        public enum UrlVersion
        {
            Beta,
            Official
        }

        public enum ServerLocation
        {
            SZ,
            HK
        }

        /// <summary>
        /// Beta base address; an environment variable overrides the built-in default.
        /// </summary>
        private readonly string m_BetaUrl = Environment.GetEnvironmentVariable("DRONE_WEB_API_URL") ?? "http://testdeploy-api.dronelab.example";
        private readonly string m_OfficialCNHKUrl = "https://ds-api.dronelab.example";
        private readonly string m_OfficialCNSZUrl = "https://dssz-api.dronelab.example";
        [SerializeField] private UrlVersion m_UrlVersion = UrlVersion.Beta;
        [SerializeField] private ServerLocation m_ServerLocation = ServerLocation.SZ;
        /// <summary>
        /// WebAttribute Id to attributed type, filled by GetWebRequestAndWebResponse and read in
        /// OnWebRequestSuccess.
        /// </summary>
        private readonly Dictionary<int, Type> m_WebDict = new Dictionary<int, Type>();
        private readonly Dictionary<string, string> m_HeaderDict = new Dictionary<string, string>();
        /// <summary>
        /// Holds at most one pending body, since AddRequestBody clears it before enqueuing.
        /// </summary>
        private readonly Queue<string> m_BodyQueue = new Queue<string>();
        /// <summary>
        /// Created in Initialize before the DNS task starts; Shutdown cancels and nulls it, and
        /// either ends the polling loop at its next check.
        /// </summary>
        private CancellationTokenSource m_TokenSource = null; 
        public string Url { get; private set; }
        public UrlVersion CurrentUrlVersion => m_UrlVersion;
        public ServerLocation OfficialServerLocation => m_ServerLocation;
        public Dictionary<string, string> HeaderDict => m_HeaderDict;
        public bool NetworkReachable { get; private set; }
        public int AddressesLength { get; private set; }

        private Coroutine m_GetNetworkDateTimeCoroutine = null;
        /// <summary>
        /// Fetch state as set in this class: 0 never tried, 1 request in flight, 2 last attempt
        /// failed, 3 succeeded.
        /// </summary>
        private byte m_GetNetworkDateTimeStatus = 0;
        private float m_RealtimeSinceStartup = 0;
        private DateTime m_NetworkDateTime;
        /// <summary>
        /// Returns default(DateTime) until a fetch succeeds; then the fetched time plus real
        /// seconds since, e.g. fetched at realtime 100 s and read at 130 s gives the network time
        /// plus 30 s.
        /// </summary>
        public DateTime NetworkDateTime
        {
            get
            {
                if (m_GetNetworkDateTimeStatus != 3)
                {
                    return new DateTime();
                }

                float timeSpan = Time.realtimeSinceStartup - m_RealtimeSinceStartup;
                return m_NetworkDateTime.AddSeconds(timeSpan);
            }
        }

        public bool LoginInvalid { get; private set; } = false;
        public bool IgnoreUpgradeSoftware { get; set; } = false;
        public bool IgnoreDownloadFirmware { get; set; } = false;
        public bool IgnoreDownloadUWBFirmware { get; set; } = false;
        public bool IgnoreUpgradeFirmware { get; set; } = false;

        public void Initialize()
        {
            // The type map is built before the subscription so replies can be resolved as soon as
            // they arrive.
            GetWebRequestAndWebResponse();
            m_TokenSource = new CancellationTokenSource();
            var task = Task.Run(UsingDnsGetNetworkReachable, m_TokenSource.Token);
            // InvokeRepeating finds methods by name string, so renaming CheckMultiPlayerLogin or
            // GetNetworkDateTime silently stops them; first calls come after 3 s, then every 5 s
            // and every 3 s.
            InvokeRepeating("CheckMultiPlayerLogin", 3, 5);
            InvokeRepeating("GetNetworkDateTime", 3, 3);
            GameEntry.Event.Subscribe(WebRequestSuccessEventArgs.EventId, OnWebRequestSuccess);
        }

        public void Shutdown()
        {
            GameEntry.Event.Unsubscribe(WebRequestSuccessEventArgs.EventId, OnWebRequestSuccess);
            m_TokenSource?.Cancel();
            m_TokenSource = null;
        }

        private void OnWebRequestSuccess(object sender, GameEventArgs e)
        {
            WebRequestSuccessEventArgs ne = e as WebRequestSuccessEventArgs;
            if (ne == null)
            {
                return;
            }

            string json = Encoding.Default.GetString(ne.GetWebResponseBytes());
            WebRequestPacketBase webRequestPacket = ne.UserData as WebRequestPacketBase;
            // Response types are registered at the request Id plus one: a request with Id 200 is
            // answered by the type whose WebAttribute Id is 201. An unregistered Id is logged and
            // the reply dropped.
            int eventId = webRequestPacket.Id + 1;
            if (!m_WebDict.ContainsKey(eventId))
            {
                Debug.LogError($"WebDict内不存在数据编号{eventId}! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }

            Type type = m_WebDict[eventId];
            try
            {
                WebResponsePacketBase packet = Utility.Json.ToObject(type, json) as WebResponsePacketBase;
                // Status 107 marks the login invalid and any other parsed reply clears it; this is
                // the only reset, since CheckMultiPlayerLogin stops sending while the flag is set.
                LoginInvalid = packet.status == 107;
                // Overwrites the reply's sessid with WebUtility.Sessid and carries the request's
                // UserData through so listeners receive the caller's context.
                packet.sessid = WebUtility.Sessid; 
                packet.UserData = webRequestPacket.UserData;
                GameEntry.Event.Fire(sender, packet);   
            }
            catch (Exception exception)
            {
                // Reached when deserializing throws, when the result is not a
                // WebResponsePacketBase (the null packet throws on status), or when Fire throws;
                // the reply is logged, not passed on.
                Debug.LogError($"收到网络反馈{type.Name}类型数据{json}异常,{exception}");
            }
        }
        
        
        /// <summary>
        /// Every 2 s resolves a host name (environment variable or built-in fallback) and counts
        /// two or more addresses as reachable; a lookup that throws means unreachable with 0
        /// addresses. It starts on a thread-pool thread, so both properties are written off Unity's
        /// main thread.
        /// </summary>
        private async void UsingDnsGetNetworkReachable()
        {
            string hostName = Environment.GetEnvironmentVariable("DRONE_NETWORK_HOST") ?? "baidu.com";
            while (m_TokenSource != null && !m_TokenSource.IsCancellationRequested)
            {
                try
                {
                    var array = await Dns.GetHostAddressesAsync(hostName);
                    NetworkReachable = array.Length >= 2;
                    AddressesLength = array.Length;
                }
                catch
                {
                    NetworkReachable = false;
                    AddressesLength = 0;
                }
                await Task.Delay(2000);
            }
        }

        private void CheckMultiPlayerLogin()
        {
            // Skipped while offline, once a login is flagged invalid, when no user id is set, or
            // while a login or password form is loaded.
            if(!NetworkReachable || LoginInvalid) return;

            if (string.IsNullOrEmpty(GameEntry.ExternalData.UserDetailInfo.uid))
            {
                return;
            }
            
            UIForm[] uiForms = GameEntry.UI.GetAllLoadedUIForms();
            if (uiForms != null && uiForms.Length > 0 && Array.Exists(uiForms, uiForm=>uiForm.Logic is LoginForm || uiForm.Logic is PasswordForm))
            {
                return;
            }

            var request = GetUserLoginStatusRequest.Create(); 
            AddWebRequest(request);
        }

        private void GetNetworkDateTime()
        {
            // Skips when offline, while a request is in flight, or once a time is obtained; after
            // a failure (state 2) it retries on the next 3 s tick.
            if (!NetworkReachable || m_GetNetworkDateTimeStatus == 1 || m_GetNetworkDateTimeStatus == 3)
            {
                return;
            }

            // A previous coroutine is stopped before a new one starts, so only one fetch writes
            // the state at a time.
            if (m_GetNetworkDateTimeCoroutine != null)
            {
                StopCoroutine(m_GetNetworkDateTimeCoroutine);
            }

            m_GetNetworkDateTimeCoroutine = StartCoroutine(IEGetNetworkDateTime());
        }

        private IEnumerator IEGetNetworkDateTime()
        {
            // State and time are reset first, so NetworkDateTime returns the default value while
            // the request runs.
            m_GetNetworkDateTimeStatus = 1; 
            m_RealtimeSinceStartup = 0;
            m_NetworkDateTime = new DateTime();
            using (UnityWebRequest webRequest = UnityWebRequest.Get(Environment.GetEnvironmentVariable("DRONE_NETWORK_TIME_URL") ?? @"https://www.baidu.com/"))
            {
                yield return webRequest.SendWebRequest();
                // Only connection and protocol errors count as failure; any other finished result
                // is handled as success.
                if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                    webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    m_GetNetworkDateTimeStatus = 2;
                    m_RealtimeSinceStartup = 0;
                    m_NetworkDateTime = new DateTime();
                    Debug.LogError($"获取网络时间失败,UnityWebRequest.Result:{webRequest.result}! {DateTime.Now:HH:mm:ss:fff}");
                }
                else
                {
                    m_GetNetworkDateTimeStatus = 3;
                    m_RealtimeSinceStartup = Time.realtimeSinceStartup;
                    // The time comes from the HTTP Date response header, parsed by DateTimeUtility
                    // and converted to local time; m_RealtimeSinceStartup anchors it for
                    // NetworkDateTime.
                    var gmtTime = webRequest.GetResponseHeader("Date");
                    var dateTime = DateTimeUtility.GetDateTime(gmtTime);
                    m_NetworkDateTime = dateTime.ToLocalTime();
                    Debug.Log($"获取网络时间成功,gmtTime:{gmtTime},NetworkDateTime:{m_NetworkDateTime}! {DateTime.Now:HH:mm:ss:fff}");
                }
            }
        }

        /// <summary>
        /// Also clears headers and the body queue, so another Initialize drops headers added before
        /// it.
        /// </summary>
        private void GetWebRequestAndWebResponse()
        {
            m_WebDict.Clear();
            m_HeaderDict.Clear(); 
            m_BodyQueue.Clear();
            Type[] types = GetType().Assembly.GetTypes();
            foreach (Type type in types)
            {
                if (type.IsAbstract)
                {
                    continue;
                }

                // Only the first WebAttribute on a type counts; on a duplicate Id the first type
                // found keeps the slot and the later one is logged.
                object[] packetHandlerAttributes = type.GetCustomAttributes(typeof(WebAttribute), false);
                if (packetHandlerAttributes == null || packetHandlerAttributes.Length <= 0 ||
                    packetHandlerAttributes[0] == null)
                {
                    continue;
                }

                WebAttribute packetHandlerAttribute = packetHandlerAttributes[0] as WebAttribute;
                if (packetHandlerAttribute == null)
                {
                    continue;
                }

                if (m_WebDict.ContainsKey(packetHandlerAttribute.Id))
                {
                    Debug.LogError($"WebDict内已存在类型名称为{type.Name}, 编号为{packetHandlerAttribute.Id}的数据!");
                }
                else
                {
                    m_WebDict.Add(packetHandlerAttribute.Id, type);
                }
            }
        }

        public void RefreshOfficialUrl()
        {
            // The V and sendsessid headers are removed on every call, whichever address is chosen.
            RemoveRequestHeader("V");
            RemoveRequestHeader("sendsessid");
            // Beta uses the Beta address and leaves m_ServerLocation unchanged; Official picks SZ
            // for Simplified Chinese and HK for every other language.
            if (m_UrlVersion == UrlVersion.Beta)
            {
                Url = m_BetaUrl;
                return;
            }

            if (GameEntry.Localization.Language == Language.ChineseSimplified)
            {
                m_ServerLocation = ServerLocation.SZ;
                Url = m_OfficialCNSZUrl;
            }
            else
            {
                m_ServerLocation = ServerLocation.HK;
                Url = m_OfficialCNHKUrl;
            }
        }

        public void AddRequestHeader(string key, string value)
        {
            // An empty key or value is ignored; an existing key has its value replaced.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                return;
            }

            if (m_HeaderDict.ContainsKey(key))
            {
                m_HeaderDict[key] = value;
            }
            else
            {
                m_HeaderDict.Add(key, value);
            }
        }

        public void RemoveRequestHeader(string key)
        {
            if (string.IsNullOrEmpty(key) || !m_HeaderDict.ContainsKey(key))
            {
                return;
            }

            m_HeaderDict.Remove(key);
        }

        public void AddRequestBody(string body)
        {
            m_BodyQueue.Clear();
            m_BodyQueue.Enqueue(body);
        }

        /// <summary>
        /// Returns null when nothing is queued; each body is handed out once, then removed.
        /// </summary>
        public string GetRequestBody()
        {
            if (m_BodyQueue.Count <= 0)
            {
                return null;
            }

            return m_BodyQueue.Dequeue();
        }

        public void AddWebRequest<T>(T webRequestPacket) where T : WebRequestPacketBase
        {
            // Url is concatenated as it stands; if RefreshOfficialUrl has not run, Url is null and
            // the URI is just the packet's own format string.
            string webRequestUri = Url + webRequestPacket.DataFormat();
            switch (webRequestPacket.RequestType)
            {
                case WebRequestType.Get:
                    GameEntry.WebRequest.AddWebRequest(webRequestUri, 0, webRequestPacket);
                    break;
                // POST prefers the packet's WWWForm and falls back to raw PostData when the form
                // is null; every branch passes the packet as user data so OnWebRequestSuccess can
                // read its Id.
                case WebRequestType.Post:
                    WWWForm postData = webRequestPacket.WWWFormData();
                    if (postData != null)
                    {
                        GameEntry.WebRequest.AddWebRequest(webRequestUri, postData, 0, webRequestPacket);
                    }
                    else
                    {
                        GameEntry.WebRequest.AddWebRequest(webRequestUri, webRequestPacket.PostData(), 0,
                            webRequestPacket);
                    }
                    break;
                default:
                    Debug.LogError($"添加网络请求数据失败, 网络请求既不是Get也不是Post! {DateTime.Now:HH:mm:ss:fff}");
                    break;
            }
        }

        public void AddLANRequest<T>(T webRequestPacket) where T : LANRequestPacketBase
        {
            // LAN packets supply the whole URI with no base Url, and POST only through PostData.
            string webRequestUri = webRequestPacket.DataFormat();
            switch (webRequestPacket.RequestType)
            {
                case WebRequestType.Get:
                    GameEntry.WebRequest.AddWebRequest(webRequestUri, 0, webRequestPacket);
                    break;
                case WebRequestType.Post:
                    GameEntry.WebRequest.AddWebRequest(webRequestUri, webRequestPacket.PostData(), 0,
                        webRequestPacket);
                    break;
                default:
                    Debug.LogError($"添加网络请求数据失败, 网络请求既不是Get也不是Post! {DateTime.Now:HH:mm:ss:fff}");
                    break;
            }
        }
    }
}
