/*
 * Routes one MAVLink message type to per-key callbacks. The constructor registers OnMessage with
 * MavLink for TMsg, either on the main thread or not. Each incoming message is reduced to a key by
 * the selector, and the callback stored for that key in a concurrent dictionary runs. Listen sets
 * or clears a key's callback, and Dispose unregisters the listener and drops all callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using MAVLink;
using UnityEngine.Events;

namespace CommunicationMgr
{
    /// <summary>
    /// 按关键字监听一种mavlink消息(如按cmd监听回执),每个关键字一个回调
    /// </summary>
    public class MavLinkKeyListener<TKey, TMsg> : IDisposable where TMsg : struct
    {
        /// <summary>
        /// Turns each incoming message into the key used to find its callback.
        /// </summary>
        private readonly Func<TMsg, TKey> m_KeySelector;
        private readonly bool m_Once;
        private readonly bool m_IsMainThread;
        private readonly ConcurrentDictionary<TKey, Action<TMsg>> m_Callbacks = new ConcurrentDictionary<TKey, Action<TMsg>>();
        private UnityAction<MAVLinkMessage, EndPoint> m_Listener;

        /// <param name="keySelector">从消息中取关键字</param>
        /// <param name="once">回调执行一次后移除</param>
        /// <param name="isMainThread">在主线程执行回调</param>
        public MavLinkKeyListener(Func<TMsg, TKey> keySelector, bool once = false, bool isMainThread = true)
        {
            m_KeySelector = keySelector;
            m_Once = once;
            m_IsMainThread = isMainThread;
            m_Listener = MavLink.AddMLMsgListener<TMsg>(OnMessage, isMainThread);
        }

        /// <summary> 监听关键字,同一关键字的旧回调被替换 </summary>
        public void Listen(TKey key, Action<TMsg> callback)
        {
            // A null callback removes the key, so Listen(key, null) cancels a pending callback.
            if (callback == null)
                m_Callbacks.TryRemove(key, out _);
            else
                m_Callbacks[key] = callback;
        }

        private void OnMessage(TMsg msg, EndPoint endPoint)
        {
            TKey key = m_KeySelector(msg);
            if (!m_Callbacks.TryGetValue(key, out Action<TMsg> callback))
                return;
            // The entry is removed before invoking, so a callback that calls Listen again for the
            // same key keeps its new registration.
            if (m_Once)
                m_Callbacks.TryRemove(key, out _);
            callback(msg);
        }

        public void Dispose()
        {
            // A null listener means Dispose already ran, so a second call does nothing.
            if (m_Listener == null)
                return;
            // Passes the same thread flag that was used when registering.
            MavLink.RemoveListener<TMsg>(m_Listener, m_IsMainThread);
            m_Listener = null;
            m_Callbacks.Clear();
        }
    }
}
