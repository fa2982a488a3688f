/*
 * Opens TCP connections to aircraft and runs one background reader thread per connection. Each
 * reader parses MAVLink packets from the stream and hands them, with the sender's endpoint, to
 * MavlinkMessageMgr. Outgoing MAVLink structs go through a shared SocketArgsPool. Each reading
 * connection is tracked in s_Receivers with its own cancellation source, which is how a requested
 * stop is told apart from a broken link: only an unrequested end runs the failure callback. Start
 * receiving only after the connect has completed, because GetStream inside the thread needs a
 * connected client.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameMain;
using MAVLink;
using Modules.Communication;
using UnityEngine;

namespace CommunicationMgr
{
    /// <summary>
    /// 飞机TCP通信: 连接飞机、接收飞机的mavlink消息、发送消息
    /// </summary>
    public static class TCP
    {
        /// <summary>
        /// One pool, used by every SendMavlinkMsg call.
        /// </summary>
        private static readonly SocketArgsPool s_SocketArgsPool = new SocketArgsPool();
        /// <summary> 正在接收的连接<连接,停止标记> </summary>
        private static readonly ConcurrentDictionary<TcpClient, CancellationTokenSource> s_Receivers = new ConcurrentDictionary<TcpClient, CancellationTokenSource>();

        /// <summary> 异步连接飞机,连接结束后回调(AsyncState为TcpClient) </summary>
        public static void ConnectToDevice(IPAddress ipAddress, int port, AsyncCallback callback)
        {
            // NoDelay turns off Nagle batching so small MAVLink packets go out at once.
            TcpClient tcpClient = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
            // Passing the client as the state object lets the callback reach it through AsyncState
            // to finish the connect.
            tcpClient.BeginConnect(ipAddress, port, callback, tcpClient);
        }

        /// <summary> 开始接收飞机的mavlink消息,连接异常断开时回调 </summary>
        public static void TCPStartReceveMavlinkMsg(TcpClient tcpClient, Action receiveFailureCallback)
        {
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            // Registering the source before the thread starts lets StopReceive cancel it even
            // before the first read.
            s_Receivers[tcpClient] = tokenSource;
            // Captured up front so the log line and thread name still have the endpoint after the
            // client is closed.
            IPEndPoint remoteEndPoint = tcpClient.Client.RemoteEndPoint as IPEndPoint;
            Thread thread = new Thread(() =>
            {
                try
                {
                    NetworkStream netStream = tcpClient.GetStream();
                    while (!tokenSource.IsCancellationRequested)
                    {
                        MAVLinkMessage message = MavlinkCUtil.MavlinkParse.ReadPacket(netStream);
                        // A null packet ends the loop without an error log, but the finally block
                        // still runs the failure callback because no stop was requested.
                        if (message == null)
                            break;
                        MavlinkMessageMgr.Instance?.ReceveMavlinkMsg(message, remoteEndPoint);
                    }
                }
                catch (Exception e)
                {
                    // Errors after a stop request come from StopReceive closing the client
                    // mid-read, so only unrequested ones are logged.
                    if (!tokenSource.IsCancellationRequested)
                        Debug.LogError(string.Format("接收Tcp数据时触发异常: {0}", e.Message));
                }
                finally
                {
                    // StopReceive cancels before it closes, so its stops never reach the failure
                    // callback.
                    bool stopped = tokenSource.IsCancellationRequested;
                    // The entry may already be gone when StopReceive removed it first; closing
                    // again is harmless.
                    s_Receivers.TryRemove(tcpClient, out _);
                    tcpClient.Close();
                    Debug.Log(string.Format("Tcp StopReceive in {0}", remoteEndPoint));
                    if (!stopped)
                        receiveFailureCallback?.Invoke();
                }
            }) { IsBackground = true, Name = $"TCP Receive {remoteEndPoint}" };
            thread.Start();
        }

        /// <summary> 停止接收并断开连接 </summary>
        public static void StopReceive(TcpClient tcpClient)
        {
            if (tcpClient == null)
                return;
            // Cancel comes before Close so the reader, woken by the close, sees the stop request
            // and skips the log and callback. A client with no running reader is still closed.
            if (s_Receivers.TryRemove(tcpClient, out CancellationTokenSource tokenSource))
                tokenSource.Cancel();
            tcpClient.Close();
        }

        /// <summary> 停止全部接收并断开连接 </summary>
        public static void StopAllReceive()
        {
            // ConcurrentDictionary.Keys returns a snapshot, so StopReceive can remove entries
            // while this loop runs.
            foreach (TcpClient tcpClient in s_Receivers.Keys)
                StopReceive(tcpClient);
        }

        /// <summary> 向飞机发送mavlink消息 </summary>
        public static void SendMavlinkMsg<T>(T structure, NetDevice netDevice, bool isLog = true) where T : struct
        {
            s_SocketArgsPool.SendMavlinkMsg(structure, netDevice, isLog);
        }
    }
}
