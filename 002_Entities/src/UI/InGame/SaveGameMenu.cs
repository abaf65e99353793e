/*
 * Save panel with a name field and a table of existing saves. OnEnable proposes a name from the
 * current level and the time, and clicking a row copies that save's name into the field. Typing
 * turns the save button on or off and highlights a matching row. Saving, whether manual or quick,
 * writes under the current campaign save identifier and does nothing when there is no current
 * save.
 */
using Configuration;

namespace UI.InGame
{
using System;
using System.Linq;
using Assemblies.Common;
using JetBrains.Annotations;
using Level.Objectives;
using MapEditor;
using Serialization;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SaveGameMenu : MonoBehaviour 
{
	[SerializeField] CampaignsConfig _campaignsConfig;
	[SerializeField] SkirmishMapsConfig _skirmishMapsConfig;
    [SerializeField] InputField _nameInputField;
	[SerializeField] Tables.SavedGamesTable _savesTable;
	[SerializeField] Button _saveButton;

	public void ReloadData()
	{
        _savesTable.ReloadData();
	}

    public void QuickSave()
    {
        var save = CampaignSave.LoadCurrent();
        if (save == null) return;

        if (ObjectiveManager.Default == null || !ObjectiveManager.Default.IsSkirmish)
        {
            // With no objective manager, or outside skirmish, the campaign quick-save name is
            // used; skirmish quick saves take their name from the skirmish config.
            GameSaveManager.Default.SaveGame(GameSaveManager.Default.GetQuickSaveName(_campaignsConfig), save.Identifier);
        }
        else
        {
            GameSaveManager.Default.SaveGame(GameSaveManager.Default.GetQuickSaveName(_skirmishMapsConfig), save.Identifier);
        }
    }

    void OnEnable()
    {
        _nameInputField.text = GenerateNewName();
        _nameInputField.ActivateInputField();
		_savesTable.RowSelectAction = RowSelectAction;
    }
    
    void RowSelectAction(GameSaveMetadata save)
    {
        if (_nameInputField.text != save.Name) _nameInputField.text = save.Name;
        _nameInputField.ActivateInputField();
    }

    [UsedImplicitly]
    public void OnInput()
    {
        _saveButton.interactable = !string.IsNullOrEmpty(_nameInputField.text);
		_savesTable.HighlightCellWithSaveName(_nameInputField.text);
    }

    [UsedImplicitly]
    public void OnClickSave()
    {
		var name = _nameInputField.text;
		if (string.IsNullOrEmpty(name)) return;

        var save = CampaignSave.LoadCurrent();
        if (save == null) return;

        GameSaveManager.Default.SaveGame(name, save.Identifier);
	    UIOverlay.Default.ToggleInGameMenu();
        UIOverlay.Default.FlashMessage("<color=#00FF00>Your game was saved!</color>");
    }

	[UsedImplicitly]
	public void OnClickClose()
	{
        UIOverlay.Default.ToggleInGameMenu();
    }

    string GenerateNewName()
    {
        var sceneName = SceneManager.GetActiveScene().name;
        var levelName = _campaignsConfig.GetCampaignLevelFromSceneName(sceneName)?.Name;
        // The name is looked up in this order: the campaign level name, then the skirmish map
        // title with " [SK]", then the raw scene name. A loaded custom map replaces the last two
        // with its name and " [CM]". The local time is then appended, for example "Dunes [SK]
        // 14:05".
        if (levelName == null)
        {
            var skirmishLevel = _skirmishMapsConfig.Maps.FirstOrDefault(mc => mc.Name == sceneName);
            levelName = skirmishLevel != null ? skirmishLevel.Title + " [SK]" : sceneName;
            if (CustomMap.Default != null)
            {
                levelName = CustomMap.Default.Name + " [CM]";
            }
        }

        return levelName + $" {DateTime.Now:HH:mm}";
    }
}
}
