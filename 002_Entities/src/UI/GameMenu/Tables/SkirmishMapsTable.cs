/*
 * Holds the titles of the current map list for a TableView, along with the selected row index that
 * SkirmishMenu reads through SelectedIndex. ReloadWithConfig replaces the titles. A cell click
 * goes through CellSelected, which changes the index, redraws the rows and raises
 * _onSelectedMapChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace UI.GameMenu.Tables
{
	public class SkirmishMapsTable : MonoBehaviour, ITableViewDataSource
	{
		[SerializeField] private SkirmishMapCell _cellPrefab;
		[SerializeField] private TableView _tableView;
		[SerializeField] private UnityEngine.Events.UnityEvent _onSelectedMapChanged;

		private int _selectedIndex;
		private readonly List<string> _scenesNames = new List<string>();

		public int SelectedIndex => _selectedIndex;

		private void Awake()
		{
			_tableView.dataSource = this;
		}

		public int GetNumberOfRowsForTableView(TableView tableView)
		{
			return _scenesNames.Count;
		}

		public float GetHeightForRowInTableView(TableView tableView, int row)
		{
			return (_cellPrefab.transform as RectTransform).rect.height;
		}

		public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
		{
			SkirmishMapCell cell = (SkirmishMapCell)tableView.GetReusableCell(_cellPrefab.reuseIdentifier);
			if (cell == null)
			{
				cell = Instantiate(_cellPrefab);
				cell.name = "SkirmishMapCell";
			}
			cell.SetSceneName(_scenesNames[row]);
			cell.SetSelected(row == _selectedIndex);
			return cell;
		}

		public void CellSelected(string sceneName)
		{
			// Titles are compared with newlines turned into spaces to match the cell text; an
			// unknown name is ignored, and duplicate titles resolve to the first.
			int selectedIndex = _scenesNames.FindIndex(n => (n?.Replace("\n", " ")) == sceneName);
			if (selectedIndex < 0)
			{
				return;
			}
			if (_selectedIndex != selectedIndex)
			{
				_selectedIndex = selectedIndex;

				// Reloading redraws every row so that only the new one shows its toggle on before
				// listeners read the new index.
				_tableView.ReloadData();
				
				_onSelectedMapChanged.Invoke();
			}
		}

		public void ReloadWithConfig(List<MapItem> maps)
		{
			// The selected index is not reset here, so it may point past the end of the new list.
			_scenesNames.Clear();
			_scenesNames.AddRange(maps.Select(m => m.Title));
			_tableView.ReloadData();
		}
	}
}
