using System;
using System.IO;
using System.Linq;
using Assemblies.Common;
using Host;
using MapEditor.Common;
using MapEditor.Components.GeneralSettingsEditor;
using MapEditor.Context;
using Maps;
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
        private readonly ITestOutputHelper _output;

        public MapEditorTests(ITestOutputHelper output)
        {
            _output = output;
        }

        /// <summary>The editor started on a data folder (a new empty one by default), with a Host command line.</summary>
        private sealed class Editor : IDisposable
        {
            private readonly ITestOutputHelper _testOutput;

            public Editor(ITestOutputHelper testOutput, string dataPath = null)
            {
                _testOutput = testOutput;
                PlayerLoop.Reset();
                DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "map-editor-" + Guid.NewGuid().ToString("N"));
                Log = new StringWriter();
                Input = new Commands(Log);
                Program.Start(DataPath, "MapEditor", Log, 1);
                // The pointer rests mid-screen, away from the edges that scroll the view.
                Play("mouse 960 540");
            }

            public string DataPath { get; }
            public StringWriter Log { get; }
            public Commands Input { get; }

            public void Play(params string[] lines)
            {
                foreach (var line in lines) Input.Execute(line);
            }

            public string File(string relative) => Path.Combine(DataPath, relative.Replace('/', Path.DirectorySeparatorChar));

            public void Dispose()
            {
                _testOutput.WriteLine(Log.ToString());
                PlayerLoop.Reset();
                try
                {
                    Directory.Delete(DataPath, true);
                }
                catch (IOException)
                {
                }
            }
        }

        private static Transform Players => MapEditor.MapEditor.Default.PlayersContainer;

        private static CustomMapData Saved(Editor editor, string file)
        {
            return JsonUtility.FromJson<CustomMapData>(ES2.Load<string>(editor.File(file)));
        }

        [Fact]
        public void EditsAreSavedOnMenuAndResumedWhenTheEditorOpensAgain()
        {
            using (var editor = new Editor(_output))
            {
                Assert.Equal(40, Map.Default.Columns);
                Assert.Equal(3, Players.childCount);
                editor.Play("ui WidthInput", "type 36", "key Return", "ui HeightInput", "type 10", "key Return", "ui ResizeButton",
                    "ui AddPlayerButton", "ui LockActivePlayerToggle");
                // The height is clamped to the smallest side.
                Assert.Equal(36, Map.Default.Columns);
                Assert.Equal(32, Map.Default.Rows);
                Assert.Equal(37 * 33, Map.Default.GroundMutableMap.Nodes.Count);
                Assert.False(File.Exists(editor.File("MapEditor/WorkingCopy.loriamap")));

                editor.Play("ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.Equal(36, saved.GroundData.Columns);
                Assert.Equal(4, saved.PlayerData.Count);
                Assert.Equal(2, saved.PublishedMetadata.NumberOfPlayers);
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
                var first = Players.GetChild(2).GetComponent<Player>();
                editor.Play("ui DeletePlayerButton", "ui ConfirmButton");
                Assert.Equal(3, Players.childCount);

                editor.Play("ui AddPlayerButton");
                var second = Players.GetChild(3).GetComponent<Player>();
                Assert.True(first.Active);
                Assert.False(second.Active);
                // The markers of the new player start at the map's centre.
                var markers = second.GetComponentsInChildren<MapEditorMarker>();
                Assert.Equal(3, markers.Length);
                Assert.Equal(new Vector3(20, 20, 0), markers.Single(m => m.CurrentType == MapEditorMarker.Type.PlayerMainBuilding).transform.position);

                // Making the second player the human takes it from the first.
                editor.Play("ui HumanToggle#2");
                Assert.True(second.Active);
                Assert.False(first.Active);

                // Deleting the human hands it to the one left.
                editor.Play("ui DeletePlayerButton#2", "ui ConfirmButton");
                Assert.Equal(3, Players.childCount);
                Assert.Same(first, Players.GetChild(2).GetComponent<Player>());
                Assert.True(first.Active);
            }
        }

        [Fact]
        public void WaypointsAreAddedAndRemovedAndSaved()
        {
            using (var editor = new Editor(_output))
            {
                editor.Play("ui Editors3Button", "ui BotWaypointButton", "click world 16 18", "click world 22 18", "click world 22 22");
                Assert.Equal(3, MapEditor.MapEditor.Default.WaypointContainer.GetComponentsInChildren<Waypoint>().Length);

                // A right click on a waypoint removes it; a click on one picks it up instead of adding another.
                editor.Play("rclick world 22 22", "click world 22 18", "key Escape", "ui MenuButton");
                var saved = Saved(editor, "MapEditor/WorkingCopy.loriamap");
                Assert.Equal(new[] { new Vector2(16, 18), new Vector2(22, 18) }, saved.BotWaypoints.Select(w => w.Position));
            }
        }

        [Fact]
        public void ExitGoesToTheMainMenuWithoutTheMapContext()
        {
            using (var editor = new Editor(_output))
            {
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
                editor.Play("ui Editors2Button", "select BuildingPlayerDropdown 2", "ui BuildingEditor/Grid/GridItem(Clone)", "click world 20 24", "key Escape");
                var building = Map.Default.GetComponentsInChildren<Entities.Buildings.Building>().Single();
                Assert.Same(Players.GetChild(2).GetComponent<Player>(), building.GetComponent<Entities.Components.Loyal>().Player);

                editor.Play("ui PlayButton", "wait 60");
                Assert.Equal("CustomMap", SceneManager.GetActiveScene().name);
                Assert.True(CustomMapContext.Default.IsTest);
                Assert.True(File.Exists(editor.File("MapEditor/WorkingCopy.loriamap")));
                var owner = UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.PlayerName == "Player0");
                Assert.True(owner.Active);
                Assert.Contains(UnityEngine.Object.FindObjectsOfType<Entities.Buildings.Building>(), b => b.GetComponent<Entities.Components.Loyal>().Player == owner);
            }
        }
    }
}
