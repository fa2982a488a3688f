/*
 * Queues on-screen tip requests and shows them through TipsForm, at most one per frame. The
 * ShowTip methods build a TipInfo with text, level and a Condition delegate and enqueue it. They
 * skip text that matches the last queued tip of the same level. The ShowBlackTip helpers build a
 * condition that turns true once the given number of seconds have passed since the call. Update
 * dequeues only while the UI component exists and TipsForm is open and visible, and it skips a tip
 * whose text equals the last tip already shown under the chosen parent.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using GameFramework;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class ShowMessageMgr : GameFrameworkComponent
    {
        /// <summary>
        /// A concurrent queue, so tips can be requested off the main thread; in this class only
        /// DequeueTips removes entries.
        /// </summary>
        private readonly ConcurrentQueue<TipItem.TipInfo> m_TipInfoQueue = new ConcurrentQueue<TipItem.TipInfo>();

        private void Update()
        {
            DequeueTips();
        }

        private void TestShowTips()
        {
            if (Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                ShowBlackTip("ダウンロード失敗、ダンスファイルを削除してからもう一度ダウンロードしてください", 2.5f);
            }
        }

        private void DequeueTips()
        {
            if (m_TipInfoQueue.Count <= 0 || GameEntry.UI == null)
            {
                return;
            }

            TipsForm tipForm = GameEntry.UI.GetUIForm(UIFormId.TipsForm) as TipsForm;
            // Returning before TryDequeue keeps the tip queued until the form is visible instead
            // of losing it.
            if (tipForm == null || tipForm.Visible == false)
            {
                return;
            }

            if (!m_TipInfoQueue.TryDequeue(out TipItem.TipInfo tipInfo))
            {
                return;
            }

            RectTransform parent = null;
            if (tipInfo.UseSpecialTips)
            {
                // Black tips go to the plain parent and every other level to the important one, in
                // both the special and normal layouts.
                parent = tipInfo.TipsLevel == TipItem.TipsLevel.Black ?
                    tipForm.SpecialTipsParent : tipForm.SpecialImportantTipsParent;
            }
            else
            {
                parent = tipInfo.TipsLevel == TipItem.TipsLevel.Black ?
                    tipForm.NormalTipsParent : tipForm.ImportantTipsParent;
            }

            TipItem[] tips = parent.GetComponentsInChildren<TipItem>();

            //如果不存在提示则直接展示，最后一条提示内容相同时不再展示
            if (tips == null || tips.Length == 0)
            {
                Debug.Log($"{tipInfo.Content}|{tipInfo.TipsLevel}");
                tipForm.ShowTips(tipInfo);
                return;
            }
            int lastIndex = tips.Length - 1;
            // Only the last TipItem under the parent is compared, so a dequeued tip with matching
            // text is dropped, while text matching an earlier item is shown again.
            if (tips[lastIndex].TipItemInfo.Content != tipInfo.Content)
            {
                Debug.Log($"{tipInfo.Content}|{tipInfo.TipsLevel}");
                tipForm.ShowTips(tipInfo);
            }
        }

        /// <summary>
        /// 界面显示提示
        /// </summary>
        public void ShowTip<T>(T content, System.Func<bool> func, TipItem.TipsLevel tipsLevel = TipItem.TipsLevel.Black) where T : struct
        {
            // For a struct such as an enum, the shown text is its ToString(), for example the
            // member name.
            ShowTip(content.ToString(), func, tipsLevel);
        }

        /// <summary>
        /// 界面显示提示
        /// </summary>
        /// <param name="content"></param>
        /// <param name="func"></param>
        /// <param name="tipsLevel"></param>
        public void ShowTip(string content, System.Func<bool> func, TipItem.TipsLevel tipsLevel = TipItem.TipsLevel.Black)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            if (m_TipInfoQueue.Count > 0)
            {
                //获取对应显示等级的消息数组
                var tipsInfos = m_TipInfoQueue.Where((TipItem.TipInfo info) =>
                {
                    return info.TipsLevel == tipsLevel;
                }).ToArray();

                //如果队列中最后一条同等级提示内容相同，则不需要再展示
                if (tipsInfos != null && tipsInfos.Length >= 1)
                {
                    int lastIndex = tipsInfos.Length - 1;
                    if (tipsInfos[lastIndex].Content == content) { return; }
                }
            }
            TipItem.TipInfo tipInfo = new TipItem.TipInfo()
            {
                Content = content,
                TipsLevel = tipsLevel,
                Sprite = null,
                Condition = func
            };
            m_TipInfoQueue.Enqueue(tipInfo);
        }

        /// <summary>
        /// 顶部展示黑色文字提示
        /// </summary>
        /// <param name="content"></param>
        public void ShowBlackTip(string content, float duration = 2.5f)
        {
            // The start time is taken at the call, not when the tip appears, so time spent waiting
            // in the queue counts toward duration.
            DateTime dateTime = DateTime.Now;
            ShowTip(content, () =>
            {
                return (DateTime.Now - dateTime).TotalSeconds >= duration;
            }, TipItem.TipsLevel.Black);
        }

        /// <summary>
        /// 显示黑色文字Tip 通过I18N
        /// </summary>
        public void ShowBlackTip_L(string id, float duration = 2.5f)
        {
            DateTime dateTime = DateTime.Now;
            ShowTip(GameEntry.Localization.GetString(id), () =>
            {
                return (DateTime.Now - dateTime).TotalSeconds >= duration;
            }, TipItem.TipsLevel.Black);
        }

        /// <summary>
        /// 显示黑色文字Tip 通过I18N并格式化参数
        /// </summary>
        public void ShowBlackTipFormat_L(string id, float duration = 2.5f, params object[] args)
        {
            DateTime dateTime = DateTime.Now;
            // The localized string is the format pattern, so its placeholders must match args or
            // string.Format throws before anything is queued.
            string str = string.Format(GameEntry.Localization.GetString(id), args);
            ShowTip(str, () =>
            {
                return (DateTime.Now - dateTime).TotalSeconds >= duration;
            }, TipItem.TipsLevel.Black);
        }
    }

}
