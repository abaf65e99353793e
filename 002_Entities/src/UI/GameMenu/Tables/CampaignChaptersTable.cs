/*
 * Lists the unlocked chapters of one campaign in a TableView and starts the chosen one. FetchData
 * turns the campaign's active levels into SelectedCampaignLevel entries with global and
 * per-campaign indices, stopping at the player's progress, and then reloads the table. The reload
 * calls back into the data source methods to size and build the rows. A play click travels from a
 * cell up to CellPlayClicked and on to the parent CampaignMenu.
 */
using System.Collections.Generic;
using Configuration;
using UI.GameMenu.Components;
using UnityEngine;

namespace UI.GameMenu.Tables
{
	public class CampaignChaptersTable : MonoBehaviour, ITableViewDataSource
	{
		[SerializeField] private CampaignsConfig _campaignsConfig;
		[SerializeField] private CampaignChapterCell _cellPrefab;
		[SerializeField] private TableView _tableView;

		private readonly List<SelectedCampaignLevel> _campaignNames = new List<SelectedCampaignLevel>();
		
		private void Awake()
		{
			_tableView.dataSource = this;
		}

		public void FetchData(Campaign currentCampaign, int totalProgress)
		{
			_campaignNames.Clear();
			if (_campaignsConfig != null && currentCampaign != null)
			{
				foreach (CampaignLevel selectedLevel in currentCampaign.CampaignLevels)
				{
					if (selectedLevel.IsActive)
					{
						int totalIndex = _campaignsConfig.GetCampaignLevelIndexTotalIndex(selectedLevel);
						int campaignLevelIndex = _campaignsConfig.GetCampaignLevelIndexFromTotalIndex(totalIndex);
						// The loop stops at the first active level whose total index is above
						// totalProgress. Example: progress 2 with levels at total indices 1, 2 and
						// 3 lists the first two.
						if (totalProgress < totalIndex)
						{
							break;
						}
						_campaignNames.Add(new SelectedCampaignLevel(currentCampaign, selectedLevel, totalIndex, campaignLevelIndex));
					}
				}
			}

			_tableView.dataSource = this;
			_tableView.ReloadData();
		}

		

		public int GetNumberOfRowsForTableView(TableView tableView)
		{
			return _campaignNames.Count;
		}

		public float GetHeightForRowInTableView(TableView tableView, int row)
		{
			// Every row uses the prefab's height.
			return (_cellPrefab.transform as RectTransform).rect.height;
		}

		public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
		{
			CampaignChapterCell cell = (CampaignChapterCell)tableView.GetReusableCell(_cellPrefab.reuseIdentifier);
			if (cell == null)
			{
				cell = Instantiate(_cellPrefab);
				cell.name = "CampaignChapterCell";
			}

			// The row number is stored in the cell so that CellPlayClicked can index
			// _campaignNames with it.
			cell.SetChapterNameName(_campaignNames[row].FullTitle, row, true);
			return cell;
		}

		public void CellPlayClicked(int row)
		{
			CampaignMenu campaignMenu = GetComponentInParent<CampaignMenu>();
			if (campaignMenu != null)
			{
				campaignMenu.OnClickPlay(_campaignNames[row]);
			}
		}
	}

	public class SelectedCampaignLevel
	{
		public readonly int TotalIndex;
		public readonly string FullTitle;

		public SelectedCampaignLevel(Campaign campaign, CampaignLevel selectedLevel, int totalIndex, int campaignLevelIndex)
		{
			TotalIndex = totalIndex;
			// The level index is printed with two digits, so 3 becomes 03.
			FullTitle = $"{campaign.Name} {campaignLevelIndex:00} ♦ {selectedLevel.Name}";
		}
	}
}
