/*
 * Optionally posts notifications that disable trigger control and suppress sounds. Cleanup, which
 * Flow runs once every unit is done, posts the opposite values, so both effects last for the rest
 * of the flow.
 */
using Services;

namespace EventManagement.Flows.Global
{
	public class GlobalSettingsFlowUnit : FlowUnit
	{
		public bool DisableTriggerControl;
		public bool SupressSounds;

		protected override void OnExecute()
		{
			if (DisableTriggerControl)
			{
				NotificationCenter.Default.PostNotification("TriggerControl.ToggleEnabledNotification", this, false);
			}
			
			if (SupressSounds)
			{
				NotificationCenter.Default.PostNotification("AAudible.SupressSoundsNotification", this, true);
			}
			
			Started();
			Ended();
		}

		public override void Cleanup()
		{
			// Reversal depends only on the flags, not on whether OnExecute actually ran.
			if (DisableTriggerControl)
			{
				NotificationCenter.Default.PostNotification("TriggerControl.ToggleEnabledNotification", this, true);
			}
			
			if (SupressSounds)
			{
				NotificationCenter.Default.PostNotification("AAudible.SupressSoundsNotification", this, false);
			}
		}
		public override bool IsDone()
		{
			// Done once triggered and no longer Waiting, so Cleanup cannot run before a delayed
			// unit has executed.
			return State != FlowUnitState.None && State != FlowUnitState.Waiting;
		}
	}

}
