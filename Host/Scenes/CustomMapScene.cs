using Host.Configs;
using MapEditor;
using Services;
using UnityEngine;

namespace Host.Scenes
{
    /// <summary>
    /// The CustomMap scene: the skirmish scene's shared set, whose two players under
    /// PlayerManager become the map's two fixed slots (Neutral, Creeps), with no placements of its own, and CustomMap
    /// (tree and player prefabs, camp container, BuildConfig), which builds the map from the CustomMapContext before Map
    /// restores a saved game over it and GameManager sets the skirmish up.
    /// </summary>
    public static class CustomMapScene
    {
        public const string Name = "CustomMap";

        private static GameObject _playerPrefab;

        public static void Build()
        {
            MapEditorScene.PrepareAssets();
            SkirmishMapScene.Build(true);
            // CustomMap's Awake builds the map and creates the players and placements before Map's Awake restores a save
            // over them and GameManager's Awake sets the skirmish up.
            PlayerLoop.SetExecutionOrder(typeof(CustomMap), -250);

            var players = Object.FindObjectOfType<PlayerManager>().transform;
            for (var i = 0; i < MapEditorScene.FixedPlayerNames.Length; i++)
            {
                var player = players.GetChild(i).GetComponent<Player>();
                player.name = MapEditorScene.FixedPlayerNames[i];
                player.PlayerName = MapEditorScene.FixedPlayerNames[i];
                player.Race = Assemblies.Common.Enums.Race.Neutral;
            }

            Object.FindObjectOfType<SkirmishManager>().Placements.Clear();

            var customMap = new GameObject("CustomMap").AddComponent<CustomMap>();
            customMap.Set("_treePrefab", MapEditorScene.TreePrefab())
                .Set("_playerPrefab", PlayerPrefab())
                .Set("_campContainer", new GameObject("Camps").transform)
                .Set("_buildConfig", GameConfigs.Build);
        }

        private static GameObject PlayerPrefab()
        {
            if (_playerPrefab == null)
            {
                _playerPrefab = GameObject.CreatePrefab("Player", prefab =>
                {
                    prefab.AddComponent<Player>().ColorConfig = GameConfigs.Colors;
                    prefab.AddComponent<AI.Bot.Bot>().enabled = false;
                    prefab.GetComponent<AI.Bot.Agents.SkirmishAgent>().enabled = false;
                    prefab.AddComponent<AI.Bot.Tacticians.SkirmishTactician>().enabled = false;
                });
            }

            return _playerPrefab;
        }
    }
}
