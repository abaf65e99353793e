/*
 * Runs the skirmish loader end to end and checks where it routes and what it builds. Each load
 * clears the player loop, creates a menu context that survives scene loads, starts the Host at the
 * "SkirmishLoader" scene, runs sixty frames and reports the active scene's name. The test first
 * loads a hand-built two-player map and checks the built CustomMap scene: its size, its tree, its
 * waypoint graph, the human's placement and the cleared map context. It then loads an unknown map
 * name and expects the main menu. The loader's log goes to the test output, and the temporary data
 * folder is removed even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Host;
using MapEditor.Context;
using Maps;
using Objects;
using WaypointGraph = Pathfinding.WaypointGraph;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Tests.Host
{
    /// <summary>The SkirmishLoader's routing and the CustomMap scene built from a map's data.</summary>
    [Collection("Engine")]
    public class CustomMapTests
    {
        /// <summary>
        /// Receives the Host's log in the finally block, so a failing run still shows what the
        /// loader printed.
        /// </summary>
        private readonly ITestOutputHelper _output;

        public CustomMapTests(ITestOutputHelper output)
        {
            _output = output;
        }

        /// <summary>
        /// Four player slots come in order. The first two have no names or placements, so Red and
        /// Blue, the placed players, are at indices 2 and 3. Red is the only slot marked Active.
        /// </summary>
        private static CustomMapData TwoPlayerMap()
        {
            var data = new CustomMapData();
            data.GroundData.Environment = "Summer";
            data.GroundData.Columns = 40;
            data.GroundData.Rows = 36;
            data.GroundData.Trees.Add(new TreeData { Type = 0, Position = new Vector2(30, 30) });
            data.PlayerData.Add(new PlayerData { Color = "Yellow", PlayerName = string.Empty });
            data.PlayerData.Add(new PlayerData { Color = "None", PlayerName = string.Empty });
            data.PlayerData.Add(new PlayerData
            {
                Color = "Red", Race = Race.Order, Active = true, PlayerName = "Player0",
                SkirmishPlacement = new SkirmishPlacement { Player = new Vector2(10, 10), Peasants = new Vector2(10, 16), Squad = new Vector2(16, 16), Team = new List<int>() }
            });
            data.PlayerData.Add(new PlayerData
            {
                Color = "Blue", Race = Race.Order, PlayerName = "Player1",
                SkirmishPlacement = new SkirmishPlacement { Player = new Vector2(30, 24), Peasants = new Vector2(30, 18), Squad = new Vector2(24, 18), Team = new List<int>() }
            });
            // The two waypoints refer to each other by index, 0 to 1 and 1 to 0, which the graph
            // check traces.
            data.BotWaypoints.Add(new MapWaypoint { Position = new Vector2(20, 20), Connections = new List<int> { 1 } });
            data.BotWaypoints.Add(new MapWaypoint { Position = new Vector2(20, 28), Connections = new List<int> { 0 } });
            return data;
        }

        /// <summary>
        /// The reset comes before the context is created, so nothing left over from an earlier load
        /// runs alongside the new one. DontDestroyOnLoad keeps the context alive across the scene
        /// switch the loader performs.
        /// </summary>
        private static string Load(Func<GameObject> context, string dataPath, TextWriter log)
        {
            PlayerLoop.Reset();
            UnityEngine.Object.DontDestroyOnLoad(context());

            Program.Start(dataPath, "SkirmishLoader", log, 1);
            var commands = new Commands(log);
            // Sixty frames give the loader time to switch scenes before the active scene is read.
            commands.Execute("wait 60");
            return SceneManager.GetActiveScene().name;
        }

        [Fact]
        public void LoaderBuildsACustomMapAndSendsAnUnknownMapToTheMainMenu()
        {
            // A fresh folder name per run keeps separate runs from sharing files.
            var dataPath = Path.Combine(Path.GetTempPath(), "custom-map-" + Guid.NewGuid().ToString("N"));
            var log = new StringWriter();
            try
            {
                var players = new List<SkirmishPlayer>
                {
                    new SkirmishPlayer { Intelligence = 0, ColorName = "Red", Race = Race.Order, Team = 0 },
                    new SkirmishPlayer { Intelligence = -1, ColorName = "Blue", Race = Race.Order, Team = 1 }
                };
                // The map-data overload of MenuContext.Create is passed a freshly built map, the
                // two players and false.
                Assert.Equal("CustomMap", Load(() => MenuContext.Create(TwoPlayerMap(), players, false), dataPath, log));

                Assert.Equal(40, Map.Default.Columns);
                Assert.Equal(36, Map.Default.Rows);
                Assert.Single(Map.Default.TreeParentTransform.GetComponentsInChildren<ResourceTree>());
                Assert.Equal(2, WaypointGraph.Default.Nodes.Count);
                // Node 0's only connection must be node 1 itself, the same object, matching the
                // Connections list { 1 }.
                Assert.Same(WaypointGraph.Default.Nodes[1], WaypointGraph.Default.Nodes[0].Connections.Single());
                // The map's players get its placements: the human's main building stands at its base.
                var human = UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.Active);
                Assert.Equal("Player0", human.PlayerName);
                var main = UnityEngine.Object.FindObjectsOfType<Entities.Buildings.Building>()
                    .Single(b => b.GetComponent<Entities.Components.Loyal>().Player == human);
                // The check allows a distance of up to 3 units from Red's placement point (10,
                // 10), not an exact match.
                Assert.True(Vector2.Distance(new Vector2(10, 10), main.transform.position) < 3f);
                // Not a test run: the map context is gone once the map is built.
                Assert.Null(CustomMapContext.Default);

                // The second load reuses the same data folder and log and uses the name-only
                // overload, which sends an unknown name to "MainMenu".
                Assert.Equal("MainMenu", Load(() => MenuContext.Create("NoSuchMap", players), dataPath, log));
            }
            finally
            {
                _output.WriteLine(log.ToString());
                // Resetting here also runs when an assertion fails, so the next test in the
                // "Engine" collection starts with an empty player loop.
                PlayerLoop.Reset();
                try
                {
                    // An IOException while deleting is swallowed, so a failed cleanup never hides
                    // the test's own result.
                    Directory.Delete(dataPath, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
