/*
 * Runs a 15-second countdown. StartRespawn shows the board and stores a callback. Each frame,
 * Update lowers the timer, shows its truncated seconds and sets the image alpha to the remaining
 * fraction. When the timer runs out it hides the board and invokes the callback.
 */
using CCommon;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
namespace Modules.RealMachine
{
	public class RespawnBorad : MonoBehaviour
	{
		[SerializeField]
		private Text text;

		[SerializeField]
		private Image image;

		private UnityAction action;

		private float maxf;

		private float f;

		public void StartRespawn(UnityEngine.Events.UnityAction unityEvent)
		{
			this.gameObject.SetActive(true);
			this.maxf = f = 15f;
			this.action = unityEvent;
		}

		private void Update()
		{
			if(!this.gameObject.activeSelf)
			{
				return;
			}
			this.f -= Time.deltaTime;
			text.SetText((int)this.f);
			// The alpha argument is remaining over total time: with 7.5 seconds left it is 0.5.
			this.image.SetColor(-1f, -1f, -1f, this.f / this.maxf);
			if(this.f > 0)
			{
				return;
			}
			this.gameObject.SetActive(false);
			this.action?.Invoke();
		}
	}
}
