/*
 * Button that, once held for PressTime seconds, invokes onButtonPressed every frame with the total
 * seconds held, until the pointer is released. The base pointer handlers are still called, so
 * normal Button behaviour such as visual state is kept.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.Events;

namespace Modules.RealMachine
{
	public class LongPressButton : Button
	{
		bool m_IsPressed;

		DateTime m_PressedTime;

		public double PressTime;

		public UnityEvent<double> onButtonPressed;

		private void Update()
		{
			if(!m_IsPressed)
			{
				return;
			}
			var pressTimeSpan = DateTime.Now - m_PressedTime;
			// With PressTime 0.5, nothing fires during the first half second. After that, each
			// frame passes the growing duration.
			if(pressTimeSpan.TotalSeconds < PressTime)
			{
				return;
			}
			onButtonPressed.Invoke(pressTimeSpan.TotalSeconds);
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			m_IsPressed = true;
			m_PressedTime = DateTime.Now;
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			m_IsPressed = false;
		}
	}
}
