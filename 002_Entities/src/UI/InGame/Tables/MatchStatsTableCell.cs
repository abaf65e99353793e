/*
 * Fills one row of the match stats table with the group name and one child stat entry for each of
 * six statistics. Each value is paired with the same field of the maximum stats so its bar can be
 * scaled.
 */
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.InGame.Tables
{
	public class MatchStatsTableCell : TableViewCell
	{
		[SerializeField]
		private Text _groupName;
		[SerializeField]
		private GameObject _container;
		[SerializeField]
		private MatchStatsTableCellStat _statPrefab;

		public void SetStats(string groupName, MatchStats stats, MatchStats maxStats)
		{
			_groupName.text = groupName;

			// A reused cell still holds the entries of its previous row, so they are removed
			// before the six entries are appended in this order.
			ClearContainer();
			AddStats("Units", stats.UnitsTrained, maxStats.UnitsTrained);
			AddStats("Buildings", stats.BuildingsBuilt, maxStats.BuildingsBuilt);
			AddStats("Gold", stats.ResourcesCollected.Gold, maxStats.ResourcesCollected.Gold);
			AddStats("Wood", stats.ResourcesCollected.Wood, maxStats.ResourcesCollected.Wood);
			AddStats("Kills", stats.UnitsKilled, maxStats.UnitsKilled);
			AddStats("Razings", stats.BuildingsDestroyed, maxStats.BuildingsDestroyed);
		}

		private void AddStats(string statsName, int value, int maxValue)
		{
			var instance = Instantiate(_statPrefab);
			instance.name = statsName;
			instance.SetStats(statsName, value, maxValue);
			// Entries are parented to the container in the order they are added.
			instance.transform.SetParent(_container.transform);
		}

		private void ClearContainer()
		{
			var childCount = _container.transform.childCount;
			// Counts down from the last child so the remaining indices stay valid while children
			// are destroyed.
			for (var i = childCount - 1; i >= 0; i--)
			{
				Destroy(_container.transform.GetChild(i).gameObject);
			}
		}
	}
}
