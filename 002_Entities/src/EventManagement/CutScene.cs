using System.Collections.Generic;
using System.Linq;

using EventManagement.Events;
using EventManagement.Flows;

using JetBrains.Annotations;

using Services;

using UI;


using UnityEngine;

using Utils;

namespace EventManagement
{
	/// <summary>
	/// Runs its flows as a cutscene when its trigger fires, then starts AfterFlows after every flow
	/// has finished.
	/// </summary>
	public class CutScene : MonoBehaviour
	{
		public List<Flow> AfterFlows = new List<Flow>();
		public bool FadeFromBlack = true;
		public List<Flow> Flows = new List<Flow>();
		public CutSceneState State;
		public Events.Event Event;
		public CutSceneTrigger Trigger;

		private void Awake()
		{
			NotificationCenter.Event.AddObserver(LevelEventWatcher);
			NotificationCenter.Event.AddObserver(EventWatcher);
		}

		private void OnDestroy()
		{
			NotificationCenter.Event.RemoveObserver(LevelEventWatcher);
			NotificationCenter.Event.RemoveObserver(EventWatcher);
		}

		private void EventWatcher(Notification notification)
		{
			// Event scenes respond to any event when Event is unset, and
			// otherwise only to that one event.
			if (Trigger != CutSceneTrigger.Event)
				return;

			var sender = notification.Sender as Events.Event;
			if (sender != null && (Event == null || sender == Event))
				OnStart();
		}

		private void LevelEventWatcher(Notification notification)
		{
			// Level start and level end scenes start on the notification named after their trigger.
			if ((Trigger == CutSceneTrigger.LevelStart || Trigger == CutSceneTrigger.LevelEnd) &&
				notification.Name == Trigger.ToString())
				OnStart();
		}

		public void Update()
		{
			if (State == CutSceneState.Processing)
			{
				// An empty Flows list counts as all done, so such a scene ends on the first Update
				// after it starts.
				if (Flows.All(flow => flow.State == FlowState.Done))
					OnEnd();
			}
		}

		[UsedImplicitly]
		public void OnStart()
		{
			// The None check keeps a scene from starting twice; the observers are taken off right
			// after for the same reason.
			if (State != CutSceneState.None)
				return;

			MusicControl.Default.TurnOff();
			if (FadeFromBlack)
			{
				// A very short fade to black followed by a two second fade back gives a blackout
				// even when the screen is visible.
				UIOverlay.Default.FadeToBlack(null, 0.1f);
				UIOverlay.Default.FadeFromBlack(null, 2);
			}

			UIOverlay.Default.BeginCutScene();
			NotificationCenter.Event.RemoveObserver(LevelEventWatcher);
			NotificationCenter.Event.RemoveObserver(EventWatcher);
			
			State = CutSceneState.Processing;
			foreach (var flow in Flows)
				flow.OnStart();
		}

		[UsedImplicitly]
		public void OnEnd()
		{
			UIOverlay.Default.EndCutScene();
			State = CutSceneState.Done;
			if (SettingsManager.Default.MusicEnabled)
				MusicControl.Default.TurnOn();

			foreach (var flow in AfterFlows)
				flow.OnStart();
		}
	}
}
