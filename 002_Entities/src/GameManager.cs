/*
 * Scene bootstrap that applies what the menu left in MenuContext. Awake restores a saved game into
 * the scene objects and configures skirmish players. Start applies the saved abilities to map
 * entities, then destroys the MenuContext object.
 */
using Entities;
using EventManagement;
using EventManagement.Events;
using EventManagement.Flows;
using Serialization.MainComponents;
using Serialization.MapComponents;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using Utils;

public class GameManager : MonoBehaviour {
    private void Awake() {
        // Restores the saved state in a fixed order (events, cutscenes, flows, placeables, camera),
        // then the skirmish setup, then the match stats. Input is unblocked on every path.
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
        if (MenuContext.Default != null && MenuContext.Default.HasGameSave) {
            // Events
            var gameEvents = ZallaraGameAssetProvider.Default.FindAllInActiveScene<EventManagement.Events.Event>();
            foreach (var eventSave in MenuContext.Default.EventSaves) eventSave.OnAwakeSetupGameEvent(gameEvents);

            // CutScenes
            var cutscenes = ZallaraGameAssetProvider.Default.FindAllInActiveScene<CutScene>();
            foreach (var cutsceneSave in MenuContext.Default.CutsceneSaves)
                cutsceneSave.OnAwakeSetupCutscene(cutscenes);

            // Flows
            var flows = ZallaraGameAssetProvider.Default.FindAllInActiveScene<Flow>();
            foreach (var flowSave in MenuContext.Default.FlowSaves) flowSave.OnAwakeSetupFlow(flows);

            // Objects
            var placeableMutatings = ZallaraGameAssetProvider.Default.FindAllInActiveScene<PlaceableMutating>();
            foreach (var placeableMutatingSave in MenuContext.Default.PlaceableMutatingSaves) placeableMutatingSave.OnAwakeSetupPlaceableMutating(placeableMutatings);

            // Camera position;
            MainCamera.Default.SetOnPosition(MenuContext.Default.SavedCameraPosition, true);
        }
        
        // A non-empty SkirmishPlayers list marks a new skirmish: the map is set up only if a
        // SkirmishManager exists, but difficulty is forced to Normal either way.
        if (MenuContext.Default != null && MenuContext.Default.SkirmishPlayers != null && MenuContext.Default.SkirmishPlayers.Count > 0)
        {
            // this is a skirmish game
            if (SkirmishManager.Default != null)
            {
                SkirmishManager.Default.SetupBlankMap(MenuContext.Default.SkirmishPlayers, MenuContext.Default.RandomizePlayerPositions);
            }
            
            SettingsManager.Default.GameDifficulty = GameDifficulty.Normal;
        }
        
        // A loaded skirmish save needs both saved players and a SkirmishManager; the saved active
        // player name is passed along.
        if (MenuContext.Default != null && MenuContext.Default.SkimirshPlayerSaves != null && MenuContext.Default.SkimirshPlayerSaves.Count > 0 && SkirmishManager.Default != null)
        {
            SkirmishManager.Default.SetupFromSkirmishSave(MenuContext.Default.SkimirshPlayerSaves, MenuContext.Default.SkirmishActivePlayerName);
        }

        // Match stats, once the skirmish save has given the players their stats groups
        if (MenuContext.Default != null && MenuContext.Default.HasGameSave) {
            foreach (var matchStatsSave in MenuContext.Default.MatchStatsSaves)
            {
                var player = PlayerManager.Default.GetPlayerByName(matchStatsSave.PlayerName);
                // Stats for a saved player name that no longer matches a player are skipped.
                if (player != null)
                {
                    GameEventsManager.Default.SetMatchStats(player, matchStatsSave.GetStoredMatchStats());
                }
            }
        }

        InputManager.UnblockInput();
    }

    private void Start() {
        // Without a MenuContext there is nothing to apply or destroy.
        if (MenuContext.Default == null) return;
        if (MenuContext.Default.HasGameSave) {
            // This runs after every Awake in the scene, so the saved abilities are applied once
            // all objects have finished their Awake set-up; only entities under the map are
            // searched.
            var units = Maps.Map.Default.GetComponentsInChildren<Entity>();
            foreach (var unitSave in MenuContext.Default.MapSave.Units) unitSave.OnStartSetupAbilities(units);
        }

        // The context object is destroyed whether or not a save was loaded.
        Destroy(MenuContext.Default.gameObject);
    }
}
