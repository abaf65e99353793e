using Placeables.Components;
using Services;
using UI;
using UnityEngine;

namespace EventManagement {
	/// <summary>
	/// Here we trigger a number of different events during a level. 
	/// 
	/// For now, the following events are triggered:
	/// 
	/// On level start:
	///  LevelStart:  Is triggered when the level starts. Is usually called at the start of a trigger, so we should be able to catch all level events
	/// </summary>
	public class LevelEvents : MonoBehaviour {
		/// <summary>
		/// Notification names shared with listeners that compare against these constants.
		/// </summary>
		public const string LevelStart = "LevelStart";
		public const string LevelEnd = "LevelEnd";
		
		/// <summary>
		/// Posted in Start, after Awake has run on scene objects, so listeners that register in
		/// Awake receive it.
		/// </summary>
		public void Start() {
			NotificationCenter.Event.PostNotification(LevelStart, this);
		}


		public void OpenSomeDoors(Interactive interactive) {

		}
	}
}
