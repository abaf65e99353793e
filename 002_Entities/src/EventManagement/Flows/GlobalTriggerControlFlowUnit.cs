/*
 * Posts a trigger-control toggle carrying Enable and optionally a clear-tasks notification, then
 * ends. Skipping runs the same execution, and Cleanup can post the opposite toggle when the flow
 * ends.
 */
using Services;

namespace EventManagement.Flows
{
	public class GlobalTriggerControlFlowUnit : FlowUnit
	{
		public bool ClearTasks = false;
		
		public bool Enable = true;
		public bool DoCleanup = true;
			
		protected override void OnExecute()
		{
			Started();
			
			NotificationCenter.Default.PostNotification("TriggerControl.ToggleEnabledNotification", this, Enable);
			if (ClearTasks)
			{
				NotificationCenter.Default.PostNotification("TriggerControl.ClearCommandedTasksNotification");
			}
			
			Ended();
		}

		public override bool IsSkippable()
		{
			return true;
		}

		protected override void OnSkip()
		{
			StopAllCoroutines();
			OnExecute();
		}

		protected override void OnSkipInProgress()
		{
			StopAllCoroutines();
			OnExecute();
		}

		public override void Cleanup()
		{
			if (DoCleanup)
			{
				// Inverts the executed setting; for example, Enable true leaves trigger control
				// disabled once the flow is done.
				NotificationCenter.Default.PostNotification("TriggerControl.ToggleEnabledNotification", this, !Enable);
			}
		}

		public override bool IsDone()
		{
			return State == FlowUnitState.Done;
		}
	}
}
