/*
 * Runs a single-peer TCP server whose traffic is driven by the peer. Each accepted connection is
 * read once into a shared buffer, joined with bytes left over from the previous read, unpacked by
 * the PacketHandlerModule, and then used to flush queued outgoing messages. Callers queue bytes
 * through SendStruct_Tcp or SendAndWait, and SendAndWait also awaits a reply type from the module
 * under a timeout. The first peer address is remembered, and connections from other addresses are
 * closed until listening is closed. A heartbeat loop on Unity's Update timing restarts listening
 * when accepts stop arriving, and Stop or Dispose end it through lifeTIme.
 */
using Cysharp.Threading.Tasks;
using NetMsgg.Common;
using NetMsgg.Common.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace NetMsgg.Sever
{
    public class Server
    {
        public Action<string> logger, errorLogger;
        public const int TimeoutMilliseconds = 10 * 1000;//10秒
        public DateTime lastConnectTime;
        /// <summary>
        /// True while fewer than SeverTimeoutSeconds have passed since the last accepted
        /// connection. With the default of 10, an accept at time t keeps it true until t + 10 s. It
        /// is false once CloseTcpListening resets lastConnectTime to default.
        /// </summary>
        public bool IsOnline { get { return lastConnectTime.AddSeconds(SeverTimeoutSeconds) > DateTime.Now; } }
        public TimeSpan TimeOut { get; internal set; }

        /// <summary>
        /// Stop cancels this source, and its token ends every heartbeat loop started by
        /// StartTcpAsync.
        /// </summary>
        CancellationTokenSource lifeTIme = new CancellationTokenSource();
        public int SeverTimeoutSeconds = 10;

        private BuilderOptions options;
        private PacketHandlerModule module;
        /// <summary>
        /// Receive buffer reused for every read, so a single read takes at most 256 bytes. Longer
        /// data has to be completed through cacheBytes on later reads.
        /// </summary>
        byte[] bytes = new byte[256];

        Dictionary<Type, CancellationTokenSource> tokenDict = new Dictionary<Type, CancellationTokenSource>();
        /// <summary>
        /// Holds the bytes left after the previous unpack, kept only when the module verifies them.
        /// They are prepended to the next read.
        /// </summary>
        byte[] cacheBytes;
        int length;

        /// <summary>
        /// 等待发送消息列表
        /// </summary>
        private readonly List<byte[]> waitingMsgList = new List<byte[]>();

        public Server(BuilderOptions options, PacketHandlerModule module)
        {
            this.options = options;
            this.module = module;
        }

        /// <summary>
        /// Returns this so the call can follow Build. StartUdp has an empty body, so only TCP
        /// listening begins.
        /// </summary>
        internal Server Start()
        {
            StartTcpAsync();
            StartUdp();
            return this;
        }
        /// <summary>
        /// Cancels lifeTIme first, which ends the heartbeat loop at its next yield, then closes the
        /// listener and any client.
        /// </summary>
        public void Stop()
        {
            lifeTIme.Cancel();
            StopTcp();
            StopUdp();
        }

        #region Tcp
        public UwbServerState UwbState;
        public bool isListeningTcp { get => m_TcpListener != null && m_TcpListener.Server.IsBound; }
        public Action OnConnected;
        public Action OnTimeOut;

        private TcpListener m_TcpListener;
        private TcpClient m_TcpClient;
        private bool m_ListeningTcp;
        private IPEndPoint m_RemoteEndPoint;

        /// <summary>
        /// Blocking variant of StartTcpAsync. A thread-pool task accepts clients one at a time and
        /// handles each inline until StopTcp clears m_ListeningTcp; accept errors are logged and
        /// the loop continues.
        /// </summary>
        private void StartTcp()
        {
            m_TcpListener = new TcpListener(IPAddress.Any, options.TcpPort);
            m_TcpListener.Server.ReceiveTimeout = TimeoutMilliseconds;
            m_TcpListener.Start();
            m_ListeningTcp = true;
            Task.Factory.StartNew(() =>
            {
                this.logger?.Invoke($"Tcp开始监听 at{m_TcpListener.LocalEndpoint}");
                while (m_ListeningTcp)
                {
                    try
                    {
                        m_TcpClient = m_TcpListener.AcceptTcpClient();
                        HandleTcpClient(m_TcpClient);
                    }
                    catch (Exception e)
                    {
                        this.errorLogger?.Invoke($"Uwb Tcp接收数据异常:{e}");
                    }
                }
                this.errorLogger?.Invoke("Uwb Tcp接收结束");
            });
        }
        /// <summary>
        /// Opens the listener, starts a heartbeat loop and arms one asynchronous accept; each
        /// accept callback then arms the next one. It returns at once unless the state is Stop, so
        /// a restart proceeds only after CloseTcpListening has reset the state.
        /// </summary>
        private void StartTcpAsync()
        {
            if (UwbState != UwbServerState.Stop) return;
            m_TcpListener = new TcpListener(IPAddress.Any, options.TcpPort);
            m_TcpListener.Server.ReceiveTimeout = TimeoutMilliseconds;
            m_TcpListener.Start();
            m_ListeningTcp = true;

            this.logger?.Invoke($"Tcp开始监听 at{m_TcpListener.LocalEndpoint}");
            StartCalTimeOut(lifeTIme.Token).Forget();
            m_TcpListener.BeginAcceptTcpClient(HandleTcpClientAsync, m_TcpListener);
            UwbState = UwbServerState.Listening;
        }

        /// <summary>
        /// Forgets the remembered peer and heartbeat time so the next accept may come from any
        /// address. It then raises OnTimeOut, stops the listener, closes the client and sets the
        /// state to Stop.
        /// </summary>
        private void CloseTcpListening()
        {
            m_RemoteEndPoint = null;
            lastConnectTime = default(DateTime);
            OnTimeOut?.Invoke();
            m_TcpListener?.Stop();
            m_TcpClient?.Close();
            m_TcpClient = null;
            UwbState = UwbServerState.Stop;
        }

        /// <summary>
        /// Closes first only when Connected, because StartTcpAsync proceeds only from Stop; from
        /// Listening this call does nothing.
        /// </summary>
        private void ReStartTcpAsync()
        {
            if (UwbState == UwbServerState.Connected)
            {
                CloseTcpListening();
            }
            StartTcpAsync();
        }

        /// <summary>
        /// Polls once per Update frame. When Connected with a recorded accept time, it compares the
        /// Seconds component of the elapsed span against SeverTimeoutSeconds and restarts listening
        /// when it is larger; for example, 75 s elapsed gives a Seconds value of 15. Cancellation
        /// surfaces at the Yield as an exception, which the catch logs before the loop ends.
        /// </summary>
        private async UniTaskVoid StartCalTimeOut(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    if (UwbState == UwbServerState.Connected)
                    {
                        if (lastConnectTime != default(DateTime))
                        {
                            var timeSpan = DateTime.Now - lastConnectTime;
                            if (timeSpan.Seconds > SeverTimeoutSeconds)
                            {
                                this.errorLogger?.Invoke($"uwb心跳间隔超时重启:{timeSpan}");
                                ReStartTcpAsync();
                            }
                        }
                    }
                    await UniTask.Yield(PlayerLoopTiming.Update, token);
                }
            }
            catch (Exception e)
            {
                this.errorLogger?.Invoke($"心跳检测异常退出:{e}");
            }
        }

        /// <summary>
        /// Accept callback. OnConnected is raised before the accept is completed, so it also fires
        /// for connections that are then rejected or fail.
        /// </summary>
        private void HandleTcpClientAsync(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    OnConnected?.Invoke();
                    TcpListener listener = (TcpListener)ar.AsyncState;
                    TcpClient client = listener.EndAcceptTcpClient(ar);
                    // Only one peer address is served. The first accepted connection fixes
                    // m_RemoteEndPoint, and a client from another address is closed and a fresh
                    // accept is armed so listening continues.
                    if (m_RemoteEndPoint != null)
                    {
                        if (!((IPEndPoint)client.Client.RemoteEndPoint).Address.Equals(m_RemoteEndPoint.Address))
                        {
                            this.errorLogger?.Invoke("多设备连接" + client.Client.RemoteEndPoint);
                            client.Close();
                            listener.BeginAcceptTcpClient(HandleTcpClientAsync, listener);
                            return;
                        }
                    }
                    else
                    {
                        m_RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
                        this.logger?.Invoke($"Tcp接收到来自{m_RemoteEndPoint}的连接");
                    }

                    // Each accepted connection counts as a heartbeat, refreshing lastConnectTime
                    // for IsOnline and the timeout loop.
                    lastConnectTime = DateTime.Now;
                    UwbState = UwbServerState.Connected;
                    // The connection is handled synchronously inside the callback before the next
                    // accept is armed, so connections are processed one at a time.
                    HandleTcpClient(client);
                    listener.BeginAcceptTcpClient(HandleTcpClientAsync, listener);
                }
                catch (Exception e)
                {
                    this.errorLogger?.Invoke("Tcp接收数据异常重启" + e);
                    // Ending an accept on a stopped listener throws. Only a failure on the current
                    // listener closes listening; a callback from a listener that a restart has
                    // replaced is only logged.
                    if (ar.AsyncState == m_TcpListener)
                        CloseTcpListening();
                }
            }
            else
            {
                this.errorLogger?.Invoke("Tcp接收数据失败重启");
                CloseTcpListening();
            }
        }

        /// <summary>
        /// Performs one read, unpack and reply exchange per connection. Up to 256 bytes are read
        /// once and placed after any cached remainder; for example, 10 cached bytes and a 50-byte
        /// read form a 60-byte buffer with the cache first. The buffer goes to TryUnpackMsg, a
        /// verified leftover becomes the new cache, and queued messages are then written back
        /// before the stream is disposed.
        /// </summary>
        private void HandleTcpClient(TcpClient tcpClient)
        {
            using (NetworkStream networkStream = tcpClient.GetStream())
            {

                EndPoint endPoint = tcpClient.Client.RemoteEndPoint;

                length = networkStream.Read(bytes, 0, bytes.Length);


                // A zero-length read means the peer sent nothing. The method returns before
                // flushing, so queued messages stay queued and the cache is kept.
                if (length == 0)
                {
                    this.logger?.Invoke("Tcp接收的数据长度等于0!");
                    return;
                }

                byte[] ndata;
                if (cacheBytes != null && cacheBytes.Length != 0)
                {
                    this.logger?.Invoke($"Tcp存在缓存上次处理剩下的数据:EndPoint={endPoint},BytesLength={cacheBytes.Length}");
                    ndata = new byte[cacheBytes.Length + length];
                    Array.Copy(cacheBytes, 0, ndata, 0, cacheBytes.Length);
                    Array.Copy(bytes, 0, ndata, cacheBytes.Length, length);
                }
                else
                {
                    ndata = new byte[length];
                    Array.Copy(bytes, ndata, ndata.Length);
                }

                byte[] mbytes = module.TryUnpackMsg(ndata);
                // The old cache is always dropped here, since its bytes are already part of ndata;
                // only a verified remainder replaces it.
                cacheBytes = null;

                if (mbytes != null && mbytes.Length != 0)
                {
                    if (!module.Verify(mbytes))
                    {
                        this.logger?.Invoke("解析出错" + string.Join(" ", mbytes));
                        cacheBytes = null;
                    }
                    else
                    {
                        cacheBytes = mbytes;
                    }
                }

                SendTcpData(networkStream);
            }
        }

        /// <summary>
        /// Takes the whole queue under the lock and clears it, so messages queued during the writes
        /// wait for the next exchange. Messages after a failed write in this batch are not put
        /// back.
        /// </summary>
        private void SendTcpData(NetworkStream networkStream)
        {
            byte[][] pending;
            lock (waitingMsgList)
            {
                pending = waitingMsgList.ToArray();
                waitingMsgList.Clear();
            }
            foreach (var bytes in pending)
            {
                try
                {
                    // 检查网络流是否可写
                    if (networkStream.CanWrite)
                    {
                        networkStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        errorLogger?.Invoke("网络流不可写，客户端可能已断开连接");
                        // 关闭连接并退出循环
                        m_TcpClient?.Close();
                        m_TcpClient = null;
                        break;
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // 处理网络IO异常
                    errorLogger?.Invoke("Tcp发送消息失败，客户端可能已断开连接: " + ex.Message);
                    m_TcpClient?.Close();
                    m_TcpClient = null;
                    break;
                }
                catch (Exception ex)
                {
                    // 处理其他异常
                    errorLogger?.Invoke("Tcp发送消息时发生异常: " + ex.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears m_ListeningTcp, which ends the blocking loop in StartTcp, then stops the listener
        /// and closes the client.
        /// </summary>
        private void StopTcp()
        {
            m_ListeningTcp = false;
            m_TcpListener?.Stop();
            m_TcpClient?.Close();
            m_TcpListener = null;
            m_TcpClient = null;
        }

        /// <summary>
        /// Serializes obj through ISendMessage.ToBytes when it implements that interface, otherwise
        /// by marshaling. It only queues the bytes, which go out on the next client exchange.
        /// </summary>
        internal void SendStruct_Tcp<T>(T obj, int timeout = 10000, bool needCrc = true) where T : struct
        {
            byte[] RawDatas;
            if (obj is ISendMessage msg)
            {
                RawDatas = msg.ToBytes();
            }
            else
            {
                RawDatas = StructToBytes(obj);
            }

            // The last byte carries an 8-bit additive checksum of all preceding bytes and is
            // overwritten when it does not match. For bytes 200, 100 and a trailing byte, the sum
            // 300 wraps to 44.
            if (needCrc)
            {
                byte crc = 0;
                for (int i = 0; i < RawDatas.Length - 1; i++)
                {
                    crc += RawDatas[i];
                }
                if (crc != RawDatas[RawDatas.Length - 1])
                {
                    logger?.Invoke($"crc校验{crc}|{RawDatas[RawDatas.Length - 1]}");
                    RawDatas[RawDatas.Length - 1] = crc;
                }
            }
            lock (waitingMsgList) waitingMsgList.Add(RawDatas);
        }

        /// <summary>
        /// Serializes sendMsg the same way as SendStruct_Tcp but skips the checksum step, then
        /// queues the bytes and awaits a reply of type T.
        /// </summary>
        internal async UniTask<T> SendAndWait<T, U>(U sendMsg, CancellationToken token, TimeSpan timeSpan)
            where T : struct
            where U : struct

        {
            byte[] RawDatas;
            if (sendMsg is ISendMessage msg)
            {
                RawDatas = msg.ToBytes();
            }
            else
            {
                RawDatas = StructToBytes(sendMsg);
            }

            return await SendAndWait<T>(RawDatas, token, timeSpan);
        }

        /// <summary>
        /// Queues bytes and waits up to timeSpan for the next T from the module; UniTask's Timeout
        /// throws when the time runs out. If the reply, timeout or cancellation comes before a
        /// client exchange flushes the queue, finally removes the unsent bytes. List.Contains on
        /// byte[] compares references, so only this exact array is matched.
        /// </summary>
        internal async UniTask<T> SendAndWait<T>(byte[] bytes, CancellationToken token, TimeSpan timeSpan)
            where T : struct

        {
            lock (waitingMsgList)
            {
            if (waitingMsgList.Contains(bytes))//第一步
            {
                waitingMsgList.Remove(bytes);
                errorLogger.Invoke("(SendAndWait)数据异常");
            }
            waitingMsgList.Add(bytes);
            }
            T result;
            try
            {
                result = await WaitMsg<T>(token).Timeout(timeSpan);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                lock (waitingMsgList)
                if (waitingMsgList.Contains(bytes))//最后一步
                {
                    waitingMsgList.Remove(bytes);
                }
            }
            return result;
        }

        /// <summary>
        /// Forwards to the module, which throws when no handler claims T or the handler is not a
        /// PacketHandlerBase.
        /// </summary>
        public void AddListener<T>(UnityAction<object> value)
        {
            this.module.AddListener<T>(value);
        }

        public void RemoveListener<T>(UnityAction<object> value)
        {
            this.module.RemoveListener<T>(value);
        }
        #endregion

        #region Udp

        private UdpClient m_UdpClient;
        private void StartUdp()
        {

        }
        private void StopUdp()
        {

        }
        internal void SendUdp(byte[] bytes, int port)
        {
            if (m_UdpClient == null)
            {
                m_UdpClient = new UdpClient();
            }
            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Broadcast, port);
                m_UdpClient.Send(bytes, bytes.Length, ip);
            }
            catch (Exception e)
            {
                this.logger.Invoke($"Udp广播消息异常:{e}");
            }
        }

        #endregion


        #region 工具方法

        /// <summary>
        /// Copies the value into a byte array through unmanaged memory sized by Marshal.SizeOf. The
        /// memory is freed in finally even when marshaling throws.
        /// </summary>
        public static byte[] StructToBytes(System.Object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            byte[] bytes = new byte[size];

            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, structPtr, false);
                Marshal.Copy(structPtr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
            return bytes;
        }

        internal async UniTask<T> WaitMsg<T>(CancellationToken token)
        {
            var r = await module.GetMsg<T>(token);
            return r;
        }

        #endregion

        /// <summary>
        /// Cancels every source in tokenDict before stopping. Clearing the dictionary means a
        /// second call has nothing left to cancel.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in tokenDict)
            {
                item.Value.Cancel();
            }
            tokenDict.Clear();
            Stop();
        }

        /// <summary>
        /// Returns the first handler that claims T, or null.
        /// </summary>
        internal IPacketHandler GetPacketHandler<T>()
        {
            return module.GetPackHandler<T>();
        }
    }
}
