/*
 * Shows the chapter selection list when opened with a ProcedureSelection; without one it logs a
 * warning and stops. On open it writes the total star count. ShowOrHideChapterItems then matches
 * the item objects under m_ChapterItemParent to the chapter list by reactivating, instantiating or
 * deactivating children. InitChapterItem fills the items in list order. The return button hands
 * control back to the procedure and a chapter click opens the chapter map form; both close this
 * form.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using LevelProgramming; // Namespace for ChapterInfo and ChapterState

namespace GameMain
{
    public class ChapterForm : UGuiForm
    {
        /// <summary>
        /// Set from userData on open and cleared on close; exposed to other code through the
        /// ProcedureSelection property.
        /// </summary>
        private ProcedureSelection m_ProcedureSelection;
        [SerializeField] private Button m_ReturnButton = null;
        [SerializeField] private Text m_TotalStarNumberText = null;
        [SerializeField] private Transform m_ChapterItemParent = null;
        [SerializeField] private ChapterItem m_ChapterItemPrefab = null;
        private ChapterItem[] m_ChapterItems;

        public ProcedureSelection ProcedureSelection => m_ProcedureSelection;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_ProcedureSelection = userData as ProcedureSelection;
            if (m_ProcedureSelection == null)
            {
                Log.Warning("ProcedureSelection is invalid when open ChapterForm.");
                return;
            }

            InitButtonAndStarNumber();
            InitChapterItem();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            m_ProcedureSelection = null;
        }

        private void InitButtonAndStarNumber()
        {
            // Listeners are cleared first because this runs on every open, so repeated opens do
            // not stack handlers.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            int totalStarNumber = GameEntry.ChapterInfo.GetAllChapterStarNumber();
            m_TotalStarNumberText.text = $"{totalStarNumber}";
        }

        private void InitChapterItem()
        {
            List<ChapterInfo> chapterStarsList = ShowOrHideChapterItems();

            int listCount = chapterStarsList.Count;
            for (int i = 0; i < listCount; i++)
            {
                int chapterID = chapterStarsList[i].ChapterID;

                // Compares the raw state value with 1 rather than with an enum member.
                bool shouldRead = chapterStarsList[i].ChapterState == 1;

                string description = null;
                // Locked and Unlocking share one localized text and CommingSoon uses another. Any
                // other state leaves description null.
                switch ((ChapterState)chapterStarsList[i].ChapterState)
                {
                    case ChapterState.Locked: // Locked
                    case ChapterState.Unlocking: // Unlocking
                        description = GameEntry.Localization.GetString("20002");
                        break;
                    case ChapterState.CommingSoon: // Comming Soon
                        description = GameEntry.Localization.GetString("20055");
                        break;
                }

                // For example, a prefab named "ChapterItem" and chapter id 3 give "ChapterItem03";
                // D2 pads the id to two digits.
                m_ChapterItems[i].name = $"{m_ChapterItemPrefab.name}{chapterID:D2}";
                int starNumber = GameEntry.ChapterInfo.GetChapterStarNumber(chapterID);
                int fullStarNumber = GameEntry.ChapterInfo.GetChapterFullStarNumber(chapterID);
                string chapterName = GameEntry.ChapterInfo.GetChapterName(chapterID);

                // Items are matched to chapters by position, so item i shows list entry i.
                m_ChapterItems[i].Initialized(this, m_ChapterItemParent, chapterID,
                    (ChapterState)chapterStarsList[i].ChapterState, shouldRead,
                    starNumber, fullStarNumber, description, chapterName);
            }
        }

        private List<ChapterInfo> ShowOrHideChapterItems()
        {
            if (m_ChapterItemParent)
            {
                // Passing true includes inactive children, so items hidden on an earlier open are
                // found and reused.
                m_ChapterItems = m_ChapterItemParent.GetComponentsInChildren<ChapterItem>(true);
            }

            List<ChapterInfo> chapterStarsList = GameEntry.ChapterInfo.GetChapterStarList();
            int chapterStarsCount = chapterStarsList.Count;

            int length = m_ChapterItems.Length;
            // When the counts are equal neither branch runs, and each item keeps its current
            // active state.
            if (length < chapterStarsCount)
            {
                ShowChapterItems(length, chapterStarsCount);

                return chapterStarsList;
            }

            if (length > chapterStarsCount)
            {
                HideChapterItems(length, chapterStarsCount);
            }

            return chapterStarsList;
        }

        /// <summary>
        /// Reactivates the existing items and instantiates prefabs for the missing ones; with 3
        /// items and 5 chapters, two new items are made. It then re-reads the children so
        /// m_ChapterItems includes the new items.
        /// </summary>
        private void ShowChapterItems(int length, int chapterStarsCount)
        {
            for (int i = 0; i < chapterStarsCount; i++)
            {
                if (i < length)
                {
                    m_ChapterItems[i].gameObject.SetActive(true);
                    continue;
                }

                ChapterItem chapterItem = Instantiate(m_ChapterItemPrefab);
                chapterItem.transform.SetParent(m_ChapterItemParent);
            }

            if (m_ChapterItemParent)
            {
                m_ChapterItems = m_ChapterItemParent.GetComponentsInChildren<ChapterItem>(true);
            }
        }

        /// <summary>
        /// Shows the first chapterStarsCount items and hides the rest; with 6 items and 4 chapters,
        /// items 4 and 5 are hidden.
        /// </summary>
        private void HideChapterItems(int length, int chapterStarsCount)
        {
            for (int i = 0; i < length; i++)
            {
                if (i < chapterStarsCount)
                {
                    m_ChapterItems[i].gameObject.SetActive(true);
                    continue;
                }

                m_ChapterItems[i].gameObject.SetActive(false);
            }
        }

        private void OnReturnButtonClickEvent()
        {
            m_ProcedureSelection?.OnChapterFormReturnButtonClickEvent();
            Close(true, 0.3f);
        }

        /// <summary>
        /// Passes the same ProcedureSelection on to the chapter map form before closing this one.
        /// </summary>
        public void OnChapterButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.ChapterMapForm, m_ProcedureSelection);
            Close(true, 0.3f);
        }
    }
}
