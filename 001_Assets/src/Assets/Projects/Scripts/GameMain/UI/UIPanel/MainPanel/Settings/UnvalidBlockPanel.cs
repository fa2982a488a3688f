/*
 * Shows a per-language image inside a mask, which the user zooms with scroll input and pans with
 * horizontal and vertical input. RefreshUnvalidBlockPanel shows or hides the panel, resets the
 * image rect and scale, sets the input rates for the platform and picks the sprite. The owner
 * calls Initialize and then OnUpdate each frame; OnUpdate rescales first and then clamps the
 * position using the new scale. The return button raises OnCloseUnvalidBlockPanelEvent and then
 * hides the panel.
 */
using GameFramework.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 删除无效积木面板。
    /// </summary>
    public class UnvalidBlockPanel : MonoBehaviour
    {
        [SerializeField]
        private Button m_ReturnButton = null;
        [SerializeField]
        [Header("无效积木")]
        private RectTransform m_UnvalidBlockMask = null;
        [SerializeField]
        private Image m_UnvalidBlockImage = null;

        /// <summary>
        /// Restored on every refresh. The position is half the size, (500, -426.5) against (1000,
        /// 853), which is the only point the clamp allows at scale 1 when the mask has this same
        /// size.
        /// </summary>
        private readonly Vector2 m_DefaultAnchoredPosition = new Vector2(500f, -426.5f);
        private readonly Vector2 m_DefaultSizeDelta = new Vector2(1000f, 853f);
        private readonly float m_MinScaleValue = 0.5f;
        private readonly float m_MaxScaleValue = 5f;
        /// <summary>
        /// Per-second input multipliers for zoom and pan; every call to RefreshUnvalidBlockPanel
        /// overwrites both, so these initial values last only until the first refresh.
        /// </summary>
        private float m_ScaleRatio = 100f;
        private float m_HorizontalAndVerticalRatio = 70f;

        [SerializeField]
        [Header("无效积木图")]
        private UnvalidBlockInfo[] m_UnvalidBlockInfos = null;

        public delegate void CloseUnvalidBlockPanelDelegate();
        /// <summary>
        /// Raised by the return button before the panel hides. Initialize and Shutdown drop all
        /// subscribers, so handlers must be added after Initialize.
        /// </summary>
        public event CloseUnvalidBlockPanelDelegate OnCloseUnvalidBlockPanelEvent;

        private void Awake()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            OnCloseUnvalidBlockPanelEvent?.Invoke();
            RefreshUnvalidBlockPanel(false);
        }

        public void Initialize()
        {
            OnCloseUnvalidBlockPanelEvent = null;
            RefreshUnvalidBlockPanel(false);
        }

        public void OnUpdate(float elapseSeconds)
        {
            RefreshPlacementImageSizeDelta(elapseSeconds);
            RefreshPlacementImageAnchoredPosition3D(elapseSeconds);
        }

        public void Shutdown()
        {
            OnCloseUnvalidBlockPanelEvent = null;
            RefreshUnvalidBlockPanel(false);
        }

        public void RefreshUnvalidBlockPanel(bool active)
        {
            gameObject.SetActive(active);
            // Android and iPhone pan at 70 and zoom at 0.03 per unit of input per second; every
            // other platform uses 3000 and 100.
            m_HorizontalAndVerticalRatio = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ? 70 : 3000;
            m_ScaleRatio = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ? 0.03f : 100f;

            RectTransform tempImageRectTransform = m_UnvalidBlockImage.rectTransform;
            tempImageRectTransform.anchoredPosition = m_DefaultAnchoredPosition;
            tempImageRectTransform.sizeDelta = m_DefaultSizeDelta;
            tempImageRectTransform.localScale = Vector3.one;

            Language language = GameEntry.Localization.Language;
            // Takes the first entry whose language matches the current localization language. With
            // no match the override is cleared, and the Image falls back to its own sprite.
            int infoIndex = Array.FindIndex(m_UnvalidBlockInfos, info => info.Language == language);
            m_UnvalidBlockImage.overrideSprite = infoIndex == -1 ? null : m_UnvalidBlockInfos[infoIndex].UnvalidBlockSprite;
        }

        private void RefreshPlacementImageSizeDelta(float elapseSeconds)
        {
            RectTransform tempImageRectTransform = m_UnvalidBlockImage.rectTransform;
            float scalValue = InputUtility.GetScrollValue();
            // On desktop, a scroll value of 0.1 over 0.016 s adds 0.1 × 0.016 × 100 = 0.16, so
            // scale 1 becomes 1.16; the result is then held within 0.5 to 5.
            float tempScale = tempImageRectTransform.localScale.x + scalValue * elapseSeconds * m_ScaleRatio;
            tempScale = Mathf.Clamp(tempScale, m_MinScaleValue, m_MaxScaleValue);
            tempImageRectTransform.localScale = Vector3.one * tempScale;
        }

        private void RefreshPlacementImageAnchoredPosition3D(float elapseSeconds)
        {
            RectTransform tempImageRectTransform = m_UnvalidBlockImage.rectTransform;
            Vector3 tempAnchoredPosition3D = tempImageRectTransform.anchoredPosition3D;

            Vector2 tempImageMaskSizeDelta = m_UnvalidBlockMask.sizeDelta;

            Vector2 HorizontalAndVerticalValue = InputUtility.GetHorizontalAndVerticalValue(PlatformTypeEnum.Android_And_IPhone);

            tempAnchoredPosition3D.x += HorizontalAndVerticalValue.x * elapseSeconds * m_HorizontalAndVerticalRatio;
            tempAnchoredPosition3D.y += HorizontalAndVerticalValue.y * elapseSeconds * m_HorizontalAndVerticalRatio;

            float tempImageScale = tempImageRectTransform.localScale.x;
            Vector2 tempImageSizeDelta = tempImageRectTransform.sizeDelta * tempImageScale;

            float positionLeft = tempImageSizeDelta.x / 2;
            float positionRight = tempImageMaskSizeDelta.x - positionLeft;
            float positionTop = -(tempImageSizeDelta.y / 2);
            float positionBottom = Mathf.Abs(positionTop) - tempImageMaskSizeDelta.y;

            // Min and Max let one clamp serve both a larger and a smaller image. With a 1000-wide
            // image and a 1000-wide mask, scale 2 gives left 1000 and right 0, so x stays in
            // 0..1000 and the image keeps covering the mask. Scale 0.5 gives 250 and 750, so the
            // image stays inside the mask.
            float minHorizontalValue = Mathf.Min(positionLeft, positionRight);
            float maxHorizontalValue = Mathf.Max(positionLeft, positionRight);
            float minVerticalValue = Mathf.Min(positionTop, positionBottom);
            float maxVerticalValue = Mathf.Max(positionTop, positionBottom);

            tempAnchoredPosition3D.x = Mathf.Clamp(tempAnchoredPosition3D.x, minHorizontalValue, maxHorizontalValue);
            tempAnchoredPosition3D.y = Mathf.Clamp(tempAnchoredPosition3D.y, minVerticalValue, maxVerticalValue);

            tempImageRectTransform.anchoredPosition3D = tempAnchoredPosition3D;
        }

        /// <summary>
        /// Serialized pair linking a language to the sprite shown for it.
        /// </summary>
        [Serializable]
        private struct UnvalidBlockInfo
        {
            public Language Language;
            public Sprite UnvalidBlockSprite;
        }
    }
}
