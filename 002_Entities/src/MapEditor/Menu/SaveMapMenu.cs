/*
 * Backs the save-as panel, where the user types a name or picks an existing save from
 * SavedMapsTable. Typing enables the save button and highlights a matching row, and picking a row
 * copies its name into the field. Saving sanitizes the name, replaces any ES2 file at that path
 * with the serialized map, marks it as the context's current save, drops the working copy and
 * closes through MapEditorMenu.ToggleMenu.
 */
using System.IO;
using System.Linq;
using Assemblies.Common;
using JetBrains.Annotations;
using MapEditor.Context;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Menu
{
	public class SaveMapMenu : MonoBehaviour
	{
		[SerializeField]
		private InputField _nameInputField;
		[SerializeField]
		private SavedMapsTable _savesTable;
		[SerializeField]
		private Button _saveButton;

		#region -- Public Functions --

		public void ReloadData()
		{
			_savesTable.ReloadData();
		}

		#endregion

		#region -- Menu Controls --

		private void OnEnable()
		{
			// Runs on every opening, so the name field always starts empty and the row callback is
			// rebound to this panel.
			_nameInputField.text = string.Empty;
			_nameInputField.ActivateInputField();
			_savesTable.RowSelectAction = RowSelectAction;
		}

		private void RowSelectAction(int index)
		{
			FileInfo save = _savesTable.GetDataAtIndex(index);
			string saveName = Path.GetFileNameWithoutExtension(save.Name);
			// Assigns only when the text differs; focus is restored either way.
			if (_nameInputField.text != saveName)
			{
				_nameInputField.text = saveName;
			}
			_nameInputField.ActivateInputField();
		}

		[UsedImplicitly]
		public void OnInput()
		{
			// Enables the save button only for a non-empty name. It highlights the row whose name
			// matches the text exactly.
			_saveButton.interactable = !string.IsNullOrEmpty(_nameInputField.text);
			_savesTable.HighlightCellWithSaveName(_nameInputField.text);
		}

		[UsedImplicitly]
		public void OnClickSave()
		{
			string validFileName = SanitizeName(_nameInputField.text);
			if (string.IsNullOrEmpty(validFileName))
			{
				return;
			}

			string newSavePath = MapEditor.MapEditorSavesPath.AddPath(validFileName);

			// If the save already exists, delete so we can overwrite. We do this
			// to guarantee the data gets replaced properly
			if (ES2.Exists(newSavePath))
			{
				ES2.Delete(newSavePath);
			}

			// Save to file.
			ES2.Save(CustomMapContext.Default.SerializeMapData(), newSavePath);
			// The context now points at the named save, so the working copy is no longer needed
			// and is deleted.
			CustomMapContext.Default.CurrentSavePath = newSavePath;
			ES2.Delete(MapEditor.WorkingCopySavePath);

			MapEditorMenu.Default.ToggleMenu();            
		}

		[UsedImplicitly]
		public void OnClickClose()
		{
			MapEditorMenu.Default.ToggleMenu();
		}
		#endregion

		#region -- Save --

		/// <summary>
		/// Splits on invalid file-name characters, joins the parts with underscores and trims
		/// trailing dots. For example, "maps/one." becomes "maps_one" and then "maps_one.loriamap".
		/// </summary>
		private static string SanitizeName(string proposedName)
		{
			// https://stackoverflow.com/questions/146134/how-to-remove-illegal-characters-from-path-and-filenames#147947
			string sanitized = string.Join("_", proposedName.Split(Path.GetInvalidFileNameChars(), System.StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
			// This line replaces all the directory separators with an underscore.
			sanitized = sanitized.Replace(Path.DirectorySeparatorChar, '_');

			// Marks this as a Zallara Map.
			return sanitized + ".loriamap";
		}

		#endregion
	}
}
