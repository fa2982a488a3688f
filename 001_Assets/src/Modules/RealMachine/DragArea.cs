/*
 * Reports pointer drags as offsets. On press, the pointer position is converted into the local
 * space of a RectTransform found from the parent and stored. Each drag converts the current
 * position into that same space and invokes OnDragEvent with the difference from the press point.
 * Ending the drag invokes OnEndDragEvent. The offset is measured from the press point, not from
 * the previous frame, so listeners always receive the total displacement.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Modules.RealMachine
{
    // 用于绑定到背板上 使背板可以拖拽
    public class DragArea : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
    {
	    public UnityEngine.Events.UnityEvent<Vector3> OnDragEvent;
	    public UnityEngine.Events.UnityEvent OnEndDragEvent;
        private Vector2 m_PointerDownPos;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData == null)
                throw new System.ArgumentNullException(nameof(eventData));

            // GetComponentInParent on the parent checks the parent itself first, so the parent's
            // own RectTransform is used when it has one.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponentInParent<RectTransform>(), eventData.position, eventData.pressEventCamera, out m_PointerDownPos);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData == null)
                throw new System.ArgumentNullException(nameof(eventData));

            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponentInParent<RectTransform>(), eventData.position, eventData.pressEventCamera, out pos);

            // Pressed at (10, 20) and now at (40, 5), the offset is (30, -15); it reaches the
            // Vector3 event with z = 0.
            var offset = pos - m_PointerDownPos;

            OnDragEvent.Invoke(offset);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData == null)
                throw new System.ArgumentNullException(nameof(eventData));

            OnEndDragEvent.Invoke();
        }
    }

}
