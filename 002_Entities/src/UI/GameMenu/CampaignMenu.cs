/*
 * Drives the campaign selection screen. OnActivated loads the current profile and falls back to
 * the main menu when there is none or its progress maps to no campaign. Otherwise it shows the
 * profile and difficulty, syncs the toggles and fills the chapter table. The campaign buttons
 * switch between the first and second configured campaigns, and Play records the level in the
 * profile before loading the next scene.
 */
using System;
using System.Linq;
using Configuration;
using JetBrains.Annotations;
using Serialization;
using Services;
using UI.GameMenu.Components;
using UI.GameMenu.Tables;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace UI.GameMenu
{
	public class CampaignMenu : IGameMenu 
	{
		[SerializeField] private GameMenu _gameMenu;
		[SerializeField] private CampaignsConfig _campaignsConfig;
		
		[SerializeField] private Text _profileNameText;
		[SerializeField] private Text _campaignDescriptionText;
		[SerializeField] private GameObject _gameDifficultyChoices;
		[SerializeField] private Button _orderCampaignButton;
		[SerializeField] private Button _chaosCampaignButton;
		[SerializeField] private CampaignChaptersTable _chaptersTable;
		[SerializeField] private ProgressBar _progressBar;
		
		private CampaignSave _currentProfile;
		
		private Campaign _currentCampaign;
		
		void Awake() {
			_progressBar.GetComponent<ProgressBar>().SetProgress (0);
			_progressBar.gameObject.SetActive(false);
		}

		public override void OnActivated()
		{
			_currentProfile = CampaignSave.LoadCurrent();
			
			if (_currentProfile == null)
			{
				_gameMenu.ActivateMenu(MenuEnum.Main);
				return;
			}
			
			_currentCampaign = _campaignsConfig.GetCampaignFromTotalIndex(_currentProfile.CampaignProgress);
			if (_currentCampaign == null)
			{
				_gameMenu.ActivateMenu(MenuEnum.Main);
				return;
			}
			
			// The second campaign button is interactable only once total progress reaches 8.
			_chaosCampaignButton.interactable = _currentProfile.CampaignProgress >= 8;
			_profileNameText.text = $"Profile: {_currentProfile.Name} ({SettingsManager.Default.GameDifficulty.ToString()})";
			SetupScreenForSelectedCampaign();
			
			var toggles = _gameDifficultyChoices.GetComponentsInChildren<Toggle>();
			// The toggle order among the children must follow GameDifficulty, since the toggle
			// index is the difficulty value; the toggle at index 1 is on when the difficulty casts
			// to 1.
			for (int i = 0; i < toggles.Length; i++)
			{
				toggles[i].isOn = i == (int)SettingsManager.Default.GameDifficulty;
			}
		}
	
		private void SetupScreenForSelectedCampaign()
		{
			_chaptersTable.FetchData(_currentCampaign, _currentProfile.CampaignProgress);
			_campaignDescriptionText.text = _currentCampaign.Description;
			
			// Selecting the button highlights the matching campaign; a campaign at any other index
			// selects neither.
			if(_campaignsConfig.Campaigns.IndexOf(_currentCampaign) == 0)
				_orderCampaignButton.Select();
			if(_campaignsConfig.Campaigns.IndexOf(_currentCampaign) == 1)
				_chaosCampaignButton.Select();
		}

		[UsedImplicitly]
		public void OnClickOrderCampaign()
		{
			_currentCampaign = _campaignsConfig.Campaigns[0];
			SetupScreenForSelectedCampaign();
		}
		
		public void OnClickChaosCampaign()
		{
			_currentCampaign = _campaignsConfig.Campaigns[1];
			SetupScreenForSelectedCampaign();
		}

		[UsedImplicitly]
		public void OnDifficultyChange()
		{
			var toggles = _gameDifficultyChoices.GetComponentsInChildren<Toggle>();
			// The difficulty is the index of the first toggle that is on. If none is on, IndexOf
			// returns -1 and that value is cast as is.
			SettingsManager.Default.GameDifficulty = (GameDifficulty)Array.IndexOf(toggles, toggles.FirstOrDefault(choice => choice.isOn));
			_profileNameText.text = $"Profile: {_currentProfile.Name} ({SettingsManager.Default.GameDifficulty.ToString()})";
		}
		
		[UsedImplicitly]
		public void OnClickBack()
		{
			_gameMenu.ActivateMenu(MenuEnum.Main);
		}
		
		[UsedImplicitly]
		public void OnClickProfileChange()
		{
			_gameMenu.ActivateMenu(MenuEnum.Profile);
		}

		[UsedImplicitly]
		public void OnClickPlay(SelectedCampaignLevel selectedCampaignLevel)
		{
			_currentProfile.SetLastPlayedLevel(selectedCampaignLevel.TotalIndex);
			
			// Total index 0 loads the intro scene with no context. Any other level loads the
			// briefing menu with a context built from the profile, which BriefingMenu reads to
			// pick the level.
			if (selectedCampaignLevel.TotalIndex == 0)
			{
				SceneService.Default.LoadScene(this, "Intro", null, _progressBar);
			}
			else
			{
				SceneService.Default.LoadScene
				(
					this,
					"BriefingMenu",
					MenuContext.Create(_currentProfile),
					_progressBar
				);
			}
			
		}
	}
}
