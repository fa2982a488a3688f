/*
 * Turns mouse activity over this object's collider into inspector-assignable events. Enter and
 * exit fire as the pointer arrives and leaves. While the pointer is over the object, a left or
 * right button release fires the matching click event, and left wins if both are released in the
 * same frame. Unity's OnMouse messages need a collider, hence the required BoxCollider.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Modules.RealMachine
{
    [RequireComponent(typeof(BoxCollider))]
    public class MouseTriggerCompoment : MonoBehaviour
    {
        [SerializeField] public UnityEvent onLeftClick = new UnityEvent();
        [SerializeField] public UnityEvent onRightClick = new UnityEvent();

        [SerializeField] public UnityEvent onExit = new UnityEvent();
        [SerializeField] public UnityEvent onEnter = new UnityEvent();

        protected bool isClicked = false;

        private void OnMouseEnter()
        {
            this.onEnter.Invoke();
        }

        private void OnMouseExit()
        {
            this.onExit.Invoke();
        }

        private void OnMouseOver()
        {
            if (Input.GetMouseButtonUp(0))
            {
                this.onLeftClick.Invoke();
            }
            else if (Input.GetMouseButtonUp(1))
            {
                this.onRightClick.Invoke();
            }
        }
    }
}
