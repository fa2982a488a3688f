/*
 * Extends the Slider with listener lists that fire on drag and on release, and with flags that
 * track whether the pointer is pressed. Drag listeners run after the base slider handles the drag.
 * Release listeners run on pointer up, and again at drag end only while the press flag is still
 * set.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    public class CustomSlider : Slider, IEndDragHandler
    {
        [SerializeField]
        UnityEvent<PointerEventData> OnDragEvent = new UnityEvent<PointerEventData>();

        [SerializeField]
        UnityEvent<PointerEventData> OnPointerUpEvent = new UnityEvent<PointerEventData>();

        public bool isOnPointerUp = false;
        public bool isOnPointerDown = false;
        public override void OnPointerDown(PointerEventData eventData)
        {
            isOnPointerDown = true;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpEvent.Invoke(eventData);
            isOnPointerUp = true;
            isOnPointerDown = false;
        }

        public void AddDragListener(UnityAction<PointerEventData> call)
        {
            OnDragEvent.AddListener(call);
        }

        public void AddPointerUpListener(UnityAction<PointerEventData> call)
        {
            OnPointerUpEvent.AddListener(call);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);

            OnDragEvent.Invoke(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // This is skipped once OnPointerUp has cleared the flag, so a drag that ends after the
            // release does not fire the release listeners a second time.
            if (isOnPointerDown)
                OnPointerUpEvent.Invoke(eventData);
        }
    }
}
