/*
 * End-of-mission menu for campaign play. ShowVictory sets the title, the continue label and
 * whether the load button is visible, plays a sound for the player's race, and records the outcome
 * in _isVictory. OnClickContinue later reads that flag together with the current campaign save to
 * pick the next scene. The other handlers leave for the main menu or hand over to the load menu.
 */
namespace UI.InGame
{
using Configuration;
using JetBrains.Annotations;
using Serialization;
using UnityEngine;
using UnityEngine.UI;

public class GameOverMenu : MonoBehaviour
{
	[SerializeField] CampaignsConfig _campaignsConfig;
	[SerializeField] Button _continueButton;
	[SerializeField] Button _loadButton;
	[SerializeField] Text _titleText;
	[SerializeField] Tables.MatchStatsTable _matchStatsTable;

	bool _isVictory;

    [UsedImplicitly]
    public void OnClickExitToMainMenu()
    {
        Services.SceneService.Default.LoadScene(this, "MainMenu", null);
    }

    [UsedImplicitly]
    public void OnClickLoadGame()
    {
        gameObject.SetActive(false);
        UIOverlay.Default.ShowLoadGameMenu();
    }

    [UsedImplicitly]
    public void OnClickContinue()
    {
        CampaignSave save = CampaignSave.LoadCurrent();
        if (save == null)
        {
            Debug.LogWarning("GameOverMenu - current campaign profile is null, cannot continue.");
            return;
        }

        if (_isVictory)
        {
            // LastPlayedLevel minus one is checked as a level index. For example, with
            // LastPlayedLevel 5, if index 4 is the last level the player goes to Credits;
            // otherwise back to the briefing with the save as context.
            if (_campaignsConfig.IsLastGameLevelIndex(save.LastPlayedLevel - 1))
            {
                Services.SceneService.Default.LoadScene(this, "Credits", null);
            }
            else
            {
                Services.SceneService.Default.LoadScene(this, "BriefingMenu", GameMenu.Components.MenuContext.Create(save));
            }
        }
        else
        {
            // A defeat always returns to the briefing for the same save, which is what the Try
            // again label offers.
            Services.SceneService.Default.LoadScene(this, "BriefingMenu", GameMenu.Components.MenuContext.Create(save));
        }
    }

    public void ShowVictory(bool vicotry)
	{
		var player =  Services.PlayerManager.Default.GetActive();
		if (vicotry)
		{
			_titleText.text = "Victory!";
			_continueButton.GetComponentInChildren<Text>().text = "Continue";
			_loadButton.gameObject.SetActive(false);
			_isVictory = true;
			if (player != null) GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.Victory, player.Race);
		}
		else
		{
			_titleText.text = "Defeat!";
			_continueButton.GetComponentInChildren<Text>().text = "Try again";
			_loadButton.gameObject.SetActive(true);
			_isVictory = false;
			if (player != null) GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.Defeat, player.Race);
		}

        _matchStatsTable.ReloadData();
	}
}
}
