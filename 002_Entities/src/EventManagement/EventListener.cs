/*
 * Registers EventTriggered with the event notification center on Start and removes it on destroy;
 * the handler takes no action.
 */
using UnityEngine;

namespace EventManagement
{
	public class EventListener : MonoBehaviour
	{
		public void Start()
		{
			Services.NotificationCenter.Event.AddObserver(EventTriggered);
		}

		private void OnDestroy()
		{
			Services.NotificationCenter.Event.RemoveObserver(EventTriggered);
		}

		public void EventTriggered(Services.Notification notification)
		{
		}
	}
}
