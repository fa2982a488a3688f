/*
 * A selectable that passes each pointer release to a list of listeners after the base selectable
 * has handled it; AddListener and RemoveListener edit that list, which is also public.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;
namespace UnityEngine.UI
{
    public class OnPointUpTrriger : Selectable, IPointerUpHandler
    {
        public UnityEvent<PointerEventData> OnPointerUpEvent = new UnityEvent<PointerEventData>();

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            this.OnPointerUpEvent.Invoke(eventData);
        }
        public void AddListener(UnityAction<PointerEventData> call)
        {
            OnPointerUpEvent.AddListener(call);
        }

        public void RemoveListener(UnityAction<PointerEventData> call)
        {
            OnPointerUpEvent.RemoveListener(call);
        }
    }
}
