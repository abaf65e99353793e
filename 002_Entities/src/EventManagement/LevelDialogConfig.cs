/*
 * Asset holding keyed dialog lines with text and audio. Get scans the list in order, so the first
 * entry wins for a duplicate key, and an unknown key logs a warning and returns null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EventManagement {
	[System.Serializable]
	public class LevelDialog {
		public string Key;
		public string Text;
		public AudioClip Clip;
	}

	[CreateAssetMenu(menuName = "Dialog/FlowDialog")]
	public class LevelDialogConfig : ScriptableObject {
		public List<LevelDialog> Dialogs = new List<LevelDialog>();


		public LevelDialog Get(string key) {
			foreach (var dialog in Dialogs) {
				if (dialog.Key == key) {
					return dialog;
				}
			}

			Debug.LogWarningFormat("Requested dialog that does not exist: {0} ", key);
			return null;
		}
	}
}
