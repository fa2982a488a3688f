/*
 * Builds the level-selection screen for one chapter. On open it reads the current chapter from
 * settings and sizes the pool of LevelItem children to the chapter's level list. It styles each
 * item by its index, its star count and whether the previous level was won, and links each pair of
 * neighbouring items with border lines. It then scrolls the item container so the saved current
 * level is in view, and fills in the star total and the buttons. Level clicks come back through
 * OnLevelButtonClickEvent, which opens the mission briefing and closes this form. Both that
 * handler and the return button report to the ProcedureSelection passed as open data.
 */
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;
using LevelProgramming;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 关卡列表界面
    /// </summary>
    public class SelectForm : UGuiForm
    {
        /// <summary>
        /// Set from the open data and cleared on close; the button handlers call into it, so they
        /// rely on the form having opened with a ProcedureSelection.
        /// </summary>
        private ProcedureSelection m_ProcedureSelection;
        /// <summary>
        /// Chapter read from settings in InitLevelItems; the positioning and star-total steps read
        /// it afterwards.
        /// </summary>
        private int m_ChapterId;

        /// <summary>
        /// Container position used when no saved level belongs to this chapter; its x is also the
        /// right-hand limit when scrolling to a level.
        /// </summary>
        private readonly Vector2 m_DefaultAnchoredPosition = new Vector2(-960, 490);
        /// <summary>
        /// Offset added to a level item's x when scrolling to it, picked per chapter in
        /// InitParentPositionByLevelId; all four chapters use 760.
        /// </summary>
        private readonly float m_Chapter01DistanceOfCenter2Level01 = 760;
        private readonly float m_Chapter02DistanceOfCenter2Level01 = 760;
        private readonly float m_Chapter03DistanceOfCenter2Level01 = 760;
        private readonly float m_Chapter04DistanceOfCenter2Level01 = 760;
        /// <summary>
        /// Container size per chapter; chapter ids outside 1 to 4 fall back to the chapter 1 value.
        /// </summary>
        private readonly Vector2 m_Chapter01DefaultSizeDelta = new Vector2(6000, 980);
        private readonly Vector2 m_Chapter02DefaultSizeDelta = new Vector2(6000, 980);
        private readonly Vector2 m_Chapter03DefaultSizeDelta = new Vector2(6000, 980);
        private readonly Vector2 m_Chapter04DefaultSizeDelta = new Vector2(6000, 980);

        [SerializeField] private Button m_ReturnButton = null;
        [SerializeField] private Text m_ChapterStarNumberText = null;
        [SerializeField] private Button m_UpdateButton = null;

        [SerializeField] private RectTransform m_LevelItemParent = null;
        [SerializeField] private LevelItem m_LevelItemPrefab = null;

        [SerializeField, Space(3)] private Sprite m_OrangeSprite = null;
        [SerializeField] private Sprite m_GreenSprite = null;
        [SerializeField] private Sprite m_BlueSprite = null;
        [SerializeField] private Sprite m_RedSprite = null;
        [SerializeField] private Sprite m_PurpleSprite = null;

        [SerializeField, Space(3)] private Sprite m_NoneStarSprite = null;
        [SerializeField] private Sprite m_SingleStarSprite = null;
        [SerializeField] private Sprite m_MultiStarSprite = null;
        [SerializeField] private Sprite m_FullStarSprite = null;

        /// <summary>
        /// LevelItem children of m_LevelItemParent, inactive ones included; index i is paired with
        /// level i of the chapter's list.
        /// </summary>
        private LevelItem[] m_LevelItems;

        public ProcedureSelection ProcedureSelection => m_ProcedureSelection;

        /// <summary>
        /// The form's canvas as a RectTransform; the as-cast yields null if that transform is not a
        /// RectTransform.
        /// </summary>
        public RectTransform Canvas => m_CachedCanvas.transform as RectTransform;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Any other kind of user data leaves the field null, and all setup below is skipped.
            m_ProcedureSelection = userData as ProcedureSelection;
            if (m_ProcedureSelection == null)
            {
                Log.Warning("ProcedureSelection is invalid when open SelectForm.");
                return;
            }

            // Order matters: InitLevelItems sets m_ChapterId and m_LevelItems, and the positioning
            // and star-count steps read both.
            InitLevelItems();
            InitParentPositionByLevelId();
            InitButtonAndStarNumber();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            m_ProcedureSelection = null;
        }

        private void InitLevelItems()
        {
            m_ChapterId = GameEntry.Setting.GetInt("CurrentChapterId");
            // Also grows m_LevelItems so it holds at least one item per level before the loop
            // indexes it.
            List<LevelInfo> levelStars = ShowOrHideLevelItems();
            var levelStarsCount = levelStars.Count;
            for (int i = 0; i < levelStarsCount; i++)
            {
                // Names follow list order, e.g. index 5 becomes LevelItem05.
                m_LevelItems[i].name = string.Format("LevelItem{0:D2}", i);
                int starNumber = levelStars[i].LevelStarNumber;
                // The first level is always open; any later level opens only if the previous level
                // in the list succeeded.
                bool canChallenge = i == 0 || (i >= 1 && levelStars[i - 1].Success);
                // Colours cycle every four levels: index 0 is orange, 1 green, 2 blue, 3 red, and
                // 4 orange again.
                Sprite colorSprite = i % 4 == 0 ? m_OrangeSprite : i % 4 == 1 ? m_GreenSprite :
                    i % 4 == 2 ? m_BlueSprite : i % 4 == 3 ? m_RedSprite : m_PurpleSprite;
                // Three stars shows the full sprite; any count outside 0 to 3 shows the empty one.
                Sprite levelStarsSprite = starNumber switch
                {
                    3 => m_FullStarSprite,
                    2 => m_MultiStarSprite,
                    1 => m_SingleStarSprite,
                    0 => m_NoneStarSprite,
                    _ => m_NoneStarSprite,
                };
                m_LevelItems[i].Initialized(this, colorSprite, levelStarsSprite, m_ChapterId,
                    levelStars[i].LevelAssetName, canChallenge);
                // Each adjacent pair is linked once, so a middle item gets one border flag from
                // the pair before it and one from the pair after it.
                if (i + 1 < levelStarsCount)
                {
                    UpdateTriangleBorder(m_LevelItems[i], m_LevelItems[i + 1]);
                }
            }
        }

        private void InitParentPositionByLevelId()
        {
            int defaultSelectLevelId = GameEntry.Setting.GetInt("CurrentLevelId");
            // A saved id holds the chapter in its thousands, e.g. 2003 is chapter 2, level 3. An
            // id of zero or below, or one from another chapter, resets the container to the
            // default position and chapter size.
            if (defaultSelectLevelId <= 0 || defaultSelectLevelId / 1000 != m_ChapterId)
            {
                m_LevelItemParent.anchoredPosition = m_DefaultAnchoredPosition;
                m_LevelItemParent.sizeDelta = m_ChapterId == 1 ? m_Chapter01DefaultSizeDelta : m_ChapterId == 2 ? m_Chapter02DefaultSizeDelta :
                    m_ChapterId == 3 ? m_Chapter03DefaultSizeDelta : m_ChapterId == 4 ? m_Chapter04DefaultSizeDelta : m_Chapter01DefaultSizeDelta;
                return;
            }

            Vector2 targetAnchoredPosition = m_DefaultAnchoredPosition;
            // The level part minus one gives the item index, e.g. 2003 gives 2; clamping keeps ids
            // past the item count on the last item.
            int index = Mathf.Clamp(defaultSelectLevelId % 1000 - 1, 0, m_LevelItems.Length - 1);
            RectTransform levelItemRectTransform = m_LevelItems[index].transform as RectTransform;
            float distance2Level01 = m_ChapterId == 1 ? m_Chapter01DistanceOfCenter2Level01 : m_ChapterId == 2 ? m_Chapter02DistanceOfCenter2Level01 :
                m_ChapterId == 3 ? m_Chapter03DistanceOfCenter2Level01 : m_ChapterId == 4 ? m_Chapter04DistanceOfCenter2Level01 : m_Chapter01DistanceOfCenter2Level01;
            // Shifts the container left to bring the item into view, e.g. item x 1500 with offset
            // 760 gives -2260.
            float x = -(distance2Level01 + levelItemRectTransform.anchoredPosition.x);
            // The scroll range is [-(-960 + 6000), -960] = [-5040, -960]; an item at x 100 gives
            // -860, which is clamped to -960.
            float min = -(m_DefaultAnchoredPosition.x + m_Chapter01DefaultSizeDelta.x);
            float max = m_DefaultAnchoredPosition.x;
            targetAnchoredPosition.x = Mathf.Clamp(x, min, max);
            m_LevelItemParent.anchoredPosition = targetAnchoredPosition;
            m_LevelItemParent.sizeDelta = m_Chapter01DefaultSizeDelta;
        }

        private void InitButtonAndStarNumber()
        {
            // Listeners are cleared first so that reopening the form does not stack handlers.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            int chapterStarNumber = GameEntry.ChapterInfo.GetChapterStarNumber(m_ChapterId);
            int fullStarNumber = GameEntry.ChapterInfo.GetChapterFullStarNumber(m_ChapterId);
            // Shows earned stars over the maximum, e.g. 17/36.
            m_ChapterStarNumberText.text = $"{chapterStarNumber}/{fullStarNumber}";

            m_UpdateButton.onClick.RemoveAllListeners();
            m_UpdateButton.onClick.AddListener(OnUpdateButtonClickEvent);
        }

        private List<LevelInfo> ShowOrHideLevelItems()
        {
            // Fetches every LevelItem child, including inactive ones.
            if (m_LevelItemParent)
            {
                m_LevelItems = m_LevelItemParent.GetComponentsInChildren<LevelItem>(true);
            }

            List<LevelInfo> levelInfos = GameEntry.ChapterInfo.GetLevelStarList(m_ChapterId);
            int levelStarsCount = levelInfos.Count;
            int length = m_LevelItems.Length;
            // Equal counts take the show path, which only activates existing items.
            if (length <= levelStarsCount)
            {
                ShowLevelItems(length, levelStarsCount);
                return levelInfos;
            }
            else
            {
                // More items than levels: the surplus is deactivated rather than destroyed, so the
                // show path can reactivate it for a longer chapter.
                HideLevelItems(length, levelStarsCount);
                return levelInfos;
            }
        }

        /// <summary>
        /// Activates the first length items and instantiates one prefab for each missing level,
        /// e.g. 10 items and 12 levels adds 2.
        /// </summary>
        private void ShowLevelItems(int length, int levelStarsCount)
        {
            for (int i = 0; i < levelStarsCount; i++)
            {
                if (i < length)
                {
                    m_LevelItems[i].gameObject.SetActive(true);
                }
                else
                {
                    LevelItem levelItem = Instantiate(m_LevelItemPrefab);
                    levelItem.transform.SetParent(m_LevelItemParent);
                }
            }

            // Re-reads the children so m_LevelItems includes the new instances that InitLevelItems
            // will index.
            if (m_LevelItemParent)
            {
                m_LevelItems = m_LevelItemParent.GetComponentsInChildren<LevelItem>(true);
            }
        }

        private void HideLevelItems(int length, int levelStarsCount)
        {
            for (int i = 0; i < length; i++)
            {
                if (i < levelStarsCount)
                {
                    m_LevelItems[i].gameObject.SetActive(true);
                }
                else
                {
                    m_LevelItems[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Picks, from the two items' world positions, which side the connecting line leaves item01
        /// from and enters item02 at. It ORs those sides into each item's TriangleBorder flags,
        /// refreshes both items, and then stretches item01's line to item02's chosen anchor.
        /// </summary>
        private void UpdateTriangleBorder(LevelItem levelItem01, LevelItem levelItem02)
        {
            bool isXAscend = levelItem02.transform.position.x >= levelItem01.transform.position.x;
            bool isYAscend = levelItem02.transform.position.y >= levelItem01.transform.position.y;
            // True when item02 lies less than 240 units to the right, or anywhere to the left; the
            // affected item then uses its down border instead of a side.
            bool isXDescendOver200dp = (levelItem02.transform.position.x - levelItem01.transform.position.x) < 240;
            TriangleBorder border01 = TriangleBorder.None;
            TriangleBorder border02 = TriangleBorder.None;
            // The four branches are mutually exclusive and cover every case, so exactly one runs
            // and border02 always ends as a real side. For example, item01 at (0,0) and item02 at
            // (100,50) give item01 a right border and item02 a down border, since 100 is under
            // 240.
            if (isXAscend & isYAscend)
            {
                border01 = TriangleBorder.RightBorder;
                levelItem01.TriangleBorder |= border01;
                border02 = isXDescendOver200dp ? TriangleBorder.DownBorder : TriangleBorder.LeftBorder;
                levelItem02.TriangleBorder |= border02;
            }

            if (isXAscend && !isYAscend)
            {
                border01 = isXDescendOver200dp ? TriangleBorder.DownBorder : TriangleBorder.RightBorder;
                levelItem01.TriangleBorder |= border01;
                border02 = TriangleBorder.LeftBorder;
                levelItem02.TriangleBorder |= border02;
            }

            if (!isXAscend & isYAscend)
            {
                border01 = TriangleBorder.LeftBorder;
                levelItem01.TriangleBorder |= border01;
                border02 = isXDescendOver200dp ? TriangleBorder.DownBorder : TriangleBorder.RightBorder;
                levelItem02.TriangleBorder |= border02;
            }

            if (!isXAscend & !isYAscend)
            {
                border01 = isXDescendOver200dp ? TriangleBorder.DownBorder : TriangleBorder.LeftBorder;
                levelItem01.TriangleBorder |= border01;
                border02 = TriangleBorder.RightBorder;
                levelItem02.TriangleBorder |= border02;
            }

            levelItem01.UpdateBorder();
            levelItem02.UpdateBorder();
            Vector3 border02Anchor = border02 switch
            {
                TriangleBorder.LeftBorder => levelItem02.LeftBorder.position,
                TriangleBorder.RightBorder => levelItem02.RightBorder.position,
                TriangleBorder.DownBorder => levelItem02.DownBorder.position,
                _ => Vector3.zero
            };
            levelItem01.UpdateLineRectTransform(border01, border02, border02Anchor);
        }

        private void OnReturnButtonClickEvent()
        {
            // Notifies the procedure before closing, while m_ProcedureSelection is still set;
            // OnClose clears it.
            m_ProcedureSelection.OnLevelFormReturnButtonClickEvent();
            Close(true, 0.3f);
        }

        private void OnUpdateButtonClickEvent()
        {
        }

        /// <summary>
        /// Passes this form as open data to the mission briefing form, then notifies the procedure
        /// and closes, so m_ProcedureSelection is used before OnClose clears it.
        /// </summary>
        public void OnLevelButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.MissionBriefingForm, this);
            m_ProcedureSelection.OnLevelButtonClickEvent();
            Close(true, 0.3f);
        }
    }
}
