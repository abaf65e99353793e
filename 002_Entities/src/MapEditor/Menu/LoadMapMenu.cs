/*
 * Drives the load-map menu. Picking a row in the saved-files table enables the load and delete
 * buttons. Load, once confirmed, reads the file through ES2 and hands its text to the shared
 * CustomMapContext, which is created first if it is missing. It then records the save path,
 * deletes the working copy and reloads the active scene. Delete removes the selected file and
 * reloads the table, which also clears the selection.
 */
using System.IO;
using Assemblies.Common;
using JetBrains.Annotations;
using MapEditor.Context;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MapEditor.Menu
{
	public class LoadMapMenu : MonoBehaviour
	{
		[SerializeField] private SavedMapsTable _savesTable;
		[SerializeField] private Button _loadButton;
		[SerializeField] private Button _deleteButton;

		/// <summary>
		/// -1 means nothing is selected; it is set by ReloadData and by the table's row callback.
		/// </summary>
		private int _selectedIndex;

		public void ReloadData()
		{
			_savesTable.ReloadData();

			_selectedIndex = -1;
			_loadButton.interactable = _deleteButton.interactable = false;
		}

		private void OnEnable()
		{
			// The callback is reassigned on every enable, so the table always reports selections
			// to this instance.
			_savesTable.RowSelectAction = RowSelectAction;
		}

		private void RowSelectAction(int index)
		{
			_selectedIndex = index;
			// A negative index from the table disables both buttons.
			_loadButton.interactable = _deleteButton.interactable = _selectedIndex >= 0;
		}

		[UsedImplicitly]
		public void OnClickLoad()
		{
			FileInfo data = _savesTable.GetDataAtIndex(_selectedIndex);
			if (data == null)
			{
				return;
			}

			MapEditorMenu.Default.ShowConfirmationPanel("Unsaved progress will be lost after load!\nAre you sure?",
				() =>
				{
					// The context is marked DontDestroyOnLoad so it survives the scene reload
					// below and carries the loaded map into the new scene.
					if (CustomMapContext.Default == null)
					{
						DontDestroyOnLoad(CustomMapContext.Create());
					}
                    if (ES2.Exists(data.FullName))
                    {
                        string serializedFile = ES2.Load<string>(data.FullName);
                        if (!string.IsNullOrEmpty(serializedFile))
                        {
                            // Both buttons are disabled before the reload so a second click cannot
                            // start another load.
                            _loadButton.interactable = _deleteButton.interactable = false;
                            CustomMapContext.Default.DeserializeMapData(serializedFile);
                            CustomMapContext.Default.CurrentSavePath = MapEditor.MapEditorSavesPath.AddPath(data.Name);
                            ES2.Delete(MapEditor.WorkingCopySavePath);
                            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                        }
                    }
                });
		}

		[UsedImplicitly]
		public void OnClickDelete()
		{
			MapEditorMenu.Default.ShowConfirmationPanel("File deletion cannot be undone!\nAre you sure?",
				() =>
				{
					// The selection is read when the user confirms, not when the button is
					// clicked; if nothing is selected, nothing is deleted and the table is not
					// reloaded.
					FileInfo data = _savesTable.GetDataAtIndex(_selectedIndex);
					if (data == null)
					{
						return;
					}

                    if (ES2.Exists(data.FullName))
                    {
                        ES2.Delete(data.FullName);
                    }

                    ReloadData();
				});
		}

		[UsedImplicitly]
		public void OnClickClose()
		{
			MapEditorMenu.Default.ToggleMenu();
		}
	}
}
