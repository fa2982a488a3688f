/*
 * An on-screen joystick that turns a pointer position into a Vector2 of length at most 1, moves a
 * thumb graphic to match, and sends the value both to onValueChanged and to the Input System
 * control at its control path. The pointer is read in the stick's own local space, clamped to
 * MovementRange and divided by it. On Android and iOS, with the drone manager's dynamic-stick
 * setting on, OnPointerDown and OnDrag return at once and OnDragging does the drag work instead.
 * Release puts the thumb back at the position captured in Start and sends zero.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.Serialization;

namespace UnityEngine.InputSystem.OnScreen
{
    [AddComponentMenu("Input/IOn-Screen Stick")]
    public class IOnScreenStick : OnScreenControl, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public UnityAction<Vector2> onValueChanged;
        /// <summary>
        /// The SetControlPath methods assign this rather than subscribe to it, so each call
        /// replaces any earlier release callback.
        /// </summary>
        public UnityAction OnPointerUpEvent;

        [FormerlySerializedAs("movementRange")]
        [SerializeField]
        private float m_MovementRange = 50;

        [SerializeField]
        private RectTransform m_ThumbRectTransform;

        [InputControl(layout = "Vector2")]
        [SerializeField]
        private string m_ControlPath;

        /// <summary>
        /// This is the thumb's rest position, read in Start. Every offset is added to it, and
        /// release restores it.
        /// </summary>
        private Vector2 m_StartPos;

        private Vector2 m_PointerDownPos;

        /// <summary>
        /// During drags, offsets shorter than this report zero, although the thumb still moves.
        /// Start resets it to 8, whatever the inspector holds.
        /// </summary>
        public float MinMoveDistance = 8;
        
        public void OnPointerUp(PointerEventData eventData)
        {
            m_ThumbRectTransform.anchoredPosition = m_StartPos;
            onValueChanged?.Invoke(Vector2.zero);
            SendValueToControl(Vector2.zero);
            OnPointerUpEvent?.Invoke();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (UseDynamicStick()) return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle((transform as RectTransform),
                eventData.position, eventData.pressEventCamera, out m_PointerDownPos);


            // For example, with MovementRange 50 a press at local (60, 80) is clamped to (30, 40),
            // so the value is (0.6, 0.8). No minimum distance applies on press.
            var position = Vector2.ClampMagnitude(m_PointerDownPos, MovementRange);
            m_ThumbRectTransform.anchoredPosition = m_StartPos + position;

            Vector2 value = new Vector2(position.x / MovementRange, position.y / MovementRange);
            onValueChanged?.Invoke(value);
            SendValueToControl(value);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (UseDynamicStick()) return;
            
            Vector2 position;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((transform as RectTransform),
                eventData.position, eventData.pressEventCamera, out position);

            var delta = position;
            delta = Vector2.ClampMagnitude(delta, MovementRange);
            m_ThumbRectTransform.anchoredPosition = m_StartPos + delta;

            // With the distance at 8, an offset of (3, 4) has length 5 and sends zero.
            if (delta.magnitude < MinMoveDistance)
            {
                onValueChanged?.Invoke(Vector2.zero);
                SendValueToControl(Vector2.zero);
            }
            else
            {
                Vector2 value = new Vector2(delta.x / MovementRange, delta.y / MovementRange);
                onValueChanged?.Invoke(value);
                SendValueToControl(value);
            }
        }

        public void OnDragging(PointerEventData eventData)
        {
            // This mirrors OnDrag for dynamic mode and returns unless UseDynamicStick is true.
            if (!UseDynamicStick()) return;
            
            Vector2 position;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((transform as RectTransform),
                eventData.position, eventData.pressEventCamera, out position);

            var delta = position;
            delta = Vector2.ClampMagnitude(delta, MovementRange);
            m_ThumbRectTransform.anchoredPosition = m_StartPos + delta;

            if (delta.magnitude < MinMoveDistance)
            {
                onValueChanged?.Invoke(Vector2.zero);
                SendValueToControl(Vector2.zero);
            }
            else
            {
                Vector2 value = new Vector2(delta.x / MovementRange, delta.y / MovementRange);
                onValueChanged?.Invoke(value);
                SendValueToControl(value);
            }
        }

        /// <summary>
        /// The drone manager's setting is read only on Android or iOS; every other platform uses
        /// the fixed-stick handlers.
        /// </summary>
        private bool UseDynamicStick()
        {
            return (UnityEngine.Application.platform == RuntimePlatform.Android
                    || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                   && GameMain.GameEntry.DroneMgr.DynamicStick;
        }

        private void Start()
        {
            m_StartPos = m_ThumbRectTransform.anchoredPosition;
            MinMoveDistance = 8;
        }

        /// <summary>
        /// Every reported value is divided by this, so it must be nonzero.
        /// </summary>
        public float MovementRange
        {
            get => m_MovementRange;
            set => m_MovementRange = value;
        }

        protected override string controlPathInternal
        {
            get => m_ControlPath;
            set => m_ControlPath = value;
        }

        public void SetControlPath_LeftStick(UnityAction upAction)
        {
            this.controlPathInternal = "<Gamepad>/leftStick";
            OnPointerUpEvent = upAction;
        }
        
        public void SetControlPath_RightStick(UnityAction upAction)
        {
            this.controlPathInternal = "<Gamepad>/rightStick";
            OnPointerUpEvent = upAction;
        }

        /// <summary>
        /// Puts the thumb's y at f times MovementRange without adding the rest position. It reports
        /// the current x over the range together with f, and only to onValueChanged, not to the
        /// Input System control. For example, range 50 and f = -1 put y at -50.
        /// </summary>
        internal void SetY(float f)
        {
            //Up = 1 Down = -1
            Vector2 position = m_ThumbRectTransform.anchoredPosition;
            position.y = MovementRange * f;
            m_ThumbRectTransform.anchoredPosition = position;
            
            var value = new Vector2(position.x / MovementRange, f);
            onValueChanged?.Invoke(value);
        }
        
        /// <summary>
        /// Works like SetY for the x axis, with y taken from the thumb's current position.
        /// </summary>
        internal void SetX(float f)
        {
            //right = 1 left = -1
            Vector2 position = m_ThumbRectTransform.anchoredPosition;
            position.x = MovementRange * f;
            m_ThumbRectTransform.anchoredPosition = position;
            
            var value = new Vector2(f, position.y / MovementRange);
            onValueChanged?.Invoke(value);
        }
    }
}
