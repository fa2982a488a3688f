/*
 * Shows a level tip either as a paged panel of text or pictures, or as a timed black or warning
 * banner, depending on tip data looked up from the id in the open parameters. OnOpen calls
 * InitLevelTipsForm. That stores the callbacks and user data, starts an empty DOTween sequence,
 * then picks a panel from the tip type. Picture mode reuses the item and dot children under their
 * parents, instantiates more when there are more pictures, and loads the textures asynchronously.
 * The page buttons move m_TipsItemsIndex and slide the item strip. Each button, and the end of the
 * banner sequence, invokes its callback with m_UserData and then calls Close; OnClose resets the
 * page and kills the tweens.
 */
using System;
using DG.Tweening;
using GameFramework;
using GameFramework.Resource;
using UnityEngine;
using UnityEngine.Diagnostics;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace GameMain
{
    /// <summary>
    /// 关卡提示窗体。
    /// </summary>
    public class LevelTipsForm : UGuiForm
    {
        #region 字段
        /// <summary>
        /// Tip data for the current open, set in InitSecondaryOrBlackBackgroundPanel; every later
        /// step reads the tip type, button type, prompts and picture names from it.
        /// </summary>
        private LevelProgramming.TipsInfo m_TipsInfo;
        
        [SerializeField]
        private GameObject m_SecondaryPanel;
        [SerializeField]
        private Text m_TitleText;
        [SerializeField]
        private GameObject m_SpritesPanel;
        [Space(3)]
        [SerializeField]
        private RectTransform m_LevelTipsItemParent;
        [SerializeField]
        private LevelTipItem m_LevelTipItemPrefab;
        /// <summary>
        /// Resting x of the item strip; page n is shown by sliding the strip to this x minus n
        /// times the item width.
        /// </summary>
        private readonly Vector3 m_TipsItemParentOriginAnchoredPosition = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Cached LevelTipItem children of m_LevelTipsItemParent, inactive ones included, in
        /// hierarchy order; index i receives the picture and prompt for page i.
        /// </summary>
        private LevelTipItem[] m_LevelTipItems;
        /// <summary>
        /// Zero-based current page, clamped to the picture count by the page buttons and reset to 0
        /// on open and close.
        /// </summary>
        private int m_TipsItemsIndex = 0;
        [Space(3)]
        [SerializeField]
        private Transform m_PointsParent;
        [SerializeField]
        private Image m_PointImage;
        /// <summary>
        /// Dot images under m_PointsParent, one active per picture; the dot at m_TipsItemsIndex is
        /// tinted and the rest are white.
        /// </summary>
        private Image[] m_PointsImage;
        [Space(3)]
        [SerializeField]
        private Button m_LeftPageButton;
        [SerializeField]
        private Button m_RightPageButton;
        [SerializeField]
        private Button m_UnderstoodButton;
        [SerializeField]
        private GameObject m_WordPanel;
        [SerializeField]
        private Text m_WordText;
        
        [SerializeField]
        private Button m_ConfirmButton;
        /// <summary>
        /// Left slot of the button row; EnableUnderstoodButton puts confirm here and cancel in the
        /// mirrored right slot, or swaps them.
        /// </summary>
        private readonly Vector3 m_ConfirmAnchorPosition3D = new Vector3(-140f, -253f, 0f);
        private RectTransform m_ConfirmRectTransform;
        [SerializeField]
        private Button m_CancelButton;
        private readonly Vector3 m_CancelAnchorPosition3D = new Vector3(140f, -253f, 0f);
        private RectTransform m_CancelRectTransform;
        
        /// <summary>
        /// Passed to every callback and used as the {0} argument when a prompt contains one.
        /// </summary>
        private object m_UserData;
        private GameFrameworkAction<object> m_OnClickConfirm;
        private GameFrameworkAction<object> m_OnClickCancel;
        private GameFrameworkAction<object> m_OnClickUnderstood;
        private GameFrameworkAction<object> m_OnBlackBgComplete;
        
        [Space(5)]
        [SerializeField]
        private GameObject m_BlackBackgroundPanel;
        [SerializeField]
        private Image m_BlackBackground;
        private readonly Vector3 m_BlackBgAnchorPosition3D = new Vector3(0f, 0f, 0f);
        [SerializeField]
        private Sprite m_WarningSprite;
        [SerializeField]
        private Sprite m_BlackSprite;
        [SerializeField]
        private Text m_GameTipsText;
        /// <summary>
        /// Fade-in, hold and slide-out sequence for the banner; a new one is made on each open and
        /// it is killed on close, so an earlier sequence does not keep running.
        /// </summary>
        private Sequence m_BlackBgSequence;
        #endregion
        
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Cached once here, while OnOpen runs again on each open; EnableUnderstoodButton moves
            // these rects every time it runs.
            m_ConfirmRectTransform = m_ConfirmButton.GetComponent<RectTransform>();
            m_CancelRectTransform = m_CancelButton.GetComponent<RectTransform>();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            InitLevelTipsForm(userData);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Returns to the first page and stops the strip slide and the banner sequence, so
            // neither keeps animating after the form closes.
            this.m_TipsItemsIndex = 0;
            this.m_OnClickConfirm = null;
            this.m_UserData = null;
            this.m_LevelTipsItemParent.DOKill();
            this.m_BlackBgSequence?.Kill();
            this.m_BlackBgSequence = null;
        }

        /// <summary>
        /// 初始化次要窗体。
        /// </summary>
        private void InitLevelTipsForm(object userData)
        {
            // The explicit cast lets a null userData reach the warning below; an object of another
            // type throws here instead.
            LevelTipsParams levelTipsParams = (LevelTipsParams) userData;
            if (levelTipsParams == null)
            {
                Log.Warning("LevelTipsParams is invalid when open LevelTipsForm.");
                return;
            }
            
            // Properties must be set first, because the panel setup reads m_UserData for prompt
            // formatting and appends to the sequence created there.
            InitProperties(levelTipsParams);
            InitSecondaryOrBlackBackgroundPanel(levelTipsParams.Id);
        }

        /// <summary>
        /// 初始化相关属性。
        /// </summary>
        private void InitProperties(LevelTipsParams levelTipsParams)
        {
            m_TipsItemsIndex = 0;
            m_OnClickConfirm = levelTipsParams.OnClickConfirm;
            m_OnClickCancel = levelTipsParams.OnClickCancel;
            m_OnClickUnderstood = levelTipsParams.OnClickUnderstood;
            m_OnBlackBgComplete = levelTipsParams.OnBlackBgComplete;

            m_UserData = levelTipsParams.CustomUserData;
            m_BlackBgSequence?.Kill();
            // A fresh empty sequence is made on every open; only the banner branch appends tweens
            // to it.
            m_BlackBgSequence = DOTween.Sequence();
        }

        /// <summary>
        /// 初始化次要窗体或黑色背景面板。
        /// </summary>
        private void InitSecondaryOrBlackBackgroundPanel(int value)
        {
            // Ids above 100000 are looked up as tip ids and any other value as a level id; for
            // example, 100001 goes to GetTipsInfoByTipsId and 5 goes to GetTipsInfoByLevelId.
            if (value > 100000)
            {
                m_TipsInfo = LevelProgramming.TipsInfo.GetTipsInfoByTipsId(value);
            }
            else
            {
                m_TipsInfo = LevelProgramming.TipsInfo.GetTipsInfoByLevelId(value);
            }

            // A tip type outside these four cases leaves both panels as they were at the end of
            // the previous open.
            switch (m_TipsInfo.TipsType)
            {
                case LevelProgramming.TipsType.WordTips:
                case LevelProgramming.TipsType.SpritesTips:
                    InitSecondaryPanel(m_TipsInfo.TipsType);
                    break;
                case LevelProgramming.TipsType.BlackBackgroundTips:
                case LevelProgramming.TipsType.WarningTips:
                    InitBlackBackgroundPanel(m_TipsInfo.TipsType);
                    break;
            }
        }

        /// <summary>
        /// 初始化次要面板。
        /// </summary>
        private void InitSecondaryPanel(LevelProgramming.TipsType tipsType)
        {
            // 更新存放次要面板显隐
            this.UpdateSecondaryOrBlackBackgroundPanel(true);
            // 更新存放文字图片面板显隐
            this.UpdateWordOrSpritePanel(tipsType == LevelProgramming.TipsType.WordTips);
        }

        /// <summary>
        /// 初始化黑色背景面板。
        /// </summary>
        private void InitBlackBackgroundPanel(LevelProgramming.TipsType tipsType)
        {
            // 更新存放次要面板显隐
            this.UpdateSecondaryOrBlackBackgroundPanel(false);
            // 更新黑色背景图片
            this.UpdateBlackBackgroundSprite(tipsType == LevelProgramming.TipsType.BlackBackgroundTips);
            // 创建黑色背景面板渐变序列
            this.CreateBlackBgSequence();
        }

        /// <summary>
        /// 更新存放次要面板显隐。
        /// </summary>
        private void UpdateSecondaryOrBlackBackgroundPanel(bool secondary = true)
        {
            m_SecondaryPanel.SetActive(secondary);
            m_BlackBackgroundPanel.SetActive(!secondary);
        }

        /// <summary>
        /// 更新存放文字图片面板显隐。
        /// </summary>
        private void UpdateWordOrSpritePanel(bool word = true)
        {
            if (word)
            {
                this.EnableOrDisableWordPanel(true);
                m_TitleText.text = GameEntry.Localization.GetString("20058");
                
                // Text mode uses only the first prompt; a prompt holding {0} gets m_UserData's
                // string, so "Need {0} keys" with user data 3 becomes "Need 3 keys".
                string tempPrompt = m_TipsInfo.Prompts?[0];
                tempPrompt = tempPrompt.Contains("{0}") ? string.Format(tempPrompt, m_UserData.ToString()) : tempPrompt;
                m_WordText.text = tempPrompt;
            }
            else
            {
                this.EnableOrDisableWordPanel(false);
                m_TitleText.text = GameEntry.Localization.GetString("20053");
                
                // The picture count drives the item, dot and page-button setup; a null picture
                // list counts as zero, which hides every item and dot and disables both page
                // buttons.
                int spritesLength = m_TipsInfo.PictureNames?.Length ?? 0;
                // 显示或隐藏更多图片显示项
                this.ShowOrHideTipsItems(spritesLength);
                // 显示或隐藏图片底部对应的点
                this.ShowOrHidePointsImage(spritesLength);
                
                // Loads are asynchronous, so each picture reaches its item when its callback
                // arrives, which can be after this method returns.
                this.LoadSpritesFromLevelSpritesPath(spritesLength);
                // 更新左右翻页按钮可交互状态
                this.UpdateLeftAndRightButtonInteractable(spritesLength);
                
                // 添加左翻页按钮点击事件
                m_LeftPageButton.onClick.RemoveAllListeners();
                // Existing listeners are removed first because this runs on every open of the same
                // form; without that, one click would fire the handler once per earlier open.
                m_LeftPageButton.onClick.AddListener(OnLeftPageButtonClickEvent);
                // 添加右翻页按钮点击事件
                m_RightPageButton.onClick.RemoveAllListeners();
                m_RightPageButton.onClick.AddListener(OnRightPageButtonClickEvent);
            }
            
            // 更新按钮显隐
            this.EnableOrDisableButtons();
            
            // 已理解按钮
            m_UnderstoodButton.onClick.RemoveAllListeners();
            m_UnderstoodButton.onClick.AddListener(OnUnderstoodButtonClickEvent);
            // 确认按钮
            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
            // 取消按钮
            m_CancelButton.onClick.RemoveAllListeners();
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);
        }

        /// <summary>
        /// 文字图片面板显隐。
        /// </summary>
        private void EnableOrDisableWordPanel(bool enabled = false)
        {
            m_WordPanel.SetActive(enabled);
            m_SpritesPanel.SetActive(!enabled);
        }

        /// <summary>
        /// show or hide TipsItemParent in LevelTipsForm.
        /// </summary>
        private void ShowOrHideTipsItems(int spritesLength)
        {
            if (m_LevelTipsItemParent)
            {
                // The children are read again on each call because an earlier open may have
                // instantiated extra items.
                m_LevelTipItems = m_LevelTipsItemParent.GetComponentsInChildren<LevelTipItem>(true);
            }
            int length = m_LevelTipItems.Length;
            // For example, 3 existing items and 5 pictures show all 3 and create 2 more, while 5
            // items and 2 pictures show the first 2 and hide the other 3.
            if (length <= spritesLength)
            {
                this.ShowTipsItems(length, spritesLength);
            }
            else
            {
                this.HideTipsItems(length, spritesLength);
            }

            if (m_LevelTipsItemParent)
            {
                // Jumps straight back to the first page's position with no tween, to match the
                // index reset to 0.
                m_LevelTipsItemParent.anchoredPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// 较多图片，显示窗体上缺少的图片显示项。
        /// </summary>
        private void ShowTipsItems(int length, int spritesLength)
        {
            for (int i = 0; i < spritesLength; i++)
            {
                if (i < length)
                {
                    m_LevelTipItems[i].gameObject.SetActive(true);
                    m_LevelTipItems[i].transform.localScale = Vector3.one;
                }
                else
                {
                    LevelTipItem levelTipItem = Object.Instantiate(m_LevelTipItemPrefab);
                    // New items are named after the prefab plus a two-digit page number; the
                    // fourth item, for instance, gets the prefab name followed by "04".
                    levelTipItem.name = string.Format($"{m_LevelTipItemPrefab.name}{i + 1:D2}");
                    // The new item is parented after the existing children, so the re-read below
                    // lists it at index i.
                    levelTipItem.transform.SetParent(m_LevelTipsItemParent);
                    levelTipItem.transform.localScale = Vector3.one;
                }
            }

            if (m_LevelTipsItemParent)
            {
                // Refreshes the cache so that the load callback can index the newly created items.
                m_LevelTipItems = m_LevelTipsItemParent.GetComponentsInChildren<LevelTipItem>(true);
            }
        }

        /// <summary>
        /// 较少图片，隐藏窗体上多余的图片。
        /// </summary>
        private void HideTipsItems(int length, int spritesLength)
        {
            for (int i = 0; i < length; i++)
            {
                if (i < spritesLength)
                {
                    m_LevelTipItems[i].gameObject.SetActive(true);
                    m_LevelTipItems[i].transform.localScale = Vector3.one;
                }
                else
                {
                    // Extra items are deactivated rather than destroyed, so a later open with more
                    // pictures can reuse them.
                    m_LevelTipItems[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// show or hide PointsImage in LevelTipsForm.
        /// </summary>
        private void ShowOrHidePointsImage(int spritesLength)
        {
            if (m_PointsParent)
            {
                m_PointsImage = m_PointsParent.GetComponentsInChildren<Image>(true);
            }
            // Same reuse scheme as the tip items: the set grows by instantiating m_PointImage and
            // shrinks by deactivating the extra dots.
            if (m_PointsImage.Length <= spritesLength)
            {
                this.ShowPointsImage(m_PointsImage.Length, spritesLength);
            }
            else
            {
                this.HidePointsImage(m_PointsImage.Length, spritesLength);
            }
        }

        /// <summary>
        /// 较多图片，显示窗体上缺少的指示点。
        /// </summary>
        private void ShowPointsImage(int length, int spritesLength)
        {
            for (int i = 0; i < spritesLength; i++)
            {
                if (i < length)
                {
                    m_PointsImage[i].gameObject.SetActive(true);
                }
                else
                {
                    Image pointImage = Object.Instantiate(m_PointImage);
                    pointImage.name = string.Format($"PointImage{i + 1:D2}");
                    pointImage.transform.SetParent(m_PointsParent);
                }
            }

            if (m_PointsParent)
            {
                m_PointsImage = m_PointsParent.GetComponentsInChildren<Image>(true);
            }
        }

        /// <summary>
        /// 较少图片，隐藏窗体上多余的指示点。
        /// </summary>
        private void HidePointsImage(int length, int spritesLength)
        {
            for (int i = 0; i < length; i++)
            {
                if (i < spritesLength)
                {
                    m_PointsImage[i].gameObject.SetActive(true);
                }
                else
                {
                    m_PointsImage[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 更新存放指示图片颜色。
        /// </summary>
        private void UpdatePointsImageColor()
        {
            for (var i = 0; i < m_PointsImage.Length; i++)
            {
                // Only the dot at the current page gets the highlight colour; calling this after
                // each page change keeps the dots in step with the page.
                m_PointsImage[i].color = i == m_TipsItemsIndex ? new Color(0.51f, 0.91f, 0.84f, 1f) : Color.white;
            }
        }

        /// <summary>
        /// 加载关卡提示所使用的图片。
        /// </summary>
        private void LoadSpritesFromLevelSpritesPath(int spritesLength)
        {
            if (spritesLength <= 0) return;
            
            for (int i = 0; i < spritesLength; i++)
            {
                // The page index travels as the load's user data, so the callback knows which item
                // receives the sprite.
                GameEntry.Resource.LoadAsset(AssetUtility.GetLevelSpritesAsset(m_TipsInfo.PictureNames[i]), 
                    new LoadAssetCallbacks(OnLoadLevelSpriteSuccessCallback), i);
            }
        }

        private void OnLoadLevelSpriteSuccessCallback(string assetName, object asset, float duration, object userdata)
        {
            // Only successful loads are registered, and assets that are not textures are ignored.
            if (asset == null || !(asset is Texture2D)) return;

            int index = (int)userdata;
            // The index is checked against the prompt count, not the picture count; a picture with
            // no matching prompt is logged and not shown.
            if (index < 0  || m_TipsInfo.Prompts == null || index >= m_TipsInfo.Prompts.Length)
            {
                int length = m_TipsInfo.Prompts == null ? 0 : m_TipsInfo.Prompts.Length;
                Debug.LogError($"当前下标值{index}不满足提示长度{length}!");
                return;
            }
            
            Texture2D texture = asset as Texture2D;
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
            sprite.name = texture.name;
            
            string prompt = m_TipsInfo.Prompts[index];
            // Relies on m_LevelTipItems having been refreshed to at least the picture count before
            // the loads were started.
            m_LevelTipItems[index].Initialized(sprite, prompt);
        }

        /// <summary>
        /// 更新按钮状态。
        /// </summary>
        private void EnableOrDisableButtons()
        {
            // A button type other than these three leaves the buttons as the previous open set
            // them.
            switch (m_TipsInfo.ButtonType)
            {
                case LevelProgramming.ButtonType.Confirm:
                    this.EnableUnderstoodButton(true, false);
                    break;
                case LevelProgramming.ButtonType.Cancel:
                    this.EnableUnderstoodButton(false, false);
                    break;
                case LevelProgramming.ButtonType.Understood:
                    this.EnableUnderstoodButton(false, true);
                    break;
            }
        }

        /// <summary>
        /// 更新已理解按钮、确认或取消按钮的显隐。
        /// </summary>
        private void EnableUnderstoodButton(bool useOriginPosition = false, bool enabled = false)
        {
            // Confirm type puts confirm at x -140 and cancel at x 140. Cancel type swaps them,
            // putting confirm at 140 and cancel at -140. Understood type also swaps them, but
            // hides both and shows only the understood button.
            m_ConfirmRectTransform.anchoredPosition3D = useOriginPosition ? m_ConfirmAnchorPosition3D : m_CancelAnchorPosition3D;
            m_CancelRectTransform.anchoredPosition3D = useOriginPosition ? m_CancelAnchorPosition3D : m_ConfirmAnchorPosition3D;

            m_ConfirmButton.gameObject.SetActive(!enabled);
            m_CancelButton.gameObject.SetActive(!enabled);
            m_UnderstoodButton.gameObject.SetActive(enabled);
        }

        /// <summary>
        /// 更新左右翻页按钮可交互状态。 
        /// </summary>
        private void UpdateLeftAndRightButtonInteractable(int length)
        {
            this.UpdatePointsImageColor();
            // With zero or one picture there is nothing to page through, so both buttons are
            // disabled; the dots were still recoloured above.
            if (length <= 1)
            {
                m_LeftPageButton.interactable = m_RightPageButton.interactable = false;
                return;
            }
            
            int maxIndex = length - 1;
            // For example, with 3 pictures, page 0 enables only the right button, page 2 only the
            // left, and page 1 both.
            if (m_TipsItemsIndex <= 0)
            {
                m_LeftPageButton.interactable = false;
                m_RightPageButton.interactable = true;
            }
            else if (m_TipsItemsIndex >= maxIndex)
            {
                m_LeftPageButton.interactable = true;
                m_RightPageButton.interactable = false;
            }
            else
            {
                m_LeftPageButton.interactable = m_RightPageButton.interactable = true;
            }
        }

        /// <summary>
        /// 更新翻页过程。
        /// </summary>
        private void UpdateTipsItemParentPosition(int tipsItemWidth = 600, float duration = .35f, Ease ease = Ease.OutExpo)
        {
            // For example, page 2 with the default width of 600 moves the strip to x = 0 - 600 * 2
            // = -1200.
            float offsetX = this.m_TipsItemParentOriginAnchoredPosition.x - tipsItemWidth * m_TipsItemsIndex;
            // Killing the running slide lets quick clicks retarget the strip instead of stacking
            // tweens.
            m_LevelTipsItemParent.DOKill();
            m_LevelTipsItemParent.DOAnchorPosX(offsetX, duration).SetEase(ease);
        }

        private void OnLeftPageButtonClickEvent()
        {
            int spritesLength = m_TipsInfo.PictureNames?.Length ?? 0;
            // The field is decremented and then clamped; at page 0 it becomes -1 and is clamped
            // back to 0.
            m_TipsItemsIndex = Mathf.Clamp(--m_TipsItemsIndex, 0, spritesLength - 1);
            this.UpdateLeftAndRightButtonInteractable(spritesLength);
            this.UpdateTipsItemParentPosition();
        }

        private void OnRightPageButtonClickEvent()
        {
            int spritesLength = m_TipsInfo.PictureNames?.Length ?? 0;
            // On the last page of 3 pictures the increment gives 3, which is clamped back to 2.
            m_TipsItemsIndex = Mathf.Clamp(++m_TipsItemsIndex, 0, spritesLength - 1);
            this.UpdateLeftAndRightButtonInteractable(spritesLength);
            this.UpdateTipsItemParentPosition();
        }

        /// <summary>
        /// 点击已理解按钮事件。
        /// </summary>
        private void OnUnderstoodButtonClickEvent()
        {
            m_OnClickUnderstood?.Invoke(m_UserData);
            Close(true, 0.3f);
        }

        /// <summary>
        /// 点击确定按钮事件。
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            m_OnClickConfirm?.Invoke(m_UserData);
            Close(true, 0.3f);
        }

        /// <summary>
        /// 点击取消按钮事件。
        /// </summary>
        private void OnCancelButtonClickEvent()
        {
            m_OnClickCancel?.Invoke(m_UserData);
            Close(true, 0.3f);
        }

        /// <summary>
        /// 黑色背景面板动画序列结束事件。
        /// </summary>
        private void OnBlackBgCompleteEvent()
        {
            // Reached only from the banner sequence's completion, about 3.8 s after opening: 0.5 s
            // fade-in, 3 s hold, then 0.3 s slide and fade-out.
            m_OnBlackBgComplete?.Invoke(m_UserData);
            Close(true, 0.3f);
        }

        /// <summary>
        /// 更新黑色背景图片。
        /// </summary>
        private void UpdateBlackBackgroundSprite(bool blackBackground = true)
        {
            // The image and the text both start as fully transparent white, so the sequence can
            // fade them in.
            Color color = Color.white;
            color.a = 0;
            
            m_BlackBackground.color = m_GameTipsText.color = color;
            // CreateBlackBgSequence reads this position to compute its slide target, so it must
            // run after this reset; otherwise the previous open's slide would shift the start.
            m_BlackBackground.rectTransform.anchoredPosition3D = m_BlackBgAnchorPosition3D;
            // BlackBackgroundTips shows m_BlackSprite; WarningTips shows m_WarningSprite.
            m_BlackBackground.overrideSprite = blackBackground ? m_BlackSprite : m_WarningSprite;
            
            string tempPrompt = m_TipsInfo.Prompts?[0];
            tempPrompt = tempPrompt.Contains("{0}") ? string.Format(tempPrompt, m_UserData.ToString()) : tempPrompt;
            m_GameTipsText.text = tempPrompt;
        }

        /// <summary>
        /// 创建黑色背景面板的渐变序列。
        /// </summary>
        private void CreateBlackBgSequence()
        {
            Color originColor = Color.white;
            originColor.a = 0;
            float offsetY = 350f;
            // With the start reset to (0,0,0), the slide ends at (0,350,0).
            Vector3 endAnchorPosition3D = m_BlackBackground.rectTransform.anchoredPosition3D + Vector3.up * offsetY;
            
            // Append starts a step after the previous one finishes, and Join runs alongside it.
            // The 3 s DOColor to white leaves the already-white image unchanged, so it acts as a
            // hold.
            m_BlackBgSequence
                .Append(m_BlackBackground.DOColor(Color.white, .5f).SetEase(Ease.Linear))
                .Join(m_GameTipsText.DOColor(Color.white, .5f).SetEase(Ease.Linear))
                .Append(m_BlackBackground.DOColor(Color.white, 3f).SetEase(Ease.Linear))
                .Append(m_BlackBackground.rectTransform.DOAnchorPos3D(endAnchorPosition3D, .3f).SetEase(Ease.Linear))
                .Join(m_BlackBackground.DOColor(originColor, .3f).SetEase(Ease.Linear))
                .Join(m_GameTipsText.DOColor(originColor, .3f).SetEase(Ease.Linear))
                .Play()
                .OnComplete(() =>
                {
                    // Runs only if the sequence plays to its end; killing it in OnClose or
                    // InitProperties skips the callback.
                    this.OnBlackBgCompleteEvent();
                });
        }
    }
}
