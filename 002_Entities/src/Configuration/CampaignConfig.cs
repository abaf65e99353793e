/*
 * Campaign data as a ScriptableObject list of Campaigns, each holding an ordered list of
 * CampaignLevels. Most lookups flatten every level of every campaign into one running total index,
 * counting campaigns in list order and levels within each. Index 0 is the first level of the first
 * campaign. Inactive levels still take an index in these walks; only IsLastGameLevelIndex counts
 * active levels alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Configuration
{
	[CreateAssetMenu(menuName = "Campaigns Config")]
	public class CampaignsConfig : ScriptableObject
	{
		[SerializeField] private List<Campaign> _campaigns = new List<Campaign>();
		public List<Campaign> Campaigns
		{
			get { return _campaigns; }
		}
		
		/// <summary>
		/// Returns the campaign containing the level at the total index. Example: with level counts
		/// [2,3], index 3 gives the second campaign. An out-of-range or negative index returns the
		/// last campaign walked, or null when there are no campaigns.
		/// </summary>
		public Campaign GetCampaignFromTotalIndex(int index)
		{
			var curIndex = 0;
			Campaign campaign = null;
			foreach (var currentCampaign in _campaigns)
			{
				campaign = currentCampaign;
				foreach (var curCampaignLevel in currentCampaign.CampaignLevels)
				{
					if (index == curIndex)
					{
						return campaign;
					}
					curIndex++;
				}
			}
			return campaign;
		}
		
		/// <summary>
		/// Same walk, returning the level itself. An out-of-range index returns the last level of
		/// the last non-empty campaign, or null if there are no levels.
		/// </summary>
		public CampaignLevel GetCampaignLevelFromTotalIndex(int index)
		{
			var curIndex = 0;
			CampaignLevel campaignLevel = null;
			foreach (var campaign in _campaigns)
			{
				foreach (var currentCampaignLevel in campaign.CampaignLevels)
				{
					campaignLevel = currentCampaignLevel;
					if (index == curIndex)
					{
						return campaignLevel;
					}
					curIndex++;
				}
			}
			return campaignLevel;
		}
		
		/// <summary>
		/// Reverse lookup by reference equality. A level that is not found returns 0, the same
		/// value as the first level.
		/// </summary>
		public int GetCampaignLevelIndexTotalIndex(CampaignLevel campaignLevel)
		{
			var index = 0;
			foreach (var campaign in _campaigns)
			{
				foreach (var curCampaignLevel in campaign.CampaignLevels)
				{
					if (curCampaignLevel == campaignLevel)
					{
						return index;
					}
					index++;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Returns the level's position within its own campaign, counted from 1 because
		/// indexInCampaign is incremented before the check. Example: with level counts [2,3], total
		/// index 3 gives 2. An out-of-range index yields 0.
		/// </summary>
		public int GetCampaignLevelIndexFromTotalIndex(int index)
		{
			var totalIndex = 0;
			foreach (var campaign in _campaigns)
			{
				var indexInCampaign = 0;
				foreach (var curCampaignLevel in campaign.CampaignLevels)
				{
					indexInCampaign++;
					if (index == totalIndex)
					{
						return indexInCampaign;
					}
					totalIndex++;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Returns the first level, in campaign order, whose Scene equals sceneName by exact
		/// ordinal comparison, or null.
		/// </summary>
		public CampaignLevel GetCampaignLevelFromSceneName(string sceneName)
		{
			foreach (var campaign in _campaigns)
			{
				var level = campaign.CampaignLevels.FirstOrDefault(cl => cl.Scene == sceneName);
				if (level != null)
				{
					return level;
				}
			}
			return null;
		}

		/// <summary>
		/// True when the level at the total index is the last one in its campaign. An index past
		/// the end also returns true.
		/// </summary>
		public bool IsLastCampaignLevelIndex(int index)
		{
			var curIndex = 0;
			foreach (var campaign in _campaigns)
			{
				foreach (var curCampaignLevel in campaign.CampaignLevels)
				{
					if (index == curIndex)
					{
						return curCampaignLevel == campaign.CampaignLevels.Last();
					}
					curIndex++;
				}
			}
			return true;
		}

		/// <summary>
		/// Compares index with the count of active levels minus 1, e.g. 5 active levels gives true
		/// only for index 4. Because inactive levels are skipped here, this index can differ from
		/// the total index used by the other methods.
		/// </summary>
		public bool IsLastGameLevelIndex(int index)
		{
			return (Campaigns.Sum(c => c.CampaignLevels.Count(l => l.IsActive)) - 1) == index;
		}
	}

	[System.Serializable]
	public class Campaign
	{
		[SerializeField] [UsedImplicitly] private string _name;
		public           string Name => _name;

		[SerializeField, TextArea(3, 10), UsedImplicitly]
		private string _description;
		public string Description => _description;
		
		[SerializeField] [UsedImplicitly] private List<CampaignLevel> _campaignLevels = new List<CampaignLevel>();
		public List<CampaignLevel> CampaignLevels => _campaignLevels;
	}

	[System.Serializable]
	public class CampaignLevel
	{
		[SerializeField] [UsedImplicitly] private string _name;
		public           string Name => _name;

		[SerializeField] [UsedImplicitly] private string _scene;
		public           string Scene => _scene;

		[SerializeField, TextArea(3, 10), UsedImplicitly]
		private string _description;
		public string Description => _description;
		
		/// <summary>
		/// Levels start active; SetActive can switch them off.
		/// </summary>
		[SerializeField, UsedImplicitly]
		private bool _active = true;
		public bool IsActive => _active;
		

		public void SetActive(bool newActive)
		{
			_active = newActive;
		}
	}
}
