/*
 * Hides the resource bar when a LevelStart notification arrives. The observer is added in Awake
 * and removed in OnDestroy, so a destroyed listener does not stay registered.
 */
using Services;
using UI;
using UnityEngine;

namespace EventManagement {
	public class HideResourceBarOnStartEventListener : MonoBehaviour {
		private void Awake() {
			NotificationCenter.Event.AddObserver(EventTriggered, null);
		}


		private void OnDestroy() {
			NotificationCenter.Event.RemoveObserver(EventTriggered, null);
		}


		private void EventTriggered(Notification notification) {
			if (notification.Name == LevelEvents.LevelStart) {
				UIOverlay.Default.HideResourceBar();
			}
		}
	}
}
