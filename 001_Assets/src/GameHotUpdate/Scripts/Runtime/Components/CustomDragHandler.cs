/*
 * Lets the user drag a UI element while keeping it inside a box computed once in Start. It also
 * swaps the background to the outline sprite while the pointer is down. The box keeps the element
 * in the half of the safe area where it starts, so an element that starts on the left cannot be
 * dragged into the right half.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameMain
{
    public class CustomDragHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private Vector3 m_Offset = Vector3.zero;
        private float m_MinX;
        private float m_MaxX;
        private float m_MinY;
        private float m_MaxY;

        [SerializeField]
        private Image m_Background;
        [Tooltip("默认显示图")]
        [SerializeField]
        private Sprite m_DefaultSprite;
        [Tooltip("外发光显示图")]
        [SerializeField]
        private Sprite m_OutlineSprite;
        private void Start()
        {
            InitProperty();

            if (m_Background)
            {
                m_Background.overrideSprite = m_DefaultSprite;
            }
        }
        private void InitProperty()
        {
            // The bounds use the safe area and a scale of screen height over 1080. With a
            // 1920x1080 safe area at (0,0) and a 200x100 element, the scale is 1 and the center
            // line is 960. On the left side X runs from 100 to 860, and on the right from 1060 to
            // 1820. Y runs from 50 to 960, because the top edge reserves another 70 scaled units.
            Rect safeRect = Screen.safeArea;
            float halfScreenWidth = safeRect.width * .5F + safeRect.position.x;
            float scalerFactor = Screen.height / 1080.0F;
            RectTransform rect = transform as RectTransform;
            var sizeDelta = rect.sizeDelta;
            bool isLeft = rect.position.x <= halfScreenWidth;
            var selfHalfX = (sizeDelta.x * .5F) * scalerFactor;
            if (isLeft)
            {
                m_MinX = selfHalfX + safeRect.x;
                m_MaxX = halfScreenWidth - m_MinX + safeRect.x;
            }
            else
            {
                m_MinX = halfScreenWidth + selfHalfX;
                m_MaxX = safeRect.width - selfHalfX + safeRect.x;
            }
            var halfY = (sizeDelta.y * .5F) * scalerFactor;
            m_MinY = halfY + safeRect.y;
            m_MaxY = safeRect.height - halfY - 70F * scalerFactor + safeRect.y;
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            RectTransform rect = transform as RectTransform;
            var curPosition = eventData.position;
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, curPosition, eventData.enterEventCamera, out var worldMousePosition))
            {
                // The offset from the pointer's world point to the element keeps the grab point
                // under the pointer. If the conversion fails, the previous offset is reused.
                m_Offset = transform.position - worldMousePosition;
            }
            if (m_Background)
            {
                m_Background.overrideSprite = m_OutlineSprite;
            }
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            var mousePosition = (Vector3)eventData.position;
            Vector3 newPos = m_Offset + mousePosition;
            transform.position = ClampPosition(newPos);

            if (m_Background)
            {
                m_Background.overrideSprite = m_DefaultSprite;
            }
        }
        public void OnDrag(PointerEventData eventData)
        {
            var mousePosition = (Vector3)eventData.position;
            // The raw screen position is added to the offset directly, so screen and world
            // positions are treated as one coordinate space.
            Vector3 newPos = m_Offset + mousePosition;
            transform.position = ClampPosition(newPos);
        }
        private Vector3 ClampPosition(Vector3 position)
        {
            position.x = Mathf.Clamp(position.x, m_MinX, m_MaxX);
            position.y = Mathf.Clamp(position.y, m_MinY, m_MaxY);
            return position;
        }
    }
}
