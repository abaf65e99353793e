/*
 * Load-game panel that lets the player pick a saved game from a table, load or delete it, or
 * quick-load. Selecting a row stores its metadata and enables the buttons. Loading reads the save
 * through GameSaveManager and passes it to a ReloadSceneWithSavedGame overload. That overload
 * either goes through a loader scene or reloads the active scene with a MenuContext kept across
 * the load. Skirmish saves on a published custom map first wait, behind a waiting overlay, for the
 * map data from CustomMapQueryService.
 */
namespace UI.InGame
{
using System.IO;
using System.Linq;
using Configuration;
using UI.GameMenu;
using UI.GameMenu.Components;
using JetBrains.Annotations;
using Serialization;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadGameMenu : MonoBehaviour 
{
    [SerializeField] CampaignsConfig _campaignsConfig;
    [SerializeField] SkirmishMapsConfig _skirmishMapsConfig;
    [SerializeField] Tables.SavedGamesTable _savesTable;
	[SerializeField] Button _loadButton;
    [SerializeField] Button _deleteButton;
    [SerializeField] GameObject _waitingOverlay;

    GameSaveMetadata _selectedGameSaveMetadata;

    /// <summary>
    /// Clears the selection and disables load and delete while the table is rebuilt, so the buttons
    /// only come back after a new row is selected.
    /// </summary>
    public void ReloadData()
    {
		_waitingOverlay.SetActive(false);
		_savesTable.ReloadData(); 
        _selectedGameSaveMetadata = null;
		_loadButton.interactable = _deleteButton.interactable = false;
    }

    public void QuickLoad()
    {
        var save = CampaignSave.LoadCurrent();
        // A campaign mission quick save is tried first, and the skirmish quick save is looked up
        // only when there is none. Each path only opens a confirmation panel; the actual loading
        // happens in its confirm callback.
        if (save == null || GameSaveManager.Default == null) return;

        var quickLoadSave = GameSaveManager.Default.LoadCampaignMissionQuickSaveGame(_campaignsConfig, save.Identifier);
        if (quickLoadSave != null) UIOverlay.Default.ShowConfirmationPanel("Are you sure you want to quick load?", () => ReloadSceneWithSavedGame(quickLoadSave));
        if (quickLoadSave != null) return;

        var skirmishQuickSave = GameSaveManager.Default.LoadSkirmishQuickSaveGame(_skirmishMapsConfig, save.Identifier);
        if (skirmishQuickSave != null) UIOverlay.Default.ShowConfirmationPanel("Are you sure you want to quick load?", () => ReloadSceneWithSavedGame(skirmishQuickSave));
    }

    void OnEnable()
    {
        _savesTable.RowSelectAction = RowSelectAction;
    }

    void RowSelectAction(GameSaveMetadata save)
    {
        _selectedGameSaveMetadata = save;
        // A null selection disables both buttons again.
        _loadButton.interactable = _deleteButton.interactable = _selectedGameSaveMetadata != null;
    }

    [UsedImplicitly]
    public void OnClickLoad()
    {
        if (_selectedGameSaveMetadata == null) return;
        if (_selectedGameSaveMetadata.IsSkirmish)
        {
            var save = GameSaveManager.Default.LoadSkirmishSave(_selectedGameSaveMetadata);
            ReloadSceneWithSavedGame(save);
        }
        else
        {
            var save = GameSaveManager.Default.LoadCampaignMissionSave(_selectedGameSaveMetadata);
            ReloadSceneWithSavedGame(save);
        }
    }

	void ReloadSceneWithSavedGame(ZallaraCampaignMissionSave saveGame)
    {
        var campaignProfile = CampaignSave.LoadCurrent();
        if (campaignProfile != null)
        {
            // The campaign profile's last played level is set to the save's level before any scene
            // is loaded.
            campaignProfile.SetLastPlayedLevel(saveGame.LevelIndex);
        }

        // From a campaign level scene, the load goes through BriefingMenu with the save in its
        // context. Otherwise the MenuContext is kept with DontDestroyOnLoad and the active scene
        // is reloaded directly.
        if (IsCampaignScene(SceneManager.GetActiveScene().name))
        {
			_loadButton.interactable = _deleteButton.interactable = false;
			SceneService.Default.LoadScene(UIOverlay.Default, "BriefingMenu", MenuContext.Create(saveGame));
        }
        else
        {
			_loadButton.interactable = _deleteButton.interactable = false;
			DontDestroyOnLoad(MenuContext.Create(saveGame));
	        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    void ReloadSceneWithSavedGame(ZallaraSkirmishSave saveGame)
    {
        // A save on a published custom map needs that map's data first, so it takes the
        // asynchronous path.
        if (!string.IsNullOrEmpty(saveGame.PublishedIdentifier))
        {
            ReloadSceneWithSavedGame(saveGame, saveGame.PublishedIdentifier);
            return;
        }

        if (IsSkirmishScene(SceneManager.GetActiveScene().name))
        {
			_loadButton.interactable = _deleteButton.interactable = false;
            SceneService.Default.LoadScene(UIOverlay.Default, "SkirmishLoader", MenuContext.Create(saveGame));
        }
        else
        {
			_loadButton.interactable = _deleteButton.interactable = false;
			DontDestroyOnLoad(MenuContext.Create(saveGame));
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    void ReloadSceneWithSavedGame(ZallaraSkirmishSave saveGame, string publishedMapIdentifier)
    {
        _waitingOverlay.SetActive(true);
		_loadButton.interactable = _deleteButton.interactable = false;

        CustomMapQueryService.Default.SubscribeToItem(UIOverlay.Default, publishedMapIdentifier, (data) =>
        {
            if (data == null)
            {
                // With no map data, the buttons are enabled again so the player can pick another
                // save, and no scene is loaded.
                _loadButton.interactable = _deleteButton.interactable = true;
            }
            else
            {
	            SceneService.Default.LoadScene(UIOverlay.Default, "SkirmishLoader", MenuContext.Create(saveGame, data));
            }

            _waitingOverlay.SetActive(false);
        });
    }

    [UsedImplicitly]
	public void OnClickDelete() 
	{
        if (_selectedGameSaveMetadata == null) return;

        GameSaveManager.Default.DeleteSavedGame(_selectedGameSaveMetadata);
        ReloadData();
	}

    [UsedImplicitly]
    public void OnClickClose()
    {
        UIOverlay.Default.ToggleInGameMenu();
    }

    bool IsCampaignScene(string sceneName)
    {
        var briefingSceneFound = false;
        for (var i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            var scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            var sceneNameInSlot = Path.GetFileNameWithoutExtension(scenePath);
            if (sceneNameInSlot != "BriefingMenu") continue;
            briefingSceneFound = true;
            break;
        }

        // This is a campaign scene only when a scene named BriefingMenu is in the build settings
        // and the campaign config knows a level for this scene name.
        return briefingSceneFound && _campaignsConfig.GetCampaignLevelFromSceneName(sceneName) != null;
    }

    bool IsSkirmishScene(string sceneName)
    {
        var skirmishSceneFound = false;
        for (var i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            var scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            var sceneNameInSlot = Path.GetFileNameWithoutExtension(scenePath);
            if (sceneNameInSlot != "SkirmishLoader") continue;
            skirmishSceneFound = true;
            break;
        }

        // Same check as IsCampaignScene, but it needs SkirmishLoader in the build and a skirmish
        // map whose Name equals the scene name.
        return skirmishSceneFound && _skirmishMapsConfig.Maps.Any(mc => mc.Name == sceneName);
    }
}
}
