// Stand-in for Unity's UnityEngine.UI.ScrollRect: dragging moves the content, normalized position from content and viewport bounds, inertia and elastic return.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this stub does not handle scroll events, so the mouse wheel moves
    /// nothing. It also has no scrollbars, no onValueChanged event and no
    /// horizontalNormalizedPosition, so only the vertical position can be read or set.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] RectTransform m_Viewport;

        Vector2 m_PointerStartLocalCursor, m_ContentStartPosition, m_Velocity, m_PrevPosition;
        bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        // Content and view bounds in the view's local space.
        Rect ViewBounds => viewRect.rect;
        Rect ContentBounds
        {
            get
            {
                var r = m_Content.rect;
                var a = viewRect.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMin, r.yMin)));
                var b = viewRect.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMax, r.yMax)));
                return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
            }
        }

        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            Rect c = ContentBounds, v = ViewBounds;
            if (c.size[axis] <= v.size[axis] || Mathf.Approximately(c.size[axis], v.size[axis]))
                return v.min[axis] > c.min[axis] ? 1f : 0f;
            return (v.min[axis] - c.min[axis]) / (c.size[axis] - v.size[axis]);
        }

        /// <summary>
        /// Unity rebuilds the canvas layout and refreshes its cached bounds before moving the
        /// content; here the current content and view rects are read as they stand.
        /// </summary>
        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Rect c = ContentBounds, v = ViewBounds;
            float hidden = c.size[axis] - v.size[axis];
            float contentMin = v.min[axis] - value * hidden;
            var lp = m_Content.localPosition;
            float newPos = lp[axis] + contentMin - c.min[axis];
            if (Mathf.Abs(lp[axis] - newPos) > 0.01f)
            {
                lp[axis] = newPos;
                m_Content.localPosition = lp;
                m_Velocity[axis] = 0f;
            }
        }

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

        // Offset that brings the content back inside the view (zero when Unrestricted).
        Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted || m_Content == null) return offset;
            Rect c = ContentBounds, v = ViewBounds;
            // A content smaller than the view is treated as filling it, placed by its pivot.
            for (int i = 0; i < 2; i++)
            {
                float excess = v.size[i] - c.size[i];
                if (excess <= 0f) continue;
                var pos = c.position; var size = c.size;
                pos[i] -= excess * m_Content.pivot[i]; size[i] = v.size[i];
                c = new Rect(pos, size);
            }
            var min = c.min + delta; var max = c.max + delta;
            for (int i = 0; i < 2; i++)
            {
                if (i == 0 && !m_Horizontal || i == 1 && !m_Vertical) continue;
                float maxOff = v.max[i] - max[i], minOff = v.min[i] - min[i];
                if (minOff < -0.001f) offset[i] = minOff;
                else if (maxOff > 0.001f) offset[i] = maxOff;
            }
            return offset;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition) m_Content.anchoredPosition = position;
        }

        bool MayDrag(PointerEventData e) => e.button == PointerEventData.InputButton.Left && IsActive() && m_Content != null;

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor)) return;
            m_ContentStartPosition = m_PrevPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !MayDrag(eventData)) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var local)) return;
            var position = m_ContentStartPosition + (local - m_PointerStartLocalCursor);
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                var size = ViewBounds.size;
                if (offset.x != 0) position.x -= RubberDelta(offset.x, size.x);
                if (offset.y != 0) position.y -= RubberDelta(offset.y, size.y);
            }
            SetContentAnchoredPosition(position);
        }

        static float RubberDelta(float overStretching, float viewSize) =>
            viewSize == 0f ? 0f : (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        // Each frame: velocity from the drag, inertia and elastic return after it.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            var offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero) && dt > 0f)
            {
                var position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0)
                    {
                        float speed = m_Velocity[axis];
                        float smooth = m_Elasticity;
                        position[axis] = Mathf.SmoothDamp(position[axis], position[axis] + offset[axis], ref speed, smooth, Mathf.Infinity, dt);
                        if (Mathf.Abs(speed) < 1) speed = 0;
                        m_Velocity[axis] = speed;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
                        position[axis] += m_Velocity[axis] * dt;
                    }
                    else m_Velocity[axis] = 0;
                }
                if (m_MovementType == MovementType.Clamped)
                {
                    offset = CalculateOffset(position - m_Content.anchoredPosition);
                    position += offset;
                }
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && m_Inertia && dt > 0f)
            {
                var newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / dt;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, dt * 10);
            }
            m_PrevPosition = m_Content.anchoredPosition;
        }

        protected override void OnDisable() { m_Dragging = false; m_Velocity = Vector2.zero; base.OnDisable(); }
    }
}
