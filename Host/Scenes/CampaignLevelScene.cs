using System.Collections.Generic;
using AI.Bot;
using AI.Bot.Agents;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities;
using Entities.Components;
using EventManagement;
using EventManagement.Data;
using EventManagement.Events;
using EventManagement.Flows;
using EventManagement.Flows.Management;
using Host.Configs;
using Level.Objectives;
using Level.Order;
using Maps;
using Objects;
using Services;
using UI.BottomPanel;
using UI.Elements;
using UI.InGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// A small campaign level, built in code: the shared in-game set of the skirmish map, the
    /// authored players (the human "Player" and the scripted "Enemy", a bot), the level's
    /// objectives (defeat the enemy's guards; keep the captain alive), LevelEvents with an intro cut-scene and its dialogue,
    /// a timed reinforcement cut-scene, a scout trigger with its flow, a hint, and the level's dialog config; the player's
    /// campaign hero, carried between levels; the enemy's barracks and squad point. The Chaos campaign's levels have
    /// other objectives (destroy the enemy and hold out, keep your base).
    /// Each level of GameConfigs.Campaigns has a scene of its own built here for its number: its mission's tacticians
    /// and, in one level, the mission's events and helpers (CampaignLevelScene.Missions.cs); in another, a transport
    /// drop (CampaignLevelScene.Drop.cs).
    /// </summary>
    public static partial class CampaignLevelScene
    {
        public static readonly Vector2 PlayerBase = new Vector2(12, 12);
        public static readonly Vector2 EnemyBase = new Vector2(40, 40);
        public static readonly Vector2 ScoutPoint = new Vector2(24, 12);
        public static readonly Vector2 ReinforcementPoint = new Vector2(16, 8);
        public static readonly Vector2 HintPoint = new Vector2(16, 20);
        public const float ReinforcementTime = 5f;
        public const float HoldOutTime = 4f;

        private static LevelDialogConfig _dialogs;
        private static bool _orderSet;

        public static LevelDialogConfig Dialogs => _dialogs ? _dialogs : (_dialogs = MakeDialogs());

        /// <summary>Builds the level of this number (from 1, counted across the campaigns).</summary>
        public static void Build(int level)
        {
            var scene = GameConfigs.Campaigns.GetCampaignLevelFromTotalIndex(level - 1).Scene;
            GameConfigs.NameLayers();
            Races.Build();
            SkirmishMapScene.SetExecutionOrder();
            if (!_orderSet)
            {
                _orderSet = true;
                // The level's start notice goes out after every other Start has run (its listeners start listening there).
                PlayerLoop.SetExecutionOrder(typeof(LevelEvents), 50);
            }

            var camera = SkirmishMapScene.MakeCamera();
            camera.transform.position = new Vector3(PlayerBase.x, PlayerBase.y, -10);
            var map = SkirmishMapScene.MakeMap();
            SkirmishMapScene.MakeObject("AstarPath", typeof(AstarPath));
            var players = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            players.ColorConfig = GameConfigs.Colors;
            var human = MakePlayer(players, "Player", "Red", true);
            // The level's player is of its campaign's race.
            human.Race = scene.StartsWith(Race.Chaos.ToString()) ? Race.Chaos : Race.Order;
            var enemy = MakePlayer(players, "Enemy", "Blue", false);
            var enemies = MakeMissionPlayers(scene, players, enemy);
            var hostile = new List<Player>(enemies);
            var neutral = new List<Player>();
            Player raiders = null, captives = null;
            if (scene == EventsLevel)
            {
                // The events level's raiders and the captives they hold: players without a bot.
                raiders = MakePlayer(players, "Raiders", "Green", false, false);
                captives = MakePlayer(players, "Captives", "Yellow", false, false);
                hostile.Add(raiders);
                neutral.Add(captives);
            }

            players.PlayerRelations = Relations(human, hostile, neutral);
            SkirmishMapScene.MakeObject("GameAssetProvider", typeof(ZallaraGameAssetProvider)).GetComponent<ZallaraGameAssetProvider>()
                .Set("_assets", GameConfigs.Assets);
            SkirmishMapScene.MakeControl(camera);
            SkirmishMapScene.MakeServices();
            var overlay = SkirmishMapScene.MakeOverlay();
            CompleteOverlay(overlay);

            // The authored entities.
            map.Reconstruct();
            Place(Races.MainBuilding, human, PlayerBase, "TownHall");
            for (var i = 0; i < 3; i++)
            {
                Place(Races.Worker, human, PlayerBase + new Vector2(i * 1.5f - 1.5f, 5), "Peasant");
            }

            var captain = Place(Races.Soldier, human, PlayerBase + new Vector2(5, 3), "Captain");
            // The campaign's hero: carried from level to level (the player allows him; his save is read on waking).
            human.AllowdHeroes.Add(Races.Hero);
            Place(Races.Hero, human, PlayerBase + new Vector2(-5, 3), "Cyran").GetComponent<Heroic>().Set("_heroicType", HeriocType.Campaign);
            Place(Races.Soldier, human, PlayerBase + new Vector2(6, 3), "Soldier");
            Place(Races.MainBuilding, enemy, EnemyBase, "EnemyHall");
            // The enemy's barracks, where its army agent fills its squad, and the squad's gathering point by the guards.
            Place(Races.Barracks, enemy, EnemyBase + new Vector2(6, 0), "EnemyBarracks");
            enemy.GetComponent<Bot>().Placeholders.AddGeneralPlaceholder(new GeneralUpKeepItem
            {
                Priority = 0,
                Placeholder = new Maps.Components.GeneralPlaceholder(Maps.Components.GeneralPlaceholder.PurposeType.SquadPosition, EnemyBase + new Vector2(0, -5), enemy)
            });
            var guards = new List<Entity>();
            for (var i = 0; i < 3; i++)
            {
                guards.Add(Place(Races.Soldier, enemy, EnemyBase + new Vector2(i * 1.5f - 1.5f, -5), "EnemySoldier"));
            }

            var mine = Object.Instantiate(Races.GoldMine.Prefab);
            mine.name = "GoldMine";
            map.Place(mine.GetComponent<Placeable>(), PlayerBase + new Vector2(0, -8), false);

            for (var i = 1; i < enemies.Count; i++)
            {
                MakeMissionBase(enemies[i], MissionBases[i - 1]);
            }

            if (GameConfigs.Campaigns.GetCampaignFromTotalIndex(level - 1).Name == "Chaos")
            {
                MakeChaosObjectives(level, human, enemy);
            }
            else
            {
                MakeObjectives(level, guards, captain);
            }

            var captainData = MakeScript(human, captain);
            if (scene == EventsLevel)
            {
                MakeEvents(human, raiders, captives, captainData);
            }

            if (scene == DropLevel)
            {
                MakeDrop(human, captainData.transform.parent.gameObject);
            }

            SkirmishMapScene.MakeObject("EventSystem", typeof(EventSystem));
            SkirmishMapScene.MakeObject("GameManager", typeof(GameManager));
        }

        private static Player MakePlayer(PlayerManager manager, string name, string color, bool active, bool bot = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(manager.transform);
            var player = go.AddComponent<Player>();
            player.PlayerName = name;
            player.ColorConfig = GameConfigs.Colors;
            player.Color = color;
            player.Race = Race.Order;
            player.Active = active;
            player.StatsGroup = active ? "Player" : color;
            player.InitialGoldAmount = 500;
            player.InitialWoodAmount = 250;
            player.TechTreeConfig = Races.TechTree;
            if (!active && bot)
            {
                // The scripted enemy: a bot, driven by its mission's tactician where it has one, not by the skirmish agent.
                go.AddComponent<Bot>();
                go.GetComponent<SkirmishAgent>().enabled = false;
            }

            return player;
        }

        private static Entity Place(Product product, Player owner, Vector2 position, string name)
        {
            var instance = Object.Instantiate(product is UnitProduct unit ? unit.Prefab : ((BuildingProduct)product).Prefab);
            instance.name = name;
            instance.GetComponent<Loyal>().Set("_player", owner);
            Map.Default.Place(instance.GetComponent<Placeable>(), position, false);
            return instance.GetComponent<Entity>();
        }

        private static void MakeObjectives(int level, List<Entity> guards, Entity captain)
        {
            var go = new GameObject("ObjectiveManager");
            go.AddComponent<ObjectiveManager>().Set("_campaignLevel", level);
            var kill = Child<EntityKillObjective>(go, "DefeatGuards");
            kill.Title = "Defeat the enemy guards";
            kill.IsMandatory = true;
            kill.SetEntityList(guards);
            kill.Set("_state", Objective.State.InProgress);
            var keep = Child<EntitySurvivalObjective>(go, "KeepCaptain");
            keep.Title = "The captain must survive";
            keep.IsMandatory = true;
            keep.SetEntityList(new[] { captain });
            keep.Set("_state", Objective.State.InProgress).Set("_dependsOnObjectives", new List<Objective> { kill });
        }

        /// <summary>
        /// The Chaos campaign's objectives: destroy the enemy's buildings and hold out a while (both, in one composite
        /// objective that starts its parts), and keep a building standing until then.
        /// </summary>
        private static void MakeChaosObjectives(int level, Player human, Player enemy)
        {
            var go = new GameObject("ObjectiveManager");
            go.AddComponent<ObjectiveManager>().Set("_campaignLevel", level);
            var both = Child<CompositeObjective>(go, "DestroyAndHold");
            both.Title = "Destroy the enemy and hold out";
            both.IsMandatory = true;
            both.Set("_state", Objective.State.InProgress);
            var eliminate = Child<EliminatePlayerObjective>(both.gameObject, "DestroyEnemy");
            eliminate.Title = "Destroy the enemy's buildings";
            eliminate.Player = enemy;
            var hold = Child<TimedObjective>(both.gameObject, "HoldOut");
            hold.Title = "Hold out";
            hold.Set("_timeLimitInSeconds", HoldOutTime).Set("_orEnemiesDestroyed", false).Set("_hideBarAfterExpiration", true);
            both.Objectives = new List<Objective> { eliminate, hold };
            var survive = Child<PlayerSurvivalObjective>(go, "KeepBase");
            survive.Title = "Keep your base";
            survive.IsMandatory = true;
            survive.Player = human;
            survive.Set("_state", Objective.State.InProgress).Set("_dependsOnObjectives", new List<Objective> { both });
        }

        /// <summary>The level's events, flows and cut-scene.</summary>
        private static UnitFlowData MakeScript(Player human, Entity captain)
        {
            var script = new GameObject("LevelScript");
            script.AddComponent<LevelEvents>();
            script.AddComponent<HideResourceBarOnStartEventListener>();
            var captainData = Child<UnitFlowData>(script, "CaptainData");
            captainData.SetUnit((Entities.Units.Unit)captain);

            // The intro: a cut-scene at level start, the captain's line in the cut-scene panel.
            var intro = Child<Flow>(script, "IntroFlow");
            intro.DialogConfig = Dialogs;
            var introTalk = intro.gameObject.AddComponent<TalkFlowUnit>();
            introTalk.UnitTrigger = FlowUnitTrigger.FlowStart;
            introTalk.DialogKey = "Intro";
            introTalk.UnitData = captainData;
            // The line comes once the screen has begun to fade in.
            introTalk.Delay = 0.5f;
            var cutScene = Child<CutScene>(script, "IntroCutScene");
            cutScene.Trigger = CutSceneTrigger.LevelStart;
            cutScene.Flows.Add(intro);

            // Reinforcements after a while: a timer starts a cut-scene through its UnityEvent; its flow places them and the
            // captain announces them in the cut-scene panel.
            var reinforce = Child<Flow>(script, "ReinforcementFlow");
            reinforce.DialogConfig = Dialogs;
            var point = Child<FlowPlaceholder>(script, "ReinforcementPoint");
            point.transform.position = ReinforcementPoint;
            reinforce.gameObject.AddComponent<PlaceUnitProductFlowUnit>().Set("UnitTrigger", FlowUnitTrigger.FlowStart)
                .Set("_unitProduct", Races.Soldier).Set("_player", human).Set("_placeholder", point);
            var reinforceTalk = reinforce.gameObject.AddComponent<TalkFlowUnit>();
            reinforceTalk.UnitTrigger = FlowUnitTrigger.FlowStart;
            reinforceTalk.DialogKey = "Reinforcements";
            reinforceTalk.UnitData = captainData;
            var reinforceScene = Child<CutScene>(script, "ReinforcementCutScene");
            reinforceScene.FadeFromBlack = false;
            reinforceScene.Flows.Add(reinforce);
            var timer = Child<TimerEvent>(script, "ReinforcementTimer");
            timer.TriggerTime = ReinforcementTime;
            timer.Trigger = new UnityEngine.Events.UnityEvent();
            timer.Trigger.AddListener(reinforceScene.OnStart);

            // A scout reaching the pass: a trigger area whose notice starts the flow waiting on it; the captain speaks in
            // a bubble.
            var scout = Child<CollisionEvent>(script, "ScoutTrigger");
            scout.transform.position = ScoutPoint;
            var area = scout.gameObject.AddComponent<CircleCollider2D>();
            area.radius = 1.5f;
            area.isTrigger = true;
            scout.Key = "ScoutArrived";
            scout.Player = human;
            scout.Trigger = new UnityEngine.Events.UnityEvent();
            var scoutFlow = Child<Flow>(script, "ScoutFlow");
            scoutFlow.DialogConfig = Dialogs;
            scoutFlow.FlowTrigger = FlowTrigger.Event;
            scoutFlow.Event = scout;
            var scoutTalk = scoutFlow.gameObject.AddComponent<TalkFlowUnit>();
            scoutTalk.UnitTrigger = FlowUnitTrigger.FlowStart;
            scoutTalk.DialogKey = "Scout";
            scoutTalk.UnitData = captainData;
            scoutTalk.ShowTextBubble = true;

            // A tip when a unit walks by.
            var hint = Child<HintEvent>(script, "MineHint");
            hint.transform.position = HintPoint;
            var hintArea = hint.gameObject.AddComponent<CircleCollider2D>();
            hintArea.radius = 1f;
            hintArea.isTrigger = true;
            hint.Set("_hint", "Workers gather gold at the mine.");
            hint.Trigger = new UnityEngine.Events.UnityEvent();
            return captainData;
        }

        private static LevelDialogConfig MakeDialogs()
        {
            var config = ConfigUtil.Asset<LevelDialogConfig>("Campaign01Dialogs");
            config.Dialogs = new List<LevelDialog>
            {
                new LevelDialog { Key = "Intro", Text = "The enemy camps to the north-east. Destroy them!", Clip = Blank.Clip("Intro") },
                new LevelDialog { Key = "Scout", Text = "The pass is clear.", Clip = Blank.Clip("Scout") },
                new LevelDialog { Key = "Reinforcements", Text = "Reinforcements have arrived.", Clip = Blank.Clip("Reinforcements") },
                new LevelDialog { Key = "Freed", Text = "The captives are free!", Clip = Blank.Clip("Freed") }
            };
            return config;
        }

        /// <summary>
        /// The overlay parts a campaign level reaches beyond the skirmish's: the resource bar, the timer bar, the
        /// cut-scene panel with its frame, portrait, title and text, the dialog panel, the black overlay's image and
        /// the unit bubble prefab.
        /// </summary>
        private static void CompleteOverlay(UI.UIOverlay overlay)
        {
            var bottom = (GameObject)ConfigUtil.Get(overlay, "_bottomPanel");
            if (bottom.GetComponentInChildren<UI.BottomPanel.ResourceBar.ResourceBar>(true) == null)
            {
                var bar = SkirmishMapScene.UiChild(bottom, "ResourceBar");
                bar.AddComponent<UI.BottomPanel.ResourceBar.ResourceBar>().Set("_gold", Text(bar, "Gold")).Set("_wood", Text(bar, "Wood"))
                    .Set("_food", Text(bar, "Food")).Set("_upkeep", Text(bar, "Upkeep"));
            }

            if (ConfigUtil.Get(overlay, "_utilityBar") == null)
            {
                var utility = SkirmishMapScene.UiChild(overlay.gameObject, "UtilityBar");
                var cell = SkirmishMapScene.UiChild(utility, "TimeCell");
                utility.AddComponent<UI.BottomPanel.UtilityBar.UtilityBar>().Set("_timeCell", cell).Set("_timeText", Text(cell, "Time"));
                utility.SetActive(false);
                overlay.Set("_utilityBar", utility.GetComponent<UI.BottomPanel.UtilityBar.UtilityBar>());
            }

            var black = (GameObject)ConfigUtil.Get(overlay, "_blackOverlay");
            if (black.GetComponent<Image>() == null)
            {
                black.AddComponent<Image>().color = new Color(0, 0, 0, 0);
                black.SetActive(false);
            }

            // The campaign's end screen: its title, continue / try-again and load buttons, the stats table.
            var gameOver = (GameOverMenu)ConfigUtil.Get(overlay, "_gameOverMenu");
            if (ConfigUtil.Get(gameOver, "_continueButton") == null)
            {
                var t = gameOver.transform;
                gameOver.Set("_campaignsConfig", GameConfigs.Campaigns).Set("_titleText", UiBuilder.Label("TitleText", t, "", 0f, 250f))
                    .Set("_continueButton", UiBuilder.Button("ContinueButton", t, gameOver.OnClickContinue, -150f, -250f))
                    .Set("_loadButton", UiBuilder.Button("GameOverLoadButton", t, gameOver.OnClickLoadGame, 0f, -250f))
                    .Set("_matchStatsTable", SkirmishMapScene.MatchStatsTable(t));
                UiBuilder.Button("GameOverExitButton", t, gameOver.OnClickExitToMainMenu, 150f, -250f);
            }

            var cutScene = SkirmishMapScene.UiChild(overlay.gameObject, "CutSceneDialog");
            cutScene.SetActive(false);
            cutScene.AddComponent<Image>();
            var portrait = SkirmishMapScene.UiChild(cutScene, "Portrait").AddComponent<Image>();
            portrait.material = new Material(Shader.Find("UI/Default"));
            overlay.Set("_cutScenePanel", cutScene.AddComponent<CutScenePanel>()
                .Set("_frame", SkirmishMapScene.UiChild(cutScene, "Frame").AddComponent<Image>()).Set("_portrait", portrait)
                .Set("_title", Text(cutScene, "Title")).Set("_text", Text(cutScene, "Text")));

            if (ConfigUtil.Get(overlay, "_unitBubblePrefab") == null)
            {
                overlay.Set("_unitBubblePrefab", GameObject.CreatePrefab("UnitTextBubble", bubble =>
                {
                    var rect = bubble.AddComponent<RectTransform>();
                    rect.sizeDelta = new Vector2(200, 40);
                    bubble.AddComponent<UnitTextBubble>().Set("_text", Text(bubble, "Text")).Set("_rectTransform", rect);
                }));
            }
        }

        private static Text Text(GameObject parent, string name)
        {
            return SkirmishMapScene.UiChild(parent, name).AddComponent<Text>();
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }
    }
}
