/*
 * Lists the saved games of the current campaign in a TableView and relays row selection.
 * ReloadData fills the list only when both the current campaign save and the GameSaveManager
 * exist, then reloads the table. A clicked cell calls CellSelected with its name. CellSelected
 * highlights the rows that have a cell and hands the matching save to RowSelectAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serialization;
using Services;
using UI.GameMenu.Components;
using UnityEngine;

namespace UI.InGame.Tables
{
	public class SavedGamesTable : MonoBehaviour, ITableViewDataSource
	{
		[SerializeField]
		private SavedGameCell _cellPrefab;
		[SerializeField]
		private TableView _tableView;
		private readonly List<GameSaveMetadata> _saves = new List<GameSaveMetadata>();
		/// <summary>
		/// Optional callback; when null, a click only changes highlighting.
		/// </summary>
		public Action<GameSaveMetadata> RowSelectAction;

		private void Awake()
		{
			_tableView.dataSource = this;
		}

		public void ReloadData()
		{
			_saves.Clear();

			var campaignSave = CampaignSave.LoadCurrent();

			if (campaignSave != null && GameSaveManager.Default != null)
			{
				_saves.AddRange(GameSaveManager.Default.GetSavedGamesMetadata(campaignSave.Identifier));
			}

			_tableView.dataSource = this;
			_tableView.ReloadData();
		}

		public int GetNumberOfRowsForTableView(TableView tableView)
		{
			return _saves.Count;
		}

		public float GetHeightForRowInTableView(TableView tableView, int row)
		{
			return(_cellPrefab.transform as RectTransform).rect.height;
		}

		public global::UI.GameMenu.Components.TableViewCell GetCellForRowInTableView(TableView tableView, int row)
		{
			var cell = tableView.GetReusableCell(_cellPrefab.reuseIdentifier) as SavedGameCell;
			if (cell == null)
			{
				cell = Instantiate(_cellPrefab);
				cell.name = "SavedGameCell";
			}
			cell.SetSavedGame(_saves[row]);
			return cell;
		}

		public void CellSelected(string saveName)
		{
			HighlightCellWithSaveName(saveName);
			if (RowSelectAction != null)
			{
				// Picks the first save with that name, so duplicate names always select the
				// earlier one. If no name matches, the callback receives null.
				RowSelectAction(_saves.FirstOrDefault(save => save.Name == saveName));
			}
		}

		public void HighlightCellWithSaveName(string saveName)
		{
			// Each row's cell is highlighted only when its save's name matches, so selecting a
			// save clears the previous highlight.
			for (var i = 0; i < _saves.Count; i++)
			{
				var item = _saves[i];
				var cell = _tableView.GetCellAtRow(i) as SavedGameCell;
				// Rows for which GetCellAtRow returns no SavedGameCell are skipped.
				if (cell != null)
				{
					cell.SetCellHighlighted(item.Name == saveName);
				}
			}
		}
	}
}
