/*
 * Builds the map editor scene in code and prepares the shared assets it needs. PrepareAssets runs
 * first: it creates or reuses cached prefabs and a winter environment, then registers them in
 * GameConfigs.Assets without duplicates, because the editor panels later copy those lists. Build
 * then creates the asset provider, a 40×40 map, pathfinding, the editor and minimap cameras, the
 * palette of editor panels, the players container with its two fixed players, and the menu with
 * its closed panels, all wired through Set calls that name each field. EditorListeners and
 * EditorMiniMapEvents add at run time the listeners and pointer handlers that the instantiated
 * prefabs and the minimap need.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Host.Configs;
using MapEditor;
using MapEditor.Common;
using MapEditor.Components;
using MapEditor.Components.CampEditor;
using MapEditor.Components.GeneralSettingsEditor;
using MapEditor.Components.GroundEditor;
using MapEditor.Components.ObjectsEditor;
using MapEditor.Components.PlayerEditor;
using MapEditor.Components.SelectedEditor;
using MapEditor.Components.WaypointEditor;
using MapEditor.Menu;
using MapEditor.Publishing;
using Maps;
using MutableContexts.Tiles;
using Objects;
using Placeables;
using Services;
using UI.GameMenu.Components;
using UI.InGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Supplies;
using Assemblies.Common;
using Pathfinding;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The MapEditor scene: the map with its ground layer, the editor camera and input, the
    /// minimap, MapEditor with its containers, prefabs and panel sets (1: ground, players, general settings;
    /// 2: buildings, units, objects; 3: waypoints, camps), the selected-object editor, and MapEditorMenu with its
    /// save, load, publish and confirmation panels. Buttons and fields are named for the `ui` command.
    /// </summary>
    public static class MapEditorScene
    {
        public const string Name = "MapEditor";

        /// <summary>The map's two fixed slots (children 0 and 1 of the players container), as CustomMap names them too.</summary>
        public static readonly string[] FixedPlayerNames = { "Neutral", "Creeps" };

        /// <summary>
        /// These cached prefabs and the winter config sit in static fields, so later calls to
        /// PrepareAssets and TreePrefab reuse them instead of building new ones.
        /// </summary>
        private static GameObject _tilePrefab;
        private static GameObject _treePrefab;
        private static GameObject _placeablePrefab;
        private static GameObject _bannerPrefab;
        private static Configuration.Tiles.EnvironmentConfig _winter;

        /// <summary>The ground tile prefab of the environment, and a decoration the objects panel and PlaceablePrefabs list.</summary>
        public static void PrepareAssets()
        {
            // Layer names and race products are set up before anything else. The building, unit
            // and camp panels later read Races.MainBuilding and the other products.
            GameConfigs.NameLayers();
            Races.Build();
            // A tile prefab is made only when the default environment has none; otherwise its
            // existing one is kept. Winter later copies whichever prefab this leaves in place.
            if (GameConfigs.Environment.Prefab == null)
            {
                _tilePrefab = GameObject.CreatePrefab("Tile", tile =>
                {
                    tile.layer = 8;
                    tile.AddComponent<SpriteRenderer>();
                    tile.AddComponent<Tile>();
                });
                GameConfigs.Environment.Prefab = _tilePrefab;
            }

            if (_placeablePrefab == null)
            {
                // The rock is a 1×1 placeable on layer 12, with a square base on the Forest mask.
                // Its prefab is both listed in PlaceablePrefabs and offered by the objects panel.
                _placeablePrefab = GameObject.CreatePrefab("Rock", rock =>
                {
                    rock.layer = 12;
                    rock.AddComponent<SpriteRenderer>().sprite = Blank.Sprite;
                    var collider = rock.AddComponent<BoxCollider2D>();
                    collider.size = Vector2.one;
                    SquareBase.AddTo(rock, collider, Mask.Forest, true);
                    rock.AddComponent<Placeable>();
                });
            }

            if (_bannerPrefab == null)
            {
                // A decoration with two directions and two states, which Q/E and R/F step through.
                var rendered = ConfigUtil.Asset<Configuration.RenderedConfig>("BannerSkin");
                rendered.AnimationCollection = ConfigUtil.Asset<Animations.AnimationCollection>("BannerAnimations");
                // Each state gets an Idle sprite for DownRight and one for Down, so the banner
                // config holds 2 states × 2 directions = 4 blank sprites.
                foreach (var state in new[] { "Default", "Torn" })
                {
                    rendered.AddSprite(state, Assemblies.Common.Enums.Direction.DownRight, "Idle", Blank.Sprite);
                    rendered.AddSprite(state, Assemblies.Common.Enums.Direction.Down, "Idle", Blank.Sprite);
                }

                // The banner is built like the rock, except that it is animated from the banner
                // config instead of showing a fixed sprite.
                _bannerPrefab = GameObject.CreatePrefab("Banner", banner =>
                {
                    banner.layer = 12;
                    var renderer = banner.AddComponent<SpriteRenderer>();
                    Entities.Components.Animated.AddTo(renderer, rendered);
                    var collider = banner.AddComponent<BoxCollider2D>();
                    collider.size = Vector2.one;
                    SquareBase.AddTo(banner, collider, Mask.Forest, true);
                    banner.AddComponent<Placeable>();
                });
            }

            // The rock, the banner and every item config's prefab are registered, and each must
            // carry a Placeable. The Contains check keeps a second PrepareAssets call from adding
            // the same one twice.
            var prefabs = new List<GameObject> { _placeablePrefab, _bannerPrefab };
            prefabs.AddRange(GameConfigs.Assets.ItemConfigs.Select(item => item.ItemPrefab));
            foreach (var prefab in prefabs)
            {
                if (!GameConfigs.Assets.PlaceablePrefabs.Contains(prefab.GetComponent<Placeable>()))
                {
                    GameConfigs.Assets.PlaceablePrefabs.Add(prefab.GetComponent<Placeable>());
                }
            }

            // Winter is created once and appended to EnvironmentConfigs only if it is absent, so
            // the ground panel's copy of that list holds it exactly once.
            if (_winter == null)
            {
                _winter = Winter();
            }

            if (!GameConfigs.Assets.EnvironmentConfigs.Contains(_winter))
            {
                GameConfigs.Assets.EnvironmentConfigs.Add(_winter);
            }
        }

        /// <summary>A second environment, with a snow ground (the default) and ice the ground tool paints.</summary>
        private static Configuration.Tiles.EnvironmentConfig Winter()
        {
            var config = ConfigUtil.Asset<Configuration.Tiles.EnvironmentConfig>("Winter");
            config.Environment = Assemblies.Common.Enums.Environment.Winter;
            config.TreeSprites = new List<Sprite> { Blank.Sprite };
            // Winter shares the default environment's tile prefab, which is why PrepareAssets
            // settles that prefab before calling Winter.
            config.Prefab = GameConfigs.Environment.Prefab;
            // Default 0 selects the first tileset added below, which is Snow.
            config.Default = 0;
            config.Tilesets = new List<Configuration.Tiles.EnvironmentTileset>();
            foreach (var name in new[] { "Snow", "Ice" })
            {
                var tileset = ConfigUtil.Asset<Configuration.Tiles.TilesetConfig>(name);
                tileset.Material = new Material(Shader.Find("Sprites/Default"));
                tileset.BuildableOn = MutableContexts.BuildableOn.Land;
                tileset.WalkableOn = MutableContexts.WalkableOn.Land;
                tileset.MapEditorName = name;
                tileset.Combinations = new List<Configuration.Tiles.Combination>();
                // Each tileset gets 16 combinations, and each combination holds only the blank
                // sprite.
                for (var i = 0; i < 16; i++)
                {
                    tileset.Combinations.Add(new Configuration.Tiles.Combination { Sprites = new List<Sprite> { Blank.Sprite } });
                }

                // Index takes the count before the add, so Snow gets 0 and Ice gets 1, matching
                // their positions in Tilesets.
                config.Tilesets.Add(new Configuration.Tiles.EnvironmentTileset
                {
                    Index = config.Tilesets.Count, TilesetConfig = tileset, Color = new Color32(255, 255, 255, 255)
                });
            }

            return config;
        }

        /// <summary>
        /// Returns the rock prefab, which stays null until PrepareAssets has run.
        /// </summary>
        public static GameObject Placeable => _placeablePrefab;

        /// <summary>
        /// Lazily builds the tree prefab: a 1×1 ResourceTree on layer 15 with a Forest square base,
        /// extractable for 100 wood. MakeMap and Build both call it and share the single prefab.
        /// </summary>
        public static GameObject TreePrefab()
        {
            if (_treePrefab == null)
            {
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
            }

            return _treePrefab;
        }

        /// <summary>The map object: Map with its tile and tree parents, the ground layer and the spatial grid.</summary>
        public static Map MakeMap(int size)
        {
            // The map object takes layer 8, the same layer given to the ground tile prefab.
            var go = new GameObject("Map");
            go.layer = 8;
            var tiles = new GameObject("Tiles");
            tiles.transform.SetParent(go.transform);
            var trees = new GameObject("Trees");
            trees.transform.SetParent(go.transform);
            var map = go.AddComponent<Map>();
            var mutable = go.AddComponent<MutableMap>();
            mutable.EnvironmentConfig = GameConfigs.Environment;
            // Columns and rows both take size, so the map is always square; Build passes 40.
            map.Columns = size;
            map.Rows = size;
            map.GroundMutableMap = mutable;
            // The tile and tree parents are the two children made above, so tiles and trees end up
            // under the Map object.
            map.Set("_tileParentGameObject", tiles).Set("_treeParentGameObject", trees);
            map.TreePrefab = TreePrefab().GetComponent<ResourceTree>();
            go.AddComponent<SpatialGrid>();
            return map;
        }

        public static void Build()
        {
            // PrepareAssets must come first. MakeMap needs the environment's prefab, and the
            // ground and object panels read the environment list and prefabs that it fills.
            PrepareAssets();
            // The provider is handed the shared GameConfigs.Assets, including everything
            // PrepareAssets has just added.
            new GameObject("GameAssetProvider").AddComponent<ZallaraGameAssetProvider>().Set("_assets", GameConfigs.Assets);
            MakeMap(40);
            new GameObject("AstarPath").AddComponent<AstarPath>();

            var cameraObject = new GameObject("EditorCamera");
            cameraObject.tag = "MainCamera";
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 8;
            // (20, 20) is the centre of the 40-tile map, and z -10 keeps the camera in front of
            // the sprites. An orthographic size of 8 shows 16 world units vertically.
            cameraObject.transform.position = new Vector3(20, 20, -10);
            // The share of a view's half-size kept inside the map at each side: below a quarter, so that even the
            // widest view (zoom 4, 128 tiles) fits on the smallest map (32) and the clamp's bounds never cross.
            cameraObject.AddComponent<EditorCamera>().Set("_mainCam", camera).Set("_allowOffboundsMapRatio", 0.25f);
            cameraObject.AddComponent<MapEditorEvents>();

            var minimapCamera = new GameObject("MinimapCamera").AddComponent<Camera>();
            minimapCamera.orthographic = true;
            // The minimap camera renders into a 128×128 texture with no depth buffer.
            minimapCamera.targetTexture = new RenderTexture(128, 128, 0);

            var canvas = Canvas("EditorCanvas");
            var editorObject = new GameObject("MapEditor");
            // The palette sits at x -2000 with its own nested Canvas, and the editor receives that
            // Canvas as _componentPaletteCanvas.
            var palette = Ui("ComponentPalette", canvas, -2000f, 0f, 300f, 800f);
            var paletteCanvas = palette.AddComponent<Canvas>();
            var container = Ui("ComponentContainer", canvas, 800f, 0f, 300f, 1000f).transform;
            var players = new GameObject("Players").transform;
            // The fixed players are created in FixedPlayerNames order, so Neutral is child 0 and
            // Creeps child 1 of Players, ahead of any player the editor adds.
            foreach (var name in FixedPlayerNames)
            {
                var fixedPlayer = new GameObject(name).AddComponent<Player>();
                fixedPlayer.PlayerName = name;
                fixedPlayer.transform.SetParent(players);
                fixedPlayer.ColorConfig = GameConfigs.Colors;
            }

            var editor = editorObject.AddComponent<MapEditor.MapEditor>();
            // Each Set returns the editor so the calls can chain. The minimap, the selected-object
            // editor and the prefabs are built by the helpers below at this point, inside the
            // chain.
            editor.Set("_miniMap", MiniMap(canvas, minimapCamera))
                .Set("_playButton", Button("PlayButton", canvas, editor.OnPlay, -880f, 500f))
                .Set("_componentPaletteCanvas", paletteCanvas)
                .Set("_componentContainer", container)
                .Set("_playersContainer", players)
                .Set("_waypointContainer", new GameObject("Waypoints").transform)
                .Set("_campContainer", new GameObject("Camps").transform)
                .Set("_colorConfig", GameConfigs.Colors)
                .Set("_treePrefab", TreePrefab())
                .Set("_playerPrefab", PlayerPrefab())
                .Set("_markerPrefab", MarkerPrefab())
                .Set("_linePrefab", GameObject.CreatePrefab("Line", line => line.AddComponent<LineRenderer>()))
                .Set("_selectedEditor", SelectedEditor(palette.transform));
            // These four buttons run down the left column 40 apart, below the play button at y
            // 500.
            Button("MenuButton", canvas, editor.OnMenu, -880f, 460f);
            Button("Editors1Button", canvas, editor.OnShowEditors1, -880f, 420f);
            Button("Editors2Button", canvas, editor.OnShowEditors2, -880f, 380f);
            Button("Editors3Button", canvas, editor.OnShowEditors3, -880f, 340f);

            var set1 = new List<AMapEditorComponent> { GroundEditor(palette.transform), PlayerEditor(palette.transform), GeneralSettings(palette.transform) };
            var set2 = new List<AMapEditorComponent> { BuildingEditor(palette.transform), UnitEditor(palette.transform), ObjectsEditor(palette.transform), ItemEditor(palette.transform) };
            var set3 = new List<AMapEditorComponent> { WaypointEditor(palette.transform), CampEditor(palette.transform) };
            var empty = new List<AMapEditorComponent>();
            // Editor sets 4 to 8 all receive the same empty list instance.
            editor.Set("_editors1", set1).Set("_editors2", set2).Set("_editors3", set3).Set("_editors4", empty)
                .Set("_editors5", empty).Set("_editors6", empty).Set("_editors7", empty).Set("_editors8", empty);

            MakeMenu(canvas);
            // The publisher is created after the menu and gets the same build config as the
            // publish panel.
            new GameObject("MapPublisher").AddComponent<MapPublisher>().Set("_buildConfig", GameConfigs.Build);
        }

        /// <summary>
        /// Each call creates a new player prefab carrying the colour config; Build calls it once.
        /// </summary>
        private static GameObject PlayerPrefab()
        {
            return GameObject.CreatePrefab("EditorPlayer", prefab => prefab.AddComponent<Player>().ColorConfig = GameConfigs.Colors);
        }

        private static GameObject MarkerPrefab()
        {
            return GameObject.CreatePrefab("Marker", prefab =>
            {
                var renderer = prefab.AddComponent<SpriteRenderer>();
                prefab.AddComponent<CircleCollider2D>().radius = 0.5f;
                var marker = prefab.AddComponent<MapEditorMarker>().Set("_spriteRenderer", renderer);
                // All five marker sprite fields receive the blank sprite, so every marker kind
                // looks the same.
                foreach (var field in new[] { "_playerMainBuilding", "_playerWorkerGroup", "_playerSquadRally", "_botWaypoint", "_creepCamp" })
                {
                    marker.Set(field, Blank.Sprite);
                }
            });
        }

        private static EditorMiniMap MiniMap(Transform canvas, Camera minimapCamera)
        {
            // The minimap root sits at the lower left and is 256×256. A Container of the same size
            // clips its children through RectMask2D.
            var root = Ui("EditorMiniMap", canvas, -800f, -380f, 256f, 256f);
            var containerObject = Ui("Container", root.transform, 0f, 0f, 256f, 256f);
            var miniMap = root.AddComponent<EditorMiniMap>();
            root.AddComponent<Image>();
            root.AddComponent<EditorMiniMapEvents>();
            // The canvas is laid out at the screen's size: the minimap reads the screen ratio from its scaler.
            var scaler = canvas.GetComponent<CanvasScaler>();
            scaler.referenceResolution = new Vector2(Screen.width, Screen.height);
            miniMap.Set("_minimapCamera", minimapCamera)
                .Set("_canvasScaler", scaler)
                .Set("_mask", containerObject.AddComponent<RectMask2D>())
                .Set("_containerRect", (RectTransform)containerObject.transform)
                .Set("_groundLayer", Ui("Ground", containerObject.transform, 0f, 0f, 256f, 256f).AddComponent<RawImage>())
                .Set("_renderLayer", Ui("Objects", containerObject.transform, 0f, 0f, 256f, 256f).AddComponent<RawImage>())
                .Set("_cameraRect", (RectTransform)Ui("CameraFrame", containerObject.transform, 0f, 0f, 40f, 40f).transform);
            return miniMap;
        }

        /// <summary>
        /// Every panel is a 300×300 object at the palette's origin, so the panels overlap in place.
        /// </summary>
        private static T Panel<T>(string name, Transform palette) where T : AMapEditorComponent
        {
            return Ui(name, palette, 0f, 0f, 300f, 300f).AddComponent<T>();
        }

        private static GameObject GridItemPrefab()
        {
            // A 40×40 grid cell: the frame fills it, and the 36×36 icon leaves 2 units on each
            // side. The tooltip sits 30 above the centre.
            return GameObject.CreatePrefab("GridItem", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(40f, 40f);
                var tooltip = Ui("Tooltip", prefab.transform, 0f, 30f);
                Label("TooltipText", tooltip.transform);
                prefab.AddComponent<GridItem>().Set("_frameImage", Image("Frame", prefab.transform, 0f, 0f, 40f, 40f))
                    .Set("_icon", Image("Icon", prefab.transform, 0f, 0f, 36f, 36f)).Set("_tooltip", tooltip.transform);
            });
        }

        private static GroundEditor GroundEditor(Transform palette)
        {
            var panel = Panel<GroundEditor>("GroundEditor", palette);
            var root = panel.transform;
            var tool = Dropdown("GroundToolDropdown", root, 0f, 60f);
            // Each listener drops the value it receives and calls the panel's handler with no
            // arguments.
            tool.onValueChanged.AddListener(_ => panel.OnToolChange());
            var environment = Dropdown("EnvironmentDropdown", root, 0f, 100f);
            environment.onValueChanged.AddListener(_ => panel.OnEnvironmentChange());
            var slider = Ui("BrushSizeSlider", root, 0f, 20f).AddComponent<Slider>();
            // Brush size runs from 0.5 to 5.
            slider.minValue = 0.5f;
            slider.maxValue = 5f;
            slider.onValueChanged.AddListener(_ => panel.OnBrushSizeChange());
            panel.Set("_widthInputField", InputField("WidthInput", root, -60f, 140f))
                .Set("_heightInputField", InputField("HeightInput", root, 60f, 140f))
                .Set("_environmentDropdown", environment)
                .Set("_toolDropdown", tool)
                .Set("_brushSizeSlider", slider)
                .Set("_brushSizeText", Label("BrushSizeText", root, "", 100f, 20f))
                .Set("_cursorSprite", Blank.Sprite)
                .Set("_environments", new List<Configuration.Tiles.EnvironmentConfig>(GameConfigs.Assets.EnvironmentConfigs));
            Button("ResizeButton", root, panel.OnResizeClick, 0f, 180f);
            return panel;
        }

        private static PlayerEditor PlayerEditor(Transform palette)
        {
            var panel = Panel<PlayerEditor>("PlayerEditor", palette);
            // The player row prefab has colour, race, team and human controls in a 2×2 grid, a
            // collapse button showing +, and five action buttons with no listeners here.
            // EditorListeners wires them all by child name in each instance's Awake, so these
            // names must match its Find calls.
            var itemPrefab = GameObject.CreatePrefab("PlayerItem", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 120f);
                var item = prefab.AddComponent<PlayerItem>();
                var color = Dropdown("ColorDropdown", prefab.transform, -60f, 20f);
                var race = Dropdown("RaceDropdown", prefab.transform, 60f, 20f);
                var team = Dropdown("TeamDropdown", prefab.transform, -60f, -20f);
                var human = Toggle("HumanToggle", prefab.transform, 60f, -20f);
                item.Set("_playerNameText", Label("PlayerName", prefab.transform, "", 0f, 50f))
                    .Set("_colorDropdown", color).Set("_raceDropdown", race).Set("_teamDropdown", team).Set("_humanToggle", human)
                    .Set("_collapseButtonText", CollapseText(Button("CollapseButton", prefab.transform, null, 130f, 50f), "+"))
                    .Set("_collapseItems", new List<GameObject>());
                prefab.AddComponent<EditorListeners>();
                Button("BaseButton", prefab.transform, null, -100f, -50f);
                Button("WorkersButton", prefab.transform, null, 0f, -50f);
                Button("SquadButton", prefab.transform, null, 100f, -50f);
                Button("TeamLinkButton", prefab.transform, null, -100f, -80f);
                Button("DeletePlayerButton", prefab.transform, null, 100f, -80f);
            });
            // Player rows are instantiated under PlayerItems, which sits below the add button.
            panel.Set("_prefabContainer", Ui("PlayerItems", panel.transform, 0f, -50f, 300f, 200f).transform)
                .Set("_playerItemPrefab", itemPrefab);
            Button("AddPlayerButton", panel.transform, panel.OnAddPlayerClick, 0f, 130f);
            return panel;
        }

        /// <summary>
        /// Sets the text of the label inside the button and returns that label, so it can be stored
        /// as the collapse text.
        /// </summary>
        private static Text CollapseText(Button button, string text)
        {
            var label = button.GetComponentInChildren<Text>();
            label.text = text;
            return label;
        }

        private static GeneralSettingsEditor GeneralSettings(Transform palette)
        {
            var panel = Panel<GeneralSettingsEditor>("GeneralSettingsEditor", palette);
            var content = Ui("Content", panel.transform, 0f, 0f);
            var toggle = Toggle("LockActivePlayerToggle", content.transform);
            toggle.onValueChanged.AddListener(_ => panel.OnLockActivePlayerChanged());
            var collapse = Button("SettingsCollapseButton", panel.transform, panel.OnCollapseClick, 0f, 40f);
            panel.Set("_collapseButtonText", collapse.GetComponentInChildren<Text>())
                .Set("_contentContainer", content.transform).Set("_lockActivePlayerToggle", toggle);
            // This text is set after the label was stored; both refer to the same Text, so the
            // order makes no difference.
            collapse.GetComponentInChildren<Text>().text = "-";
            return panel;
        }

        /// <summary>
        /// Shared by the building, unit, object and item panels. Each gets a collapse button at y
        /// 130 showing -, a 300×200 grid, and a grid item prefab of its own.
        /// </summary>
        private static void ObjectsPanel(AObjectsEditor panel, string collapseName)
        {
            var collapse = Button(collapseName, panel.transform, panel.OnCollapseClick, 0f, 130f);
            collapse.GetComponentInChildren<Text>().text = "-";
            panel.Set("_collapseButtonText", collapse.GetComponentInChildren<Text>())
                .Set("_gridContainer", Ui("Grid", panel.transform, 0f, 0f, 300f, 200f).transform)
                .Set("_gridItemPrefab", GridItemPrefab());
        }

        private static BuildingEditor BuildingEditor(Transform palette)
        {
            var panel = Panel<BuildingEditor>("BuildingEditor", palette);
            ObjectsPanel(panel, "BuildingsCollapseButton");
            var dropdown = Dropdown("BuildingPlayerDropdown", panel.transform, 0f, 100f);
            dropdown.onValueChanged.AddListener(_ => panel.OnPlayerChange());
            panel.Set("_playerDropdown", dropdown)
                .Set("_buildings", new List<BuildingProduct> { Races.MainBuilding, Races.Farm, Races.Barracks, Races.GoldMine });
            return panel;
        }

        private static UnitEditor UnitEditor(Transform palette)
        {
            var panel = Panel<UnitEditor>("UnitEditor", palette);
            ObjectsPanel(panel, "UnitsCollapseButton");
            var dropdown = Dropdown("UnitPlayerDropdown", panel.transform, 0f, 100f);
            dropdown.onValueChanged.AddListener(_ => panel.OnPlayerChange());
            panel.Set("_playerDropdown", dropdown).Set("_units", new List<UnitProduct> { Races.Worker, Races.Soldier });
            return panel;
        }

        private static ObjectsEditor ObjectsEditor(Transform palette)
        {
            var panel = Panel<ObjectsEditor>("ObjectsEditor", palette);
            ObjectsPanel(panel, "ObjectsCollapseButton");
            // Banner first, then rock: these are the two prefabs PrepareAssets registered, so this
            // must run after it.
            panel.Set("_prefabs", new List<GameObject> { _bannerPrefab, _placeablePrefab });
            return panel;
        }

        /// <summary>The ground items (the game's item configs); the unit handler lists them as drops.</summary>
        private static ItemEditor ItemEditor(Transform palette)
        {
            var panel = Panel<ItemEditor>("ItemEditor", palette);
            ObjectsPanel(panel, "ItemsCollapseButton");
            // A copy of the item configs, plus a shop config whose item list is new and empty.
            panel.Set("_items", new List<Inventory.Configs.ItemConfig>(GameConfigs.Assets.ItemConfigs))
                .Set("_shopConfig", ShopConfig());
            return panel;
        }

        private static Configuration.Entities.ShopConfig ShopConfig()
        {
            var config = ConfigUtil.Asset<Configuration.Entities.ShopConfig>("ShopConfig");
            config.Items = new List<Configuration.Entities.ShopItem>();
            return config;
        }

        private static WaypointEditor WaypointEditor(Transform palette)
        {
            var panel = Panel<WaypointEditor>("WaypointEditor", palette);
            var content = Ui("Content", panel.transform, 0f, 0f);
            var collapse = Button("WaypointsCollapseButton", panel.transform, panel.OnCollapseClick, 0f, 40f);
            collapse.GetComponentInChildren<Text>().text = "-";
            // The bot waypoint button goes under Content, the same container the panel receives as
            // _contentContainer.
            Button("BotWaypointButton", content.transform, panel.OnBotWaypointClick);
            panel.Set("_collapseButtonText", collapse.GetComponentInChildren<Text>()).Set("_contentContainer", content.transform);
            return panel;
        }

        private static CampEditor CampEditor(Transform palette)
        {
            var panel = Panel<CampEditor>("CampEditor", palette);
            var content = Ui("Content", panel.transform, 0f, 0f);
            var collapse = Button("CampsCollapseButton", panel.transform, panel.OnCollapseClick, 0f, 40f);
            collapse.GetComponentInChildren<Text>().text = "-";
            Button("AddCampButton", content.transform, panel.OnAddCampClick);
            panel.Set("_collapseButtonText", collapse.GetComponentInChildren<Text>()).Set("_contentContainer", content.transform)
                .Set("_units", new List<UnitProduct> { Races.Soldier });
            return panel;
        }

        private static SelectedEditor SelectedEditor(Transform palette)
        {
            var panel = Panel<SelectedEditor>("SelectedEditor", palette);
            // There are five element prefabs, in this order: dropdown, input, button,
            // icon-name-button and text. All but the text element get EditorListeners, since the
            // text element has no control to wire.
            var elements = new List<GameObject>
            {
                GameObject.CreatePrefab("DropDownElement", prefab =>
                {
                    prefab.AddComponent<RectTransform>();
                    prefab.AddComponent<DropDownElement>().Set("_nameText", Label("Name", prefab.transform))
                        .Set("_dropdown", Dropdown("ElementDropdown", prefab.transform, 100f));
                    prefab.AddComponent<EditorListeners>();
                }),
                GameObject.CreatePrefab("InputElement", prefab =>
                {
                    prefab.AddComponent<RectTransform>();
                    prefab.AddComponent<InputElement>().Set("_nameText", Label("Name", prefab.transform))
                        .Set("_input", InputField("ElementInput", prefab.transform, 100f));
                    prefab.AddComponent<EditorListeners>();
                }),
                GameObject.CreatePrefab("ButtonElement", prefab =>
                {
                    prefab.AddComponent<RectTransform>();
                    prefab.AddComponent<ButtonElement>().Set("_nameText", Label("Name", prefab.transform));
                    prefab.AddComponent<Image>();
                    // This Button sits on the element's root, which is why EditorListeners reaches
                    // it with GetComponent instead of Find.
                    prefab.AddComponent<Button>();
                    prefab.AddComponent<EditorListeners>();
                }),
                // A row with an icon and a button (an "X" that removes the row's item, unit or drop).
                GameObject.CreatePrefab("IconNameButtonElement", prefab =>
                {
                    prefab.AddComponent<RectTransform>();
                    var button = Button("IconNameButton", prefab.transform, null, 100f);
                    prefab.AddComponent<IconNameButtonElement>().Set("_nameText", Label("Name", prefab.transform))
                        .Set("_image", Image("Icon", prefab.transform, -100f, 0f, 20f, 20f))
                        .Set("_buttonText", button.GetComponentInChildren<Text>());
                    prefab.AddComponent<EditorListeners>();
                }),
                GameObject.CreatePrefab("TextElement", prefab =>
                {
                    prefab.AddComponent<RectTransform>();
                    prefab.AddComponent<TextElement>().Set("_nameText", Label("Name", prefab.transform));
                })
            };
            panel.Set("_titleText", Label("SelectedTitle", panel.transform, "", 0f, 130f))
                .Set("_uiContainer", Ui("Elements", panel.transform, 0f, 0f, 300f, 200f).transform)
                .Set("_elementsPrefabs", elements);
            return panel;
        }

        private static void MakeMenu(Transform canvas)
        {
            var root = Ui("MapEditorMenu", canvas, 0f, 0f, 400f, 500f);
            var menu = root.AddComponent<MapEditorMenu>();
            Button("NewMapButton", root.transform, menu.OnNewMapClick, 0f, 120f);
            Button("SaveAsButton", root.transform, menu.OnSaveAsClick, 0f, 80f);
            Button("LoadMapButton", root.transform, menu.OnLoadClick, 0f, 40f);
            Button("PublishButton", root.transform, menu.OnPublishClick, 0f, 0f);
            Button("ExitButton", root.transform, menu.OnExitClick, 0f, -40f);

            var confirmation = Ui("ConfirmationPanel", canvas, 0f, 0f, 400f, 200f);
            var panel = confirmation.AddComponent<ConfirmationPanel>();
            panel.Set("_confirmationText", Label("ConfirmationText", confirmation.transform, "", 0f, 50f));
            Button("ConfirmButton", confirmation.transform, panel.OnConfirmClick, -80f, -50f);
            Button("CancelButton", confirmation.transform, panel.OnCancelClick, 80f, -50f);

            var save = Ui("SaveMapMenu", canvas, 0f, 0f, 400f, 500f);
            var saveMenu = save.AddComponent<SaveMapMenu>();
            var nameField = InputField("SaveNameInput", save.transform, 0f, -150f);
            nameField.onValueChanged.AddListener(_ => saveMenu.OnInput());
            // The save button waits for a name (OnInput enables it once one is typed).
            var saveButton = Button("SaveButton", save.transform, saveMenu.OnClickSave, -80f, -200f);
            saveButton.interactable = false;
            saveMenu.Set("_nameInputField", nameField).Set("_savesTable", SavesTable(save.transform, "SaveMapsTable"))
                .Set("_saveButton", saveButton);
            Button("SaveCloseButton", save.transform, saveMenu.OnClickClose, 80f, -200f);

            var load = Ui("LoadMapMenu", canvas, 0f, 0f, 400f, 500f);
            var loadMenu = load.AddComponent<LoadMapMenu>();
            loadMenu.Set("_savesTable", SavesTable(load.transform, "LoadMapsTable"))
                .Set("_loadButton", Button("LoadButton", load.transform, loadMenu.OnClickLoad, -120f, -200f))
                .Set("_deleteButton", Button("DeleteButton", load.transform, loadMenu.OnClickDelete, 0f, -200f));
            Button("LoadCloseButton", load.transform, loadMenu.OnClickClose, 120f, -200f);

            var publish = Ui("PublishMapMenu", canvas, 0f, 0f, 400f, 500f);
            var publishMenu = publish.AddComponent<PublishMapMenu>();
            // This progress bar is not hidden on its own; it is hidden with the whole publish
            // panel at the end.
            var bar = Ui("ProgressBar", publish.transform, 0f, -150f, 300f, 20f);
            var progressBar = bar.AddComponent<ProgressBar>();
            progressBar.Set("_foregroundImage", Image("Foreground", bar.transform, 0f, 0f, 300f, 20f).gameObject);
            publishMenu.Set("_buildConfig", GameConfigs.Build)
                .Set("_nameInputField", InputField("MapNameInput", publish.transform, 0f, 150f))
                .Set("_descriptionInputField", InputField("MapDescriptionInput", publish.transform, 0f, 100f))
                .Set("_previewImage", Image("Preview", publish.transform, 0f, 0f, 128f, 128f))
                .Set("_progressText", Label("ProgressText", publish.transform, "", 0f, -120f))
                .Set("_progressBar", progressBar)
                .Set("_publishButton", Button("PublishMapButton", publish.transform, publishMenu.OnClickPublish, -80f, -200f));
            Button("PublishCloseButton", publish.transform, publishMenu.OnClickClose, 80f, -200f);

            // The menu receives all four panels before they are deactivated below.
            menu.Set("_confirmationPanel", panel).Set("_saveMapPanel", saveMenu).Set("_loadMapPanel", loadMenu).Set("_publishMapMenu", publishMenu);
            // The menu and its panels are closed, as the scene holds them (the menu's Awake runs only once it is opened).
            foreach (var closed in new[] { root, confirmation, save, load, publish })
            {
                closed.SetActive(false);
            }
        }

        /// <summary>
        /// Builds a saves table under parent. The save and load panels each call this and get their
        /// own SavedMapCell prefab, with white and yellow as the normal and highlight colours.
        /// </summary>
        private static SavedMapsTable SavesTable(Transform parent, string name)
        {
            var cellPrefab = GameObject.CreatePrefab("SavedMapCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 30f);
                prefab.AddComponent<Image>();
                prefab.AddComponent<SavedMapCell>().Set("_normalColor", Color.white).Set("_highlightColor", Color.yellow)
                    .Set("_saveName", Label("SaveName", prefab.transform, "", -60f)).Set("_saveDate", Label("SaveDate", prefab.transform, "", 90f));
            });
            // The table is 300×300 and sits at y 50 within its panel.
            var tableObject = Ui(name, parent, 0f, 50f, 300f, 300f);
            var tableView = tableObject.AddComponent<TableView>();
            var table = tableObject.AddComponent<SavedMapsTable>();
            table.Set("_cellPrefab", cellPrefab.GetComponent<SavedMapCell>()).Set("_tableView", tableView);
            return table;
        }
    }

    /// <summary>
    /// The inspector's listener entries on the editor's prefabs, which Instantiate does not copy as run-time
    /// listeners: a player item's dropdowns, toggle and buttons, and the selected editor's element controls.
    /// </summary>
    public class EditorListeners : MonoBehaviour
    {
        /// <summary>
        /// A prefab may carry more than one of the checked components, and each one found is wired.
        /// A child name that does not match makes Find return null, and the chained call then
        /// throws.
        /// </summary>
        private void Awake()
        {
            var item = GetComponent<PlayerItem>();
            if (item != null)
            {
                Listen("ColorDropdown", item.OnColorChange);
                Listen("RaceDropdown", item.OnRaceChange);
                Listen("TeamDropdown", item.OnTeamChange);
                // The toggle is reached directly because Listen handles only dropdowns; the new
                // bool is dropped.
                transform.Find("HumanToggle").GetComponent<Toggle>().onValueChanged.AddListener(_ => item.OnActiveChange());
                Click("CollapseButton", item.OnCollapseClick);
                Click("BaseButton", item.OnBaseClick);
                Click("WorkersButton", item.OnWorkersClick);
                Click("SquadButton", item.OnSquadClick);
                Click("TeamLinkButton", item.OnTeamClick);
                Click("DeletePlayerButton", item.OnDeleteClick);
            }

            var dropdownElement = GetComponent<DropDownElement>();
            if (dropdownElement != null)
            {
                Listen("ElementDropdown", dropdownElement.OnValueChanged);
            }

            var inputElement = GetComponent<InputElement>();
            if (inputElement != null)
            {
                // Input elements report when editing ends, not on every keystroke.
                transform.Find("ElementInput").GetComponent<InputField>().onEndEdit.AddListener(_ => inputElement.OnValueChanged());
            }

            var iconNameButtonElement = GetComponent<IconNameButtonElement>();
            if (iconNameButtonElement != null)
            {
                Click("IconNameButton", iconNameButtonElement.OnClick);
            }

            var buttonElement = GetComponent<ButtonElement>();
            if (buttonElement != null)
            {
                GetComponent<Button>().onClick.AddListener(buttonElement.OnClick);
            }
        }

        /// <summary>
        /// Finds the named child Dropdown and calls action on any value change, dropping the new
        /// index.
        /// </summary>
        private void Listen(string child, UnityEngine.Events.UnityAction action)
        {
            transform.Find(child).GetComponent<Dropdown>().onValueChanged.AddListener(_ => action());
        }

        /// <summary>
        /// Adds action to the click event of the named child Button.
        /// </summary>
        private void Click(string child, UnityEngine.Events.UnityAction action)
        {
            transform.Find(child).GetComponent<Button>().onClick.AddListener(action);
        }
    }

    /// <summary>The editor minimap's event-trigger entries: pointer down and drag move the camera.</summary>
    public class EditorMiniMapEvents : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        /// <summary>
        /// Forwards to the EditorMiniMap on the same object, which MiniMap adds to the same root as
        /// this component. It is looked up again on every event.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            GetComponent<EditorMiniMap>().OnPointerDown(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            GetComponent<EditorMiniMap>().OnDrag(eventData);
        }
    }
}
