/*
 * Runs a LAN room over a WebSocket server on port 7270 and a client connected to it, and finds the
 * room through the single-byte UDP announcements of RoomUdpManager. If no announcement is heard,
 * CreateSocketClientOrServer makes this device the owner, which hosts the server and connects its
 * own client to it; otherwise it connects to the announcing host. Network callbacks only enqueue
 * raw bytes, and Update drains the queues each frame. On the owner this means announcing itself,
 * dropping closed guests, merging guest messages, scoring kills and rebroadcasting the room as
 * JSON. On clients it means adopting what they receive and sending queued messages at most once
 * per interval.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameFramework.Event;
using LitJson;
using UnityEngine;
using UnityGameFramework.Runtime;
using WebSocketSharp;
using WebSocketSharp.Server;
using Timer = System.Timers.Timer;

namespace GameMain
{
    /// <summary>
    /// 联机管理器类
    /// </summary>
    public class RoomManager:GameFrameworkComponent
    {
        #region 字段

        //Udp管理对象
        [SerializeField]
        private RoomUdpManager m_RoomUdpManager;
        //联机端口号
        private readonly ushort m_RoomPort = 7270;
        //客户端Udp最近广播时间
        private float m_UdpBroadcastTime = 0.2f;
        //客户端WebSocket最近广播时间
        private float m_WebSocketBroadcastTime = 0.2f;
        //客户端WebSocket最近发送时间
        private float m_WebSocketSendTime = 0.2f;
        //两次消息广播间隔时间
        private readonly float m_IntervalTime = 0.2f;
        //客户端 - WebSocket发送消息队列
        private readonly Queue<byte[]> m_WebSocketClientSendDataQueue = new Queue<byte[]>();
        //客户端 - WebSocket接收消息队列
        private readonly Queue<byte[]> m_WebSocketClientReceiveDataQueue = new Queue<byte[]>();
        //服务器端 - WebSocket接收消息队列
        private readonly Queue<byte[]> m_WebSocketServerReceiveDataQueue = new Queue<byte[]>();
        //服务器端 - WebSocket离线IPEndPoint队列
        private readonly Queue<IPEndPoint> m_WebSocketOfflineIpEndPointQueue = new Queue<IPEndPoint>();
        //Websocket的ping速率（单位：毫秒。Ping的时间间隔，值越小检查越频繁，反之越小）
        private readonly float m_WebsocketPingRate = 500;
        
        #endregion
        
        #region 属性

        //是否作为房间拥有者
        public bool RoomOwner { get; private set;}
        //当前房间状态
        public RoomStatus CurrentRoomStatus;
        //WebSocket服务器
        private WebSocketServer m_WebSocketServer;
        //WebSocket客户端
        private WebSocket m_WebSocketClient;
        //WebSocket客户端是否拥有连接资格
        public bool WebSocketClientIsAlive => m_WebSocketClient != null && m_WebSocketClient.IsAlive;

        //WebSocket状态
        public WebSocketState WebSocketState => m_WebSocketClient!=null? m_WebSocketClient.ReadyState : WebSocketState.Closed;

        //Udp数据Byte数组
        public byte ReceiveData => m_RoomUdpManager.ReceiveData != null && m_RoomUdpManager.ReceiveData.Length > 0?
            m_RoomUdpManager.ReceiveData[0] : Convert.ToByte(0);
        //本地IPAddress
        public IPAddress LocalIPAddress => IPAddressUtility.GetLocalIPAddress();
        //房间和游戏信息
        [SerializeField]
        private RoomAndBattleInfo m_RoomAndBattleInfo;
        //房间和游戏信息
        public RoomAndBattleInfo RoomAndBattleInfo => m_RoomAndBattleInfo;
        //客户端 - WebSocket发送消息队列
        public Queue<byte[]> WebSocketClientSendDataQueue => m_WebSocketClientSendDataQueue;
        
        //是否开始游戏计时
        private bool m_StartBattleGame;
        //WebSocket上次更新游戏时间
        private uint m_LastBattleGameTime;
        //WebSocket当前游戏时间 
        private float m_CurrentBattleGameTime;
        //WebSocket心跳Ping定时器
        private Timer m_WebsocketHeartPingTimer;

        #endregion
        
        #region 代理

        /// <summary>
        /// Receives each room state decoded from a server message, whether or not this device owns
        /// the room.
        /// </summary>
        public delegate void WebSocketClientReceiveDataDelegate(RoomAndBattleInfo roomAndBattleInfo);

        public event WebSocketClientReceiveDataDelegate WebSocketClientReceiveDataCallback;

        #endregion

        protected override void Awake()
        {
            base.Awake();
            // The UDP manager starts listening here, so ReceiveData already reflects any announced
            // room by the time CreateSocketClientOrServer is called.
            m_RoomUdpManager = new RoomUdpManager();
            m_RoomUdpManager.Initialize();
        }

        #region 公共方法

        /// <summary>
        /// 关盘WebSocket
        /// </summary>
        /// <param name="shutdownType">关盘类型（0：退出房间，1：关闭房间，2：房间开始游戏，3：游戏失败，4：开始新游戏后重置房间游戏状态）</param>
        public void Shutdown(byte shutdownType = 0)
        {
            // Types 0, 1, 2 and 4 all tear the room down through QuitWebSocket; only type 3 can
            // keep the connection.
            switch (shutdownType)
            {
                case 0:
                    QuitWebSocket(shutdownType);
                    break;
                case 1:
                    QuitWebSocket(shutdownType);
                    break;
                case 2:
                    QuitWebSocket(shutdownType);
                    break;
                case 3:
                    // With a live client, type 3 returns to the room screen instead of leaving.
                    // Battle status, guest combat stats, game time, the clock and the timers are
                    // reset and the three data queues emptied, but the server, the client and the
                    // guest list stay.
                    if (WebSocketClientIsAlive)
                    {
                        CurrentRoomStatus = RoomStatus.Room;
                        m_RoomAndBattleInfo.BattleGameStatus = Convert.ToByte(0);
                        ResetRoomGuestInfos();
                        m_RoomAndBattleInfo.CurrentGameTime = null;
                        CreateOrResetBattleGameDateTime(false);
                        // Setting the timers to the interval lets the next queued send and
                        // WebSocket broadcast fire on their first eligible frame; the UDP
                        // announcement follows one frame later, because it compares with <=.
                        m_UdpBroadcastTime = m_WebSocketBroadcastTime = m_WebSocketSendTime = m_IntervalTime;
                        m_WebSocketClientSendDataQueue.Clear();
                        m_WebSocketClientReceiveDataQueue.Clear();
                        m_WebSocketServerReceiveDataQueue.Clear();
                    }
                    else
                    {
                        QuitWebSocket(shutdownType);
                    }
                    break;
                case 4:
                    QuitWebSocket(shutdownType);
                    break;
            }
        }

        /// <summary>
        /// 重置房间玩家客户端信息数组
        /// </summary>
        private void ResetRoomGuestInfos()
        {
            // Only the combat fields reset below change; every other guest field is kept, and each
            // element is copied, changed and written back into the array.
            RoomGuestInfo[] roomGuestInfos= m_RoomAndBattleInfo.RoomGuestInfos;
            for (int i =0 ;i < roomGuestInfos.Length; i++)
            {
                var roomGuestInfo = roomGuestInfos[i];
                roomGuestInfo.AttackerSNCode = null;
                roomGuestInfo.RespawnStatus =Convert.ToByte(0);
                // Health is restored to 100, while kills, deaths, assists, score and combos go
                // back to zero.
                roomGuestInfo.HpVolume = Convert.ToByte(100);
                roomGuestInfo.KillNumber = Convert.ToByte(0);
                roomGuestInfo.DeathNumber = Convert.ToByte(0);
                roomGuestInfo.AssistNumber = Convert.ToByte(0);
                roomGuestInfo.GuestScore = Convert.ToUInt16(0);
                roomGuestInfo.Combos = Convert.ToUInt16(0);
                //重设玩家客户端信息
                roomGuestInfos[i] = roomGuestInfo;
            }
            //重新赋予房间玩家客户端信息数组
            m_RoomAndBattleInfo.RoomGuestInfos = roomGuestInfos;
        }

        //退出Websocket
        private void QuitWebSocket(int shutdownType)
        {
            // QuitWebSocket is the full teardown. It clears ownership, room status, the last UDP
            // announcement, the server, the client, the room info, the game clock, the send timers
            // and all four queues, so CreateSocketClientOrServer can start over.
            RoomOwner = false;
            // Clearing the stored announcement means the next CreateSocketClientOrServer call sees
            // 0, as if no room had been heard, until the receive loop stores a new datagram.
            m_RoomUdpManager.ReceiveData = null;
            CurrentRoomStatus = RoomStatus.None;
            if (m_WebSocketServer != null && m_WebSocketServer.IsListening)
            {
                m_WebSocketServer.Stop();
            }
            m_WebSocketServer = null;
            if (WebSocketState == WebSocketState.Connecting || WebSocketState == WebSocketState.Open)
            {
                // The client is captured in a local before the field is nulled, and Close runs on
                // the thread pool so the calling frame does not wait for the close handshake.
                var closing = m_WebSocketClient; System.Threading.Tasks.Task.Run(() => closing.Close(CloseStatusCode.Normal));
            }
            m_WebSocketClient = null;
            m_RoomAndBattleInfo = default;
            CreateOrResetBattleGameDateTime(false);
            m_UdpBroadcastTime = m_WebSocketBroadcastTime = m_WebSocketSendTime = m_IntervalTime;
            m_WebSocketClientSendDataQueue.Clear();
            m_WebSocketClientReceiveDataQueue.Clear();
            m_WebSocketServerReceiveDataQueue.Clear();
            m_WebSocketOfflineIpEndPointQueue.Clear();
        }

      

        /// <summary>
        /// 比较IpAddress是否相等
        /// </summary>
        /// <param name="sourceIpAddress">目标IpAddress</param>
        /// <param name="destinationIpAddress">目标IpAddress</param>
        /// <returns>相等／不相等</returns>
        private bool ExistIpAddress(byte[] sourceIpAddress, byte[] destinationIpAddress)
        {
            // Byte-by-byte equality; a null on either side counts as no match.
            return sourceIpAddress != null && destinationIpAddress != null
                && System.Linq.Enumerable.SequenceEqual(sourceIpAddress, destinationIpAddress);
        }
        
        /// <summary>
        /// 比较SNCode是否相等
        /// </summary>
        /// <param name="sourceSNCode">目标SNCode</param>
        /// <param name="destinationSNCode">目标SNCode</param>
        /// <returns>相等／不相等</returns>
        private bool CompareSNCode(byte[] sourceSNCode, byte[] destinationSNCode)
        {
            // Each code is decoded as UTF-8 with NUL characters removed, so zero-padded buffers of
            // different lengths can still match. A null or empty array becomes null, and two null
            // codes never match.
            string source_SNCode = sourceSNCode == null || sourceSNCode.Length == 0 ? null : 
                Encoding.UTF8.GetString(sourceSNCode).Replace("\0", null);
            string destination_SNCode = destinationSNCode == null || destinationSNCode.Length == 0 ? null :
                Encoding.UTF8.GetString(destinationSNCode).Replace("\0", null);
            return source_SNCode == destination_SNCode && source_SNCode != null;
        }

        /// <summary>
        /// 移除数组中指定下标的元素，并返回一个新的数组
        /// </summary>
        /// <param name="array">需要被改变的数组</param>
        /// <param name="index">待移除元素的索引</param>
        /// <returns>移除元素的数组</returns>
        public T[] RemoveAt<T>(T[] array, int index)
        {
            // An out-of-range index returns the same array instance unchanged instead of a copy.
            if (index < 0 || index >= array.Length)
            {
                return array; //索引超出了范围
            }
            //新的数据长度-1
            int newLength = array.Length - 1;
            //声明新的数组
            T[] newArr = new T[newLength];

            // indexInner walks the source array and skips one slot at the removed index. For [a,
            // b, c] with index 1, i=0 copies a, then i=1 bumps indexInner to 2 and copies c,
            // giving [a, c].
            int indexInner = 0;
            for (int i = 0; i < newLength; i++)
            {
                //当需要剔除的索引和 老数据索引重合，老数据索引自动前移，避免孔位
                if (i == index)
                {
                    indexInner++;
                }
                newArr[i] = array[indexInner];
                indexInner++;
            }
            return newArr;
        }
        
        /// <summary>
        /// 整数转换为Byte数组
        /// </summary>
        /// <param name="number">整数</param>
        /// <returns>整数对应的Byte数组</returns>
        public byte[] Int32ToBytes(uint number)
        {
            // Big-endian order, most significant byte first: 258 becomes {0, 0, 1, 2}.
            return new[] {(byte) (number >> 24), (byte) ((number & 0xff0000) >> 16),
                (byte) ((number & 0xff00) >> 8), (byte) (number & 0xff)};
        }

        /// <summary>
        /// Byte数组转换为整数
        /// </summary>
        /// <param name="bytes">Byte数组</param>
        /// <param name="value">返回的整数</param>
        /// <returns>是否为4个Byte的数组</returns>
        public bool BytesToInt32(byte[] bytes, out uint value)
        {
            // Anything but exactly four bytes, including null, yields false and 0.
            if (bytes == null || bytes.Length != 4)
            {
                value = 0;
                return false;
            }
            uint bytes0 = 0x0;
            // Each byte lands in its own 8-bit lane, so XOR of the four lanes equals OR and
            // inverts Int32ToBytes: {0, 0, 1, 2} gives 0 ^ 0 ^ 256 ^ 2 = 258.
            bytes0 = (uint) (Convert.ToInt32(bytes0) ^ bytes[0]);
            bytes0 <<= 24;
            uint bytes1 = 0x0;
            bytes1 = (uint) (Convert.ToInt32(bytes1) ^ bytes[1]);
            bytes1 <<= 16;
            uint bytes2 = 0x0;
            bytes2 = (uint) (Convert.ToInt32(bytes2) ^ bytes[2]);
            bytes2 <<= 8;
            uint bytes3 = 0x0;
            bytes3 = (uint) (Convert.ToInt32(bytes3) ^ bytes[3]);
            value = bytes0 ^ bytes1 ^ bytes2 ^ bytes3;
            return true;
        }

       
        #endregion

        #region 内部方法

        /// <summary>
        /// 创建Websocket客户端和服务器端
        /// </summary>
        public void CreateSocketClientOrServer()
        {
            // Nothing happens while a client exists in any state other than Closed, so repeated
            // calls do not create a second connection.
            if(WebSocketClientIsAlive || WebSocketState!= WebSocketState.Closed) return;
            // ReceiveData is 0 when no UDP announcement is current, which makes this device the
            // owner; otherwise the byte is the last octet of the owner's IPv4 address.
            RoomOwner = ReceiveData == 0;
            if (!RoomOwner)
            {
                byte[] localIpByte = LocalIPAddress.GetAddressBytes();
                // The server is taken to share the first three octets with this device: a local
                // a.b.c.23 and a received 5 give a.b.c.5.
                localIpByte[3] = ReceiveData;
                IPAddress roomServerIpAddress = new IPAddress(localIpByte);
                CreateWebSocketClient(roomServerIpAddress);
                Debug.Log(string.Format("创建WebSocket客户端,服务器Ip地址: {0}! {1:HH:mm:ss:fff}", roomServerIpAddress,
                    DateTime.Now));
            }
            else
            {
                // The owner starts the server first and then connects its own client to it, so the
                // owner also receives the broadcast room state.
                CreateWebSocketServer();
                CreateWebSocketClient(LocalIPAddress);
                Debug.Log(string.Format("创建WebSocket服务器,服务器Ip地址: {0}! {1:HH:mm:ss:fff}", 
                    LocalIPAddress, DateTime.Now));
            }
        }

        /// <summary>
        /// 创建或者重置游戏状态对象
        /// </summary>
        /// <param name="create">创建／重置</param>
        public void CreateOrResetBattleGameDateTime(bool create)
        {
            // Passing true starts the battle clock and keeps any elapsed time; false stops it and
            // zeroes both the running seconds and the last whole second published.
            m_StartBattleGame = create;
            m_CurrentBattleGameTime = create ? m_CurrentBattleGameTime : 0;
            m_LastBattleGameTime = create ? m_LastBattleGameTime : Convert.ToUInt32(0);
        }
        
        /// <summary>
        /// 广播房间状态
        /// </summary>
        private void BroadcastRoomStatus()
        {
            // Only the owner of an active room announces itself.
            if (CurrentRoomStatus == RoomStatus.None || !RoomOwner) { return; }
            // LocalIPAddress queries IPAddressUtility on every access; a null, loopback or
            // broadcast address is logged and nothing is sent.
            if (LocalIPAddress == null || LocalIPAddress.ToString() == IPAddress.Loopback.ToString()
                                       || LocalIPAddress.ToString() == IPAddress.Broadcast.ToString())
            {
                Debug.LogError(string.Format("广播本机IP地址失败,本机IP地址【{0}】无效!", LocalIPAddress));
                return;
            }
            
            //获取本地IPv4地址字节数组
            byte[] localIpByte = LocalIPAddress.GetAddressBytes();
            if (localIpByte == null || localIpByte.Length != 4) 
            {
                Debug.LogError(string.Format("本机IP地址【{0}】转为Byte数组后长度不等于4!", LocalIPAddress));
                return;
            }
            
            //检查是否到达广播时间
            if (m_UdpBroadcastTime <= m_IntervalTime)
            {
                // The timer starts at the interval, and because the test is <=, an announcement
                // goes out only once the accumulated time exceeds 0.2 s, after which the timer
                // restarts from 0.
                m_UdpBroadcastTime += Time.deltaTime;
                return;
            }
            else
            {
                // The payload is one byte, the last octet of the owner's IPv4 address, which
                // clients combine with their own first three octets in CreateSocketClientOrServer.
                m_UdpBroadcastTime = 0;
            }
            
             //获取广播字节数组
             byte[] broadcastData = new[] { localIpByte[3] };
             //客户端Udp广播房间IP地址
             m_RoomUdpManager.Broadcast(broadcastData);
        }

        /// <summary>
        /// 移除下线客户端信息
        /// </summary>
        /// <param name="snCode">SN码数组</param>
        public void WebSocketLeaveRoomAndBroadcast(byte[] snCode)
        {
            // Only the owner edits the guest list here; on other devices the call does nothing.
            if (!RoomOwner) { return; }
            RoomGuestInfo[] roomGuestInfos = m_RoomAndBattleInfo.RoomGuestInfos;
            // Guests are matched by SN code; an unknown or null code leaves the list untouched.
            int index = Array.FindIndex(roomGuestInfos, (info) => CompareSNCode(info.SNCode, snCode));
            if(index < 0) return;
            
            //更新房间玩家客户端信息
            m_RoomAndBattleInfo.RoomGuestInfos = RemoveAt(roomGuestInfos, index);
        }
        
        /// <summary>
        /// 更新WebSocket客户端和服务器数据
        /// </summary>
        private void UpdateWebSocketClientAndServerDatas()
        {
            //广播房间状态
            BroadcastRoomStatus();
            //更新WebSocket离线IPEndPoint队列
            UpdateWebSocketOfflineIpEndPointQueue();
            //更新WebSocket客户端发送消息队列
            UpdateWebSocketClientSendDataQueue();
            //更新WebSocket客户端接收消息队列
            UpdateWebSocketClientReceiveDataQueue();
            //更新WebSocket服务器端接收消息队列
            UpdateWebSocketServerReceiveDataQueue();
            //更新游戏当前时间
            UpdateBattleGameTime();
            //广播房间和游戏信息
            BroadcastRoomAndBattleInfo();
        }
        
        //广播房间和游戏信息
        private void BroadcastRoomAndBattleInfo()
        {
            // While no server is listening, the timer is held at the interval, so the first frame
            // after the server starts broadcasts at once.
            if (m_WebSocketServer == null || !m_WebSocketServer.IsListening)
            {
                m_WebSocketBroadcastTime = m_IntervalTime;
                return;
            }
            //更新时间
            m_WebSocketBroadcastTime += Time.deltaTime;
            // Broadcasts therefore go out about every 0.2 s of frame time and carry whatever the
            // earlier steps of the same frame merged.
            if (m_WebSocketBroadcastTime < m_IntervalTime) { return; }
            //重设时间
            m_WebSocketBroadcastTime = 0;
            //向所有会话广播房间和游戏信息
            WebSocketServerSessionsBroadcast();
        }
        
        //更新游戏当前时间
        private void UpdateBattleGameTime()
        {
            // The clock runs only on the owner with a live client; other devices take
            // CurrentGameTime from the owner's broadcasts.
            if (!m_StartBattleGame) { return; }
            if (WebSocketClientIsAlive && RoomOwner)
            {
                m_CurrentBattleGameTime += Time.deltaTime;
                //直接取整数部分
                uint seconds = (uint)m_CurrentBattleGameTime;
                //游戏当前时间-游戏上次时间>= 1
                if (seconds - m_LastBattleGameTime >= 1)
                {
                    // The time is published at most once per whole second. After 2.7 s, seconds is
                    // 2; with a last value of 1 the gap is 1, so 2 is stored and CurrentGameTime
                    // becomes {0, 0, 0, 2}.
                    m_LastBattleGameTime = seconds;
                    m_RoomAndBattleInfo.CurrentGameTime = Int32ToBytes(seconds);
                }
            }
        }

        
        /// <summary>
        /// 更新WebSocket离线IPEndPoint队列
        /// </summary>
        private void UpdateWebSocketOfflineIpEndPointQueue()
        {
            //服务端 - WebSocket离线IPEndPoint队列数目
            int webSocketOfflineIpEndPointQueueCount = m_WebSocketOfflineIpEndPointQueue.Count;
            // Only the entries queued when this frame began are processed.
            if(webSocketOfflineIpEndPointQueueCount <= 0){return;}
            //遍历服务端 - WebSocket离线IPEndPoint队列
            for(int i = webSocketOfflineIpEndPointQueueCount - 1; i >= 0 ;i--)
            {
                //出队
                var userEndPoint = m_WebSocketOfflineIpEndPointQueue.Dequeue();
                // Entries are still dequeued when this device is not the owner or its client is
                // down, so they are dropped rather than kept.
                if (!RoomOwner || !WebSocketClientIsAlive) { continue;}
                
                byte[] ipAddressBytes = userEndPoint.Address.GetAddressBytes();
                RoomGuestInfo[] roomGuestInfos = m_RoomAndBattleInfo.RoomGuestInfos;
                // A closed session is matched to a guest by IP address bytes, so the guest whose
                // IpAddress equals the session's remote address is removed.
                int index = Array.FindIndex(roomGuestInfos, (roomGuestInfo) => 
                    ExistIpAddress(roomGuestInfo.IpAddress, ipAddressBytes));
                // An endpoint with no matching guest ends the pass; entries not yet dequeued stay
                // queued until the next frame.
                if(index < 0) { break;}
                //更新房间玩家客户端信息
                roomGuestInfos = RemoveAt(roomGuestInfos, index);
                //房间玩家客户端信息
                m_RoomAndBattleInfo.RoomGuestInfos = roomGuestInfos;
            }
        }

        /// <summary>
        /// 更新WebSocket客户端发送消息队列
        /// </summary>
        private void UpdateWebSocketClientSendDataQueue()
        {
            //客户端 - WebSocket发送消息队列有数据 && 获取WebSocket客户端连接资格
            bool sendDataQueue = m_WebSocketClientSendDataQueue.Count > 0 && WebSocketClientIsAlive;
            // With nothing to send or no live client, the timer is held at the interval, so a new
            // message leaves on its first frame. After a send, each further message waits at least
            // 0.2 s, so one message leaves per interval.
            if (!sendDataQueue)
            {
                m_WebSocketSendTime = m_IntervalTime;
                return;
            }

            //更新发送时间
            m_WebSocketSendTime += Time.deltaTime;
            //如果发送时间不足以间隔时间，则直接結束指令
            if (m_WebSocketSendTime < m_IntervalTime) { return; }
            //重设发送时间
            m_WebSocketSendTime = 0;
            //离开队列消耗带宽资源
            byte[] sendBytes = m_WebSocketClientSendDataQueue.Dequeue();
            //发送给服务端数据
            m_WebSocketClient.Send(sendBytes);
        }
        
        //更新WebSocket客户端接收消息队列
        private void UpdateWebSocketClientReceiveDataQueue()
        {
            //接收WebSocket客户端接收消息队列数目
            int webSocketClientReceiveDataQueueCount = m_WebSocketClientReceiveDataQueue.Count;
            // Only messages queued when this frame began are handled; each is UTF-8 JSON of a
            // RoomAndBattleInfo.
            if (webSocketClientReceiveDataQueueCount <= 0) { return;}
            //遍历接收WebSocket客户端接收消息队列
            for(int i = webSocketClientReceiveDataQueueCount - 1; i >= 0 ;i--)
            {
                //出队
                byte[] bytes =m_WebSocketClientReceiveDataQueue.Dequeue();
                //解析Byte数组
                RoomAndBattleInfo serverRoomAndBattleInfo = JsonMapper.ToObject<RoomAndBattleInfo>
                    (Encoding.UTF8.GetString(bytes));
                // A non-owner replaces its whole room state with the server's and clears the
                // RoomOwner flag, so what it later sends is not taken as owner settings. The owner
                // keeps its own state, which the server merge updates.
                if (!RoomOwner)
                {
                    serverRoomAndBattleInfo.RoomOwner = Convert.ToByte(0); 
                    m_RoomAndBattleInfo = serverRoomAndBattleInfo;
                }
                // Listeners are notified for every message, on the owner too.
                WebSocketClientReceiveDataCallback?.Invoke(serverRoomAndBattleInfo);
            }
        }

        /// <summary>
        /// Update drives all room traffic in a fixed order: UDP announcement, offline guests, one
        /// client send, client messages, server messages, battle clock, then the server broadcast.
        /// Because of this order, a broadcast already includes the merges made in the same frame.
        /// </summary>
        private void Update()
        {
            //更新WebSocket客户端和服务器数据
            UpdateWebSocketClientAndServerDatas();
        }

        private void OnDestroy()
        {
            // The ping timer is stopped before teardown because its handler reads
            // m_WebSocketClient, which Shutdown nulls.
            if (m_WebsocketHeartPingTimer != null)
            {
                m_WebsocketHeartPingTimer.Stop();
            }
            // Type 0 runs the full QuitWebSocket teardown before the UDP sockets are closed.
            Shutdown(0);
            m_RoomUdpManager.Shutdown();
            m_RoomUdpManager = null;
        }

        //更新WebSocket服务器端接收消息队列
        private void UpdateWebSocketServerReceiveDataQueue()
        {
            //WebSocket客户端接收消息队列数目
            int webSocketServerReceiveDataQueueCount = m_WebSocketServerReceiveDataQueue.Count;
            // Only messages queued when this frame began are merged; later ones wait for the next
            // frame.
            if (webSocketServerReceiveDataQueueCount <= 0) { return; }
            //遍历WebSocket客户端接收消息队列
            for(int i = webSocketServerReceiveDataQueueCount - 1;i >= 0 ; i--)
            {
                //出队
                byte[] bytes = m_WebSocketServerReceiveDataQueue.Dequeue();
                //解析客户端RoomAndBattleInfo对象
                RoomAndBattleInfo clientRoomAndBattleInfo = JsonMapper.ToObject<RoomAndBattleInfo>
                    (Encoding.UTF8.GetString(bytes));
                // On the owner the server copy carries RoomOwner 1, so its broadcasts mark the
                // sender as owner.
                m_RoomAndBattleInfo.RoomOwner = RoomOwner ? Convert.ToByte(1) : Convert.ToByte(0);
                // Room settings and battle status are copied only from a message flagged as owner;
                // CurrentGameTime is copied from every message.
                if (clientRoomAndBattleInfo.RoomOwner == 1)
                {
                    m_RoomAndBattleInfo.WiFiName = clientRoomAndBattleInfo.WiFiName;
                    m_RoomAndBattleInfo.RoomOwnerName = clientRoomAndBattleInfo.RoomOwnerName;
                    m_RoomAndBattleInfo.GameTime = clientRoomAndBattleInfo.GameTime;
                    m_RoomAndBattleInfo.GameScore = clientRoomAndBattleInfo.GameScore;
                    m_RoomAndBattleInfo.FlightSpeed = clientRoomAndBattleInfo.FlightSpeed;
                    m_RoomAndBattleInfo.PlayerNumber = clientRoomAndBattleInfo.PlayerNumber;
                    m_RoomAndBattleInfo.BattleGameStatus = clientRoomAndBattleInfo.BattleGameStatus;
                }
                m_RoomAndBattleInfo.CurrentGameTime = clientRoomAndBattleInfo.CurrentGameTime;
                
                //更新房间内玩家客户端信息
                if (clientRoomAndBattleInfo.RoomGuestInfos == null 
                    || clientRoomAndBattleInfo.RoomGuestInfos.Length == 0) { continue; }
                // With no guests yet, the sender's list is adopted whole. Before a battle, guests
                // alternate camps by index: index 0 gets camp 1, index 1 camp 2, index 2 camp 1.
                if (m_RoomAndBattleInfo.RoomGuestInfos == null 
                    || m_RoomAndBattleInfo.RoomGuestInfos.Length == 0)
                {
                    RoomGuestInfo[] addNewRoomGuestInfos = clientRoomAndBattleInfo.RoomGuestInfos;
                    int length = addNewRoomGuestInfos == null ? 0 : addNewRoomGuestInfos.Length;
                    if(m_RoomAndBattleInfo.BattleGameStatus == 0)
                    {
                        for (int j = 0;j < length; j++)
                        {
                            ref var info =ref addNewRoomGuestInfos[j];
                            info.Camp = j % 2 == 0 ? Convert.ToByte(1) : Convert.ToByte(2);
                        }
                    }
                    m_RoomAndBattleInfo.RoomGuestInfos = addNewRoomGuestInfos;
                }
                else
                {
                    // Otherwise each incoming guest is looked up by SN code in the current list.
                    RoomGuestInfo[] serverRoomGuestInfos = m_RoomAndBattleInfo.RoomGuestInfos;
                    //独立处理每个玩家客户端传过来的信息
                    for (int j = 0;j < clientRoomAndBattleInfo.RoomGuestInfos.Length;j++)
                    {
                        RoomGuestInfo clientRoomGuestInfo = clientRoomAndBattleInfo.RoomGuestInfos[j];
                        int index = Array.FindIndex(serverRoomGuestInfos, 
                            (roomGuestInfo) => CompareSNCode(roomGuestInfo.SNCode, clientRoomGuestInfo.SNCode));
                        if (clientRoomGuestInfo.SNCode == null && index >= 0)
                        {
                            //如果客户端的snCode为null，说明此玩家退出Room界面
                            serverRoomGuestInfos = RemoveAt(serverRoomGuestInfos,index);
                        }
                        else if(index < 0)
                        {
                            // An unmatched guest is appended by copying the list into a new array
                            // one element longer; a matched one overwrites the stored entry.
                            int roomGuestInfosLength = serverRoomGuestInfos.Length;
                            //设置新玩家客户端信息长度为原始数组长度+1
                            var newRoomGuestInfos = new RoomGuestInfo[roomGuestInfosLength + 1]; 
                            //复制源数组到新数组
                            Array.Copy(serverRoomGuestInfos, newRoomGuestInfos, roomGuestInfosLength);
                            //添加新的传入结构体的对象
                            newRoomGuestInfos[roomGuestInfosLength] = clientRoomGuestInfo; 
                            //重新赋予serverRoomGuestInfos数组实例
                            serverRoomGuestInfos = newRoomGuestInfos;
                        }
                        else
                        {
                            //更新服务端保存的客户端信息
                            serverRoomGuestInfos[index] = clientRoomGuestInfo;
                        }
                    }
                    // The merged list then gets camp assignment and kill scoring before it
                    // replaces the room's list.
                    m_RoomAndBattleInfo.RoomGuestInfos = UpdateRoomGuestInfos(serverRoomGuestInfos);
                }
            }
        }

        /// <summary>
        /// 更新房间内所有玩家信息
        /// </summary>
        /// <param name="serverRoomGuestInfos">玩家信息数组</param>
        /// <returns>玩家信息数组</returns>
        private RoomGuestInfo[] UpdateRoomGuestInfos(RoomGuestInfo[] serverRoomGuestInfos)
        {
            //获取服务端玩家客户端信息列表
            int roomGuestInfosLength =serverRoomGuestInfos == null ? 0 :serverRoomGuestInfos.Length;
            //独立处理每个玩家客户端传过来的信息
            for (int j = 0; j < roomGuestInfosLength; j++)
            {
                //游戏未开始时分配阵营
                if (m_RoomAndBattleInfo.BattleGameStatus == 0)
                {
                    // Before a battle, camps are reassigned by position on every merge, so
                    // removing a guest can move later guests to the other camp.
                    ref var info = ref serverRoomGuestInfos[j];
                    info.Camp = j % 2 == 0 ? Convert.ToByte(1) : Convert.ToByte(2);
                }

                //房间玩家客户端信息中,攻击者的SN码
                byte[] attackerSNCode = serverRoomGuestInfos[j].AttackerSNCode;
                //存在攻击者SN码且玩家被击落并失去生命值
                if (attackerSNCode != null && attackerSNCode.Length > 0)
                {
                    // A guest carrying an attacker SN code counts as a kill only if the attacker
                    // is in the list, the guest's RespawnStatus is 1 and its HpVolume is at most
                    // 0.
                    int attackerSNCodeIndex = Array.FindIndex(serverRoomGuestInfos, 
                        (info) => CompareSNCode(info.SNCode,  attackerSNCode));
                    if (attackerSNCodeIndex >= 0 && serverRoomGuestInfos[j].RespawnStatus == 1
                                                         && serverRoomGuestInfos[j].HpVolume <= 0)
                    {
                        //判断玩家得分是否满分
                        bool fullScore = FullScoreForKillNumber(serverRoomGuestInfos, serverRoomGuestInfos[attackerSNCodeIndex]);
                        // An attacker whose camp has already reached the target score gets no
                        // further kills, score or combos, but the victim is still marked.
                        if (!fullScore)
                        {
                            //对方击落数和得分更新
                            serverRoomGuestInfos[attackerSNCodeIndex].KillNumber++;
                            // Each kill adds 100 to the attacker's score, so three kills from 0
                            // give 300.
                            serverRoomGuestInfos[attackerSNCodeIndex].GuestScore += Convert.ToUInt16(100);
                            serverRoomGuestInfos[attackerSNCodeIndex].Combos++;
                        }
                        // RespawnStatus 2 keeps the same death from being credited again on later
                        // merges, for as long as the stored value stays 2.
                        serverRoomGuestInfos[j].RespawnStatus =Convert.ToByte(2);
                    }
                }
            }
            return serverRoomGuestInfos;
        }

        /// <summary>
        /// 判断对方是否满分
        /// </summary>
        public bool FullScoreForKillNumber(RoomGuestInfo[] serverRoomGuestInfos, RoomGuestInfo roomGuestInfo)
        {
            // The camp total is compared with GameScore after each addition. With GameScore 500
            // and same-camp scores 300 and 200, the second addition reaches 500 and returns true.
            if (serverRoomGuestInfos == null || serverRoomGuestInfos.Length == 0) { return false;}
            //同阵营玩家累计得分
            ushort gameScore = 0;
            int length =serverRoomGuestInfos.Length;
            //遍历同阵营玩家判断得分是否满分
            for (int i = 0; i < length; i++)
            {
                // Only guests in the same camp as the given guest count, including that guest
                // itself when it is in the array.
                if (serverRoomGuestInfos[i].Camp == roomGuestInfo.Camp)
                {
                    gameScore += serverRoomGuestInfos[i].GuestScore;
                    if (gameScore >= m_RoomAndBattleInfo.GameScore)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        //创建WebSocket客户端
        private void CreateWebSocketClient(IPAddress ipAddress)
        {
            //根据IPAddress建立WebSocketClient
            m_WebSocketClient = new WebSocket(string.Format("ws://{0}:{1}/Chat", ipAddress,
                m_RoomPort))
            {
                WaitTime = TimeSpan.FromSeconds(1)
            };
            // Handlers are attached before the thread-pool Connect below starts, so no open,
            // message or close event is missed; Connect runs off the main thread so Update is not
            // blocked.
            m_WebSocketClient.OnOpen += OnWebSocketClientOpen;
            m_WebSocketClient.OnMessage += OnWebSocketClientMessage;
            m_WebSocketClient.OnClose += OnWebSocketClientClose;
            // Only non-owner clients get the ping timer, which fires every 500 ms and repeats
            // until it is stopped or closed.
            if (!RoomOwner)
            {
                //WebsocketHeartPingTimer
                m_WebsocketHeartPingTimer = new Timer(m_WebsocketPingRate);
                m_WebsocketHeartPingTimer.Elapsed += (sender, e) => 
                {
                    if (m_WebSocketClient.IsAlive)
                    {
                        m_WebSocketClient.Ping();
                    }
                    else
                    {
                        Debug.Log("No Pong");
                    }
                };
                m_WebsocketHeartPingTimer.AutoReset = true;
                m_WebsocketHeartPingTimer.Start();
            }
            //以异步方式连接到服务器
            System.Threading.Tasks.Task.Run(m_WebSocketClient.Connect);
        }
        
        //WebSocket客户端开启事件
        private void OnWebSocketClientOpen(object sender, EventArgs e)
        {
            Console.WriteLine("Connection established.");
        }
        
        //WebSocket客户端接收消息事件
        private void OnWebSocketClientMessage(object sender, MessageEventArgs e)
        {
            // Only binary frames are queued, matching the binary room broadcasts from the server;
            // text frames are ignored.
            if(!e.IsBinary){return;}
            //客户端 - WebSocket接收消息队列Queue<byte[]>入队
            m_WebSocketClientReceiveDataQueue.Enqueue(e.RawData);
        }

        //WebSocket客户端关闭事件
        private void OnWebSocketClientClose(object sender, CloseEventArgs e)
        {
            // Closing the ping timer here stops pings to a closed connection.
            if (m_WebsocketHeartPingTimer != null)
                m_WebsocketHeartPingTimer.Close();
            CloseStatusCode code =(CloseStatusCode)e.Code;
            WebSocketCloseEventArgs webSocketCloseEventArgs = WebSocketCloseEventArgs.Create(code);
            // The close code is forwarded to the game's event system as a WebSocketCloseEventArgs,
            // so other code can react to the disconnect.
            GameEntry.Event.Fire(this, webSocketCloseEventArgs);
            Debug.Log(string.Format("Ip地址为{0}的客户端关闭事件, CloseStatusCode: {1}! {2:HH:mm:ss}",
                LocalIPAddress, code, DateTime.Now));
        }

        /// <summary>
        /// 发送数据给服务端
        /// </summary>
        /// <param name="roomAndBattleInfo">发送的RoomAndBattleInfo消息对象</param>
        public void WebSocketClientSendDataToServer(RoomAndBattleInfo roomAndBattleInfo)
        {
            // The message is serialized now as UTF-8 JSON and only queued;
            // UpdateWebSocketClientSendDataQueue sends it later, one message per interval.
            string message = JsonMapper.ToJson(roomAndBattleInfo);
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            //客户端 - WebSocket发送消息队列Queue<byte[]>入队
            m_WebSocketClientSendDataQueue.Enqueue(bytes);
        }
        
        //创建WebSocket服务器
        private void CreateWebSocketServer()
        {
            //设置WebSocketServer对象
            m_WebSocketServer = new WebSocketServer($"ws://0.0.0.0:{m_RoomPort}");
            // The initializer runs for each session's Chat instance and wires it to the shared
            // queues, so session threads only enqueue while the merge runs in Update.
            m_WebSocketServer.AddWebSocketService<Chat>("/Chat", (chat) =>
            {
                chat.WebSocketServerReceiveDataCallback = (bytes) =>
                {
                    //服务端 - WebSocket接收消息队列入队
                    m_WebSocketServerReceiveDataQueue.Enqueue(bytes);
                };
                // A closed session enqueues its remote endpoint, which
                // UpdateWebSocketOfflineIpEndPointQueue turns into a guest removal.
                chat.WebSocketClosedCallback = ((ipEndPoint) =>
                {
                    //服务端 - WebSocket离线IPEndPoint队列Queue<IPEndPoint>入队
                    m_WebSocketOfflineIpEndPointQueue.Enqueue(ipEndPoint);
                });
            });
            m_WebSocketServer.Start();
        }
        
           
        //广播房间和游戏信息
        private void WebSocketServerSessionsBroadcast(string path = "/Chat")
        {
            // Skipped when the server is down or has no service at path.
            if(m_WebSocketServer == null||!m_WebSocketServer.IsListening
                                        || m_WebSocketServer.WebSocketServices[path] == null) return;
            //广播消息
            string message = JsonMapper.ToJson(m_RoomAndBattleInfo);
            // Every connected session, the owner's own client included, receives the same binary
            // JSON of the room state.
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            //向连接到WebSocketServices对象此主机的所有客户端广播二进制数据
            m_WebSocketServer.WebSocketServices[path].Sessions.Broadcast(bytes);
        }

        //WebSocketServer聊天类
        private class Chat : WebSocketBehavior
        {
            //接收客户端消息队列
            public Action<byte[]> WebSocketServerReceiveDataCallback{ get; set; }
            //客户端离线请求
            public Action<IPEndPoint> WebSocketClosedCallback{ get; set; }

            //收到Websocket客户端发来消息
            protected override void OnMessage(MessageEventArgs e)
            {
                // Text frames are ignored; binary payloads go to the callback unchanged.
                if(!e.IsBinary) return;
                WebSocketServerReceiveDataCallback?.Invoke(e.RawData);
            }

            //Websocket客户端关闭
            protected override void OnClose(CloseEventArgs e)
            {
                base.OnClose(e);
                var _ = (CloseStatusCode)e.Code;
                // The remote endpoint identifies the guest; only its address is used later.
                WebSocketClosedCallback?.Invoke(Context.UserEndPoint);
            }
        }
        #endregion

        #region 内部类
        
        //房间／战场状态
        public enum RoomStatus:byte
        {
            /// <summary>
            /// 无
            /// </summary>
            None = 0,
            /// <summary>
            /// 房间
            /// </summary>
            Room,
            /// <summary>
            /// 战斗
            /// </summary>
            Battle
        }

        #endregion
    }
}
