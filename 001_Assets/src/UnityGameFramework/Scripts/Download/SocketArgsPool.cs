/*
 * Pools SocketAsyncEventArgs objects and drives TCP connect, receive and send through one
 * Completed handler, which routes by LastOperation. A successful connect starts a 4096-byte peek
 * receive on the same args. Once data waits, the socket is wrapped in a TcpClient, and MAVLink
 * packets are read from its stream and passed to MavlinkMessageMgr until reading stops. The
 * connection is then closed, the receive-failure callback runs and the args return to the pool.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

using UnityEngine;

using Log = UnityGameFramework.Runtime.Log;

namespace GameMain
{
    public class SocketArgsPool
    {
        /// <summary>
        /// A concurrent queue, because args come back from I/O completion callbacks as well as from
        /// callers.
        /// </summary>
        private readonly ConcurrentQueue<SocketAsyncEventArgs> m_ArgsPool = new ConcurrentQueue<SocketAsyncEventArgs>();
        private readonly int m_MaxSize = 50;
        public int PoolCount { get { return m_ArgsPool.Count; } }

        public SocketArgsPool(int minSize = 10, int maxSize = 50)
        {
            m_MaxSize = maxSize;
            for (int i = 0; i < minSize; i++)
            {
                m_ArgsPool.Enqueue(CreateNewArgs(null));
            }
        }
        public void DisposePool()
        {
            while (m_ArgsPool.TryDequeue(out var args))
            {
                args.Completed -= IO_Completed;
                args.Dispose();
            }
        }

        private SocketAsyncEventArgs CreateNewArgs(UserToken userToken)
        {
            SocketAsyncEventArgs newArgs = new SocketAsyncEventArgs();
            newArgs.UserToken = userToken;
            newArgs.Completed += IO_Completed;
            return newArgs;
        }
        public SocketAsyncEventArgs Pull(UserToken userToken)
        {
            // Removing the handler before adding it keeps exactly one IO_Completed subscription,
            // since the same delegate could otherwise be attached twice.
            if (m_ArgsPool.TryDequeue(out var args))
            {
                args.UserToken = userToken;
                args.Completed -= IO_Completed;
                args.Completed += IO_Completed;
                return args;
            }

            return CreateNewArgs(userToken);
        }
        public void Push(SocketAsyncEventArgs args)
        {
            // Clears the buffer, token, sockets and flags so a reused args carries nothing from
            // its last operation. This includes the Peek flag set by StartReceive.
            args.SetBuffer(null, 0, 0);
            args.UserToken = null;
            args.AcceptSocket = null;
            args.RemoteEndPoint = null;
            args.SocketFlags = SocketFlags.None;
            args.Completed -= IO_Completed;
            // Once m_MaxSize args are pooled, any further returned args are disposed instead of
            // queued.
            if (m_ArgsPool.Count < m_MaxSize)
            {
                args.Completed += IO_Completed;
                m_ArgsPool.Enqueue(args);
            }
            else
            {
                args.Dispose();
            }
        }
        private void IO_Completed(object sender, SocketAsyncEventArgs args)
        {
            switch (args.LastOperation)
            {
                case SocketAsyncOperation.Connect:
                    ProcessConnect(args);
                    break;
                case SocketAsyncOperation.Receive:
                    ProcessReceive(args);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSend(args);
                    break;
                default:
                    Debug.LogError($"Unhandled operation: {args.LastOperation}");
                    break;
            }
        }

        /// <summary>
        /// 请求连接回调
        /// </summary>
        public void ProcessConnect(SocketAsyncEventArgs args)
        {
            UserToken userToken = args.UserToken as UserToken;
            if (args.SocketError != SocketError.Success)
            {
                // Failure returns the args to the pool at once. On success the args are kept for
                // receiving and are not pushed here.
                userToken?.ConnectFailureCallback?.Invoke();
                Push(args);
            }
            else
            {
                userToken?.ConnectSuccessCallback?.Invoke();
                StartReceive(args);
            }
        }

        private void StartReceive(SocketAsyncEventArgs args)
        {
            try
            {
                // Peek leaves the received bytes in the socket, so the stream reads in
                // ProcessReceive still see them. This receive only waits for data to arrive.
                args.SetBuffer(new byte[4096], 0, 4096);
                args.SocketFlags = SocketFlags.Peek;
                // When ReceiveAsync completes synchronously, Completed is not raised, so the
                // result is handled here directly.
                if (!args.AcceptSocket.ReceiveAsync(args))
                {
                    ProcessReceive(args);
                }

            }
            catch (SocketException e)
            {
                Debug.LogError(string.Format("开始接收Tcp数据时触发异常: {0}", e));
                (args.UserToken as UserToken)?.ReceiveFailureCallback?.Invoke();
                Push(args);
            }

        }
        /// <summary>
        /// 接收数据回调
        /// </summary>
        private void ProcessReceive(SocketAsyncEventArgs args)
        {
            Socket connectSocket = args.ConnectSocket;
            Debug.Log(string.Format("Tcp SocketReceve in {0}", connectSocket.RemoteEndPoint));
            var userToken = args.UserToken as UserToken;
            IPEndPoint devPoint = connectSocket.RemoteEndPoint as IPEndPoint;
            var devIP = devPoint.Address;

            // The TcpClient wraps the same socket with a 15000 ms receive timeout. A stream read
            // that sees no data for 15 seconds throws, and the catch ends the loop.
            TcpClient com = new()
            {
                Client = connectSocket,
                NoDelay = true,
                ReceiveTimeout = 15000
            };
            System.Net.Sockets.NetworkStream netStream = null;
            try
            {
                // The condition reflects only the initial peek and does not change inside the
                // loop. Reading goes on until ReadPacket returns null or throws.
                while (args.SocketError == SocketError.Success && args.BytesTransferred > 0)
                {
                    netStream = com.GetStream();

                    MAVLink.MAVLinkMessage message_buf;

                    message_buf = Modules.Communication.MavlinkCUtil.MavlinkParse.ReadPacket(netStream);
                    if (message_buf == null)
                    {
                        break;
                    }
                    if (MavlinkMessageMgr.Instance != null)
                    {
                        MavlinkMessageMgr.Instance.ReceveMavlinkMsg(message_buf, devPoint);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(string.Format("接收Tcp数据时触发异常: {0}", e));
            }
            finally
            {
                // Closing the TcpClient closes the socket. The receive-failure callback runs on
                // every exit, so it also signals a normal end of the connection.
                Debug.Log(string.Format("Tcp StopReceive in {0}", connectSocket.RemoteEndPoint));
                com?.Close();
                netStream?.Close();
                userToken?.ReceiveFailureCallback?.Invoke();
                Push(args);
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMavlinkMsg<T>(T structure, NetDevice netDevice, bool isDebug = true) where T : struct
        {
            if (GameEntry.DroneMgr != null)
            {
                if (!GameEntry.DroneMgr.NetworkAlive)
                {
                    return;
                }
            }

            // Sending requires the network to be alive when DroneMgr exists, a device with a
            // TcpClient, and a ConncetState equal to 2. Otherwise the message is dropped without
            // notice.
            if (netDevice == null || netDevice.tcpClient == null)
            {
                return;
            }
            if (netDevice.ConncetState != 2)
            {
                return;
            }
            var sendArgs = Pull(null);
            try
            {
                TcpClient tcpClient = netDevice.tcpClient;
                var localip = (tcpClient.Client.LocalEndPoint as IPEndPoint).Address.GetAddressBytes();
                // The packet builder receives the last byte of the local endpoint's address bytes.
                byte[] packBytes = Modules.Communication.MavlinkCUtil.GenerateMAVLinkPacket<T>(structure, localip[3], isDebug);
                sendArgs.SetBuffer(packBytes, 0, packBytes.Length);
                if (!tcpClient.Client.SendAsync(sendArgs))
                {
                    ProcessSend(sendArgs);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(string.Format("Tcp发送数据异常: {0}", e));
                // On an exception, the pulled args are returned to the pool.
                Push(sendArgs);
            }
        }

        /// <summary>
        /// 发送消息回调
        /// </summary>
        private void ProcessSend(SocketAsyncEventArgs args)
        {
            if (args.SocketError != SocketError.Success)
            {
                Debug.LogError(string.Format("Tcp发送数据失败: {0}", args.SocketError));
            }
            Push(args);
        }
    }
}
