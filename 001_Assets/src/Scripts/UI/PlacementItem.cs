/*
 * Places a square marker labelled with a plane id inside its parent, optionally printing a world
 * position. Initialize activates and positions it, and Shutdown restores the defaults and hides
 * it, so an instance can be reused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class PlacementItem : MonoBehaviour
    {
        [SerializeField]
        private Image m_Background;

        [SerializeField]
        private Text m_PlaneIDText;

        [SerializeField]
        private Text m_PositionText;

        public void Initialize(int planeID, Vector2 anchoredPosition, float size = 80f, Vector3 position = new Vector3(), bool showPosition = false)
        {
            gameObject.SetActive(true);
            RectTransform rectTransform = transform as RectTransform;
            // With both anchors at zero the marker is pinned to the parent's bottom-left corner,
            // so anchoredPosition is an offset from that corner and sizeDelta is its absolute
            // size, e.g. the default 80 gives an 80 by 80 box.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.zero;
            rectTransform.anchoredPosition = anchoredPosition;
            rectTransform.sizeDelta = Vector2.one * size;

            m_Background.color = Color.black;
            m_PlaneIDText.text = $"{planeID}";
            // The position label is left empty unless showPosition is set.
            m_PositionText.text = showPosition ? $"{position}" : null;
        }

        public void Shutdown()
        {
            m_Background.color = Color.white;
            m_PlaneIDText.text = null;
            gameObject.SetActive(false);
        }
    }
}
