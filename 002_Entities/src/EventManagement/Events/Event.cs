/*
 * Base for scripted events. TriggerUnityEvent marks Triggered, then invokes Trigger at once or
 * after _delay seconds. Subclasses check Triggered to fire only once and can override TriggerNow.
 */
using System.Collections;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.Events;

namespace EventManagement.Events
{
	public class Event : MonoBehaviour
	{
		[SerializeField]
		private float _delay;

		[SerializeField]
		public bool Triggered;

		[SerializeField]
		public UnityEvent Trigger;

		protected void TriggerUnityEvent()
		{
			// Triggered is set before any delay, so checks made during the wait already treat the
			// event as fired.
			Triggered = true;
			if (_delay <= 0)
			{
				TriggerNow();
			}
			else
			{
				StartCoroutine(TriggerDelayed());
			}
		}

		private IEnumerator TriggerDelayed()
		{
			yield return new WaitForSeconds(_delay);
			TriggerNow();
		}

		protected virtual void TriggerNow()
		{
			Trigger.Invoke();
		}
	}
}
