/*
 * Row of the skirmish map list; a click on a row that is not selected sends its shown title to the
 * parent SkirmishMapsTable.
 */
using JetBrains.Annotations;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

namespace UI.GameMenu.Tables
{
	public class SkirmishMapCell : TableViewCell, IPointerClickHandler
	{
		[SerializeField] private Toggle _selectedToggle;
		[SerializeField] private Text _sceneName;

		public void SetSceneName(string sceneName)
		{
			// Line breaks in titles are shown as spaces, so a two-line title appears on one line;
			// SkirmishMapsTable.CellSelected applies the same replacement when it matches.
			_sceneName.text = sceneName?.Replace("\n", " ");
		}

		public void SetSelected(bool selected)
		{
			_selectedToggle.isOn = selected;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (_selectedToggle.isOn)
			{
				return;
			}
			SkirmishMapsTable table = gameObject.transform.GetComponentInParent<SkirmishMapsTable>();
			if (table != null)
			{
				table.CellSelected(_sceneName.text);
			}
		}
	}
}
