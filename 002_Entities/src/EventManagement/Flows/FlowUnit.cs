/*
 * Base class for the steps of a Flow on the same GameObject. Each unit observes the Flow channel
 * under its UnitTrigger name. It runs when the sender is its Flow (FlowStart) or its TriggerFlow
 * unit (start, end or performed), so units chain through the notifications posted by Started,
 * Ended and Performed. A positive Delay parks the unit in Waiting, counted down only while the
 * flow is Processing. While the flow skips, skippable units run OnSkip instead. Subclasses
 * implement OnExecute, usually finishing with Started then Ended, and IsDone, which Flow polls.
 */
using Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace EventManagement.Flows
{
	public abstract class FlowUnit : MonoBehaviour
	{
		public FlowUnitTrigger UnitTrigger;

		[HideInInspector]
		public FlowUnitState State;

		[HideInInspector]
		public Vector2 Position;
		
		[HideInInspector]
		public FlowUnit TriggerFlow;

		[FormerlySerializedAs("Time")]
		public float Delay;

		private Flow _flow;

		private float _remainingDelay = 0.0f;

		public void Start()
		{
			// Registration is by notification name; CheckTrigger then filters by sender.
			NotificationCenter.Flow.AddObserver(CheckTrigger, UnitTrigger.ToString());
			_flow = GetComponent<Flow>();
		}

		void OnDestroy()
		{
			NotificationCenter.Flow.RemoveObserver(CheckTrigger, null);
		}

		public virtual bool IsValid()
		{
			return true;
		}

		public void CheckTrigger(Notification notification) {
			switch (UnitTrigger)
			{
				case FlowUnitTrigger.FlowUnitStart:
				case FlowUnitTrigger.FlowUnitEnd:
				case FlowUnitTrigger.FlowUnitPerformed:
					if (notification.Sender as FlowUnit == TriggerFlow)
					{
						// The delay restarts on every matching trigger.
						_remainingDelay = Delay;
						Execute();
					}

					break;
				case FlowUnitTrigger.FlowStart:
					if (notification.Sender as Flow == _flow)
					{
						_remainingDelay = Delay;
						Execute();
					}

					break;
			}
		}

		private void Execute()
		{
			// Skipping takes precedence over any delay, and non-skippable units run normally.
			if (_flow.State == FlowState.Skipping && IsSkippable()) {
				State = FlowUnitState.Processing;
				OnSkip();
			}
			else if (_remainingDelay > 0.0f) {
				State = FlowUnitState.Waiting;
			}
			else {
				State = FlowUnitState.Processing;
				OnExecute();
			}
		}
		
		void Update()
		{
			if (State != FlowUnitState.Waiting)
			{
				return;
			}

			// For example, a Delay of 1.0 at 0.25 s per frame reaches 0 after four frames, and the
			// fifth frame executes. If the flow stops Processing, the remaining delay is dropped
			// at once.
			if (_flow.State == FlowState.Processing &&  _remainingDelay > 0.0f)
			{
				_remainingDelay -= Time.deltaTime;
			}
			else
			{
				_remainingDelay = 0.0f;
			    Execute();
			}
		}
		
		public virtual bool IsSkippable()
		{
			return false;
		}

		protected virtual void OnSkip() {
		}
		
		public void SkipInProgress()
		{
			// Stops coroutines a subclass started for an in-progress execution before it finishes
			// quickly.
			StopAllCoroutines();
			OnSkipInProgress();
		}

		protected virtual  void OnSkipInProgress()
		{
		}
		
		protected abstract void OnExecute();

		protected void Performed(Animations.AnimationClipTrigger trigger)
		{
			// Only an animation trigger named "Perform" fires FlowUnitPerformed.
			if (trigger.Name == "Perform")
			{
				NotificationCenter.Flow.PostNotification(FlowUnitTrigger.FlowUnitPerformed.ToString(), this);
			}
		}
		protected void Started() {
			NotificationCenter.Flow.PostNotification(FlowUnitTrigger.FlowUnitStart.ToString(), this);
		}

		protected void Ended()
		{
			// The guard makes Ended post FlowUnitEnd at most once per Done transition.
			if (State != FlowUnitState.Done)
			{
				State = FlowUnitState.Done;
				NotificationCenter.Flow.PostNotification(FlowUnitTrigger.FlowUnitEnd.ToString(), this);
			}
		}

		public abstract void Cleanup();

		public abstract bool IsDone();
	}
}
