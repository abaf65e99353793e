/*
 * Hides the resource bar, then posts the LevelStart notification when the scene starts.
 */
using Services;
using UI;
using UnityEngine;

namespace EventManagement {
	public class OrderLevel01 : MonoBehaviour {
		public const string LevelStart = "LevelStart";
		public const string LevelEnd = "LevelEnd";

		public void Start() {
			UIOverlay.Default.HideResourceBar();
			NotificationCenter.Event.PostNotification(LevelStart, this);
		}
	}
}
