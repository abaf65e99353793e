/*
 * Sets up a skirmish match on a map whose players are looked up by the name "Player" plus a
 * placement index, one for each entry in Placements. SetupBlankMap works in stages. It gives each
 * menu player a placement index and disables the agents of unused slots. It then configures each
 * chosen player with race data, resources, AI parts, a main building and five workers, and records
 * the pairing in _playerMapping. Finally it reads that mapping back to set ally and enemy
 * relations and to add the win objective. SetupFromSkirmishSave instead restores race, color, AI
 * config and saved heroes onto players found by their saved names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Agents;
using Assemblies.Common.Enums;
using Entities.Components;
using Fow;
using Maps;
using Supplies;
using UI.GameMenu;
using UI.GameMenu.Components;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Services
{
    /// <summary>
    /// Manages the Skirmish Game Mode
    /// </summary>
    public class SkirmishManager : MonoBehaviour
    {
        /// <summary>
        /// Skirmish Configuration
        /// </summary>
        public Configuration.SkirmishManagerConfiguration Configuration;

        /// <summary>
        /// Skirmish Paths for PVE Mode
        /// </summary>
        public List<Assemblies.Common.SkirmishPlacement> Placements = new List<Assemblies.Common.SkirmishPlacement>();

        /// <summary>
        /// Set by Awake; the Default getter only searches the scene while this is still null.
        /// </summary>
        private static SkirmishManager _default;
        /// <summary>
        /// Pairs each menu player with the Player configured for it; filled by SetupBlankMap and
        /// read back to set relations between every pair.
        /// </summary>
        private Dictionary<UI.GameMenu.Components.SkirmishPlayer, Player> _playerMapping = new Dictionary<UI.GameMenu.Components.SkirmishPlayer, Player>();

        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static SkirmishManager Default
        {
            get
            {
                // Before Awake has run, the first SkirmishManager found in the scene is cached;
                // the result is null if there is none.
                if (_default == null)
                {
                    _default = FindObjectOfType<SkirmishManager>();
                }

                return _default;
            }
        }

        public void Awake()
        {
            _default = this;
        }

        /// <summary>
        /// Builds a map from placement index to menu player in three stages. First, the human and
        /// position-locked players keep their list index. Next, the remaining players go next to
        /// teammates where possible. Last, any leftover player takes the first free placement.
        /// Players with Intelligence -1 are never placed, and a player can stay unplaced when every
        /// placement is taken.
        /// </summary>
        public void SetupBlankMap (List<SkirmishPlayer> skirmishPlayers, bool randomizeLocations)
        {
            // The key is an index into Placements and also picks the player named "Player" plus
            // that index; the value is the menu player given that slot.
            var mappedPlacements = new Dictionary<int,SkirmishPlayer>();
            // With fixed locations the human keeps the placement matching its list index. If no
            // player has Intelligence 0, no placement is reserved here.
            if (!randomizeLocations) {
                var human = skirmishPlayers.FirstOrDefault(p => p.Intelligence == 0);
                if (skirmishPlayers.Any(p => p.Intelligence == 0))
                    mappedPlacements.Add(skirmishPlayers.IndexOf(human), human);
            }

            // originIndex follows the list position of every player, skipped or not, so a locked
            // player keeps the slot matching its place in the menu list; e.g. a locked bot third
            // in the list gets placement 2.
            int originIndex = 0;
            foreach (var player in skirmishPlayers)
            {
                if ((!player.PositionLocked) || (player.Intelligence == -1) || mappedPlacements.ContainsValue(player))
                {
                    originIndex ++;
                    continue;
                }

                mappedPlacements.Add(originIndex, player);
                originIndex ++;
            }

            // Locked players leave the list here, so the IndexOf used below counts positions in
            // the shortened list; they stay in mappedPlacements and are still set up.
            skirmishPlayers.RemoveAll(player => player.PositionLocked);

            // Ordering by Team makes teammates come one after another, so each one can be put next
            // to the slot of a teammate placed just before it.
            var sortedPlayers = skirmishPlayers.Where(player => player.Intelligence != -1 && !mappedPlacements.ContainsValue(player)).OrderBy(player => player.Team);
            foreach (var skirmishPlayer in sortedPlayers)
            {
                if (mappedPlacements.Count == 0)
                {
                    // Random.Range with ints excludes the upper bound, so a random pick lies
                    // between 0 and Count-1; with fixed locations the player's list index is used
                    // instead.
                    mappedPlacements.Add(randomizeLocations ? Random.Range(0, Placements.Count) : skirmishPlayers.IndexOf(skirmishPlayer), skirmishPlayer);
                    continue;
                }

                // Looks through already mapped teammates and takes a still free index from the
                // Team list of their placement; the outer loop keeps going after a hit, so the
                // last teammate entry with a free link decides.
                int teamIndex = -1;
                foreach (var entry in mappedPlacements)
                {
                    if (mappedPlacements.ContainsValue(skirmishPlayer))
                        break;

                    if (entry.Value.Team != skirmishPlayer.Team)
                        continue;

                    foreach (var mate in Placements[entry.Key].Team)
                    {
                        if (mappedPlacements.ContainsKey(mate))
                            continue;

                        teamIndex = mate;
                        break;
                    }
                }

                // Only an index above zero is taken from the teammate search; a result of 0 or -1
                // falls through to the searches below.
                if (teamIndex > 0)
                {
                    mappedPlacements.Add(teamIndex, skirmishPlayer);
                    continue;
                }

                // The second choice is the first free placement that has at least one linked
                // placement which is free or held by a teammate, so one with an empty Team list is
                // never picked here; e.g. placement 3 linked to 1 (held by an enemy) and 4 (free)
                // is accepted.
                for (int origin = 0; origin < Placements.Count; origin++)
                {
                    if (mappedPlacements.ContainsKey(origin))
                        continue;

                    bool addedHere = false;
                    foreach (var team in Placements[origin].Team)
                    {
                        if (mappedPlacements.ContainsKey(team))
                        {
                            if (mappedPlacements[team].Team != skirmishPlayer.Team)
                            {
                                continue;
                            }
                        }

                        mappedPlacements.Add(origin, skirmishPlayer);
                        addedHere = true;
                        break;
                    }

                    if (addedHere)
                        break;
                }

                if (mappedPlacements.ContainsValue(skirmishPlayer))
                {
                    continue;
                }

                // The last resort is the first free placement of all; if every placement is taken,
                // the player gets none and is left out of the setup below.
                for (int origin = 0; origin < Placements.Count; origin++)
                {
                    if (mappedPlacements.ContainsKey(origin))
                        continue;
                    mappedPlacements.Add(origin, skirmishPlayer);
                    break;
                }
            }

            // Players whose slot got no one have all their Agent components disabled; e.g. with
            // four placements and players mapped to 0, 1 and 3, Player2 is switched off.
            for (int i = 0; i < Placements.Count; i++)
            {
                if (!mappedPlacements.ContainsKey(i))
                {
                    var playerName = "Player" + i;
                    var player = PlayerManager.Default.GetPlayerByName(playerName);
                    foreach (var component in player.GetComponents<Agent>())
                    {
                        component.enabled = false;
                    }
                }
            }

            // The placement index picks both the spawn data in Placements and the scene player by
            // name.
            foreach (var entry in mappedPlacements)
            {
                var skirmishPlayer = entry.Value;
                var placement = Placements[entry.Key];
                var playerName = "Player" + entry.Key;

                var player = PlayerManager.Default.GetPlayerByName(playerName);
                player.enabled = true;

                player.Color = skirmishPlayer.ColorName;
                // Only the human (Intelligence 0) becomes active; GetDifficultyFromIndexAi maps
                // the other values.
                player.Active = skirmishPlayer.Intelligence == 0;
                player.Race = skirmishPlayer.Race;
                player.Difficulty = GetDifficultyFromIndexAi(skirmishPlayer.Intelligence);
                // Humans share the "Player" stats group, and the others are grouped by their color
                // name.
                player.StatsGroup = skirmishPlayer.Intelligence == 0 ? "Player" : skirmishPlayer.ColorName;

                UpkeepLevel unused;
                // Every slot starts with 500 gold and 250 wood; the upkeep level these calls
                // report is not used.
                player.AddResource(EResourceType.Gold, 500, out unused);
                player.AddResource(EResourceType.Wood, 250, out unused);

                // The race config supplies the tech tree, agent configs, heroes and the building
                // and worker prefabs used below.
                var config = Configuration.GetByRace(player.Race);

                player.TechTreeConfig = config.TechTreeConfig;

                if (player.Active)
                {
                    // The camera jumps to the base position of the active player.
                    MainCamera.Default.SetOnPosition(placement.Player, false);
                }

                // Intelligence 1 and above means a bot: its tactician and Bot are turned on and
                // given a randomly chosen agent config, which is assigned even when it is null
                // after the warning.
                if (skirmishPlayer.Intelligence >= 1)
                {
                    player.GetComponent<AI.Bot.Tacticians.SkirmishTactician>().enabled = true;
                    player.GetComponent<AI.Bot.Bot>().enabled = true;

                    var agentConfig = config.GetRandomAgentConfig();

                    if (agentConfig == null)
                    {
                        UnityEngine.Debug.LogWarning("There is no skirmish agent config!");
                    }

                    player.GetComponent<AI.Bot.Bot>().GetSkirmishAgent().Config = agentConfig;

                    // Runs after TechTreeConfig is assigned above; every upgrade product found in
                    // the player's tech tree is added to the bot's allowed upgrades.
                    foreach (var child in player.TechTree.GetNodes< Configuration.Product.Upgrades.UpgradeProduct >())
                    {
                        player.GetComponent<AI.Bot.Bot>().AllowdUpgrades.Add(child.Product as Configuration.Product.Upgrades.UpgradeProduct);
                    }
                }
                else
                {
                    // Players below Intelligence 1, such as the human, get the Bot and every Agent
                    // component disabled so no AI drives them.
                    player.GetComponent<AI.Bot.Bot>().enabled = false;

                    foreach (Agent component in player.GetComponents<Agent>())
                    {
                        component.enabled = false;
                    }
                }

                foreach (var hero in config.AllowedHeroes)
                {
                    player.AllowdHeroes.Add(hero);
                }

                // The main building is given its owner before Map.Place puts it on the base
                // position.
                var mainBuildingInstance = Instantiate(config.MainBuildingProduct.Prefab);
                mainBuildingInstance.GetComponent<Loyal>().SetPlayer(player);
                Map.Default.Place(mainBuildingInstance.GetComponent<Placeable>(), placement.Player, true);

                // Five workers stand on a unit circle around placement.Peasants, 72 degrees apart:
                // i = 0 gives the offset (1, 0), i = 1 about (0.31, 0.95), and i = 4 lands at 288
                // degrees; each one faces the center.
                for (var i = 0; i < 5; i++)
                {
                    var angle = 72;
                    var inR = placement.Peasants + new Vector2(Mathf.Cos((i * angle) * Mathf.Deg2Rad), Mathf.Sin((i * angle) * Mathf.Deg2Rad));
                    var peasantInstance = Instantiate(config.WorkerProduct.Prefab);
                    Map.Default.Place(peasantInstance.GetComponent<Placeable>(), inR, true);
                    peasantInstance.GetComponent<Animated>().SetDirectionTowards(placement.Peasants);
                    peasantInstance.GetComponent<Loyal>().SetPlayer(player);
                }

                // Dictionary.Add throws on a key that is already present, so a menu player can be
                // set up only once per manager instance.
                _playerMapping.Add(skirmishPlayer, player);

                //necessary to fix fog of war issues if there are empty slots
                var fowLayer = Map.Default.GetComponent<FogOfWar>();
                if (fowLayer != null)
                {
                    // Runs once per mapped player, each time with the total player count from
                    // PlayerManager.
                    fowLayer.PresetFowData(fowLayer.ActivePlayerFogValues, PlayerManager.Default.GetAllPlayers().Count);
                }
            }

            // Relations are set for every ordered pair of mapped players, including a player with
            // itself, so both directions end up set: the same Team gives Ally and any other gives
            // Enemy.
            var creepsPlayer = PlayerManager.Default.GetPlayerByName("Creeps");
            foreach (var player in _playerMapping)
            {
                foreach (var skirmishPlayer in _playerMapping.Keys)
                {
                    if (!_playerMapping.ContainsKey(skirmishPlayer))
                        continue;

                    if (player.Key.Team == skirmishPlayer.Team)
                    {
                        PlayerManager.Default.SetRelationBetween(player.Value, _playerMapping[skirmishPlayer], Relation.Ally);
                    }
                    else
                    {
                        PlayerManager.Default.SetRelationBetween(player.Value, _playerMapping[skirmishPlayer], Relation.Enemy);
                    }

                    // When a Creeps player exists, each mapped player and the creeps are made
                    // enemies in both directions; this repeats on every inner pass with the same
                    // result.
                    if (creepsPlayer != null)
                    {
                        PlayerManager.Default.SetRelationBetween(player.Value, creepsPlayer, Relation.Enemy);
                        PlayerManager.Default.SetRelationBetween(creepsPlayer, player.Value, Relation.Enemy);
                    }
                }
            }

            // The objective goes to whichever player PlayerManager reports as active after the
            // setup above.
            AddSkirmishObjective(PlayerManager.Default.GetActive());
        }

        /// <summary>
        /// Intelligence 2 gives Medium and 3 gives Hard; any other value, including 0 and 1, gives
        /// Easy.
        /// </summary>
        private static Difficulty GetDifficultyFromIndexAi(int skirmishPlayerIntelligence)
        {
            switch (skirmishPlayerIntelligence)
            {
                case 2:
                    return Difficulty.Medium;
                case 3:
                    return Difficulty.Hard;
                default:
                    return Difficulty.Easy;
            }
        }

        /// <summary>
        /// Rebuilds skirmish player state from a save. Entries with Race.Neutral are empty slots and
        /// are skipped.
        /// </summary>
        public void SetupFromSkirmishSave(List<Serialization.SkirmishPlayerSave> skirmishPlayerSaves, string activePlayerName)
        {
            foreach (var playerSave in skirmishPlayerSaves)
            {
                if (playerSave.PlayerRace == (int)Race.Neutral)
                {
                    continue;
                }

                var player = PlayerManager.Default.GetPlayerByName(playerSave.PlayerName);
                var config = Configuration.GetByRace((Race)playerSave.PlayerRace);
                player.TechTreeConfig = config.TechTreeConfig;
                // Every player whose name differs from activePlayerName keeps its saved color as
                // its stats group. If it has a SkirmishAgent, it gets the saved agent config, or a
                // random one when no config with that name is found.
                if (player.PlayerName != activePlayerName)
                {
                    player.StatsGroup = playerSave.PlayerColor;
                    AI.Bot.Agents.SkirmishAgent agent = player.GetComponent<AI.Bot.Agents.SkirmishAgent>();
                    if (agent != null)
                    {
                        agent.Config = config.GetAgentConfigNamed(playerSave.AgentConfigName) ?? config.GetRandomAgentConfig();
                    }
                }
                else
                {
                    // The active player is marked as human, loses its AI agents and receives the
                    // skirmish objective.
                    player.Active = true;
                    player.StatsGroup = "Player";

                    foreach (Agent component in player.GetComponents<Agent>())
                    {
                        component.enabled = false;
                    }

                    AddSkirmishObjective(player);
                }

                player.Race = (Race)playerSave.PlayerRace;
                player.Color = playerSave.PlayerColor;
                // Saved entities are kept only when their Name matches a label in AllowdHeroes,
                // and duplicates by name are cut to the first one; e.g. saves named A, A, B with
                // only A allowed leave a single A.
                player.SetSavedEntities(playerSave.SavedEntities.Where(es => player.AllowdHeroes.Any(ah => ah.Label == es.Name)).GroupBy(se => se.Name).Select(group => group.First()).ToList());
            }
        }

        private void AddSkirmishObjective(Player activePlayer)
        {
            // A new GameObject carries the objective, which is mandatory, starts in progress and
            // is parented under ObjectiveManager with its local values kept (worldPositionStays
            // false).
            GameObject go = new GameObject();
            var skirmishObjective = go.AddComponent<Level.Objectives.SkirmishObjective>();
            skirmishObjective.Title = "Destroy all enemies";
            skirmishObjective.name = "SkirmishObjective";
            skirmishObjective.IsMandatory = true;
            skirmishObjective.Player = activePlayer;
            skirmishObjective.SetObjectiveState(Level.Objectives.Objective.State.InProgress);
            skirmishObjective.transform.SetParent(Level.Objectives.ObjectiveManager.Default.transform, false);
        }

        /// <summary>
        /// In the editor, blue marks the base, red the worker center and green the squad point, and
        /// yellow lines join each placement to those in its Team list; Team entries must be valid
        /// indices into Placements or the lookup throws.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (Placements == null)
                return;

            foreach (var placement in Placements)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawWireSphere(placement.Player, 1.0f);

                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(placement.Peasants, 1.0f);

                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(placement.Squad, 1.0f);

                Gizmos.color = Color.yellow;
                foreach (var team in placement.Team)
                {
                    Gizmos.DrawLine(placement.Player, Placements[team].Player);
                }
            }
        }
    }
}
