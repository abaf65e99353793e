/*
 * Runs the FlowUnit components that sit on the same GameObject. A flow starts from a matching
 * Event notification, a key press or a direct OnStart call, and starting posts FlowStart on the
 * Flow channel, which is the trigger units listen for. Each frame while processing or skipping, it
 * handles an Escape skip and polls every unit's IsDone. When all units are done, it cleans them up
 * and restores the game speed. The state moves from None to Processing, possibly to Skipping, then
 * to Done; ResetFlowState returns it to None.
 */
using JetBrains.Annotations;
using Services;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace EventManagement.Flows
{
	using Events;
	using System.Collections.Generic;
	using System.Linq;

	public class Flow : MonoBehaviour
	{
		public LevelDialogConfig DialogConfig;

		public bool Skippable = true;

		public FlowState State;

		public FlowTrigger FlowTrigger;
		public Event Event;

		public KeyCode StartOn = KeyCode.None;
		private List<FlowUnit> _flowUnits;

		public LevelDialog GetDialog(string key)
		{
			return DialogConfig.Get(key);
		}

		void Start() {
			if (FlowTrigger == FlowTrigger.Event) {
				NotificationCenter.Event.AddObserver(OnEvent, null);
			}
			
			// Units are collected once here, so units added later are not polled.
			_flowUnits = GetComponents<FlowUnit>().ToList();
		}

		void OnDestroy()
		{
			NotificationCenter.Event.RemoveObserver(OnEvent, null);
		}

		void OnEvent(Notification notification) {
			if (!(notification.Sender is Event)) {
				return;
			}

			// The sender is matched by reference against this flow's configured Event.
			if ((Event) notification.Sender == Event) {
				OnStart();	
			}
		}
			
		public void OnStart()
		{
			// Starting only works from None, so repeated triggers are ignored until
			// ResetFlowState.
			if (State == FlowState.None)
			{
				// The time scale is forced to normal while the flow runs and is reset to the
				// settings speed in CheckEnd.
				Time.timeScale = 1.0f;
				State = FlowState.Processing;
				NotificationCenter.Flow.PostNotification(FlowUnitTrigger.FlowStart.ToString(), this);
			}
		}

		public void Update() {
			if (StartOn != KeyCode.None && Input.GetKeyDown(StartOn))
			{
				OnStart();
			}
			
			if (State == FlowState.Processing || State == FlowState.Skipping)
			{
				// Only the first Escape release switches to Skipping. Units already Processing are
				// skipped here, while units triggered later skip through FlowUnit.Execute.
				if (Input.GetKeyUp(KeyCode.Escape) && Skippable && State != FlowState.Skipping)
				{
					State = FlowState.Skipping;
					var skipUnits = _flowUnits.Where(uf => uf.State == FlowUnitState.Processing && uf.IsSkippable()).ToList();
					foreach (var f in skipUnits)
					{
						f.SkipInProgress();
					}
				}

				CheckEnd();
			}
		}

		void CheckEnd()
		{
			var remainingUnits = _flowUnits.Where(unit => !unit.IsDone()).ToList();
			if (State == FlowState.Skipping && remainingUnits.Count > 0) {
				Debug.LogFormat("Skipping flow, waiting for:{0}", string.Join(", ", remainingUnits.Select(x => x.GetType().ToString()).ToArray()));
			}
			
			// With no units, All is true, so the flow finishes on its first processing frame.
			if (_flowUnits.All(unit => unit.IsDone()))
			{
				// Cleanup uses a fresh component lookup rather than the cached list.
				foreach (var unit in GetComponents<FlowUnit>()) {
					unit.Cleanup();
				}

				State = FlowState.Done;
				Time.timeScale = SettingsManager.Default.GameSpeed;
			}
		}

		[UsedImplicitly]
		public void ResetFlowState()
		{
			State = FlowState.None;
		}

		void CheckTimeTriggers()
		{
			foreach (var fu in _flowUnits)
			{
			}
		}
	}  
}
