/*
 * Shows short game messages stacked in a window and hides them all after a quiet spell. ShowMsg
 * places each message in a Text that is either taken from a queue pool or instantiated. Update
 * returns every shown Text to the pool once no message has arrived for five seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Modules.RealMachine
{
    /// <summary>
    /// 游戏消息显示
    /// </summary>
    public class GameMessageMgr : MonoBehaviour
    {
        [SerializeField] RectTransform m_GameMsgWindow;
        [SerializeField] Text m_GameMsgItem;
        List<Text> m_MsgTextList = new List<Text>();
        Queue<Text> m_MsgTextPool = new Queue<Text>();

        int MaxCount = 10;
        float CountDown = 3;
        private Transform m_Pool;

        /// <summary>
        /// Created on first use as a sibling of the message window, so pooled Texts leave the
        /// window's layout.
        /// </summary>
        private Transform Pool {
            get {
                if (m_Pool == null) {
                    m_Pool = new GameObject("MsgTextPool").transform;
                    m_Pool.parent = m_GameMsgWindow.parent;
                }
                return m_Pool;
            }
        }

        public void ShowMsg(string msg)
        {
            Text text;
            // Because the check is <=, the list grows to 11 entries before recycling starts. With
            // 11 shown, the oldest is moved out, reused and placed last.
            if (m_MsgTextList.Count <= MaxCount)
            {
                text = GetItem();
            }
            else
            {
                text = m_MsgTextList[0];
                text.transform.SetParent(transform.parent);
                m_MsgTextList.RemoveAt(0);
            }

            text.transform.SetParent(m_GameMsgWindow);
            text.text = msg;
            text.gameObject.SetActive(true);

            m_MsgTextList.Add(text);
            CountDown = 5;
        }

        private Text GetItem() {
            if (m_MsgTextPool.Count > 0)
            {
                return m_MsgTextPool.Dequeue();
            }
            return Instantiate(m_GameMsgItem, m_GameMsgWindow);
        }

        void Update()
        {
            // An empty list forces the timer to 0, so the initial value of 3 never counts down on
            // its own.
            if (m_MsgTextList.Count <= 0)
                CountDown = 0;
            if (CountDown <= 0)
                return;
            CountDown -= Time.deltaTime;
            if (CountDown > 0)
                return;

            for (int i = m_MsgTextList.Count - 1; i >= 0; i--)
            {
                var text = m_MsgTextList[i];
                text.gameObject.SetActive(false);
                text.transform.parent = Pool;
                m_MsgTextList.RemoveAt(i);
                m_MsgTextPool.Enqueue(text);
            }
        }
    }
}
