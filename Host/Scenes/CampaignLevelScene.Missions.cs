using System.Collections.Generic;
using AI.Bot;
using AI.Bot.Tacticians;
using Assemblies.Common.Enums;
using Entities;
using EventManagement.Data;
using EventManagement.Events;
using EventManagement.Flows;
using EventManagement.Flows.Management;
using Host.Configs;
using Level;
using Level.Chaos;
using Level.Order;
using Maps;
using Objects;
using Services;
using UnityEngine;
using UnityEngine.Events;

namespace Host.Scenes
{
    /// <summary>
    /// The missions' own parts of the campaign levels: each level's tacticians (one bot player each: the first is
    /// "Enemy", each other one a player named after its tactician, with a hall, a barracks and a squad of guards at a
    /// base of its own), and the level with the events and helpers (Order level 5, which has no tactician).
    /// </summary>
    public static partial class CampaignLevelScene
    {
        /// <summary>The level whose script holds the HP, kill and destruction events, the spawner, claimer and raiders.</summary>
        public const string EventsLevel = "OrderLevel05";

        /// <summary>The bases of the tactician players after "Enemy", in order.</summary>
        public static readonly Vector2[] MissionBases = { new Vector2(52, 16), new Vector2(16, 52), new Vector2(54, 54) };

        public static readonly Vector2 CampPoint = new Vector2(28, 28);
        public static readonly Vector2 RaidCamp = new Vector2(12, 44);
        public static readonly Vector2 SpawnPoint = new Vector2(44, 12);
        public static readonly Vector2 WaveDestination = new Vector2(18, 12);
        public static readonly Vector2 Forest = new Vector2(2, 8);
        public const int CaptainWoundedBelow = 200;
        public const int WavePause = 20;

        /// <summary>Each level's mission tacticians (002_Entities/src/Level/Order and Level/Chaos), by the level's scene.</summary>
        public static readonly Dictionary<string, System.Type[]> Tacticians = new Dictionary<string, System.Type[]>
        {
            { "OrderLevel02", new[] { typeof(Mission02ChaosTactician) } },
            { "OrderLevel03", new[] { typeof(Mission03ChaosTactician) } },
            { "OrderLevel04", new[] { typeof(Mission04GargoyleTactician), typeof(Mission04StrikeForceTactician), typeof(Mission04VaandTactician) } },
            { "OrderLevel06", new[] { typeof(Mission06Enemy1Tactician), typeof(Mission06Enemy2Tactician), typeof(Mission06ZallaraTactician) } },
            { "OrderLevel07", new[] { typeof(Mission07PurpleTactician), typeof(Mission07RedTactician), typeof(Mission07VaandTactician) } },
            {
                "OrderLevel08",
                new[] { typeof(Mission08BrownTactician), typeof(Mission08MandorTactician), typeof(Mission08PurpleTactician), typeof(Mission08VaandTactician) }
            },
            { "ChaosLevel06", new[] { typeof(C02M06BrownTactician), typeof(C02M06PurpleTactician), typeof(C02M06TealTactician) } }
        };

        /// <summary>
        /// The level's bot players: "Enemy" with the first tactician, then one player for each other tactician, named after
        /// it (Mission04StrikeForceTactician: "StrikeForce").
        /// </summary>
        private static List<Player> MakeMissionPlayers(string scene, PlayerManager manager, Player enemy)
        {
            var enemies = new List<Player> { enemy };
            if (!Tacticians.TryGetValue(scene, out var tacticians))
            {
                return enemies;
            }

            var colors = new[] { "Green", "Yellow", "Blue" };
            for (var i = 0; i < tacticians.Length; i++)
            {
                var player = i == 0 ? enemy : MakePlayer(manager, TacticianPlayerName(tacticians[i]), colors[i - 1], false);
                ((Tactician)player.gameObject.AddComponent(tacticians[i])).SquadSize = 3;
                if (i > 0)
                {
                    enemies.Add(player);
                }
            }

            return enemies;
        }

        /// <summary>The player a tactician drives: its class name without the mission prefix and "Tactician".</summary>
        public static string TacticianPlayerName(System.Type tactician)
        {
            var name = tactician.Name.Replace("Tactician", "");
            return name.Substring(name.StartsWith("Mission") ? 9 : 6);
        }

        /// <summary>
        /// Each player an ally of itself; the human and the hostile players enemies; the hostile players allies; the
        /// neutral ones (left out) neutral to all others.
        /// </summary>
        private static List<PlayerRelation> Relations(Player human, List<Player> hostile, List<Player> neutral)
        {
            var relations = new List<PlayerRelation> { new PlayerRelation { PlayerA = human, PlayerB = human, Relation = Relation.Ally } };
            foreach (var player in neutral)
            {
                relations.Add(new PlayerRelation { PlayerA = player, PlayerB = player, Relation = Relation.Ally });
            }

            foreach (var player in hostile)
            {
                relations.Add(new PlayerRelation { PlayerA = human, PlayerB = player, Relation = Relation.Enemy });
                relations.Add(new PlayerRelation { PlayerA = player, PlayerB = human, Relation = Relation.Enemy });
                foreach (var other in hostile)
                {
                    relations.Add(new PlayerRelation { PlayerA = player, PlayerB = other, Relation = Relation.Ally });
                }
            }

            return relations;
        }

