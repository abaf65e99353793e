/*
 * Supplies objectives to a TableView. ReloadData keeps only the objectives that are both active
 * and verbose, then the table calls back for the row count, the shared row height and a cell for
 * each row. Cells come from the table's reuse pool by the prefab's identifier, or are instantiated
 * from the prefab.
 */
using System.Collections.Generic;
using System.Linq;
using Level.Objectives;
using UI.GameMenu.Components;
using UnityEngine;

namespace UI.InGame.Tables
{
	public class ObjectivesTable : MonoBehaviour, ITableViewDataSource
	{
		[SerializeField]
		private ObjectiveCell _cellPrefab;
		[SerializeField]
		private TableView _tableView;
		private readonly List<Objective> _objectives = new List<Objective>();

		private void Awake()
		{
			_tableView.dataSource = this;
		}

		public void ReloadData()
		{
			_objectives.Clear();

			// Without an ObjectiveManager the list stays empty and the table reloads with zero
			// rows.
			if (ObjectiveManager.Default != null)
			{
				_objectives.AddRange(ObjectiveManager.Default.AllObjectives.Where(x => x.IsActive && x.Verbose).ToList());
			}

			_tableView.dataSource = this;
			_tableView.ReloadData();
		}

		public int GetNumberOfRowsForTableView(TableView tableView)
		{
			return _objectives.Count;
		}

		public float GetHeightForRowInTableView(TableView tableView, int row)
		{
			// Every row uses the prefab's height.
			return(_cellPrefab.transform as RectTransform).rect.height;
		}

		public global::UI.GameMenu.Components.TableViewCell GetCellForRowInTableView(TableView tableView, int row)
		{
			var cell = tableView.GetReusableCell(_cellPrefab.reuseIdentifier) as ObjectiveCell;
			if (cell == null)
			{
				cell = Instantiate(_cellPrefab);
				cell.name = "ObjectiveCell";
			}
			// The row indexes the list built by the last ReloadData.
			cell.SetObjective(_objectives[row]);
			return cell;
		}
	}
}
