/*
 * Keeps the SkirmishPlayer slots for the chosen map and feeds them to a TableView of
 * SkirmishPlayerCell rows. ReloadWithNumberOfPlayers builds the default slots, each cell writes
 * edits back through PlayerDataChanged, and SkirmishMenu reads the same list through GetPlayerList
 * when starting.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration;
using JetBrains.Annotations;
using Serialization;
using UI.GameMenu.Components;
using UnityEngine;
using Image = UnityEngine.UI.Image;
using Slider = UnityEngine.UI.Slider;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;
using Dropdown = UnityEngine.UI.Dropdown;

namespace UI.GameMenu.Tables
{
	public class SkirmishPlayersTable : MonoBehaviour, ITableViewDataSource
	{
		[SerializeField] private ColorConfig _colorConfig;
		[SerializeField] private SkirmishPlayerCell _cellPrefab;
		[SerializeField] private TableView _tableView;

		private string _profileName;
		
		private readonly List<SkirmishPlayer> _players = new List<SkirmishPlayer>();

		private void Awake()
		{
			_tableView.dataSource = this;
		}

		private void Start()
		{
			_tableView.dataSource = this;
		}

		public void ReloadWithNumberOfPlayers(int numberOfPlayers, int lockedActivePlayerSlot)
		{
			_profileName = CampaignSave.LoadCurrent().Name;
			_players.Clear();
			for (int i = 0; i < numberOfPlayers; i++)
			{
				// With no locked slot (-1) the human takes slot 0; otherwise the human takes the
				// locked slot, which is marked PositionLocked. The other slots start as None. Slot
				// i gets the i-th configured color and team i, so the color config needs at least
				// numberOfPlayers entries. Example: 4 slots with locked slot 2 put the human in
				// slot 2 and None in slots 0, 1 and 3.
				_players.Add(new SkirmishPlayer
				{
					Intelligence = lockedActivePlayerSlot == -1 && i == 0 || i == lockedActivePlayerSlot ? 0 : -1,
					Race = Assemblies.Common.Enums.Race.Order,
					ColorName = _colorConfig.PlayerColors[i].Name,
					Team = i,
					PositionLocked = lockedActivePlayerSlot != -1 && i == lockedActivePlayerSlot
				});
			}
			Reload();
		}

		public void Reload()
		{
			_tableView.dataSource = this;
			_tableView.ReloadData();
		}

		public int GetNumberOfRowsForTableView(TableView tableView)
		{
			return _players.Count;
		}

		public float GetHeightForRowInTableView(TableView tableView, int row)
		{
			return (_cellPrefab.transform as RectTransform).rect.height;
		}

		public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
		{
			SkirmishPlayerCell cell = (SkirmishPlayerCell)tableView.GetReusableCell(_cellPrefab.reuseIdentifier);
			if (cell == null)
			{
				cell = Instantiate(_cellPrefab);
				cell.name = "SkirmishMapCell";
			}

			var colorConfigs = new List<PlayerColor>(_colorConfig.PlayerColors.Where(pc => pc.Name != "None"));
			// Each row is offered every color except None and those held by other rows, so its own
			// color stays available. Example: with colors X, Y and Z taken by rows 0, 1 and 2, row
			// 1 sees Y plus the unused colors.
			colorConfigs.RemoveAll(c => _players.Where((v, i) => i != row).Any(p => p.ColorName == c.Name));
			cell.SetProfileName(_players[row].Intelligence == 0 ? _profileName : null, colorConfigs);
			cell.SetPlayer(_players[row], _players.Count, row);
			return cell;
		}

		public List<SkirmishPlayer> GetPlayerList()
		{
			// Returns the live list, not a copy, so the caller sees later edits.
			return _players;
		}

		public void PlayerDataChanged(SkirmishPlayer skirmishPlayer, int index)
		{
			// An index from a cell beyond the current slot count is ignored.
			if (index >= _players.Count) return;
			_players[index] = skirmishPlayer;
		}
	}
}
