/*
 * Builds the Skirmish01 scene entirely in code, and with customMap it builds only the shared part.
 * Build runs the steps in a fixed order: execution order, camera, map, players, managers, control,
 * services, then the map contents, overlay, and GameManager last. The per-player arrays are read
 * by player index, and the loops over Bases.Length decide how many players there are. MakeMap
 * creates and caches the tree prefab in _treePrefab, and MakeResources later instantiates that
 * field directly, so the map must be made before the resources. The static fields persist between
 * builds, so the prefab and the execution order are each set up once.
 */
using System.Collections.Generic;
using AI.Bot;
using AI.Bot.Agents;
using AI.Bot.Tacticians;
using Assemblies.Common;
using Configuration;
using Control;
using Effects;
using Host.Configs;
using Level.Objectives;
using Maps;
using Objects;
using Pathfinding;
using Pathfinding.Formation;
using Placeables;
using Services;
using Supplies;
using Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host.Scenes
{
    /// <summary>
    /// The skirmish map scene "Skirmish01", built in code: the objects, components and field values its scripts look up
    /// (the shared set and Skirmish). A 64 x 64 map with two bases in opposite corners, a gold mine and a
    /// few trees near each.
    /// </summary>
    public static partial class SkirmishMapScene
    {
        /// <summary>
        /// Used for the map's columns and rows and for the camera's centre, so a 64-cell map puts
        /// the camera at (32, 32).
        /// </summary>
        public const int Size = 64;

        /// <summary>
        /// Player i's base position. Peasants, Mines, Squads and Forests are read with the same
        /// index i, so each must hold at least as many entries as Bases.
        /// </summary>
        private static readonly Vector2[] Bases = { new Vector2(12, 12), new Vector2(52, 52) };
        private static readonly Vector2[] Peasants = { new Vector2(12, 18), new Vector2(52, 46) };
        private static readonly Vector2[] Mines = { new Vector2(12, 4), new Vector2(52, 60) };
        private static readonly Vector2[] Squads = { new Vector2(18, 18), new Vector2(46, 46) };
        /// <summary>
        /// The lower-left cell of each player's 2 x 6 block of trees, so player 0's trees cover x
        /// 19–20 and y 9–14.
        /// </summary>
        private static readonly Vector2[] Forests = { new Vector2(19, 9), new Vector2(44, 50) };

        /// <summary>
        /// Created by TreePrefab on the first MakeMap call and kept for later builds. MakeResources
        /// reads this field directly, so it is still null until a map has been made.
        /// </summary>
        private static GameObject _treePrefab;
        /// <summary>
        /// Guards SetExecutionOrder so that the order is registered only on the first build.
        /// </summary>
        private static bool _orderSet;

        /// <summary>
        /// The full skirmish: bots, resources, creeps, objects and shop included.
        /// </summary>
        public static void Build() => Build(false);

        /// <summary>With customMap, only the shared set that the CustomMap scene holds: two fixed players without bots, and none
        /// of Skirmish01's own mines, trees, creeps, objects or shop.</summary>
        internal static void Build(bool customMap)
        {
            GameConfigs.NameLayers();
            Races.Build();
            // The order is registered before any of the components it names is created.
            SetExecutionOrder();

            var camera = MakeCamera();
            var map = MakeMap();
            MakeObject("AstarPath", typeof(AstarPath));
            // Bots are attached only when this is not the custom map.
            MakePlayers(!customMap);
            var objectives = MakeObject("ObjectiveManager", typeof(ObjectiveManager));
            objectives.GetComponent<ObjectiveManager>().Set("_campaignLevel", -1);
            MakeSkirmishManager();
            MakeObject("GameAssetProvider", typeof(ZallaraGameAssetProvider)).GetComponent<ZallaraGameAssetProvider>()
                .Set("_assets", GameConfigs.Assets);
            MakeControl(camera);
            MakeServices();
            // Everything in this block is specific to Skirmish01; the custom map stops at the
            // shared set.
            if (!customMap)
            {
                // Reconstructs the map's cells and places the mines and trees before the bots,
                // creeps and objects are made.
                MakeResources(map);
                MakeBots();
                MakeCreeps(map);
                MakeObjects(map);
                MakeShop(map);
            }

            MakeOverlay();
            MakeObject("EventSystem", typeof(EventSystem));
            // Last, as the engine's script order would run it: its Awake sets the skirmish up.
            MakeObject("GameManager", typeof(GameManager));
        }

        /// <summary>
        /// Safe to call from each build, because the flag makes later calls return at once. Lower
        /// numbers run earlier: Map (-200), then PlayerManager (-150), then Player (-100), and
        /// GameManager (100) after the default scripts.
        /// </summary>
        internal static void SetExecutionOrder()
        {
            if (_orderSet)
            {
                return;
            }

            _orderSet = true;
            // Players and their managers first (their Awake resets resources and relations, their Start builds the
            // tech tree the agents read), the game manager last (its Awake sets the skirmish up).
            PlayerLoop.SetExecutionOrder(typeof(Map), -200);
            PlayerLoop.SetExecutionOrder(typeof(PlayerManager), -150);
            PlayerLoop.SetExecutionOrder(typeof(Player), -100);
            PlayerLoop.SetExecutionOrder(typeof(GameManager), 100);
        }

        /// <summary>
        /// A bare object carrying the given component types, used for the many single-component
        /// managers.
        /// </summary>
        internal static GameObject MakeObject(string name, params System.Type[] components)
        {
            return new GameObject(name, components);
        }

        internal static Camera MakeCamera()
        {
            var go = new GameObject("MainCamera");
            go.tag = "MainCamera";
            var camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            // An orthographic size of 8 shows 16 world units vertically, a quarter of the 64-cell
            // map's height.
            camera.orthographicSize = 8;
            go.transform.position = new Vector3(Size / 2f, Size / 2f, -10);
            var mainCamera = go.AddComponent<MainCamera>();
            mainCamera.Set("_buildConfig", GameConfigs.Build).Set("_mainCam", camera);
            go.AddComponent<InteractionControl>();
            // One image per state and action, named after it, as the game's cursor set has.
            var cursorStates = new List<CursorControl.CursorStateSprite>();
            // Enum.GetValues covers every state, so adding a CursorState value also adds a sprite
            // entry without any change here.
            foreach (CursorState state in System.Enum.GetValues(typeof(CursorState)))
            {
                // Each entry gets a 4 x 4 texture named after its state.
                cursorStates.Add(new CursorControl.CursorStateSprite { CursorState = state, Texture2D = new Texture2D(4, 4) { name = state.ToString() } });
            }

            var actionStates = new List<CursorControl.ActionStateSprite>();
            foreach (ActionState state in System.Enum.GetValues(typeof(ActionState)))
            {
                actionStates.Add(new CursorControl.ActionStateSprite { ActionState = state, Texture2D = new Texture2D(4, 4) { name = state.ToString() } });
            }

            go.AddComponent<CursorControl>().Set("_cursorStateSprites", cursorStates).Set("_actionStateSprites", actionStates);
            return camera;
        }

        internal static Map MakeMap()
        {
            var go = new GameObject("Map");
            go.layer = 8;
            var tiles = new GameObject("Tiles");
            tiles.transform.SetParent(go.transform);
            var trees = new GameObject("Trees");
            trees.transform.SetParent(go.transform);
            var map = go.AddComponent<Map>();
            // The ground's mutable map sits on the same object as Map and is linked through
            // GroundMutableMap below.
            var mutable = go.AddComponent<MutableMap>();
            mutable.EnvironmentConfig = GameConfigs.Environment;
            map.Columns = Size;
            map.Rows = Size;
            map.GroundMutableMap = mutable;
            map.Set("_tileParentGameObject", tiles).Set("_treeParentGameObject", trees);
            // This call also creates and caches the tree prefab that MakeResources needs.
            map.TreePrefab = TreePrefab().GetComponent<ResourceTree>();
            go.AddComponent<SpatialGrid>();
            go.AddComponent<AI.Bot.Utils.ForestationMap>();
            go.AddComponent<AI.Bot.Utils.GoldmineMap>();
            // One material serves as both the fog plane material and the blur material.
            var material = new Material(Shader.Find("Sprites/Default"));
            var fog = go.AddComponent<Fow.FogOfWar>().Set("_fogPlaneSprite", Blank.Sprite).Set("_fogPlaneMaterial", material).Set("_blurMaterial", material);
            // Seen cells drift back to partial fog once nothing sees them (5 of 255 a pass).
            fog.fadeSpeed = 0.02f;
            return map;
        }

        /// <summary>
        /// Returns the cached prefab when there is one, so every build shares a single tree prefab.
        /// </summary>
        private static GameObject TreePrefab()
        {
            if (_treePrefab != null)
            {
                return _treePrefab;
            }

            // The callback fills in the new prefab object: a sprite, the tree component, a 1 x 1
            // box collider, a square base masked as forest, and 100 wood.
            _treePrefab = GameObject.CreatePrefab("Tree", tree =>
            {
                tree.layer = 15;
                tree.AddComponent<SpriteRenderer>().sprite = Blank.Sprite;
                tree.AddComponent<ResourceTree>();
                var collider = tree.AddComponent<BoxCollider2D>();
                collider.size = Vector2.one;
                SquareBase.AddTo(tree, collider, Mask.Forest, true);
                Extractive.AddTo(tree, EResourceType.Wood, 100);
            });
            return _treePrefab;
        }

        /// <summary>
        /// One player per base, named Player0 and Player1, each with its own notification manager,
        /// under a single PlayerManager.
        /// </summary>
        private static void MakePlayers(bool bots)
        {
            var go = new GameObject("PlayerManager");
            go.AddComponent<PlayerManager>().ColorConfig = GameConfigs.Colors;
            for (var i = 0; i < Bases.Length; i++)
            {
                var playerObject = new GameObject("Player" + i);
                playerObject.transform.SetParent(go.transform);
                var player = playerObject.AddComponent<Player>();
                player.PlayerName = "Player" + i;
                player.ColorConfig = GameConfigs.Colors;
                playerObject.AddComponent<Level.Notifications.NotificationManager>();
                if (bots)
                {
                    // The bot parts are added disabled. The agent is fetched rather than added, so
                    // it is expected to be on the object once Bot has been added; otherwise
                    // GetComponent returns nothing and setting enabled throws.
                    playerObject.AddComponent<Bot>().enabled = false;
                    playerObject.GetComponent<SkirmishAgent>().enabled = false;
                    playerObject.AddComponent<SkirmishTactician>().enabled = false;
                }
            }
        }

        /// <summary>
        /// One placement per base, combining the base, peasant and squad positions that share index
        /// i.
        /// </summary>
        private static void MakeSkirmishManager()
        {
            var go = new GameObject("SkirmishManager");
            var manager = go.AddComponent<SkirmishManager>();
            manager.Configuration = GameConfigs.SkirmishManager;
            manager.Placements = new List<SkirmishPlacement>();
            for (var i = 0; i < Bases.Length; i++)
            {
                // Team is 1 - i: for player 0 the list is {1} and for player 1 it is {0}. The
                // formula assumes exactly two placements.
                manager.Placements.Add(new SkirmishPlacement
                {
                    Player = Bases[i],
                    Peasants = Peasants[i],
                    Squad = Squads[i],
                    Team = new List<int> { 1 - i }
                });
            }
        }

        /// <summary>
        /// Creates the selection, audio and order-queue managers and a separate minimap camera.
        /// </summary>
        internal static void MakeControl(Camera camera)
        {
            MakeObject("SelectionManager", typeof(SelectionManager));
            // The selection's and orders' voice answers.
            MakeObject("AudioManager", typeof(AudioManager));
            MakeObject("SelectionTaskQueue", typeof(SelectionTaskQueue));
            MakeObject("SelectionSquare", typeof(SelectionSquare)).GetComponent<SelectionSquare>().Set("_lineSprite", Blank.Sprite);
            var minimap = new GameObject("MinimapCamera");
            var minimapCamera = minimap.AddComponent<Camera>();
            minimapCamera.orthographic = true;
            // The minimap renders into a 128 x 128 texture with no depth buffer (the third
            // argument is 0).
            minimapCamera.targetTexture = new RenderTexture(128, 128, 0);
        }

        /// <summary>The in-game overlay, with the parts of it that the skirmish run reaches.</summary>
        internal static UI.UIOverlay MakeOverlay()
        {
            var go = new GameObject("UIOverlay", typeof(RectTransform));
            var canvas = go.AddComponent<Canvas>();
            var overlay = go.AddComponent<UI.UIOverlay>();
            var bottom = UiChild(go, "BottomPanel");
            // Along the screen's bottom, with its background image (a raycast target: clicks on it stay off the map).
            bottom.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, 200);
            // With a height of 200, centring at y = 100 puts the panel's lower edge on the
            // screen's bottom, and it spans the full screen width.
            bottom.transform.position = new Vector3(Screen.width / 2f, 100f, 0f);
            bottom.AddComponent<UnityEngine.UI.Image>();
            var idle = UiChild(go, "IdleWorkerButton");
            var idleImage = idle.AddComponent<UnityEngine.UI.Image>();
            idle.AddComponent<IdleWorkerEvents>();
            // The idle-worker image gets its own UI/Default material instance.
            idleImage.material = new Material(Shader.Find("UI/Default"));
            var idleCount = UiChild(idle, "IdleWorkerCount").AddComponent<UnityEngine.UI.Text>();
            var idleIcon = ConfigUtil.Asset<IconConfigCollection>("IdleWorkerIcon");
            // The asset's icon collection is replaced with a single blank icon.
            idleIcon.Set("_collection", new List<IconConfig> { Races.BlankIcon });
            var top = UiChild(go, "TopPanel");
            var menuButton = UiChild(go, "MenuButton");
            UiChild(menuButton, "Text").AddComponent<UnityEngine.UI.Text>().text = "Menu";
            // Each chained Set fills one of the overlay's fields with the object built above. The
            // black overlay, messages panel and the two closed panels are created inline as
            // children of the overlay root.
            overlay.Set("_uiCanvas", canvas).Set("_colorConfig", GameConfigs.Colors).Set("_bottomPanel", bottom)
                .Set("_bottomPanelRectTransform", bottom.GetComponent<RectTransform>()).Set("_idleWorkerButton", idleImage)
                .Set("_idleWorkerCounText", idleCount).Set("_idleWorkerIcon", idleIcon).Set("_topPanelContainer", top)
                .Set("_menuButton", menuButton).Set("_blackOverlay", UiChild(go, "BlackOverlay"))
                .Set("_messagesPanel", MessagesPanel(go))
                .Set("_cutScenePanel", Panel<UI.InGame.CutScenePanel>(go, "CutScenePanel", false))
                .Set("_gameOverMenu", Panel<UI.InGame.GameOverMenu>(go, "GameOverMenu", false));
            // These run after the overlay's own fields are set, and each adds further children
            // under the same root.
            MakeMenus(go, overlay);
            MakeCommandCard(go, overlay);
            MakeMiddlePanel(go, overlay);
            MakeMinimap(go);
            MakeHeroes(go, overlay);
            return overlay;
        }

        // Parts of the scene kept in files of their own.
        static partial void MakeCommandCard(GameObject overlay, UI.UIOverlay component);

        static partial void MakeMiddlePanel(GameObject overlay, UI.UIOverlay component);

        static partial void MakeMinimap(GameObject overlay);

        static partial void MakeHeroes(GameObject overlay, UI.UIOverlay component);

        static partial void MakeMenus(GameObject overlay, UI.UIOverlay component);

        static partial void MakeCreeps(Map map);

        static partial void MakeObjects(Map map);

        static partial void MakeShop(Map map);

        static partial void MakeBots();

        /// <summary>
        /// A panel holding one Text child, linked into the panel component's _messageText field.
        /// </summary>
        private static UI.InGame.MessagesPanel MessagesPanel(GameObject overlay)
        {
            var panel = UiChild(overlay, "MessagesPanel");
            var text = UiChild(panel, "MessageText").AddComponent<UnityEngine.UI.Text>();
            return panel.AddComponent<UI.InGame.MessagesPanel>().Set("_messageText", text);
        }

        /// <summary>A panel of the overlay; the closed ones are inactive, as the scene holds them.</summary>
        internal static T Panel<T>(GameObject overlay, string name, bool active) where T : Component
        {
            var panel = UiChild(overlay, name);
            panel.SetActive(active);
            return panel.AddComponent<T>();
        }

        /// <summary>
        /// Passing false to SetParent keeps the child's local position, rotation and scale as they
        /// are instead of preserving its world placement.
        /// </summary>
        internal static GameObject UiChild(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// Creates the global audio, the game-wide managers and one Pools object that carries every
        /// pool component.
        /// </summary>
        internal static void MakeServices()
        {
            MakeObject("GlobalAudio", typeof(GlobalAudio)).GetComponent<GlobalAudio>().Set("_globalAudioConfig", GameConfigs.Audio);
            MakeObject("MusicControl", typeof(MusicControl)).GetComponent<MusicControl>().Set("_globalAudioConfig", GameConfigs.Audio);
            MakeObject("GameEventsManager", typeof(GameEventsManager));
            MakeObject("TriggerControlManager", typeof(TriggerControlManager));
            MakeObject("PeasantManager", typeof(PeasantManager));
            MakeObject("HeroManager", typeof(HeroManager));
            MakeObject("BotExecutionQueue", typeof(BotExecutionQueue));
            MakeObject("CollisionManager", typeof(CollisionManager));
            MakeObject("WaypointGraph", typeof(WaypointGraph));
            MakeObject("MarkerPool", typeof(MarkerPool));
            // All the pools share one object, and the corpse and flag pools are added to it
            // afterwards because they need fields set.
            var pools = MakeObject("Pools", typeof(EffectPool), typeof(MissilePool), typeof(AoeIndicatorPool), typeof(EffectorPool),
                typeof(FormationAnchorPool), typeof(EntityPool));
            pools.AddComponent<CorpsePool>().Set("_colorShiftMaterial", Races.ColorShiftMaterial);
            // The flag prefab has a cloth sprite on the root and icon and minimap-icon sprites on
            // two child objects, all wired into Flag.
            var flag = GameObject.CreatePrefab("Flag", prefab =>
            {
                var cloth = prefab.AddComponent<SpriteRenderer>();
                var icon = new GameObject("Icon").AddComponent<SpriteRenderer>();
                icon.transform.SetParent(prefab.transform);
                var minimapIcon = new GameObject("MinimapIcon").AddComponent<SpriteRenderer>();
                minimapIcon.transform.SetParent(prefab.transform);
                prefab.AddComponent<Flag>().Set("_clothSpriteRenderer", cloth).Set("_iconSpriteRenderer", icon)
                    .Set("_minimapIconSpriteRenderer", minimapIcon);
            });
            // One flag look for each order type (the rally point's Move flag among them).
            var flagDefinitions = new List<FlagDefinition>();
            // Enum.GetValues gives one definition per FlagType value, each with the blank sprite
            // for both icons.
            foreach (FlagType type in System.Enum.GetValues(typeof(FlagType)))
            {
                flagDefinitions.Add(new FlagDefinition().Set("_type", type).Set("_icon", Blank.Sprite).Set("_minimapIcon", Blank.Sprite));
            }

            pools.AddComponent<FlagPool>().Set("_flagPrefab", flag.GetComponent<Flag>()).Set("_flagDefinitions", flagDefinitions);
        }

        /// <summary>
        /// For each player this places one gold mine at Mines[i] and a 2 x 6 block of trees, 12
        /// trees, starting at Forests[i].
        /// </summary>
        private static void MakeResources(Map map)
        {
            // The cells must exist before anything is placed on them (Map.Awake builds them again).
            map.Reconstruct();
            for (var i = 0; i < Bases.Length; i++)
            {
                // The mine is instantiated from the race's gold-mine prefab and placed through its
                // Placeable component.
                var mine = Object.Instantiate(Races.GoldMine.Prefab);
                mine.name = "GoldMine";
                map.Place(mine.GetComponent<Placeable>(), Mines[i], false);
                for (var x = 0; x < 2; x++)
                {
                    for (var y = 0; y < 6; y++)
                    {
                        // This reads the cached field directly, so it relies on MakeMap having
                        // created the prefab earlier in the build.
                        var tree = Object.Instantiate(_treePrefab).GetComponent<ResourceTree>();
                        tree.name = "Tree";
                        // x runs 0–1 and y runs 0–5 from the forest origin; for player 1 this
                        // covers (44, 50) to (45, 55).
                        map.Place(tree, Forests[i] + new Vector2(x, y), false);
                    }
                }
            }
        }
    }

    /// <summary>The idle-worker button's event-trigger entry: a click calls UIOverlay.OnIdleWorkerClick.</summary>
    public class IdleWorkerEvents : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// GetComponentInParent searches this object and then its ancestors, finding the UIOverlay
        /// on the overlay root that the button sits under.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponentInParent<UI.UIOverlay>().OnIdleWorkerClick(eventData);
        }
    }
}
