/*
 * Runs the briefing screen before a campaign level. Start reads the level index from
 * MenuContext.Default and fills the title, description and graphics from the campaigns config. It
 * then has SceneService load the level in the background with the context object and progress bar.
 * The completion callback keeps the load operation, and the level activates when
 * allowSceneActivation is set: at once if the context asks to start loading, otherwise on Play, or
 * when leaving to the main menu.
 */
using System.Collections.Generic;
using Configuration;
using JetBrains.Annotations;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.GameMenu
{
	public class BriefingMenu : MonoBehaviour
	{
		[SerializeField] private CampaignsConfig _campaignsConfig;
		[SerializeField] private Button _playButton;
		[SerializeField] private Text _titleText;
		[SerializeField] private Text _descriptionText;
		[SerializeField] private ProgressBar _progressBar;
		[SerializeField] private Image _backgroundImage;
		[SerializeField] private Image _positionIndicatorImage;
		[SerializeField] private List<BriefingGraphics> _briefingGraphics;

		private MenuContext _context;
		private string _nextSceneName;
		private AsyncOperation _sceneLoadedOperation;

		void Start () {
			_context = MenuContext.Default;
			if (_context != null && _campaignsConfig != null)
			{
				var currentCampaign = _campaignsConfig.GetCampaignFromTotalIndex (_context.CampaignLevelIndex);
				var campaignLevel = _campaignsConfig.GetCampaignLevelFromTotalIndex (_context.CampaignLevelIndex);
				var indexMissionInCampaign = _campaignsConfig.GetCampaignLevelIndexFromTotalIndex (_context.CampaignLevelIndex);
				
				_nextSceneName = campaignLevel.Scene;
				
				// Example: campaign "Name", mission index 3 and level "Level" give "Name 03 ♦
				// Level", because :00 pads to two digits.
				_titleText.text = $"{currentCampaign.Name} {indexMissionInCampaign:00} ♦ {campaignLevel.Name}";
				_descriptionText.text = campaignLevel.Description;
				
				SetupBriefingGraphics(_context.CampaignLevelIndex);
			}
			
			_progressBar.SetProgress (0);
			_progressBar.gameObject.SetActive (false);

			_sceneLoadedOperation = null;
			// Play stays disabled until the callback supplies the operation, since OnClickPlay
			// does nothing without it.
			_playButton.interactable = false;
			SceneService.Default.LoadScene (this, _nextSceneName, _context.gameObject, _progressBar, operation =>
			{
				_sceneLoadedOperation = operation;
				if (_context != null && _context.StartLoadingLevel)
				{
					OnClickPlay ();
				}
				else
				{
					_playButton.interactable = true;
				}
			});
		}
		
		private void SetupBriefingGraphics(int contextCampaignLevelIndex)
		{
			// Graphics are indexed by total level index; levels past the list keep the scene's own
			// images.
			if (contextCampaignLevelIndex < _briefingGraphics.Count)
			{
				var graphics = _briefingGraphics[contextCampaignLevelIndex];
				_backgroundImage.sprite = graphics.BackgroundImage;
				_positionIndicatorImage.sprite = graphics.IndicatorImage;
				// The indicator takes the placeholder's world position, so the placeholder only
				// marks where to draw.
				_positionIndicatorImage.transform.position = graphics.PositionPlaceholder.transform.position;
			}
		}

		[UsedImplicitly]
		public void OnClickToMainMenu() {
			_playButton.interactable = false;
			// Stops this menu's coroutines, including a running background load, and releases the held
			// level load, which would stall the queue; the main menu then replaces the level at once.
			StopAllCoroutines();
			if (_sceneLoadedOperation != null) _sceneLoadedOperation.allowSceneActivation = true;
			UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
		}

		[UsedImplicitly]
		public void OnClickPlay()
		{
			if (_sceneLoadedOperation != null)
			{
				// Disabled so Play cannot be used again once activation is released; a click
				// before loading finishes is ignored.
				_playButton.interactable = false;
				_sceneLoadedOperation.allowSceneActivation = true;
			}
		}
		
	}

	/// <summary>
	/// Images for one level, edited in the inspector and read-only from code.
	/// </summary>
	[System.Serializable]
	public struct BriefingGraphics
	{
		[UsedImplicitly][SerializeField] private Sprite _backgroundImage;
		[UsedImplicitly][SerializeField] private Sprite _indicatorImage;
		[UsedImplicitly][SerializeField] private GameObject _positionPlaceholder;
		
		public Sprite BackgroundImage => _backgroundImage;
		public Sprite IndicatorImage => _indicatorImage;
		public GameObject PositionPlaceholder => _positionPlaceholder;
	}
}
