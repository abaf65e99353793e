/*
 * Shows one named statistic with its number and a bar filled to value divided by maxValue.
 */
using UI.Elements;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.InGame.Tables
{
	public class MatchStatsTableCellStat : TableViewCell
	{
		[SerializeField]
		private Text _statName;
		[SerializeField]
		private Text _statValue;
		[SerializeField]
		private TinyBar _statBar;

		public void SetStats(string statName, int value, int maxValue)
		{
			_statName.text = statName;
			_statValue.text = "" + value;
			// A maxValue of zero or less gives an empty bar instead of a division by zero. For
			// example, 3 of 12 gives 0.25.
			_statBar.SetValue(maxValue > 0 ? value / (float)maxValue : 0);
		}
	}
}