        /// <summary>A tactician player's base: its hall, a barracks beside it, and three guards at its squad's point.</summary>
        private static void MakeMissionBase(Player player, Vector2 position)
        {
            var name = player.PlayerName;
            Place(Races.MainBuilding, player, position, name + "Hall");
            Place(Races.Barracks, player, position + new Vector2(6, 0), name + "Barracks");
            var squadPoint = position + new Vector2(0, -5);
            player.GetComponent<Bot>().Placeholders.AddGeneralPlaceholder(new GeneralUpKeepItem
            {
                Priority = 0,
                Placeholder = new Maps.Components.GeneralPlaceholder(Maps.Components.GeneralPlaceholder.PurposeType.SquadPosition, squadPoint, player)
            });
            for (var i = 0; i < 3; i++)
            {
                Place(Races.Soldier, player, squadPoint + new Vector2(i * 1.5f - 1.5f, 0), name + "Soldier");
            }
        }

        /// <summary>
        /// The events level's script: the captain wounded below 200 HP is healed (a BelowHpEvent's flow); a guard killed at
        /// the enemy's post brings a knight (a KillCollectorEvent's flow); the two jailers at the camp killed, the captives
        /// there are free (an ObjectsDestroyedEvent's flow, which also wakes the camp's UnitClaimer, handing them to the
        /// player); a UnitSpawner sends a raider at the player's base every 20 s; a SimpleUnitsAgent sends the idle
        /// raiders of the raid camp at the player's farms, else his town hall; and Jokes slows the chopping at the forest.
        /// </summary>
        private static void MakeEvents(Player human, Player raiders, Player captives, UnitFlowData captainData)
        {
            var script = captainData.transform.parent.gameObject;

            var wounded = Child<BelowHpEvent>(script, "CaptainWounded");
            wounded.UnitFlowData = captainData;
            wounded.BelowHp = CaptainWoundedBelow;
            wounded.Player = human;
            var heal = Child<Flow>(script, "CaptainWoundedFlow");
            heal.gameObject.AddComponent<RestoreEntityHitpointsFlowUnit>().Set("UnitTrigger", FlowUnitTrigger.FlowStart)
                .Set("_unitDatas", new List<UnitFlowData> { captainData });
            Starts(wounded, heal);

            var post = Child<KillCollectorEvent>(script, "GuardKilled");
            post.transform.position = EnemyBase + new Vector2(0, -5);
            post.Victim = Races.Soldier;
            post.Radius = 3;
            var knight = Child<Flow>(script, "GuardKilledFlow");
            var knightPoint = Child<FlowPlaceholder>(script, "KnightPoint");
            knightPoint.transform.position = ReinforcementPoint;
            knight.gameObject.AddComponent<PlaceUnitProductFlowUnit>().Set("UnitTrigger", FlowUnitTrigger.FlowStart)
                .Set("_unitProduct", Races.Veteran).Set("_player", human).Set("_placeholder", knightPoint);
            Starts(post, knight);

            var jailers = Child<UnitCollectionFlowData>(script, "Jailers");
            jailers.SetUnits(new[]
            {
                (Entities.Units.Unit)Place(Races.Soldier, raiders, CampPoint + new Vector2(-1.5f, -2), "Jailer"),
                (Entities.Units.Unit)Place(Races.Soldier, raiders, CampPoint + new Vector2(1.5f, -2), "Jailer")
            });
            for (var i = 0; i < 2; i++)
            {
                Place(Races.Worker, captives, CampPoint + new Vector2(i * 1.5f - 0.75f, 0), "Captive");
            }

            var claimer = new GameObject("CampClaimer");
            claimer.transform.position = CampPoint;
            claimer.AddComponent<UnitClaimer>().Set("_originalOwner", captives).Set("_newOwner", human).Set("_radius", 2.5f);
            claimer.SetActive(false);
            var freed = Child<ObjectsDestroyedEvent>(script, "JailersKilled");
            freed.UnitCollectionFlowData = jailers;
            var freedFlow = Child<Flow>(script, "CaptivesFreedFlow");
            freedFlow.DialogConfig = Dialogs;
            var freedTalk = freedFlow.gameObject.AddComponent<TalkFlowUnit>();
            freedTalk.UnitTrigger = FlowUnitTrigger.FlowStart;
            freedTalk.DialogKey = "Freed";
            freedTalk.UnitData = captainData;
            freedTalk.ShowTextBubble = true;
            Starts(freed, freedFlow);
            freed.Trigger.AddListener(() => claimer.SetActive(true));

            var spawner = new GameObject("RaiderSpawner");
            spawner.transform.position = SpawnPoint;
            spawner.AddComponent<UnitSpawner>().Set("_spawn", Races.Soldier).Set("_player", raiders).Set("_destination", WaveDestination)
                .Set("_requiresCaster", false).Set("_spawnInitialDelay", WavePause).Set("_spawnPause", WavePause);

            var raidParty = Child<UnitCollectionFlowData>(script, "RaidParty");
            raidParty.SetUnits(new[]
            {
                (Entities.Units.Unit)Place(Races.Soldier, raiders, RaidCamp, "Raider"),
                (Entities.Units.Unit)Place(Races.Soldier, raiders, RaidCamp + new Vector2(1.5f, 0), "Raider")
            });
            script.AddComponent<SimpleUnitsAgent>().Set("_unitCollectionData", raidParty).Set("_targetPlayer", human)
                .Set("_targetableBuildings", new List<Configuration.Product.BuildingProduct> { Races.Farm, Races.MainBuilding });

            for (var x = 0; x < 2; x++)
            {
                for (var y = 0; y < 6; y++)
                {
                    var tree = Object.Instantiate(Map.Default.TreePrefab);
                    tree.name = "Tree";
                    Map.Default.Place(tree, Forest + new Vector2(x, y), false);
                }
            }

            script.AddComponent<Jokes>();
        }

        /// <summary>The event's UnityEvent starts the flow (the inspector's entry calling Flow.OnStart).</summary>
        private static void Starts(EventManagement.Events.Event trigger, Flow flow)
        {
            trigger.Trigger = new UnityEvent();
            trigger.Trigger.AddListener(flow.OnStart);
        }
    }
}
