/*
 * Extends the UI Button with a hold gesture. A press held for at least 0.2 seconds of real time
 * sets Pressing and fires onPress on every frame until release, and a click that ends such a hold
 * does not fire onClick. On Windows editor and player builds, only the left mouse button counts.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameMain
{
    public class CustomButton : Button
    {
        public UnityEvent onPress;

        private readonly float m_PressDurationTime = 0.2F;
        public bool Pressing { get; private set; }

        private bool m_PressDown;
        private float m_PressDownTime;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_PressDown = false;
            m_PressDownTime = Time.realtimeSinceStartup;
            Pressing = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_PressDown = false;
            m_PressDownTime = Time.realtimeSinceStartup;
            Pressing = false;
        }

        private void Update()
        {
            // While the button is not held, the timer follows the current time and Pressing is
            // cleared here. After a release, Pressing therefore stays true only until this next
            // Update.
            if (!m_PressDown)
            {
                m_PressDownTime = Time.realtimeSinceStartup;
                Pressing = false;
                return;
            }
            if (Time.realtimeSinceStartup - m_PressDownTime >= m_PressDurationTime)
            {
                Pressing = true;
                onPress?.Invoke();
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (eventData.button != PointerEventData.InputButton.Left)
                {
                    return;
                }
            }
            m_PressDown = true;
            m_PressDownTime = Time.realtimeSinceStartup;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (eventData.button != PointerEventData.InputButton.Left)
                {
                    return;
                }
            }
            m_PressDown = false;
            m_PressDownTime = 0F;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (eventData.button != PointerEventData.InputButton.Left)
                {
                    return;
                }
            }
            m_PressDown = false;
            m_PressDownTime = 0F;
            // OnPointerUp leaves Pressing set, and only Update clears it. A click that arrives
            // before that Update counts as the end of a hold and is suppressed.
            if (Pressing || !IsActive() || !IsInteractable())
            {
                return;
            }

            // onClick is raised here rather than through the base click handler, which this
            // override does not call.
            onClick?.Invoke();
        }
    }
}
