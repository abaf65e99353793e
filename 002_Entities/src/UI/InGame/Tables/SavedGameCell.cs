/*
 * Shows one saved game's name and creation time. A click sends the shown name to the nearest
 * SavedGamesTable above it, which highlights rows and reports the selection.
 */
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.InGame.Tables
{
	public class SavedGameCell : TableViewCell, IPointerClickHandler
	{
		[SerializeField]
		private Color _normalColor;
		[SerializeField]
		private Color _highlightColor;
		[SerializeField]
		private Text _saveName;
		[SerializeField]
		private Text _saveDate;

		public void SetSavedGame(GameSaveMetadata gameSaveMetadata)
		{
			_saveName.text = gameSaveMetadata.Name;
			// Formats as 24-hour time followed by the day, the short month name and the four-digit
			// year.
			_saveDate.text = string.Format("{0:HH:mm dd MMM yyyy}", gameSaveMetadata.Created);
			// Resets both colors so a reused cell does not keep the highlight from its previous
			// row.
			_saveName.color = _normalColor;
			_saveDate.color = _normalColor;
		}

		public void SetCellHighlighted(bool highlighted)
		{
			_saveName.color = highlighted ? _highlightColor : _normalColor;
			_saveDate.color = highlighted ? _highlightColor : _normalColor;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			var savedGamesTable = gameObject.transform.GetComponentInParent<SavedGamesTable>();
			if (savedGamesTable != null)
			{
				// The displayed name is the key the table matches saves by.
				savedGamesTable.CellSelected(_saveName.text);
			}
		}
	}
}
