/*
 * Shows match statistics in a TableView, one row per stats group, with this component as the
 * table's data source. ReloadData gets the maximum stats, rebuilds the ordered list of group names
 * and asks the table to reload. The table then calls back for the row count, the row height and
 * one cell per row. Each cell reads its group's stats and receives the shared maximum.
 */
using System.Collections.Generic;
using System.Linq;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.InGame.Tables
{
	public class MatchStatsTable : MonoBehaviour, ITableViewDataSource
	{
		[SerializeField]
		private MatchStatsTableCell _cellPrefab;
		[SerializeField]
		private TableView _tableView;
		/// <summary>
		/// Result of GetMaxStats, replaced on every reload and passed to each cell as the common
		/// scale for its bars.
		/// </summary>
		private MatchStats _maxMatchStats = new MatchStats();
		private readonly List<string> _groupNames = new List<string>();

		private void Awake()
		{
			_tableView.dataSource = this;
		}

		public void ReloadData()
		{
			_maxMatchStats = GameEventsManager.Default.GetMaxStats();
			_groupNames.Clear();

			var activePlayer = PlayerManager.Default.GetActive();
			var mystatsGroup = activePlayer != null ? activePlayer.StatsGroup : null;
			// The active player's group is listed only if it has stats. The loop below skips
			// active players, groups without stats and groups already listed, so each group
			// appears once. Example: A (active, group X), B (group Y) and C (group Y) give the
			// rows X, Y.
			if (activePlayer != null && GameEventsManager.Default.GetMatchStats(mystatsGroup) != null)
			{
				_groupNames.Add(mystatsGroup);
			}
			// First add myself then everyone else
			foreach (var player in PlayerManager.Default.GetAllPlayers())
			{
				if (player.Active || GameEventsManager.Default.GetMatchStats(player.StatsGroup) == null || _groupNames.Contains(player.StatsGroup))
				{
					continue;
				}
				_groupNames.Add(player.StatsGroup);
			}

			// Setting the data source again here lets a reload work even if it runs before Awake.
			_tableView.dataSource = this;
			_tableView.ReloadData();
		}

		public int GetNumberOfRowsForTableView(TableView tableView)
		{
			return _groupNames.Count;
		}

		public float GetHeightForRowInTableView(TableView tableView, int row)
		{
			// Every row takes the prefab's RectTransform height, so all rows are equally tall.
			return(_cellPrefab.transform as RectTransform).rect.height;
		}

		public global::UI.GameMenu.Components.TableViewCell GetCellForRowInTableView(TableView tableView, int row)
		{
			var cell = tableView.GetReusableCell(_cellPrefab.reuseIdentifier) as MatchStatsTableCell;
			if (cell == null)
			{
				cell = Instantiate(_cellPrefab);
				cell.name = "MatchStatsTableCell";
			}
			// Row indices match the list built by the last ReloadData.
			var group = _groupNames[row];
			cell.SetStats(group, GameEventsManager.Default.GetMatchStats(group), _maxMatchStats);
			return cell;
		}
	}
}
