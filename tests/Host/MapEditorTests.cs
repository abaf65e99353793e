/*
 * Drives the map editor scene end to end through the Host's text command line, then checks the
 * map, the players and the files it leaves behind. Each fact builds an Editor, which resets the
 * player loop and starts the Host on its own data folder. The Editor then feeds command lines such
 * as "ui", "click world", "drag" and "wait" to Commands, one after another. Assertions read the
 * live scene through singletons like Map.Default and MapEditor.Default, or read the working copy
 * back with Saved once the menu has written it. A second Editor opened on the same data folder
 * checks what is resumed, and the Engine collection keeps these facts from running at the same
 * time as others sharing the engine.
 */
using System;
using System.IO;
using System.Linq;
using Assemblies.Common;
using Host;
using MapEditor.Common;
using MapEditor.Components.GeneralSettingsEditor;
using MapEditor.Context;
using Maps;
using Objects;
using Placeables;
using UI.GameMenu.Components;
using Waypoint = Pathfinding.Waypoint;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Tests.Host
{
    /// <summary>The map editor scene, entered as the Workshop screen enters it, driven through the Host's commands.</summary>
    [Collection("Engine")]
    public class MapEditorTests
    {
        /// <summary>
        /// Handed to every Editor, so the command log of each run ends up in the test output.
        /// </summary>
        private readonly ITestOutputHelper _output;

        /// <summary>
        /// xUnit builds a new instance for every fact, so each fact gets its own helper.
        /// </summary>
        public MapEditorTests(ITestOutputHelper output)
        {
            _output = output;
        }

        /// <summary>The editor started on a data folder (a new empty one by default), with a Host command line.</summary>
        private sealed class Editor : IDisposable
        {
            private readonly ITestOutputHelper _testOutput;

            /// <summary>
            /// When dataPath is given, the Host starts on that folder and finds what an earlier
            /// Editor saved there; this is how resuming is checked. Otherwise a new folder under
            /// the temp path, named with a dashless GUID, keeps runs apart. PlayerLoop is reset
            /// first so nothing left from an earlier run keeps ticking into this one.
            /// </summary>
            public Editor(ITestOutputHelper testOutput, string dataPath = null)
            {
                _testOutput = testOutput;
                PlayerLoop.Reset();
                DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "map-editor-" + Guid.NewGuid().ToString("N"));
                Log = new StringWriter();
                Input = new Commands(Log);
                // The Host writes its command and error output to Log, which Dispose copies out
                // and one fact scans for "[exception]".
                Program.Start(DataPath, "MapEditor", Log, 1);
                // The pointer rests mid-screen, away from the edges that scroll the view.
                Play("mouse 960 540");
            }

            public string DataPath { get; }
            public StringWriter Log { get; }
            public Commands Input { get; }

            /// <summary>
            /// Every line goes through the same Commands in order, so each one acts on the scene
            /// state the earlier lines left.
            /// </summary>
            public void Play(params string[] lines)
            {
                foreach (var line in lines) Input.Execute(line);
            }

            /// <summary>
            /// Lets facts write paths with forward slashes: "MapEditor/Arena_1.loriamap" becomes
            /// DataPath joined with MapEditor and Arena_1.loriamap by the platform's separator.
            /// </summary>
            public string File(string relative) => Path.Combine(DataPath, relative.Replace('/', Path.DirectorySeparatorChar));

            /// <summary>
            /// The log is written out first, so it reaches the output even when the cleanup after
            /// it fails.
            /// </summary>
            public void Dispose()
            {
                _testOutput.WriteLine(Log.ToString());
                PlayerLoop.Reset();
                try
                {
                    // The folder is removed with its contents. An ignored IOException also covers
                    // a nested Editor on the same folder having removed it first, because
                    // DirectoryNotFoundException derives from IOException.
                    Directory.Delete(DataPath, true);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// The editor's container of player objects, which has three children on a new map. Facts
        /// use child 2 as the player picked by dropdown index 2 and stored as PlayerData[2].
        /// </summary>
        private static Transform Players => MapEditor.MapEditor.Default.PlayersContainer;

        /// <summary>
        /// ES2 loads the file's contents as a string, and JsonUtility turns that string back into
        /// CustomMapData.
        /// </summary>
        private static CustomMapData Saved(Editor editor, string file)
        {
            return JsonUtility.FromJson<CustomMapData>(ES2.Load<string>(editor.File(file)));
        }

        [Fact]
        public void EditsAreSavedOnMenuAndResumedWhenTheEditorOpensAgain()
        {
            using (var editor = new Editor(_output))
            {
                // A new map is 40 by 40 with three entries under the players container.
                Assert.Equal(40, Map.Default.Columns);
                Assert.Equal(3, Players.childCount);
                // Each "type" is committed by "key Return" before ResizeButton applies width and
                // height. AddPlayerButton and the lock toggle then change the player setup.
                editor.Play("ui WidthInput", "type 36", "key Return", "ui HeightInput", "type 10", "key Return", "ui ResizeButton",
                    "ui AddPlayerButton", "ui LockActivePlayerToggle");
                // The height is clamped to the smallest side.
                Assert.Equal(36, Map.Default.Columns);
                Assert.Equal(32, Map.Default.Rows);
                // The ground keeps one node more than tiles along each side: 36 columns and 32
                // rows give 37 * 33 = 1221 nodes.
                Assert.Equal(37 * 33, Map.Default.GroundMutableMap.Nodes.Count);
                // Editing alone writes nothing; the working copy only appears once the menu is
                // opened.
                Assert.False(File.Exists(editor.File("MapEditor/WorkingCopy.loriamap")));

                editor.Play("ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.Equal(36, saved.GroundData.Columns);
                // PlayerData holds all four container entries, while the published player count is
                // only 2 after one player was added.
                Assert.Equal(4, saved.PlayerData.Count);
                Assert.Equal(2, saved.PublishedMetadata.NumberOfPlayers);
                // Toggling the lock stores the active slot as index 0.
                Assert.Equal(0, saved.PublishedMetadata.LockedActivePlayerSlotIndex);

                // Opening the editor again resumes the working copy.
                using (new Editor(_output, editor.DataPath))
                {
                    Assert.Equal(36, Map.Default.Columns);
                    Assert.Equal(32, Map.Default.Rows);
                    Assert.Equal(4, Players.childCount);
                    Assert.True(GeneralSettingsEditor.Default.LockActivePlayerSlot);
                }
            }
        }

        [Fact]
        public void OneHumanAndAtLeastOneSkirmishPlayerAreKept()
        {
            using (var editor = new Editor(_output))
            {
                // first stays active until the human toggle is moved, so it holds the human role
                // here.
                var first = Players.GetChild(2).GetComponent<Player>();
                // The only player cannot be deleted, even once confirmed: the container still has
                // three children.
                editor.Play("ui DeletePlayerButton", "ui ConfirmButton");
                Assert.Equal(3, Players.childCount);

                // The added player becomes child 3 and does not take the human role.
                editor.Play("ui AddPlayerButton");
                var second = Players.GetChild(3).GetComponent<Player>();
                Assert.True(first.Active);
                Assert.False(second.Active);
                // The markers of the new player start at the map's centre.
                var markers = second.GetComponentsInChildren<MapEditorMarker>();
                Assert.Equal(3, markers.Length);
                // Each player gets three markers; only the main building's marker is checked for
                // its position.
                Assert.Equal(new Vector3(20, 20, 0), markers.Single(m => m.CurrentType == MapEditorMarker.Type.PlayerMainBuilding).transform.position);

                // Making the second player the human takes it from the first.
                editor.Play("ui HumanToggle#2");
                Assert.True(second.Active);
                Assert.False(first.Active);

                // Deleting the human hands it to the one left.
                editor.Play("ui DeletePlayerButton#2", "ui ConfirmButton");
                Assert.Equal(3, Players.childCount);
                // Once the added player is gone, first is child 2 again and takes the human role
                // back.
                Assert.Same(first, Players.GetChild(2).GetComponent<Player>());
                Assert.True(first.Active);
            }
        }

        /// <summary>The editor's minimap (256 px from the screen's bottom left, 32 px in): a click moves the camera there, a drag along it.</summary>
        [Fact]
        public void TheMinimapMovesTheCameraOnAClickAndAlongADrag()
        {
            using (var editor = new Editor(_output))
            {
                var camera = MapEditor.EditorCamera.Default.transform;
                // The camera opens at the centre of the 40 by 40 map. The cast to Vector2 drops z,
                // so only x and y are compared.
                Assert.Equal(new Vector2(20, 20), (Vector2)camera.position);
                editor.Play("click 280 280");
                // The position string is the failure message, so a miss shows where the camera
                // went. A click at screen (280, 280) lands on the minimap and moves the camera
                // past 26 on both axes.
                Assert.True(camera.position.x > 26 && camera.position.y > 26, camera.position.ToString());
                // A drag from (280, 280) toward (60, 60) carries the camera below 14 on both axes,
                // past the centre the other way.
                editor.Play("drag 280 280 60 60");
                Assert.True(camera.position.x < 14 && camera.position.y < 14, camera.position.ToString());
            }
        }

        [Fact]
        public void WaypointsAreAddedAndRemovedAndSaved()
        {
            using (var editor = new Editor(_output))
            {
                // Editors3Button opens the tab with the waypoint tool, and each click on empty
                // ground adds one waypoint, three in all.
                editor.Play("ui Editors3Button", "ui BotWaypointButton", "click world 16 18", "click world 22 18", "click world 22 22");
                Assert.Equal(3, MapEditor.MapEditor.Default.WaypointContainer.GetComponentsInChildren<Waypoint>().Length);

                // A right click on a waypoint removes it; a click on one picks it up instead of adding another.
                editor.Play("rclick world 22 22", "click world 22 18", "key Escape", "ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.Equal(new[] { new Vector2(16, 18), new Vector2(22, 18) }, saved.BotWaypoints.Select(w => w.Position));

                // Dragging from one waypoint to another joins them both ways; a drag that ends off a waypoint joins nothing.
                editor.Play("ui MenuButton", "ui BotWaypointButton", "drag world 16 18 world 22 18", "drag world 22 18 world 19 24", "ui MenuButton");
                saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                // Connections hold indexes into BotWaypoints: waypoint 0 lists 1, and waypoint 1
                // lists 0.
                Assert.Equal(new[] { 1 }, saved.BotWaypoints[0].Connections);
                Assert.Equal(new[] { 0 }, saved.BotWaypoints[1].Connections);
                // Still two waypoints: the drag that ended at (19, 24) neither joined nor added
                // one.
                Assert.Equal(2, saved.BotWaypoints.Count);
            }
        }

        [Fact]
        public void ExitGoesToTheMainMenuWithoutTheMapContext()
        {
            using (var editor = new Editor(_output))
            {
                // The wait lets the main menu scene finish loading before the checks.
                editor.Play("ui MenuButton", "ui ExitButton", "wait 30");
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
                Assert.Null(CustomMapContext.Default);
            }
        }

        [Fact]
        public void BuildingPlacedForAPlayerIsInTheTestPlay()
        {
            using (var editor = new Editor(_output))
            {
                // Dropdown index 2 picks the owner, which the next check matches to child 2 of the
                // container. The first grid item is placed at (20, 24), and Escape puts the tool
                // away.
                editor.Play("ui Editors2Button", "select BuildingPlayerDropdown 2", "ui BuildingEditor/Grid/GridItem(Clone)", "click world 20 24", "key Escape");
                var building = Map.Default.GetComponentsInChildren<Entities.Buildings.Building>().Single();
                Assert.Same(Players.GetChild(2).GetComponent<Player>(), building.GetComponent<Entities.Components.Loyal>().Player);

                // Play writes the working copy and loads the CustomMap scene as a test play.
                editor.Play("ui PlayButton", "wait 60");
                Assert.Equal("CustomMap", SceneManager.GetActiveScene().name);
                Assert.True(CustomMapContext.Default.IsTest);
                Assert.True(File.Exists(editor.File("MapEditor/WorkingCopy.loriamap")));
                // In the test play, the player named Player0 is the active one and owns a placed
                // building.
                var owner = UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.PlayerName == "Player0");
                Assert.True(owner.Active);
                Assert.Contains(UnityEngine.Object.FindObjectsOfType<Entities.Buildings.Building>(), b => b.GetComponent<Entities.Components.Loyal>().Player == owner);

                // Leaving the test play (the menu button, marked X) returns to the editor, which rebuilds the map from the
                // context it kept.
                Assert.Equal("X", InGameUiTests.Text("MenuButton/Text"));
                editor.Play("ui MenuButton", "wait 60");
                Assert.Equal("MapEditor", SceneManager.GetActiveScene().name);
                // No menu context survives the return. The editor rebuilds the building with the
                // same owner at child 2.
                Assert.Null(MenuContext.Default);
                building = Map.Default.GetComponentsInChildren<Entities.Buildings.Building>().Single();
                Assert.Same(Players.GetChild(2).GetComponent<Player>(), building.GetComponent<Entities.Components.Loyal>().Player);
            }
        }

        [Fact]
        public void NewMapSaveAsLoadAndDeleteWorkOnTheMapFiles()
        {
            using (var editor = new Editor(_output))
            {
                // Width 36 is committed and applied, and the menu press writes the working copy.
                editor.Play("ui WidthInput", "type 36", "key Return", "ui ResizeButton", "ui MenuButton");
                Assert.True(File.Exists(editor.File("MapEditor/WorkingCopy.loriamap")));

                // Save as: the map goes to a file named from the title, later saves go there, the working copy is gone.
                // Nothing is saved until a name is typed.
                editor.Play("ui SaveAsButton", "ui SaveButton");
                // Files other than WorkingCopy.loriamap are counted, and there are none.
                Assert.Empty(Directory.GetFiles(editor.File("MapEditor"), "*.loriamap").Where(f => !f.EndsWith("WorkingCopy.loriamap")));
                // The slash in "Arena/1" becomes an underscore in the file name: Arena_1.loriamap.
                editor.Play("ui SaveNameInput", "type Arena/1", "ui SaveButton");
                Assert.Equal(36, Saved(editor, "MapEditor/Arena_1.loriamap").GroundData.Columns);
                Assert.False(File.Exists(editor.File("MapEditor/WorkingCopy.loriamap")));
                // FindUi gives null here, so the save menu has closed.
                Assert.Null(Commands.FindUi("SaveMapMenu"));

                // New map: after the confirmation the editor starts again from an empty 40x40 map.
                editor.Play("ui NewMapButton", "ui ConfirmButton", "wait 5");
                Assert.Equal(40, Map.Default.Columns);
                Assert.Equal(3, Players.childCount);
                // Starting a new map leaves the file saved earlier as it was.
                Assert.Equal(36, Saved(editor, "MapEditor/Arena_1.loriamap").GroundData.Columns);

                // Load: the table lists the saved map (not the working copy); the picked one replaces the map.
                editor.Play("ui MenuButton", "ui LoadMapButton");
                // Only cells active in the hierarchy are counted.
                Assert.Single(UnityEngine.Object.FindObjectsOfType<MapEditor.Menu.SavedMapCell>().Where(c => c.gameObject.activeInHierarchy));
                editor.Play("ui SavedGameCell", "ui LoadButton", "ui ConfirmButton", "wait 5");
                Assert.Equal(36, Map.Default.Columns);
                // After loading, the context keeps Arena_1.loriamap as its current save path.
                Assert.EndsWith("Arena_1.loriamap", CustomMapContext.Default.CurrentSavePath);

                // Delete: cancelling keeps the file, confirming removes it.
                editor.Play("ui MenuButton", "ui LoadMapButton", "ui SavedGameCell", "ui DeleteButton", "ui CancelButton");
                Assert.True(File.Exists(editor.File("MapEditor/Arena_1.loriamap")));
                editor.Play("ui LoadMapButton", "ui SavedGameCell", "ui DeleteButton", "ui ConfirmButton");
                Assert.False(File.Exists(editor.File("MapEditor/Arena_1.loriamap")));
            }
        }

        [Fact]
        public void PublishWritesTheMapAndItsPreviewIntoOneFolderPerMap()
        {
            using (var editor = new Editor(_output))
            {
                // Publishing uses the new 40 by 40 map with no edits.
                editor.Play("ui MenuButton", "ui PublishButton");
                // The folder name is relative to DataPath and starts with MapEditor. map.json lies
                // inside the folder, and the preview image sits beside it as the folder name plus
                // ".png".
                var folder = CustomMapContext.Default.CustomMapData.PublishedMetadata.ContentFolderName;
                Assert.StartsWith("MapEditor", folder);
                var data = JsonUtility.FromJson<CustomMapData>(File.ReadAllText(editor.File(folder + "/map.json")));
                Assert.Equal(40, data.GroundData.Columns);
                Assert.True(new FileInfo(editor.File(folder + ".png")).Length > 0);
                // The publish menu stays open after publishing, which is why it is closed before
                // editing again.
                Assert.True(UnityEngine.Object.FindObjectOfType<MapEditor.Publishing.PublishMapMenu>().gameObject.activeInHierarchy);

                // Publishing again reuses the map's folder and rewrites its contents.
                editor.Play("ui PublishCloseButton", "ui WidthInput", "type 48", "key Return", "ui ResizeButton", "ui MenuButton", "ui MenuButton", "ui PublishButton");
                Assert.Equal(folder, CustomMapContext.Default.CustomMapData.PublishedMetadata.ContentFolderName);
                // A single directory under MapEditor shows that no second folder was made.
                Assert.Single(Directory.GetDirectories(editor.File("MapEditor")));
                Assert.Equal(48, JsonUtility.FromJson<CustomMapData>(File.ReadAllText(editor.File(folder + "/map.json"))).GroundData.Columns);
            }
        }

        [Fact]
        public void GroundToolsFollowTheEnvironmentAndPaintTilesAndTrees()
        {
            using (var editor = new Editor(_output))
            {
                var map = Map.Default;
                // Summer has no named tileset: only the tree tool is offered.
                editor.Play("select GroundToolDropdown 1", "click world 14 14");
                Assert.Single(map.TreeParentTransform.GetComponentsInChildren<ResourceTree>());
                editor.Play("rclick world 14 14");
                Assert.Empty(map.TreeParentTransform.GetComponentsInChildren<ResourceTree>());
                // The tree planted again stays, so the save holds exactly one tree; Escape puts
                // the tool away.
                editor.Play("click world 14 14", "key Escape");

                // Winter: the tool list is rebuilt (none, snow, ice, trees) and the tiles are drawn again.
                editor.Play("select EnvironmentDropdown 1");
                Assert.Equal("Winter", map.GroundMutableMap.EnvironmentConfig.name);
                var tools = FindDropdown("GroundToolDropdown");
                // The tool list is rebuilt with four options and goes back to index 0.
                Assert.Equal(new[] { "None", "Snow", "Ice", "Trees" }.Length, tools.options.Count);
                Assert.Equal(0, tools.value);

                // Index 2 is Ice in that list. The click paints nodes, which then hold 1, and
                // painted records their indexes before the right click.
                editor.Play("select GroundToolDropdown 2", "click world 16 16");
                var painted = Enumerable.Range(0, map.GroundMutableMap.Nodes.Count).Where(i => map.GroundMutableMap.Nodes[i] == 1).ToList();
                Assert.NotEmpty(painted);
                // A right click restores the environment's default ground.
                editor.Play("rclick world 16 16");
                Assert.DoesNotContain(1, map.GroundMutableMap.Nodes);
                // Painting the same spot again brings back the same nodes, so the saved count of
                // type 1 tiles matches painted. Escape sets the tool back to index 0.
                editor.Play("click world 16 16", "key Escape");
                Assert.Equal(0, tools.value);

                editor.Play("ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.Equal("Winter", saved.GroundData.Environment);
                Assert.Single(saved.GroundData.Trees);
                Assert.Equal(painted.Count, saved.GroundData.Tiles.Count(t => t.Type == 1));

                // Resumed, the dropdown reads the map's Winter; picking Summer makes the map Summer.
                using (var resumed = new Editor(_output, editor.DataPath))
                {
                    Assert.Equal(1, FindDropdown("EnvironmentDropdown").value);
                    // Index 0 picks Summer.
                    resumed.Play("select EnvironmentDropdown 0");
                    Assert.NotEqual("Winter", Map.Default.GroundMutableMap.EnvironmentConfig.name);
                }
            }
        }

        /// <summary>Whether the panel is in the editor's container (hidden ones wait on the palette).</summary>
        private static bool Shown(string panel) => Commands.FindUi(panel)?.transform.parent.name == "ComponentContainer";

        /// <summary>
        /// Gets the Dropdown component on the named UI object.
        /// </summary>
        private static UnityEngine.UI.Dropdown FindDropdown(string name) => Commands.FindUi(name).GetComponent<UnityEngine.UI.Dropdown>();

        [Fact]
        public void PlacedObjectsTurnAndChangeStateAndRightClickRemovesThem()
        {
            using (var editor = new Editor(_output))
            {
                // The first grid item of the objects panel is the Banner.
                editor.Play("ui Editors2Button", "ui ObjectsEditor/Grid/GridItem(Clone)");
                // Q and R are pressed before both placements, so both banners share one turn and
                // one state, and placed[0] may be either of them.
                editor.Play("key Q", "key R", "click world 18 18", "click world 24 18");
                var placed = Map.Default.GetComponentsInChildren<Placeable>().Where(p => p.name == "Banner").ToList();
                Assert.Equal(2, placed.Count);
                var animated = placed[0].GetComponent<Entities.Components.Animated>();
                Assert.Equal(Assemblies.Common.Enums.Direction.Down, animated.GetDirection());
                Assert.Equal("Torn", animated.GetState());

                // E and F step back; placing on an occupied spot replaces what stands there.
                editor.Play("key E", "key F", "click world 18 18");
                placed = Map.Default.GetComponentsInChildren<Placeable>().Where(p => p.name == "Banner").ToList();
                Assert.Equal(2, placed.Count);
                // The banner at (18, 18) is found by distance, within 1 unit, since the list order
                // is not fixed.
                var replaced = placed.Single(p => Vector2.Distance(p.transform.position, new Vector2(18, 18)) < 1f).GetComponent<Entities.Components.Animated>();
                Assert.Equal(Assemblies.Common.Enums.Direction.DownRight, replaced.GetDirection());
                Assert.Equal("Default", replaced.GetState());

                // The right click removes the banner at (24, 18), so the save holds a single
                // placeable.
                editor.Play("rclick world 24 18", "key Escape", "ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.Equal("Banner", saved.PlaceableData.Single().Identifier);
            }
        }

        [Fact]
        public void PlacedItemsAreSavedAndLieOnTheGroundInTheTestPlay()
        {
            using (var editor = new Editor(_output))
            {
                // The first item of the panel is the camp's chest; a right click takes an item away again.
                editor.Play("ui Editors2Button", "ui ItemEditor/Grid/GridItem(Clone)", "click world 18 18", "click world 24 18", "rclick world 24 18");
                // Only one Pickable is left; its position is compared within 0.6 of (18, 18)
                // rather than exactly.
                var placed = UnityEngine.Object.FindObjectsOfType<Placeables.Components.Pickable>();
                Assert.Equal("Chest", placed.Single().Ability.name);
                Assert.True(Vector2.Distance(placed.Single().transform.position, new Vector2(18, 18)) < 0.6f);

                // Escape puts the item tool away before Play.
                editor.Play("key Escape", "ui PlayButton", "wait 60");
                Assert.Equal("CustomMap", SceneManager.GetActiveScene().name);
                var lying = UnityEngine.Object.FindObjectsOfType<Placeables.Components.Pickable>().Single();
                Assert.Equal("Chest", lying.Ability.name);
                Assert.True(Vector2.Distance(lying.transform.position, new Vector2(18, 18)) < 0.6f);
                // The test play has already written the working copy, so it can be read without
                // opening the menu.
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.Equal("Chest", saved.PlaceableData.Single().Identifier);
            }
        }

        [Fact]
        public void PlacedUnitIsSelectedAndDraggedOnlyToAFreeSpot()
        {
            using (var editor = new Editor(_output))
            {
                var owner = Players.GetChild(2).GetComponent<Player>();
                // Unit dropdown index 2 makes child 2 the owner; units are placed at (18, 18) and
                // (18, 20).
                editor.Play("ui Editors2Button", "select UnitPlayerDropdown 2", "ui UnitEditor/Grid/GridItem(Clone)", "click world 18 18", "click world 18 20", "key Escape");
                var units = Map.Default.GetComponentsInChildren<Entities.Units.Unit>();
                Assert.Equal(2, units.Length);
                Assert.All(units, u => Assert.Same(owner, u.GetComponent<Entities.Components.Loyal>().Player));
                var unit = units.Single(u => Vector2.Distance(u.transform.position, new Vector2(18, 18)) < 1f);

                // A click selects it: the selected editor replaces the panels, with the unit's title.
                editor.Play("click world 18 18");
                Assert.True(Shown("SelectedEditor"));
                Assert.False(Shown("UnitEditor"));
                Assert.Equal(unit.name, Commands.FindUi("SelectedTitle").GetComponent<UnityEngine.UI.Text>().text);

                // Another object selected meanwhile, a right click still ends the selection and brings the panels back.
                editor.Play("click world 18 20");
                Assert.True(Shown("SelectedEditor"));
                // (13, 22) is empty ground, away from both units.
                editor.Play("rclick world 13 22");
                Assert.True(Shown("UnitEditor"));
                Assert.False(Shown("SelectedEditor"));

                // Dragging the selected unit moves it (a drag starts once the button has been held a moment, so it
                // ends near the unit); onto the other unit it stays where it was.
                editor.Play("click world 18 18", "drag world 18 18 world 18 19");
                Assert.True(Vector2.Distance(unit.transform.position, new Vector2(18, 19)) < 0.3f);
                var before = unit.transform.position;
                // (18, 20) holds the other unit, so the drag is refused and the position stays
                // exactly as it was.
                editor.Play("drag world 18 19 world 18 20");
                Assert.Equal(before, unit.transform.position);

                editor.Play("ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                // PlayerData[2] is the owner's entry, in the same order as the container.
                Assert.Contains(saved.PlayerData[2].Units, u => Vector2.Distance(u.PlaceableData.Position, new Vector2(18, 19)) < 0.3f);
            }
        }

        /// <summary>In a test play, the camp's creeps belong to the map's Creeps player, and a player's unit meets them.</summary>
        [Fact]
        public void TestPlayedCampCreepsBelongToTheCreepsPlayer()
        {
            using (var editor = new Editor(_output))
            {
                // A unit of the player at child 2 stands at (23, 14), 3 units west of where the
                // camp goes.
                editor.Play("ui Editors2Button", "select UnitPlayerDropdown 2", "ui UnitEditor/Grid/GridItem(Clone)", "click world 23 14", "key Escape");
                // "mouse world" moves the carried camp to (26, 14) before the click drops it
                // there.
                editor.Play("ui Editors3Button", "ui AddCampButton", "mouse world 26 14", "click world 26 14");
                // Looks for the first ElementDropdown, counting from 1, whose sibling Name label
                // reads "Add"; option 1 of that dropdown is then picked before the test play.
                var add = 1;
                while (Commands.FindUi("ElementDropdown#" + add).transform.parent.Find("Name").GetComponent<UnityEngine.UI.Text>().text != "Add") add++;
                editor.Play("select ElementDropdown#" + add + " 1", "ui PlayButton", "wait 120");
                Assert.Equal("CustomMap", SceneManager.GetActiveScene().name);

                // The creep is the one unit within 1.5 of the camp.
                var creep = UnityEngine.Object.FindObjectsOfType<Entities.Units.Unit>().Single(u => Vector2.Distance(u.transform.position, new Vector2(26, 14)) < 1.5f);
                Assert.Equal("Creeps", creep.GetComponent<Entities.Components.Loyal>().Player.PlayerName);
                // Another wait lets the unit and the creeps meet, and the Host log must then hold
                // no "[exception]".
                editor.Play("wait 120");
                Assert.DoesNotContain("[exception]", editor.Log.ToString());
            }
        }

        [Fact]
        public void CreepCampIsCarriedToItsPlaceThenSelectedAndSaved()
        {
            using (var editor = new Editor(_output))
            {
                editor.Play("ui Editors3Button", "ui AddCampButton", "mouse world 26 14", "click world 26 14");
                // CampContainer holds exactly one CampSpawner after the drop.
                var camp = MapEditor.MapEditor.Default.CampContainer.GetComponentsInChildren<CampSpawner>().Single();
                Assert.True(Vector2.Distance(camp.transform.position, new Vector2(26, 14)) < 0.6f);
                // The dropped camp is selected straight away.
                Assert.True(Shown("SelectedEditor"));

                // A right click on empty ground ends the selection, and opening the menu saves.
                editor.Play("rclick world 13 22", "ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.True(Vector2.Distance(saved.CreepCamps.Single().Position, new Vector2(26, 14)) < 0.6f);
            }
        }
    }
}
