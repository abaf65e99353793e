/*
 * Shows one objective's title, prefixed with "(Optional) " when it is not mandatory, and sets the
 * toggle to its completion state.
 */
using Level.Objectives;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.InGame.Tables
{
	public class ObjectiveCell : TableViewCell
	{
		[SerializeField]
		private Toggle _completedToggle;
		[SerializeField]
		private Text _objetiveName;

		public void SetObjective(Objective objective)
		{
			if (!objective.IsMandatory)
			{
				_objetiveName.text = "(Optional) " + objective.GetTitle();
			}
			else
			{
				_objetiveName.text = objective.GetTitle();
			}
			// Only the toggle's state is set here; nothing in this class reads it back.
			_completedToggle.isOn = objective.IsComplete;
		}
	}
}
