/*
 * Base class for framed packet handlers. A subclass registers its message types and supplies
 * GetPacketLength and ParseMsg; UnPackMsg uses them to cut one packet from a buffer, parse it and
 * pass the result to Dispatch. Dispatch gives each message to the listeners for its exact type,
 * and also queues it while that type is waited for. Since unwaited types are never queued, WaitMsg
 * or WaitGetMsg must come before the reply arrives, with UnSubscribe after. All shared state is
 * guarded by m_Lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using NetMsgg.Common.Abstractions;
using UnityEngine.Events;

namespace NetMsgg.Common
{
    /// <summary>
    /// 封包处理器基类: 子类登记能解析的封包类型, 并给出封包长度和解析方法
    /// </summary>
    public abstract class PacketHandlerBase : IPacketHandler
    {
        /// <summary>
        /// Parsed messages in arrival order, holding only types that were waited for when they
        /// arrived.
        /// </summary>
        private readonly List<MsgInfo> m_MsgList = new List<MsgInfo>();
        /// <summary>
        /// Read only by ContainsType.
        /// </summary>
        private readonly HashSet<Type> m_Types = new HashSet<Type>();
        // the newest wait for each type and how many waits are still running: a wait that timed out stops taking
        // replies once a newer one starts, and the type stays waited for until the last one ends
        private readonly Dictionary<Type, object> m_WaitTypes = new Dictionary<Type, object>();
        private readonly Dictionary<Type, int> m_WaitCounts = new Dictionary<Type, int>();
        /// <summary>
        /// One multicast delegate per exact message type.
        /// </summary>
        private readonly Dictionary<Type, UnityAction<object>> m_Listeners = new Dictionary<Type, UnityAction<object>>();
        private readonly object m_Lock = new object();

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<MsgInfo> msgList => m_MsgList;

        /// <summary>
        /// Adding the same type twice has no effect.
        /// </summary>
        protected void RegisterType<T>()
        {
            m_Types.Add(typeof(T));
        }

        /// <summary>
        /// 封包从offset开始的完整长度, 不是本处理器的封包或数据不够时返回-1
        /// </summary>
        protected abstract int GetPacketLength(byte[] data, int offset);

        /// <summary>
        /// 解析一个完整封包, 校验失败返回false, 不需要抛出的封包msg为null
        /// </summary>
        protected abstract bool ParseMsg(byte[] packet, out object msg);

        public abstract bool Verify(byte[] ndata);

        public bool ContainsType<T>()
        {
            return m_Types.Contains(typeof(T));
        }

        /// <summary>
        /// Starts its own wait, then checks every 10 ms. It throws OperationCanceledException when
        /// the token is cancelled, or when its wait object was removed or replaced by UnWaitMsg, a
        /// final UnSubscribe or a newer wait. It raises the wait count but never lowers it; only
        /// UnSubscribe does.
        /// </summary>
        public async UniTask<T> WaitGetMsg<T>(CancellationToken token)
        {
            object wait;
            lock (m_Lock)
            {
                WaitMsg<T>();
                wait = m_WaitTypes[typeof(T)];
            }
            while (true)
            {
                lock (m_Lock)
                {
                    // Comparing the object, not just the key, lets a newer wait retire an older
                    // one. Waits A then B on one type leave B's object in place, so A throws on
                    // its next check.
                    if (!m_WaitTypes.TryGetValue(typeof(T), out object current) || current != wait) throw new OperationCanceledException();
                    if (Poll(out T msg)) return msg;
                }
                await UniTask.Delay(10, cancellationToken: token);
            }
        }

        /// <summary>
        /// Two waits leave a count of 2. The first UnSubscribe lowers it to 1 and keeps the type
        /// waited; the second removes the wait and drops queued messages of that type.
        /// </summary>
        public void UnSubscribe<T>()
        {
            lock (m_Lock)
            {
                m_WaitCounts.TryGetValue(typeof(T), out int count);
                // Without a prior wait the count goes from 0 to -1, which also ends the wait.
                m_WaitCounts[typeof(T)] = --count;
                if (count > 0) return;
                m_WaitCounts.Remove(typeof(T));
                m_WaitTypes.Remove(typeof(T));
                m_MsgList.RemoveAll(info => info.type == typeof(T));
            }
        }

        public void WaitMsg<T>()
        {
            lock (m_Lock)
            {
                // A fresh object supersedes any running WaitGetMsg for the same type; messages
                // already queued are kept.
                m_WaitTypes[typeof(T)] = new object();
                m_WaitCounts.TryGetValue(typeof(T), out int count);
                m_WaitCounts[typeof(T)] = count + 1;
            }
        }

        /// <summary>
        /// Ends the wait at once whatever the count, but leaves queued messages in m_MsgList.
        /// </summary>
        public void UnWaitMsg<T>()
        {
            lock (m_Lock)
            {
                m_WaitTypes.Remove(typeof(T));
                m_WaitCounts.Remove(typeof(T));
            }
        }

        public bool Poll<T>(out T respon)
        {
            lock (m_Lock)
            {
                // FindIndex takes the oldest match. Types match exactly, so a base class or
                // interface never matches a derived message.
                int index = m_MsgList.FindIndex(info => info.type == typeof(T));
                if (index < 0)
                {
                    respon = default;
                    return false;
                }
                respon = (T)m_MsgList[index].msg;
                m_MsgList.RemoveAt(index);
                return true;
            }
        }

        /// <summary>
        /// Returns false without moving offset for a null buffer, an offset outside it, a packet
        /// that is not this handler's or not yet complete, or a failed check. On success offset
        /// moves past the packet even when it yields no message. A 5-byte 0xAA frame at offset 0 of
        /// a 12-byte buffer leaves offset at 5.
        /// </summary>
        public bool UnPackMsg(byte[] data, ref int offset)
        {
            if (data == null || offset < 0 || offset >= data.Length)
            {
                return false;
            }
            int length = GetPacketLength(data, offset);
            if (length <= 0 || offset + length > data.Length)
            {
                return false;
            }
            // The copy lets ParseMsg index the packet from 0.
            byte[] packet = new byte[length];
            Array.Copy(data, offset, packet, 0, length);
            if (!ParseMsg(packet, out object msg))
            {
                return false;
            }
            offset += length;
            if (msg != null)
            {
                Dispatch(msg);
            }
            return true;
        }

        public void AddListener<T>(UnityAction<object> action)
        {
            lock (m_Lock)
            {
                m_Listeners.TryGetValue(typeof(T), out var listeners);
                // Delegate addition starts from null for a new type, so the first listener becomes
                // the whole list.
                m_Listeners[typeof(T)] = listeners + action;
            }
        }

        public void RemoveListener<T>(UnityAction<object> action)
        {
            lock (m_Lock)
            {
                if (m_Listeners.TryGetValue(typeof(T), out var listeners))
                {
                    // Removing the last listener leaves a null entry, which Dispatch treats as
                    // having no listeners.
                    m_Listeners[typeof(T)] = listeners - action;
                }
            }
        }

        private void Dispatch(object msg)
        {
            Type type = msg.GetType();
            UnityAction<object> listeners;
            lock (m_Lock)
            {
                // Messages of types nobody waits for go only to listeners and are not kept.
                if (m_WaitTypes.ContainsKey(type))
                {
                    m_MsgList.Add(new MsgInfo() { type = type, msg = msg });
                }
                m_Listeners.TryGetValue(type, out listeners);
            }
            // Listeners run after the lock is released, on the thread that called UnPackMsg.
            listeners?.Invoke(msg);
        }

        /// <summary>
        /// 累加校验
        /// </summary>
        protected static byte SumCheck(byte[] data, int start, int end)
        {
            // Sums bytes from start up to, but not including, end with byte wraparound, so 0xF0 +
            // 0x20 gives 0x10.
            byte sum = 0;
            for (int i = start; i < end; i++)
            {
                sum += data[i];
            }
            return sum;
        }
    }
}
