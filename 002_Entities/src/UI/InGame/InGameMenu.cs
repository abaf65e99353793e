/*
 * Pause menu shown during a mission. Each button hides this menu and asks UIOverlay to open
 * another panel. The exit and restart buttons first go through a confirmation panel whose confirm
 * callbacks load a new scene. OnEnable works out again which buttons are usable each time the menu
 * opens.
 */
using Serialization;

namespace UI.InGame
{
using Assemblies.Common;
using Configuration;
using JetBrains.Annotations;
using Level.Objectives;
using MapEditor;
using Services;
using UI.GameMenu;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameMenu : MonoBehaviour 
{
    [SerializeField] Button _saveButton;
    [SerializeField] Button _loadButton;
    [SerializeField] Button _restartButton;

    void OnEnable()
    {
        // Save and load are disabled while a cut scene is active, and also for a custom map that
        // has no published identifier.
        _loadButton.interactable = _saveButton.interactable = !UIOverlay.Default.IsCutSceneActive();
        if (CustomMap.Default != null && string.IsNullOrEmpty(CustomMap.Default.PublishedIdentifier))
        {
            _loadButton.interactable = _saveButton.interactable = false;
        }

        // Restart is hidden in skirmish. ObjectiveManager.Default is read without a null check, so
        // it has to exist when the menu is enabled.
        _restartButton.gameObject.SetActive(!ObjectiveManager.Default.IsSkirmish);
    }

    [UsedImplicitly]
    public void OnClickExitToMainMenu()
    {
        gameObject.SetActive(false);
		UIOverlay.Default.ShowConfirmationPanel("Are you sure you want to exit to main menu?", OnConfirmExitToMain);
    }

    [UsedImplicitly]
    public void OnObjectivesClick()
    {
		gameObject.SetActive(false);
		UIOverlay.Default.ShowObjectivesMenu();
    }

    [UsedImplicitly]
    public void OnSettingsClick()
    {
        gameObject.SetActive(false);
        UIOverlay.Default.ShowSettingsMenu();
    }

    [UsedImplicitly]
    public void OnSaveGameClick()
    {
		gameObject.SetActive(false);
		UIOverlay.Default.ShowSaveGameMenu();
    }

    [UsedImplicitly]
    public void OnLoadGameClick()
    {
		gameObject.SetActive(false);
		UIOverlay.Default.ShowLoadGameMenu();
    }

    [UsedImplicitly]
    public void OnRestartClick()
    {
        gameObject.SetActive(false);
        UIOverlay.Default.ShowConfirmationPanel("Are you sure you want to restart this mission?", OnConfirmRestart);
    }

    static void OnConfirmRestart()
    {
        // With a skirmish manager present, restarting leads to the main menu. In a campaign it
        // goes back to the briefing for the current save, and with no save nothing is loaded.
        if (SkirmishManager.Default != null)
        {
            SceneService.Default.LoadScene(UIOverlay.Default, "MainMenu", null);
        }
        else
        {
            CampaignSave save = CampaignSave.LoadCurrent();
            if (save == null)
            {
                Debug.LogWarning("GameOverMenu - current campaign profile is null, cannot continue.");
                return;
            }

            SceneService.Default.LoadScene(UIOverlay.Default, "BriefingMenu", MenuContext.Create(save));
        }
    }

    static void OnConfirmExitToMain()
    {
        SceneService.Default.LoadScene(UIOverlay.Default, "MainMenu", null);
    }
}
}
