/*
 * Row of the profile list with a toggle and a name; turning the toggle on sends the shown name to
 * the parent ProfilesTable, which finds the profile by that text.
 */
using JetBrains.Annotations;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

namespace UI.GameMenu.Tables
{
	public class ProfileCell : TableViewCell
	{
		[SerializeField] private Toggle _selectedToggle;
		[SerializeField] private Text _profileName;

		public void SetProfileName(string profileName)
		{
			_profileName.text = profileName;
		}

		public void SetSelected(bool selected)
		{
			_selectedToggle.isOn = selected;
		}

		[UsedImplicitly]
		public void OnSelected()
		{
			// A toggle being switched off is ignored, so only the newly selected row reports.
			if (!_selectedToggle.isOn)
			{
				return;
			}
			ProfilesTable table = gameObject.transform.GetComponentInParent<ProfilesTable>();
			if (table != null)
			{
				table.CellSelected(_profileName.text);
			}
		}
	}
}
