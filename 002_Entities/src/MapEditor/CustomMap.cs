/*
 * Builds a playable map at scene start from the custom map data held by CustomMapContext.Default.
 * It lays out Map.Default with the tree prefab and reads the published identifier and name. It
 * then creates or reuses one Player for each PlayerData entry and places that player's buildings
 * and units. Next it rebuilds the waypoint graph from the bot waypoints in two passes, so every
 * connection index can be resolved to a Waypoint that already exists, and places creep camps using
 * the full player list. Unless the context is a test, its object is destroyed at the end of Awake,
 * so anything needed from it must be read before that.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Bot;
using AI.Bot.Tacticians;
using Assemblies.Common;
using Configuration;
using UnityEngine;

namespace MapEditor
{
    using System;
    using Configuration;
    using Context;
    using Maps;
    using Maps.Components;
    using Pathfinding;
    using UI.GameMenu.Components;

    public class CustomMap : MonoBehaviour
    {
        [SerializeField] private GameObject _treePrefab;

        [SerializeField] private GameObject _playerPrefab;
        
        [SerializeField] private Transform _campContainer;

        [SerializeField] private BuildConfig _buildConfig;

        public CustomMap()
        {
        }

        /// <summary>
        /// Starts as the published Identifier and is replaced by CustomIdentifier when the build
        /// config has the Steam manager disabled.
        /// </summary>
        public string PublishedIdentifier { get; private set; }

        public string Name { get; private set; }

        private static CustomMap _default;

        /// <summary>
        /// Returns the instance set in Awake. Before Awake runs, it falls back to a scene search,
        /// which yields null if no CustomMap exists.
        /// </summary>
        public static CustomMap Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<CustomMap>();
                }

                return _default;
            }
        }

        public void Awake()
        {
            _default = this;
            // Runs first so that Map.Default is laid out before buildings, units, waypoints and
            // camps are placed on it below.
            CustomMapContext.Default.SetupMap(Map.Default, _treePrefab);
            PublishedIdentifier = CustomMapContext.Default.CustomMapData.PublishedMetadata.Identifier;
            if (!this._buildConfig.SteamManagerEnabled)
            {
                this.PublishedIdentifier = CustomMapContext.Default.CustomMapData.PublishedMetadata.CustomIdentifier;
            }
            Name = CustomMapContext.Default.CustomMapData.PublishedMetadata.Name;
            List<Player> players = new List<Player>();
            for (int playerIndex = 0; playerIndex < CustomMapContext.Default.CustomMapData.PlayerData.Count; playerIndex++)
            {
                PlayerData playerData = CustomMapContext.Default.CustomMapData.PlayerData[playerIndex];
                Player skirmishPlayer;
                // Entries 0 and 1 reuse the first two children of PlayerManager, so that object
                // needs at least two children that carry a Player. Every later entry gets a fresh
                // instance of the player prefab.
                if (playerIndex < 2)
                {
                    skirmishPlayer = Services.PlayerManager.Default.transform.GetChild(playerIndex).GetComponent<Player>();
                }
                else
                {
                    skirmishPlayer = Instantiate(_playerPrefab).GetComponent<Player>();
                    // Names are offset by two, so entry 2 becomes "Player0" and entry 3 becomes
                    // "Player1".
                    skirmishPlayer.gameObject.name = String.Format("Player - Player{0}", playerIndex - 2);
                    skirmishPlayer.PlayerName = string.Format("Player{0}", playerIndex - 2);
                    // The player, its Bot and its SkirmishTactician are all left disabled here;
                    // only a saved game's state, applied below, turns them on.
                    skirmishPlayer.enabled = false;
                    // Bot and SkirmishTactician are added only when the prefab lacks them, so a
                    // prefab that already carries them does not get duplicate components.
                    if (skirmishPlayer.GetComponent<Bot>() == null)
                    {
                        skirmishPlayer.gameObject.AddComponent<Bot>();
                    }
                    skirmishPlayer.GetComponent<Bot>().enabled = false;
                    if (skirmishPlayer.GetComponent<SkirmishTactician>() == null)
                    {
                        skirmishPlayer.gameObject.AddComponent<SkirmishTactician>();
                    }
                    skirmishPlayer.GetComponent<SkirmishTactician>().enabled = false;
                    // A priority-0 squad-position placeholder built from this entry's skirmish
                    // squad is added only when the Bot has no general placeholders yet.
                    if (!skirmishPlayer.GetComponent<Bot>().Placeholders.GeneralPlaceholders.Any())
                    {
                        skirmishPlayer.GetComponent<Bot>().Placeholders.AddGeneralPlaceholder(new GeneralUpKeepItem()
                        {
                            Priority = 0,
                            Placeholder = new GeneralPlaceholder(GeneralPlaceholder.PurposeType.SquadPosition, playerData.SkirmishPlacement.Squad, skirmishPlayer)
                        });
                    }
                    // The new player is parented beside the two reused players, and its placement
                    // is registered with SkirmishManager.
                    skirmishPlayer.transform.SetParent(Services.PlayerManager.Default.transform);
                    Services.SkirmishManager.Default.Placements.Add(playerData.SkirmishPlacement);
                    // The player was named after its Awake, so its saved state is applied here.
                    if (MenuContext.Default != null && MenuContext.Default.HasGameSave) MenuContext.Default.PlayersSave.OnAwakeSetupPlayer(skirmishPlayer);
                }
                // Buildings and units are placed for every entry, including the two reused
                // players.
                foreach (BuildingData buildingData in playerData.Buildings)
                {
                    MapEditorUtils.PlaceBuildingData(buildingData, skirmishPlayer, Map.Default);
                }
                foreach (UnitData unitData in playerData.Units)
                {
                    MapEditorUtils.PlaceUnitData(unitData, skirmishPlayer, Map.Default);
                }
                // The list keeps PlayerData order and is only complete after the loop, which is
                // why creep camps are placed afterwards.
                players.Add(skirmishPlayer);
            }
            // The graph's node list is emptied so it holds only the waypoints created from this
            // map's data.
            WaypointGraph.Default.Nodes.Clear();
            // Maps each data waypoint to its created component. The first pass creates every node
            // so that the second pass can resolve connections to waypoints that come later in the
            // list.
            Dictionary<MapWaypoint, Waypoint> waypoints = new Dictionary<MapWaypoint, Waypoint>();
            foreach (MapWaypoint waypoint in CustomMapContext.Default.CustomMapData.BotWaypoints)
            {
                Waypoint waypointInstance = new GameObject("Waypoint").AddComponent<Waypoint>();
                waypointInstance.transform.position = waypoint.Position;
                waypointInstance.transform.SetParent(WaypointGraph.Default.transform);
                WaypointGraph.Default.Nodes.Add(waypointInstance);
                waypoints[waypoint] = waypointInstance;
            }
            foreach (MapWaypoint waypoint in CustomMapContext.Default.CustomMapData.BotWaypoints)
            {
                // Connections hold indices into BotWaypoints; -1 stands for a waypoint that was
                // deleted and is skipped, as in the editor.
                waypoints[waypoint].Connections.AddRange(waypoint.Connections.Where(w => w >= 0).Select(w => waypoints[CustomMapContext.Default.CustomMapData.BotWaypoints[w]]));
            }
            foreach (CreepCampData creepCampData in CustomMapContext.Default.CustomMapData.CreepCamps)
            {
                // Camps receive the complete players list built above.
                MapEditorUtils.PlaceCreepCampDataData(creepCampData, players, _campContainer, null);
            }
            // In a test run the context object is kept. Otherwise it is destroyed once the map has
            // been built from it.
            if (CustomMapContext.Default != null && !CustomMapContext.Default.IsTest)
            {
                Destroy(CustomMapContext.Default.gameObject);
            }
        }
    }
}
