using System.Collections.Generic;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities;
using Entities.Components;
using EventManagement.Data;
using EventManagement.Flows;
using Host.Configs;
using Level;
using Level.Objectives;
using Maps;
using Objects;
using Placeables;
using Services;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host.Scenes
{
    /// <summary>
    /// The DotO hero-arena skirmish scene, a map of the Skirmish screen, built in code from the
    /// skirmish map's shared pieces: two slots facing each other across the map, each with an altar (its hero production)
    /// at its end, a farm in the middle and one by the altar, and a hero; a barracks by the altar whose AutoProducer keeps
    /// the slot's squad of swordsmen filled, each full squad handed to a SimpleUnitsAgent that sends it down the lane at
    /// the other slot's farms, barracks, then altar (so the squads' population comes free again for the hero); a
    /// DotOHeroAgent on each player, the kill and survival objectives, Level/SkirmishDotO with its kill rewards and the
    /// product replacement the producers read, and the overlay's floating text for the rewards.
    /// There is no SkirmishManager: the arena is authored, the menu only picks the slots' race and colour.
    /// </summary>
    public static class DotOScene
    {
        public const string Name = "DotO";

        public static readonly Vector2[] Altars = { new Vector2(8, 32), new Vector2(56, 32) };
        public static readonly Vector2[] Farms = { new Vector2(28, 32), new Vector2(36, 32) };
        public static readonly Vector2[] Heroes = { new Vector2(32, 28), new Vector2(50, 32) };
        public static readonly Vector2[] HomeFarms = { new Vector2(8, 24), new Vector2(56, 24) };
        public static readonly Vector2[] Barracks = { new Vector2(8, 40), new Vector2(56, 40) };
        public static readonly Vector2[] Rallies = { new Vector2(14, 40), new Vector2(50, 40) };
        public const int SquadSize = 2;

        /// <summary>Gold and wood for any kill, and what a building or a hero adds on top.</summary>
        public static readonly int[] BasicReward = { 10, 5 };
        public static readonly int[] BuildingReward = { 40, 20 };
        public static readonly int[] HeroReward = { 100, 50 };
        public static readonly int[] MobReward = { 20, 0 };

        public static void Build()
        {
            GameConfigs.NameLayers();
            Races.Build();
            SkirmishMapScene.SetExecutionOrder();

            var camera = SkirmishMapScene.MakeCamera();
            var map = SkirmishMapScene.MakeMap();
            SkirmishMapScene.MakeObject("AstarPath", typeof(AstarPath));
            var manager = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            manager.ColorConfig = GameConfigs.Colors;
            var players = new[] { MakePlayer(manager, 0), MakePlayer(manager, 1) };
            manager.PlayerRelations = new List<PlayerRelation>
            {
                new PlayerRelation { PlayerA = players[0], PlayerB = players[0], Relation = Relation.Ally },
                new PlayerRelation { PlayerA = players[1], PlayerB = players[1], Relation = Relation.Ally },
                new PlayerRelation { PlayerA = players[0], PlayerB = players[1], Relation = Relation.Enemy },
                new PlayerRelation { PlayerA = players[1], PlayerB = players[0], Relation = Relation.Enemy }
            };
            SkirmishMapScene.MakeObject("GameAssetProvider", typeof(ZallaraGameAssetProvider)).GetComponent<ZallaraGameAssetProvider>()
                .Set("_assets", GameConfigs.Assets);
            SkirmishMapScene.MakeControl(camera);
            SkirmishMapScene.MakeServices();
            var overlay = SkirmishMapScene.MakeOverlay();
            // The kill rewards' floating text over the victim.
            overlay.Set("_worldFlashTextPrefab", GameObject.CreatePrefab("WorldFlashText", prefab =>
            {
                var rect = prefab.AddComponent<RectTransform>();
                rect.sizeDelta = new Vector2(200, 30);
                var text = new GameObject("Text", typeof(RectTransform)).AddComponent<UnityEngine.UI.Text>();
                text.transform.SetParent(prefab.transform, false);
                prefab.AddComponent<UI.Elements.WorldFlashText>().Set("_text", text).Set("_rectTransform", rect);
            }));

            map.Reconstruct();
            var level = new GameObject("Level");
            for (var i = 0; i < players.Length; i++)
            {
                Place(Races.Altar.Prefab, players[i], Altars[i]);
                Place(Races.Farm.Prefab, players[i], Farms[i]);
                Place(Races.Farm.Prefab, players[i], HomeFarms[i]);
                Place(Races.Hero.Prefab, players[i], Heroes[i]);
                // The hero agent's way across the arena: from its own altar towards the other's.
                var start = Placeholder(level, "HeroStart" + i, Altars[i]);
                var enemyStart = Placeholder(level, "EnemyStart" + i, Altars[1 - i]);
                players[i].GetComponent<DotOHeroAgent>().Set("_player", players[i]).Set("_heroStartPlaceholder", start)
                    .Set("_enemyStartPlaceholder", enemyStart);
            }

            for (var i = 0; i < players.Length; i++)
            {
                MakeSquadProducer(level, players[i], players[1 - i], i);
            }

            var objectives = new GameObject("ObjectiveManager");
            objectives.AddComponent<ObjectiveManager>().Set("_campaignLevel", -1);
            var kill = Child<EntityKillObjective>(objectives, "DestroyAltar");
            kill.Title = "Destroy the enemy altar";
            kill.IsMandatory = true;
            kill.Set("_state", Objective.State.InProgress);
            var keep = Child<EntitySurvivalObjective>(objectives, "KeepAltar");
            keep.Title = "Your altar must stand";
            keep.IsMandatory = true;
            keep.Set("_state", Objective.State.InProgress).Set("_dependsOnObjectives", new List<Objective> { kill });

            var slots = new List<UnitFlowData>();
            for (var i = 0; i < players.Length; i++)
            {
                var slot = Child<UnitFlowData>(level, "Slot" + i);
                slot.SetPlayer(players[i]);
                slots.Add(slot);
            }

            var dotO = Child<SkirmishDotO>(level, "SkirmishDotO");
            dotO.Set("_colorConfig", GameConfigs.Colors).Set("_players", slots)
                .Set("_orderHeroProducts", new List<HeroProduct> { Races.Hero })
                .Set("_chaosHeroProducts", new List<HeroProduct> { Races.Hero })
                .Set("_killRewards", Rewards()).Set("_chaosProductReplacements", new List<ChaosProductReplacement> { SameSoldier() });

            SkirmishMapScene.MakeObject("EventSystem", typeof(EventSystem));
            SkirmishMapScene.MakeObject("GameManager", typeof(GameManager));
        }

        private static Player MakePlayer(PlayerManager manager, int slot)
        {
            var go = new GameObject("Player" + slot);
            go.transform.SetParent(manager.transform);
            var player = go.AddComponent<Player>();
            player.PlayerName = "Player" + slot;
            player.ColorConfig = GameConfigs.Colors;
            player.Race = Race.Order;
            player.InitialGoldAmount = 500;
            player.InitialWoodAmount = 250;
            player.TechTreeConfig = Races.TechTree;
            go.AddComponent<DotOHeroAgent>().enabled = false;
            return player;
        }

        private static void Place(GameObject prefab, Player owner, Vector2 position)
        {
            var instance = Object.Instantiate(prefab);
            instance.name = prefab.name;
            instance.GetComponent<Loyal>().Set("_player", owner);
            Map.Default.Place(instance.GetComponent<Placeable>(), position, false);
        }

        /// <summary>
        /// The slot's barracks, the AutoProducer beside it that keeps its squad (SquadSize swordsmen) filled, and the
        /// SimpleUnitsAgent that takes each full squad and sends it at the other slot's buildings.
        /// </summary>
        private static void MakeSquadProducer(GameObject level, Player player, Player other, int slot)
        {
            Place(Races.Barracks.Prefab, player, Barracks[slot]);
            var producer = Child<AutoProducer>(level, "AutoProducer" + slot);
            producer.transform.position = Barracks[slot];
            var squad = new List<UnitFlowData>();
            for (var i = 0; i < SquadSize; i++)
            {
                var member = Child<UnitFlowData>(producer.gameObject, "Squad" + slot + "Member" + i);
                member.SetPlayer(player);
                member.SetUnitProduct(Races.Soldier);
                squad.Add(member);
            }

            var lane = Child<UnitCollectionFlowData>(producer.gameObject, "Lane" + slot);
            var agent = producer.gameObject.AddComponent<SimpleUnitsAgent>().Set("_unitCollectionData", lane).Set("_targetPlayer", other)
                .Set("_targetableBuildings", new List<BuildingProduct> { Races.Farm, Races.Barracks, Races.Altar });
            var completed = new AutoProducerCompletedUnityEvent();
            completed.AddListener(agent.AddUnits);
            producer.Set("_productionList", squad).Set("_productionLookupRadius", 3f)
                .Set("_rallypointPlaceholder", Placeholder(level, "Rally" + slot, Rallies[slot])).Set("_onProductionCompleteEvent", completed);
        }

        /// <summary>The Chaos slot's swordsman is the same product (Races has one set for both races).</summary>
        private static ChaosProductReplacement SameSoldier()
        {
            object replacement = new ChaosProductReplacement();
            replacement.Set("_orderProduct", Races.Soldier).Set("_chaosProduct", Races.Soldier);
            return (ChaosProductReplacement)replacement;
        }

        private static FlowPlaceholder Placeholder(GameObject parent, string name, Vector2 position)
        {
            var placeholder = Child<FlowPlaceholder>(parent, name);
            placeholder.transform.position = position;
            return placeholder;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static KillRewards Rewards()
        {
            object rewards = new KillRewards();
            rewards.Set("_basicKillReward", Reward(BasicReward)).Set("_buildingKillReward", Reward(BuildingReward))
                .Set("_heroKillReward", Reward(HeroReward)).Set("_mobKillReward", Reward(MobReward));
            return (KillRewards)rewards;
        }

        private static KillReward Reward(int[] goldAndWood)
        {
            object reward = new KillReward();
            reward.Set("_gold", goldAndWood[0]).Set("_wood", goldAndWood[1]);
            return (KillReward)reward;
        }
    }
}
