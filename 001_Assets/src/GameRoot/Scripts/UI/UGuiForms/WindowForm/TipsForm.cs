/*
 * Displays stacked notification tips in four containers, chosen by the tip's level and its special
 * flag. Opening the form or calling ShowTips picks a background sprite and a container.
 * ShowOrHideTipItems then reuses an inactive TipItem under that container or instantiates the
 * prefab, shifts the other active items by 135 units to make room, places the new one and
 * initializes it. Each frame, OnUpdate moves the special containers sideways depending on whether
 * the video form is visible, and lets every active TipItem advance its own timing.
 */
using GameFramework;
using GameFramework.Event;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace GameMain
{
    /// <summary>
    /// 界面：提示界面。
    /// </summary>
    public class TipsForm : UGuiForm
    {
        #region 字段

        #region 正常位置的提示

        /// <summary>
        /// Black tips go under the normal parent; yellow and red tips go under the important
        /// parent.
        /// </summary>
        [Header("正常位置的提示")]
        [SerializeField]
        private RectTransform m_NormalTipsParent;
        [SerializeField]
        private RectTransform m_ImportantTipsParent;

        #endregion

        #region 特殊位置的提示

        /// <summary>
        /// These containers are used when TipInfo.UseSpecialTips is set; their x position is
        /// rewritten every frame.
        /// </summary>
        [Header("特殊位置的提示")]
        [SerializeField]
        private RectTransform m_SpecialTipsParent; //右上角提示的父物体
        [SerializeField]
        private RectTransform m_SpecialImportantTipsParent; //右上角重要提示的父物体

        #endregion

        /// <summary>
        /// Instantiated only when a container has no inactive TipItem left to reuse.
        /// </summary>
        [SerializeField]
        private TipItem m_TipItemPrefab;

        #region 提示背景

        /// <summary>
        /// ShowTips assigns one of these sprites, one per level for each placement.
        /// </summary>
        [Header("正常位置的提示背景")]
        [SerializeField]
        private Sprite m_NormalBlackSprite;
        [SerializeField]
        private Sprite m_NormalYellowSprite;
        [SerializeField]
        private Sprite m_NormalRedSprite;

        [Header("特殊位置的提示背景")]
        [SerializeField]
        private Sprite m_SpecialBlackSprite;
        [SerializeField]
        private Sprite m_SpecialYellowSprite;
        [SerializeField]
        private Sprite m_SpecialRedSprite;

        #endregion

        #endregion

        #region 属性

        #region 正常位置的提示

        public RectTransform NormalTipsParent
        {
            get { return m_NormalTipsParent; }
        }

        public RectTransform ImportantTipsParent
        {
            get { return m_ImportantTipsParent; }
        }

        #endregion

        #region 特殊位置的提示

        public RectTransform SpecialTipsParent
        {
            get { return m_SpecialTipsParent; }
        }

        public RectTransform SpecialImportantTipsParent
        {
            get { return m_SpecialImportantTipsParent; }
        }

        #endregion

        #endregion

        #region 方法

        #region 重写的方法

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            TipItem.TipInfo tipInfo;
            // Any other user data, including null, leaves the form open with no tip shown.
            if (userData is TipItem.TipInfo)
                tipInfo = (TipItem.TipInfo)userData;
            else
                return;

            ShowTips(tipInfo);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            //显示视频播放按钮时，要调整提示框的位置；
            RefreshSpecialTipsAnchoredPosition3D();

            //这里主要是更新一些时间，来控制提示框出现、消失的时机；
            TipItem[] tipItems = GetComponentsInChildren<TipItem>();
            // The lookup omits inactive objects, so only tips currently shown across all four
            // containers get their per-frame update.
            for (int i = 0; tipItems != null && i < tipItems.Length; i++)
            {
                tipItems[i].OnUpdateTipItem();
            }
        }

        #endregion

        #region 显示特殊位置的提示框

        /// <summary>
        /// 显示视频播放按钮时，要调整提示框的位置；
        /// </summary>
        private void RefreshSpecialTipsAnchoredPosition3D()
        {
            VideoForm videoForm = GameEntry.UI.GetUIForm(UIFormId.VideoForm) as VideoForm;
            // When no video form exists or it is hidden, the special containers sit at x -190;
            // otherwise they move to -670. Only x changes, and y and z are kept.
            float xAnchoredPosition3D = (videoForm == null || !videoForm.Visible) ? -190f : -670f;

            Vector3 specialTipsParent = m_SpecialTipsParent.anchoredPosition3D;
            specialTipsParent.x = xAnchoredPosition3D;
            m_SpecialTipsParent.anchoredPosition3D = specialTipsParent;

            Vector3 specialImportantTipsParent = m_SpecialImportantTipsParent.anchoredPosition3D;
            specialImportantTipsParent.x = xAnchoredPosition3D;
            m_SpecialImportantTipsParent.anchoredPosition3D = specialImportantTipsParent;
        }

        #endregion

        #region 显示提示框

        public void ShowTips(TipItem.TipInfo tipInfo)
        {
            bool useSpecialTips = tipInfo.UseSpecialTips;
            // A level other than these three is ignored: no sprite is set and no item is shown.
            if (tipInfo.TipsLevel == TipItem.TipsLevel.Black)
            {
                tipInfo.Sprite = useSpecialTips ? m_SpecialBlackSprite : m_NormalBlackSprite;
                RectTransform _parent = useSpecialTips ? m_SpecialTipsParent : m_NormalTipsParent;

                ShowOrHideTipItems(_parent, tipInfo);
            }
            else if (tipInfo.TipsLevel == TipItem.TipsLevel.Yellow)
            {
                tipInfo.Sprite = useSpecialTips ? m_SpecialYellowSprite : m_NormalYellowSprite;
                // Yellow and red share the important container, so they stack together while black
                // tips stack separately.
                RectTransform _parent = useSpecialTips ? m_SpecialImportantTipsParent : m_ImportantTipsParent;

                ShowOrHideTipItems(_parent, tipInfo);

                // Vibration happens only when the stored Vibrate setting is true; it defaults to
                // false when unset.
                if (GameEntry.Setting.GetBool("Vibrate", false))
                    VibrateUtility.Vibrate(230);
            }
            else if (tipInfo.TipsLevel == TipItem.TipsLevel.Red)
            {
                tipInfo.Sprite = useSpecialTips ? m_SpecialRedSprite : m_NormalRedSprite;
                RectTransform _parent = useSpecialTips ? m_SpecialImportantTipsParent : m_ImportantTipsParent;

                ShowOrHideTipItems(_parent, tipInfo);

                if (GameEntry.Setting.GetBool("Vibrate", false))
                    VibrateUtility.Vibrate(230);
            }
        }


        /// <summary>
        /// 平滑地展示或隐藏提示；
        /// </summary>
        private void ShowOrHideTipItems(RectTransform parent, TipItem.TipInfo tipInfo)
        {
            TipItem tipItem = null;
            Vector2 sizeDelta = parent.sizeDelta;
            int index = -1;
            // Passing true includes inactive children, which are the hidden tips available for
            // reuse.
            TipItem[] tipItems = parent.GetComponentsInChildren<TipItem>(true);
            if (tipItems != null && tipItems.Length > 0)
            {
                // index is the first inactive item, or -1 when all are active or the container is
                // empty. It stays -1 when a new prefab instance is created, since that instance is
                // not in tipItems.
                index = Array.FindIndex<TipItem>(tipItems, (TipItem item) =>
                {
                    return !item.gameObject.activeSelf;
                });
                if (index >= 0)
                    tipItem = tipItems[index];
            }
            if (null == tipItem)
            {
                tipItem = Instantiate(m_TipItemPrefab, parent);
            }

            tipItem.gameObject.SetActive(true);
            // Making it the last sibling draws it above the other tips in the container.
            tipItem.transform.SetAsLastSibling();

            RectTransform tempRectTransform = (tipItem.transform as RectTransform);
            // For special tips, every other active item moves 135 units: up when a black tip
            // arrives, down for yellow or red. The new item then starts at x 1200, at y -67.5 for
            // black or 67.5 for yellow and red, with a fixed 380 by 125 size.
            if (tipInfo.UseSpecialTips)
            {
                // 给可能存在的提示创造向下空间
                for (int i = 0; tipItems != null && i < tipItems.Length; i++)
                {
                    if (i != index && tipItems[i].gameObject.activeSelf)
                    {
                        RectTransform _rt = (tipItems[i].transform as RectTransform);
                        Vector3 anchorsPosition = _rt.anchoredPosition3D;

                        // Killing a running fade-in without completing it leaves the item
                        // mid-slide, so x is reset to 0 to line it up with the other tips before
                        // it is shifted.
                        if (tipItems[i].FadeInTween != null && tipItems[i].FadeInTween.IsActive() && tipItems[i].FadeInTween.IsPlaying()) // 如果上一个还在FadeIn，
                        {
                            tipItems[i].FadeInTween.Kill(false); // 就直接取消，保证下一个出场时位置一致；
                            anchorsPosition.x = 0; // 避免FadeIn的后半部分可能会出问题，使提示离开父物体，所以为了统一，直接归0；
                        }

                        float temp = anchorsPosition.y;
                        anchorsPosition.y = (tipInfo.TipsLevel == TipItem.TipsLevel.Black ? (temp + 135) : (temp - 135));
                        _rt.anchoredPosition3D = anchorsPosition;
                    }
                }

                // 创建在目标位置
                tempRectTransform.anchoredPosition3D = (tipInfo.TipsLevel == TipItem.TipsLevel.Black) ? new Vector3(1200, -67.5f) : ((tipInfo.TipsLevel == TipItem.TipsLevel.Yellow) ? new Vector3(1200, 67.5f) : ((tipInfo.TipsLevel == TipItem.TipsLevel.Red) ? new Vector3(1200, 67.5f) : Vector3.zero));

                tempRectTransform.sizeDelta = new Vector2(380, 125);
            }
            else if (tipInfo.TipsLevel != TipItem.TipsLevel.Black)
            {
                // 给可能存在的提示创造向下空间
                for (int i = 0; tipItems != null && i < tipItems.Length; i++)
                {
                    // Normal yellow and red tips push each earlier active item up by 135; for
                    // example, an item at y 0 moves to 135 and one at 135 moves to 270. Normal
                    // black tips skip both branches and keep their prefab or previously used
                    // position and size.
                    if (i != index && tipItems[i].gameObject.activeSelf)
                    {
                        RectTransform _rt = (tipItems[i].transform as RectTransform);
                        Vector3 anchorsPosition = _rt.anchoredPosition3D;
                        float temp = anchorsPosition.y;
                        anchorsPosition.y = (temp + 135);
                        _rt.anchoredPosition3D = anchorsPosition;
                    }
                }

                // The newest normal important tip takes the container's origin and the container's
                // full size.
                tempRectTransform.anchoredPosition3D = Vector3.zero;
                tempRectTransform.sizeDelta = sizeDelta;
            }

            // Initialize receives tipInfo with the sprite chosen in ShowTips, after the item has
            // been positioned.
            tipItem.Initialize(tipInfo);
        }

        #endregion

        #endregion
    }
}
