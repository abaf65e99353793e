/*
 * Builds the hex turn-based scene at runtime. Layers and race assets come first, then a camera, a
 * HexGraph and a HexMap of tiles, the player manager with two players, the turn manager, a
 * starting squad, a castle and, last, the UI panels. Components are added directly, and serialized
 * fields such as a GSLoyal's _player are set by name with ConfigUtil.Set. The castle's
 * GSProduction joins the parts: it holds the Swordsman product and the squad prefab, and MakeUi
 * hands it to the production panel. Later steps read objects made by earlier ones, so the order of
 * Build's steps matters.
 */
using System.Collections.Generic;
using Entities.Components;
using GS;
using GS.GSActions;
using GS.GSMap;
using GS.GSUI;
using GS.GSUnits;
using Host.Configs;
using Maps.GS;
using Pathfinding.Hex;
using UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The turn-based hex prototype, built in code: a hex map of Columns x Rows tiles (rows shifted by half a
    /// tile, neighbours one unit apart) with a forest column, two players under a GSPlayerManager (the active "Blue", and
    /// "Red"), a turn manager, a Blue squad that moves, a Blue castle that trains squads of swordsmen, and the GS panels:
    /// turns (with the end-turn button), actions and production.
    /// </summary>
    public static class GsScene
    {
        public const string Name = "GS";
        public const int Columns = 8;
        public const int Rows = 6;
        /// <summary>
        /// Tiles in this column are forest; every other tile is road.
        /// </summary>
        public const int ForestColumn = 5;
        public const int SwordsmanTurns = 2;
        public const int StartGold = 200;
        public const int StartWood = 100;
        public const int SquadColumn = 3, SquadRow = 2;
        public const int CastleColumn = 1, CastleRow = 4;

        /// <summary>The centre of the tile in column col, row row.</summary>
        public static Vector2 HexPosition(int col, int row) => new Vector2(col + (row % 2) * 0.5f, row * 0.8660254f);

        public static void Build()
        {
            // Layer names and race assets are set up first; MakeSquad below reads Races.Soldier.
            GameConfigs.NameLayers();
            Races.Build();
            var cameraObject = new GameObject("MainCamera");
            // Camera.main looks up this tag, and the world-coordinate input commands rely on
            // Camera.main.
            cameraObject.tag = "MainCamera";
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 4;
            // Half the column count gives x = 4; y = Rows × 0.43 = 2.58; at z = -10 the camera
            // sits in front of the sprites at z = 0.
            cameraObject.transform.position = new Vector3(Columns / 2f, Rows * 0.43f, -10);
            cameraObject.AddComponent<GSSelectionManager>();

            new GameObject("HexGraph").AddComponent<HexGraph>();
            var map = new GameObject("HexMap").AddComponent<HexMap>();
            // Rows on the outside, columns inside: 6 rows of 8 give 48 tiles named "Hex col row",
            // all parented under the HexMap.
            for (var row = 0; row < Rows; row++)
            {
                for (var col = 0; col < Columns; col++)
                {
                    var tile = new GameObject("Hex " + col + " " + row);
                    tile.AddComponent<SpriteRenderer>().sprite = Blank.Sprite;
                    tile.AddComponent<Hex>().Composition = col == ForestColumn ? GSTileComposition.Forest : GSTileComposition.Road;
                    tile.transform.SetParent(map.transform);
                    // Odd rows shift right by half a unit and rows are √3/2 apart, so tile (0,1)
                    // lands at (0.5, 0.866), one unit from both (0,0) and (1,0).
                    tile.transform.position = HexPosition(col, row);
                }
            }

            var players = new GameObject("GSPlayerManager").AddComponent<GSPlayerManager>();
            // Must be set before MakePlayer, which copies the manager's colour config into each
            // player.
            players.ColorConfig = GameConfigs.Colors;
            var blue = MakePlayer(players, "Blue", true);
            // Only Blue is active; no reference to the Red player is kept.
            MakePlayer(players, "Red", false);
            new GameObject("GSTurnManager").AddComponent<GSTurnManager>();

            // The prefab is built by the same MakeSquad with a null owner, so the prefab's _player
            // is null; only the scene squad belongs to Blue and has a turn bar.
            var squadPrefab = GameObject.CreatePrefab("Squad", prefab => MakeSquad(prefab, null));
            var squad = new GameObject("Squad");
            MakeSquad(squad, blue);
            squad.transform.position = HexPosition(SquadColumn, SquadRow);
            squad.AddComponent<GSTurnBar>().sprite = Blank.Sprite;

            var castle = new GameObject("Castle");
            castle.AddComponent<SpriteRenderer>().sprite = Blank.Sprite;
            castle.AddComponent<GSEntity>();
            castle.AddComponent<GSPlaceable>();
            // The castle belongs to Blue, like the starting squad.
            castle.AddComponent<GSLoyal>().Set("_player", blue);
            castle.AddComponent<GSSelectable>();
            castle.AddComponent<GSPopulationProvider>().Population = 10;
            var production = castle.AddComponent<GSProduction>();
            production.Products = new List<GSUnitProduct> { Swordsman() };
            // Produced units use the squad prefab, not the scene squad.
            production.SquadPrefab = squadPrefab;
            castle.transform.position = HexPosition(CastleColumn, CastleRow);

            // The UI comes last so the castle's production already exists for the production
            // panel.
            MakeUi(production);
        }

        private static GSPlayer MakePlayer(GSPlayerManager manager, string name, bool active)
        {
            var player = new GameObject(name).AddComponent<GSPlayer>();
            player.PlayerName = name;
            player.Active = active;
            // Each player shares the manager's colour config, starts with StartGold and StartWood,
            // and is parented under the manager.
            player.ColorConfig = manager.ColorConfig;
            player.InitialGoldAmount = StartGold;
            player.InitialWoodAmount = StartWood;
            player.transform.SetParent(manager.transform);
            return player;
        }

        private static void MakeSquad(GameObject squad, GSPlayer owner)
        {
            squad.AddComponent<SpriteRenderer>();
            // The animation uses the Soldier's default rendered config, so Races.Build must
            // already have run.
            Animated.AddTo(squad.transform, Races.Soldier.UnitConfig.RenderedCollectionConfig.DefaultConfig);
            squad.AddComponent<GSSquad>();
            squad.AddComponent<GSMoveAction>().Icon = Blank.Sprite;
            // GSMovable is attached through the GSSquad component, so it must come after GSSquad
            // is added.
            GSMovable.AddTo(squad.GetComponent<GSSquad>(), 6f);
            squad.AddComponent<GSPlaceable>();
            squad.AddComponent<GSLoyal>().Set("_player", owner);
            squad.AddComponent<GSSelectable>();
        }

        private static GSUnitProduct Swordsman()
        {
            // The prefab carries a GSSwordsman component, and the product takes SwordsmanTurns = 2
            // turns to produce.
            var prefab = GameObject.CreatePrefab("Swordsman", typeof(GSSwordsman));
            var product = ConfigUtil.Asset<GSUnitProduct>("GSSwordsman");
            product.Turns = SwordsmanTurns;
            product.Prefab = prefab;
            product.IconConfig = Races.BlankIcon;
            return product;
        }

        private static void MakeUi(GSProduction castle)
        {
            var canvas = Canvas("GSCanvas");

            var turns = Ui("GSTurnManagerPanel", canvas, 0f, 500f, 600f, 60f).AddComponent<GSTurnManagerPanel>();
            turns.TurnInfo = Label("TurnInfo", turns.transform, "", -200f, 0f);
            turns.TurnPlayerInfo = Label("TurnPlayerInfo", turns.transform, "", 0f, 0f);
            turns.EndTurnButton = Ui("EndTurnButton", turns.transform, 200f, 0f).AddComponent<GSEndTurnButton>();
            // The end-turn button is created first, then given an Image.
            turns.EndTurnButton.gameObject.AddComponent<Image>();

            var actionCell = GameObject.CreatePrefab("GSActionsPanelCell", prefab =>
            {
                var button = prefab.AddComponent<GSActionButton>();
                // The four images are children of the cell and are set into the GSActionButton's
                // fields by name.
                button.Set("_mainImage", Image("Main", prefab.transform, 0f, 0f, 40f, 40f))
                    .Set("_coolDownImage", Image("CoolDown", prefab.transform, 0f, 0f, 40f, 40f))
                    .Set("_borderImage", Image("Border", prefab.transform, 0f, 0f, 40f, 40f))
                    .Set("_notClickableImage", Image("NotClickable", prefab.transform, 0f, 0f, 40f, 40f));
                // ActionButtonClick calls GSActionButton on the same object, so it depends on the
                // button added just above.
                prefab.AddComponent<ActionButtonClick>();
                prefab.AddComponent<GSActionsPanelCell>().Set("_actionButton", button);
            });
            // The actions panel is given only the cell prefab.
            Ui("GSActionsPanel", canvas, 600f, -450f, 500f, 100f).AddComponent<GSActionsPanel>().Set("_cellPrefab", actionCell);

            var panel = Ui("GSProductionPanel", canvas, -600f, -400f, 500f, 200f);
            var optionCell = GameObject.CreatePrefab("GSProductionOptionCell", prefab =>
                prefab.AddComponent<GSProductionOptionCell>().Set("_image", prefab.AddComponent<Image>()));
            var options = Ui("GSProductionOptions", panel.transform, 0f, 60f, 500f, 50f).AddComponent<GSProductionOptions>();
            options.Set("_cellPrefab", optionCell);
            var queueCell = GameObject.CreatePrefab("GSProductionQueueCell", prefab =>
                prefab.AddComponent<GSProductionQueueCell>().Set("_image", prefab.AddComponent<Image>()));
            var queue = Ui("GSProductionQueue", panel.transform, 0f, 0f, 500f, 50f).AddComponent<GSProductionQueue>();
            queue.Set("_cellPrefab", queueCell);
            // The panel component is added after options and queue exist, so both can be assigned
            // right away.
            var productionPanel = panel.AddComponent<GSProductionPanel>();
            // The inspector's Production: the panel starts shown, with the castle's (a new turn refreshes it).
            productionPanel.Production = castle;
            productionPanel.ProductionOptions = options;
            productionPanel.ProductionQueue = queue;
            productionPanel.CurrentUnitRemainingTurns = Label("CurrentUnitRemainingTurns", panel.transform, "", -100f, -60f);
            productionPanel.SquadRemainingTurns = Label("SquadRemainingTurns", panel.transform, "", 100f, -60f);
            // The build button gets only an Image and a GSBuildButton; nothing else is wired here.
            var build = Ui("GSBuildButton", panel.transform, 0f, -90f);
            build.AddComponent<Image>();
            build.AddComponent<GSBuildButton>();
        }
    }

    /// <summary>The action cell's EventTrigger entry (Pointer Click → GSActionButton.OnClick) from the inspector.</summary>
    public class ActionButtonClick : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            // Forwards the click to the GSActionButton on the same object; if there is none,
            // GetComponent returns null and the call throws NullReferenceException.
            GetComponent<GSActionButton>().OnClick(eventData);
        }
    }
}
