/*
 * Lists saved campaign profiles, newest first, in a TableView and tracks which one is selected.
 * Rows are identified by a display string made of the name and the save time, which ProfileCell
 * sends back through CellSelected to move the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serialization;
using UI.GameMenu.Components;
using UnityEngine;

namespace UI.GameMenu.Tables
{
	public class ProfilesTable : MonoBehaviour, ITableViewDataSource
	{
		[SerializeField] private ProfileCell _cellPrefab;
		[SerializeField] private TableView _tableView;

		private int _selectedIndex;
		private readonly List<CampaignSave> _profiles = new List<CampaignSave>();

		/// <summary>
		/// Null when the index is at or past the end, for example when no saves exist.
		/// </summary>
		public CampaignSave SelectedProfile => _selectedIndex < _profiles.Count ? _profiles[_selectedIndex] : null;

		private void Start()
		{
			_selectedIndex = 0;

			_tableView.dataSource = this;
			FetchData();
		}

		private void FetchData()
		{
			_profiles.Clear();
			// Sorted by LastSaved in descending order, so index 0, the default selection, is the
			// most recently saved profile.
			_profiles.AddRange(CampaignSave.GetCampaignSaveList().OrderByDescending(x => x.LastSaved));

			_tableView.dataSource = this;
			_tableView.ReloadData();
		}

		public int GetNumberOfRowsForTableView(TableView tableView)
		{
			return _profiles.Count;
		}

		public float GetHeightForRowInTableView(TableView tableView, int row)
		{
			return (_cellPrefab.transform as RectTransform).rect.height;
		}

		public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
		{
			ProfileCell cell = (ProfileCell)tableView.GetReusableCell(_cellPrefab.reuseIdentifier);
			if (cell == null)
			{
				cell = Instantiate(_cellPrefab);
				cell.name = "ProfileCell";
			}

			cell.SetProfileName(GetProfileName(_profiles[row]));
			cell.SetSelected(row == _selectedIndex);
			return cell;
		}

		public void CellSelected(string sceneName)
		{
			// The match uses the same name-plus-time string shown in the cell, so two profiles
			// with equal strings resolve to the first one.
			int selectedIndex = _profiles.Select(GetProfileName).ToList().IndexOf(sceneName);
			if (_selectedIndex != selectedIndex)
			{
				_selectedIndex = selectedIndex;
				_tableView.ReloadData();	
			}
		}

		public void SelectFirst()
		{
			_selectedIndex = 0;
			FetchData();
			_tableView.ReloadData();
		}

		private string GetProfileName(CampaignSave campaignSave)
		{
			return $"{campaignSave.Name} {campaignSave.LastSaved}";
		}
	}
}
