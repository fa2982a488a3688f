/*
 * Connects a web-view page to the game and serves as the base for programming adapters. Initialize
 * clears the run flags, registers UpdateWebSocketMessage as the web view's message callback and
 * records the time that starts the loading-form timeout. Each incoming JSON message is parsed into
 * a FunctionData and queued. Subclasses drain the queue in OnUpdate and send replies back through
 * SendWebMessage as JSON. Static helpers turn comma-separated strings and enum names from messages
 * into vectors, colours and enum values. Shutdown detaches the callback, empties the queue and
 * resets the timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DroneProgramming;
using GameFramework.Event;
using LitJson;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameMain
{
    /// <summary>
    /// 编程辅助类
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class ProgrammingAdapter : MonoBehaviour
    {
        //接收Scratch发来的消息队列
        protected readonly Queue<FunctionData> m_FunctionDataQueue = new Queue<FunctionData>();

        //是否运行模拟飞行
        public bool IsRunSimulation { get; set; }

        //是否运行实机飞行
        public bool IsRunRealMachine { get; set; }

        //是否停止接收Scratch发来的消息
        protected bool m_StopReceiveMessage = false;

        //关闭加载提示框(没有收到网页加载完成通知)
        protected DateTime m_CloseLoadingFormDateTime;

        //关闭加载提示框超时(没有收到网页加载完成通知,超过60s关闭加载提示框)
        protected readonly int m_CloseLoadingFormTimeout = 60;

        public virtual void Initialize()
        {
            //是否运行模拟飞行
            IsRunSimulation = false;

            //是否运行实机飞行
            IsRunRealMachine = false;

            //是否停止接收Scratch发来的消息
            m_StopReceiveMessage = false;

            //监听网页回调的消息
            GameEntry.WebView.MessageCallback = UpdateWebSocketMessage;

            // The timeout check in the subclass treats default(DateTime) as "nothing pending", so
            // stamping the current time here is what starts the timeout.
            m_CloseLoadingFormDateTime = DateTime.Now;
        }

        public virtual void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
        }

        public virtual void Shutdown()
        {
            // Detaching the callback first means no new message can be queued after the queue
            // below is cleared.
            GameEntry.WebView.MessageCallback = null;

            m_FunctionDataQueue.Clear();
            // Resetting to default turns off the loading-form timeout until the next Initialize.
            m_CloseLoadingFormDateTime = default(DateTime);
        }

        /// <summary>
        /// 网页和游戏的websocket交互回调的消息
        /// </summary>
        /// <param name="message"></param>
        protected virtual void UpdateWebSocketMessage(string message)
        {
            // Null or empty messages are dropped without logging.
            if (string.IsNullOrEmpty(message)) return;

            try
            {
                Debug.Log("接收Scratch发来的消息: " + message);
                // Malformed JSON throws here, and the catch below logs it. Nothing is queued for
                // that message, and later messages are still accepted.
                FunctionData functionData = JsonMapper.ToObject<FunctionData>(message);

                m_FunctionDataQueue.Enqueue(functionData);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("更新Scratch发来的消息出现异常,{0}", e));
            }
        }
        public virtual void InitProgrammingAdapter(Transform drone)
        {

        }

        protected void SendWebMessage(FunctionReturnData functionReturnData)
        {
            string responsData = JsonMapper.ToJson(functionReturnData);

            Debug.Log("积木事件已完成，向Scratch发送数据: " + responsData);
            GameEntry.WebView.WebViewPostMessage(responsData);
        }

        /// <summary>
        /// 浮点数小数点后指定位数转换为short
        /// </summary>
        /// <param name="value"></param>
        /// <param name="digits"></param>
        /// <returns></returns>
        protected static short DecimalPartToShort(float value, int digits = 1)
        {
            // Worked example: 3.14159 with digits 2 gives "3.14159", which splits to "14159" and
            // is cut to "14", so the result is 14. Leading zeros are lost: 1.05 with digits 2
            // gives "05", which becomes 5. The sign is ignored, so -2.5 gives 5.
            string floatString = string.Format("{0}", value);

            char[] arrayChar = new char[] { '.' };
            if (floatString.Contains(arrayChar[0]))
            {
                string[] valueString = floatString.Split(arrayChar);

                string digitsValueString = valueString[1].Length <= digits
                    ? valueString[1]
                    : valueString[1].Substring(0, digits);

                long digitValue;
                // If parsing fails, digitValue stays 0 and the method returns 0.
                long.TryParse(digitsValueString, out digitValue);

                // Parts of 10000 or more lose their last digit. For example, "12345" from digits 5
                // becomes 1234 before the cast.
                return (short) (digitValue < 10000 ? digitValue : digitValue / 10);
            }

            // A value whose text has no '.' (a whole number such as 3) yields 0.
            return 0;
        }

        protected static Vector3 VectorParse(string value)
        {
            //如果字符串为空或者不包含',',则直接返回Vector3.zero
            if (string.IsNullOrEmpty(value) || !value.Contains(",")) return Vector3.zero;

            string[] valueArrayStrings = value.Split(',');

            //如果字符串长度不等于3,则直接返回Vector3.zero
            if (valueArrayStrings.Length != 3) return Vector3.zero;

            // Each component is divided by 100, so "150,20,300" becomes (1.5, 0.2, 3).
            float x = ParseUtility.ParseFloat(valueArrayStrings[0]) / 100f;
            float y = ParseUtility.ParseFloat(valueArrayStrings[1]) / 100f;
            float z = ParseUtility.ParseFloat(valueArrayStrings[2]) / 100f;

            return new Vector3(x, y, z);
        }

        protected static Color ColorParse(string value)
        {
            //如果字符串为空或者不包含',',则直接返回Color.white
            if (string.IsNullOrEmpty(value) || !value.Contains(",")) return Color.white;

            string[] valueArrayStrings = value.Split(',');

            //如果字符串长度不等于3,则直接返回Color.white
            if (valueArrayStrings.Length != 3) return Color.white;

            // Channels are 0–255 values scaled to 0–1. For example, "255,128,0" gives roughly (1,
            // 0.502, 0), and alpha is always 1.
            float r = ParseUtility.ParseFloat(valueArrayStrings[0]) / 255f;
            float g = ParseUtility.ParseFloat(valueArrayStrings[1]) / 255f;
            float b = ParseUtility.ParseFloat(valueArrayStrings[2]) / 255f;

            return new Color(r, g, b, 1);
        }

        protected static Direction DirectionParse(string value)
        {
            // Enum.Parse is case-sensitive and throws for a name that is not in the enum. Only
            // null or empty input falls back to the default. The same applies to the two parsers
            // below.
            if (!string.IsNullOrEmpty(value)) return (Direction)Enum.Parse(typeof(Direction), value);

            return Direction.Forward;
        }

        protected static LightEffectMode LightEffectModeParse(string value)
        {
            if (!string.IsNullOrEmpty(value)) return (LightEffectMode)Enum.Parse(typeof(LightEffectMode), value);

            return LightEffectMode.Bln;
        }

        protected static Space SpaceParse(string value)
        {
            if (!string.IsNullOrEmpty(value)) return (Space)Enum.Parse(typeof(Space), value);

            return Space.World;
        }
    }
}
