/*
 * Keeps an ordered list of packet handlers and routes server work to them by message type. A type
 * lookup picks a handler whose ContainsType<T> is true, and that handler then serves awaited
 * messages and listener registration. TryUnpackMsg offers a raw byte buffer to every handler and
 * returns the unconsumed tail. Verify decides whether that tail is worth keeping for the next
 * read. This class only ever adds to the list, so registration order decides which handler a
 * lookup finds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using NetMsgg.Common;
using NetMsgg.Common.Abstractions;
using UnityEngine;
using UnityEngine.Events;

namespace NetMsgg.Sever
{
    public class PacketHandlerModule
    {
        /// <summary>
        /// Registration order matters here. GetPackHandler returns the first handler that claims a
        /// type, while GetMsg, AddListener and RemoveListener keep the last matching one.
        /// </summary>
        private readonly List<IPacketHandler> m_packetHandlers = new List<IPacketHandler>();

        internal void AddPacketHandler(IPacketHandler packetHandler)
        {
            m_packetHandlers.Add(packetHandler);
        }

        /// <summary>
        /// The handler is created through its parameterless constructor, so a type without one
        /// fails at Activator.CreateInstance.
        /// </summary>
        internal void AddPacketHandler<TPacketHandler>() where TPacketHandler : IPacketHandler
        {
            TPacketHandler handler = Activator.CreateInstance<TPacketHandler>();
            AddPacketHandler(handler);
        }

        /// <summary>
        /// Awaits the next T from the last registered handler that claims T. It unsubscribes T from
        /// that handler in finally, so the subscription ends whether the wait succeeds, throws or
        /// is cancelled through token.
        /// </summary>
        internal async UniTask<T> GetMsg<T>(CancellationToken token)
        {
            IPacketHandler handler = null;
            foreach (var item in m_packetHandlers)
            {
                if (item.ContainsType<T>())
                {
                    handler = item;
                }
            }

            if (handler == null)
            {
                throw new Exception("handler:无订阅对象");
            }

            try
            {
                var v= await handler.WaitGetMsg<T>(token);
                return v;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                handler.UnSubscribe<T>();
            }
        }

        /// <summary>
        /// Unlike GetMsg, this returns on the first match, and it returns null instead of throwing
        /// when no handler claims T.
        /// </summary>
        internal IPacketHandler GetPackHandler<T>()
        {
            foreach (var item in m_packetHandlers)
            {
                if (item.ContainsType<T>())
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks data from index 0 and lets every handler try to unpack at the current index. A
        /// handler that succeeds writes its end position back through startIndex; when none
        /// succeeds, the scan skips one byte. realIndex records the position after the last
        /// successful unpack, and the bytes from there on are returned as leftover. Example: with
        /// 10 bytes where a handler consumes indexes 0 to 5, startIndex becomes 6, and if nothing
        /// else unpacks the 4 bytes from index 6 come back. If nothing unpacks at all, the whole
        /// buffer is returned. Null means no handlers exist or nothing is left.
        /// </summary>
        internal byte[] TryUnpackMsg(byte[] data)
        {
            int startIndex = 0, realIndex = 0;
            if (m_packetHandlers.Count == 0) return null;
            while (startIndex < data.Length)
            {
                bool flag = false;
                foreach (var item in m_packetHandlers)
                {
                    if (item.UnPackMsg(data, ref startIndex))
                    {
                        flag = true;
                        realIndex = startIndex;
                    }
                }
                if (!flag)
                {
                    startIndex++;
                }
            }

            if (realIndex >= data.Length) return null;

            var items = new byte[data.Length - realIndex];
            Array.Copy(data, realIndex, items, 0, items.Length);

            return items;
        }


        /// <summary>
        /// Null or empty input is rejected before any handler is asked; otherwise one verifying
        /// handler is enough.
        /// </summary>
        internal bool Verify(byte[] ndata)
        {
            if (ndata == null || ndata.Length == 0) return false;
            foreach (var item in m_packetHandlers)
            {
                if (item.Verify(ndata))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Routes to the last handler that claims T, which must derive from PacketHandlerBase. A
        /// missing handler or any other handler type throws.
        /// </summary>
        public void AddListener<T>(UnityAction<object> action)
        {
            IPacketHandler handler = null;
            foreach (var item in m_packetHandlers)
            {
                if (item.ContainsType<T>())
                {
                    handler = item;
                }
            }

            if (handler == null)
            {
                throw new Exception("handler:无订阅对象");
            }

            if (handler is PacketHandlerBase phandler)
            {
                phandler.AddListener<T>(action);
            }
            else
            {
                throw new Exception("handler:无法转换为PacketHandlerBase");
            }
        }

        /// <summary>
        /// Uses the same handler lookup and the same exceptions as AddListener.
        /// </summary>
        public void RemoveListener<T>(UnityAction<object> action)
        {
            IPacketHandler handler = null;
            foreach (var item in m_packetHandlers)
            {
                if (item.ContainsType<T>())
                {
                    handler = item;
                }
            }

            if (handler == null)
            {
                throw new Exception("handler:无订阅对象");
            }

            if (handler is PacketHandlerBase phandler)
            {
                phandler.RemoveListener<T>(action);
            }
            else
            {
                throw new Exception("handler:无法转换为PacketHandlerBase");
            }
        }
    }
}
