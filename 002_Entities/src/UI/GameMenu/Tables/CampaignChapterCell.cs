/*
 * Row of the campaign chapter list with a name and a play button; a click reports the row index it
 * was given to the nearest CampaignChaptersTable above it.
 */
using JetBrains.Annotations;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Text = UnityEngine.UI.Text;

namespace UI.GameMenu.Tables
{
	public class CampaignChapterCell : TableViewCell
	{
		[SerializeField] private Button _playeButton;

		[SerializeField] private Text _chapterName;
		/// <summary>
		/// Row index into the table's chapter list, set by SetChapterNameName.
		/// </summary>
		private int _index;

		public void SetChapterNameName(string chapterName, int index, bool playEnabled)
		{
			_chapterName.text = chapterName;
			_index = index;
			_playeButton.interactable = playEnabled;
		}

		[UsedImplicitly]
		public void OnPlay()
		{
			CampaignChaptersTable table = gameObject.transform.GetComponentInParent<CampaignChaptersTable>();
			if (table != null)
			{
				table.CellPlayClicked(_index);
			}
		}
	}
}
