/*
 * End-of-match menu for skirmish games. ShowVictory sets the title, plays the victory or defeat
 * sound for the active player's race when there is an active player, and reloads the match stats
 * table. Leaving returns to the map editor when the match was a custom map test, and otherwise to
 * the main menu.
 */
namespace UI.InGame
{
using Configuration;
using UI.InGame.Tables;
using JetBrains.Annotations;
using MapEditor.Context;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SkirmishOverMenu : MonoBehaviour
{
	[SerializeField] Text _titleText;
    [SerializeField] MatchStatsTable _matchStatsTable;

    [UsedImplicitly]
    public void OnClickExitToMainMenu()
    {
        if (CustomMapContext.Default != null && CustomMapContext.Default.IsTest)
        {
            SceneService.Default.LoadScene(this, "MapEditor", null);
            return;
        }

        SceneService.Default.LoadScene(this, "MainMenu", null);
    }

    public void ShowVictory(bool vicotry)
    {
        var player = PlayerManager.Default.GetActive();
        if (vicotry)
        {
            _titleText.text = "Victory!";
            if (player != null) GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.Victory, player.Race);
        }
        else
        {
            _titleText.text = "Defeat!";
            if (player != null) GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.Defeat, player.Race);
        }

        _matchStatsTable.ReloadData();
    }
}
}
