/*
 * Adds up fixed-step time and fires once ElapsedTime exceeds TriggerTime. A TriggerTime of 0 fires
 * on the first fixed step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EventManagement.Events
{
	public class TimerEvent : Event
	{
		public float TriggerTime;

		[HideInInspector]
		public float ElapsedTime;

		private void FixedUpdate()
		{
			if (Triggered)
				return;

			ElapsedTime += Time.fixedDeltaTime;
			if (ElapsedTime > TriggerTime)
			{
				Debug.Log("triggered");
				TriggerUnityEvent();
			}
		}
	}
}
