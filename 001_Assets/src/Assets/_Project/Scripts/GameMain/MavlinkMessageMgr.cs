/*
 * Splits incoming byte buffers into MAVLink packets and hands each packet to the listeners
 * registered for its message id. ReceveMavlinkMsgBytes walks the buffer with one shared offset,
 * calling MyProcessBuffer until the bytes run out or a packet is cut off, and returns that
 * incomplete tail. ReceveMavlinkMsg then checks two static dictionaries. Listeners in the first
 * run at once on the calling thread, while listeners in the second are queued and run later by
 * Update on Unity's main thread. The isMainThread flag of the add and remove methods picks the
 * dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Modules.Communication;
using UnityEngine;
using UnityEngine.Events;

namespace GameMain
{
    [DisallowMultipleComponent]
    public class MavlinkMessageMgr : MonoBehaviour
    {
        /// <summary>
        /// Any thread may enqueue here through ReceveMavlinkMsg, and Update dequeues on the main
        /// thread.
        /// </summary>
        private readonly ConcurrentQueue<Action> m_DataQueue = new ConcurrentQueue<Action>();

        /// <summary>
        /// Set in Awake, so if several instances wake, the last one wins; the listener dictionaries
        /// are static and shared by every instance, but each instance has its own queue.
        /// </summary>
        public static MavlinkMessageMgr Instance { get; private set; }

        /// <summary>
        /// Listeners invoked synchronously inside ReceveMavlinkMsg, on whatever thread delivered
        /// the bytes.
        /// </summary>
        private static readonly ConcurrentDictionary<uint, UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint>>
            mlCallbackDict = new ConcurrentDictionary<uint, UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint>>();

        /// <summary>
        /// Listeners deferred to Update; each id gets one event, created by the first AddMLListener
        /// call with isMainThread true.
        /// </summary>
        private static readonly ConcurrentDictionary<uint, UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint>>
            mlMonoCallbackDict =
                new ConcurrentDictionary<uint, UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint>>();
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// 解析消息模块, 返回结果为剩余不满足消息格式的数据
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public byte[] ReceveMavlinkMsgBytes(byte[] bytes, System.Net.EndPoint endPoint)
        {
            // Null or empty input and a non-IP endpoint return null, which is also the result when
            // the buffer was fully consumed.
            if (bytes == null || bytes.Length == 0)
            {
                UnityEngine.Debug.LogError("ReceveMavlinkMsgBytes Data Error");
                return null;
            }

            if (endPoint is not System.Net.IPEndPoint)
            {
                UnityEngine.Debug.LogError("IPEndPoint Error");
                return null;
            }
            try
            {
                int totalOffset = 0;
                while (totalOffset < bytes.Length)
                {
                    int startOffset = totalOffset;
                    // MyProcessBuffer moves totalOffset past a parsed packet or past one
                    // unrecognised byte, and leaves it unchanged only when the packet starting
                    // here is incomplete.
                    var msg = MyProcessBuffer(bytes, ref totalOffset); //如果buffer中解析出消息数据包，那么进行消息回调函数
                    // Example: for 30 bytes starting with 254 and a payload length of 9, the
                    // packet is 6+9+2 = 17 bytes and the offset moves to 17. If byte 17 is 253
                    // with a payload length of 20, it needs 32 bytes, but only 13 remain, so those
                    // 13 are copied out and returned.
                    if (msg == null && totalOffset == startOffset)//没有解析出消息又有剩余长度数据，表示有数据包未接收完整
                    {
                        byte[] temp = new byte[bytes.Length - totalOffset];
                        Array.Copy(bytes, totalOffset, temp, 0, temp.Length);
                        return temp;
                    }
                    if (msg != null)
                    {
                        ReceveMavlinkMsg(msg, endPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                // A malformed packet rethrown by MyProcessBuffer ends parsing here: the buffer is
                // logged, null is returned and the bytes after the failure are dropped.
                UnityEngine.Debug.LogError(ex);
                if (bytes != null)
                {
                    UnityEngine.Debug.LogError(string.Format("{0},{1}", bytes.TOString(), bytes.Length));
                }
            }
            return null;
        }

        public void ReceveMavlinkMsg(MAVLink.MAVLinkMessage msg, System.Net.EndPoint endPoint)
        {
            // Records which dictionary was in use so the catch can name it in the log; an id
            // present in both dictionaries triggers both.
            bool isMain = false;
            try
            {
                UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint> action;
                if (mlCallbackDict.TryGetValue(msg.msgid, out action))
                {
                    isMain = false;
                    action.Invoke(msg, endPoint);
                };
                if (mlMonoCallbackDict.TryGetValue(msg.msgid, out var monoAction))
                {
                    isMain = true;
                    // The closure captures msg and endPoint for the later run in Update, and any
                    // exception it throws surfaces there, not in this catch.
                    m_DataQueue.Enqueue(() =>
                    {
                        monoAction.Invoke(msg, endPoint);
                    });
                };
            }
            catch (Exception ex)
            {
                string type = isMain ? "mlMonoCallbackDict" : "mlCallbackDict";
                UnityEngine.Debug.LogError($"{type}内消息编号{msg.msgid}的回调为空!{ex}");
            }
        }

        /// <summary>
        /// Parses at most one packet at totalOffset and returns null when none is ready. Byte 253
        /// means a 10-byte header and 254 a 6-byte header. The byte after the marker is the payload
        /// length, and two checksum bytes follow the payload.
        /// </summary>
        internal MAVLink.MAVLinkMessage MyProcessBuffer(byte[] buffer, ref int totalOffset)
        {
            if (buffer == null) { return null; }
            byte headLen;
            if (buffer[totalOffset] == 253)
            {
                headLen = 10;//数据包头长度
            }
            else if (buffer[totalOffset] == 254)
            {
                headLen = 6;//数据包头长度
            }
            else
            {
                // Any other byte is not a packet start, so exactly one byte is skipped and the
                // caller's loop tries the next.
                totalOffset++;
                return null;
            }

            //判断数据是否足够解析出数据头长度的信息
            if (buffer.Length < headLen + totalOffset) { return null; }

            //获取整体Buffer中的有效数据长度=数据头长度+校验长度+数据长度
            byte msgLen = buffer[totalOffset + 1];//消息的有效载荷长度
            // The payload length is a single byte, so a packet is at most 10+255+2 = 267 bytes.
            int msgLen2 = headLen + msgLen + 2;
            
            //判断数据是否足够构建出所有消息
            if (buffer.Length < msgLen2 + totalOffset)
            {
                return null;
            }
            //构建新的消息缓存
            byte[] newBuffer = new byte[msgLen2];
            Array.Copy(buffer, totalOffset, newBuffer, 0, newBuffer.Length);

            MAVLink.MAVLinkMessage message = null;
            try
            {
                message = new MAVLink.MAVLinkMessage(newBuffer);
            }
            catch (Exception)
            {
                UnityEngine.Debug.LogError($"msgid={newBuffer[5]},payloadlength={newBuffer[1]}," +
                    $"head={newBuffer[0]},dataLength={newBuffer.Length},data={newBuffer.TOString()}");
                // Rethrowing leaves totalOffset unchanged and aborts the whole
                // ReceveMavlinkMsgBytes call.
                throw;
            }
            //偏移位置加上当前解析的消息长度
            totalOffset += msgLen2;
            return message;
        }


        /// <summary>
        /// Creates the event for an id on first use; isMainThread true defers the handler to
        /// Update, false runs it on the receiving thread.
        /// </summary>
        public void AddMLListener(uint id, UnityAction<MAVLink.MAVLinkMessage, System.Net.EndPoint> action, bool isMainThread = false)
        {
            if (isMainThread)
            {
                if (!mlMonoCallbackDict.TryGetValue(id, out UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint> ev))
                {
                    ev = new UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint>();
                    mlMonoCallbackDict.TryAdd(id, ev);
                }
                ev.AddListener(action);
            }
            else
            {
                if (!mlCallbackDict.TryGetValue(id, out UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint> ev))
                {
                    ev = new UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint>();
                    mlCallbackDict.TryAdd(id, ev);
                }
                ev.AddListener(action);
            }
        }


        /// <summary>
        /// Unknown ids are ignored, and the event stays in the dictionary even after its last
        /// handler is removed.
        /// </summary>
        public void RemoveListener(uint id, UnityAction<MAVLink.MAVLinkMessage, System.Net.EndPoint> action, bool isMainThread)
        {
            if (isMainThread)
            {
                if (mlMonoCallbackDict.TryGetValue(id, out UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint> ev))
                {
                    ev.RemoveListener(action);
                }
                return;
            }

            if (mlCallbackDict.TryGetValue(id, out UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint> ev0))
            {
                ev0.RemoveListener(action);
            }
        }

        /// <summary>
        /// Also drops the event from the dictionary, so the next AddMLListener for this id creates
        /// a new one.
        /// </summary>
        public void RemoveAllListener(uint id, bool isMainThread)
        {
            if (isMainThread)
            {
                if (mlMonoCallbackDict.TryGetValue(id, out UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint> ev))
                {
                    ev.RemoveAllListeners();
                    mlMonoCallbackDict.TryRemove(id, out _);
                    return;
                }
            }
            else
            {
                if (mlCallbackDict.TryGetValue(id, out UnityEvent<MAVLink.MAVLinkMessage, System.Net.EndPoint> ev))
                {
                    ev.RemoveAllListeners();
                    mlCallbackDict.TryRemove(id, out _);
                }
            }

        }

        /// <summary>
        /// Runs only one queued action per frame, so N deferred callbacks take N frames to drain.
        /// </summary>
        private void Update()
        {
            if (m_DataQueue.Count <= 0)
            {
                return;
            }
            if (!m_DataQueue.TryDequeue(out var action) || action == null)
            {
                UnityEngine.Debug.LogError("NullReferenceException: Object reference not set to an instance of an object. Exception at MavlinkMessageMgr.Update()");
                return;
            }
            action.Invoke();
        }
    }
}
