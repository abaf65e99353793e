/*
 * Plays the turn-based hex scene through the Host's text commands. GsGame starts the Host at
 * GsScene.Name in a fresh temporary folder, feeds it command lines, finds scene objects by name
 * and cleans up on Dispose. The tests cover turns passed by the End Turn button and Backspace,
 * selection by clicking hexes, a squad's movement within its reach once per turn, a castle
 * training a queued squad over its owner's turns, and a player's all-or-nothing payments. Tests
 * that listen for notifications add their observer only after the scene has started and remove it
 * in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Economy;
using Supplies;
using GS;
using GS.GSUI;
using GS.GSUnits;
using Host;
using Host.Configs;
using Host.Scenes;
using Maps.GS;
using Services;
using UI.Elements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests.Host
{
    /// <summary>The turn-based hex prototype (jobs 145–149) in its scene (Host/Scenes/GsScene.cs), played through the Host's commands.</summary>
    [Collection("Engine")]
    public class GsTests
    {
        [Fact]
        public void TurnsPassFromTheEndTurnButtonAndBackspaceAndRenewTheSquadsTurns()
        {
            // Records the PlayerName of each GSPlayer carried by a turn-start notification, in
            // order.
            var starts = new List<string>();
            UnityAction<Notification> onStart = n => starts.Add(((GSPlayer)n.UserInfo).PlayerName);
            using (var game = new GsGame())
            {
                Assert.Equal("1 Turns", game.Text("TurnInfo"));
                Assert.Equal("Blue", game.Text("TurnPlayerInfo"));
                Assert.Equal(1, game.Squad.Turns);

                // The observer is added after GsGame's constructor, so turn starts during scene
                // setup are not recorded.
                NotificationCenter.Default.AddObserver(onStart, GSTurnManager.PlayerTurnStart);
                try
                {
                    // Red (not the active player) has its turn handed straight back.
                    game.Play("ui EndTurnButton", "wait 2");
                    // One press gives two starts, Red's and then Blue's, and the turn count goes
                    // from 1 to 2.
                    Assert.Equal(new[] { "Red", "Blue" }, starts);
                    Assert.Equal("2 Turns", game.Text("TurnInfo"));
                    Assert.Equal("Blue", game.Text("TurnPlayerInfo"));

                    // Backspace does what the button does: two more starts and a third turn.
                    game.Play("key Backspace", "wait 2");
                    Assert.Equal(new[] { "Red", "Blue", "Red", "Blue" }, starts);
                    Assert.Equal("3 Turns", game.Text("TurnInfo"));
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onStart, GSTurnManager.PlayerTurnStart);
                }
            }
        }

        [Fact]
        public void ClickingHexesSelectsWhatStandsThereAndShowsItsActionsOrProduction()
        {
            using (var game = new GsGame())
            {
                // Click targets are hex centres, given as invariant-formatted world coordinates by
                // GsGame.At.
                game.Play("click world " + GsGame.At(GsScene.SquadColumn, GsScene.SquadRow));
                Assert.Same(game.Squad.GetComponent<GSSelectable>(), GSSelectionManager.Default.Selected);
                var cell = UnityEngine.Object.FindObjectsOfType<GSActionsPanelCell>().First();
                Assert.Same(game.Squad.GetComponent<GS.GSActions.GSMoveAction>(), cell.Action);
                // The move action's cell shows its "Main" image.
                Assert.True(cell.transform.Find("Main").GetComponent<Image>().enabled);

                // An empty hex keeps the selection.
                game.Play("click world " + GsGame.At(6, 0));
                Assert.Same(game.Squad.GetComponent<GSSelectable>(), GSSelectionManager.Default.Selected);

                game.Play("click world " + GsGame.At(GsScene.CastleColumn, GsScene.CastleRow));
                Assert.Same(game.Castle.GetComponent<GSSelectable>(), GSSelectionManager.Default.Selected);
                var option = Assert.Single(UnityEngine.Object.FindObjectsOfType<GSProductionOptionCell>());
                // The castle's one production option shows Blank.Sprite.
                Assert.Same(Blank.Sprite, option.GetComponent<Image>().sprite);

                game.Play("key Escape");
                Assert.Null(GSSelectionManager.Default.Selected);
                // Escape clears both the manager's selection and the castle's own selected state.
                Assert.False(game.Castle.GetComponent<GSSelectable>().IsSelected());
            }
        }

        [Fact]
        public void TheSquadMovesAlongAHexPathWithinReachOncePerTurn()
        {
            using (var game = new GsGame())
            {
                // Selects the squad and then presses its action cell, which highlights the hexes
                // it can reach.
                game.Play("click world " + GsGame.At(GsScene.SquadColumn, GsScene.SquadRow), "ui GSActionsPanelCell");
                // Reach 3: three plain hexes to the left, but the forest column costs two.
                Assert.Equal(game.Tile(0, 2).HighlightColor, game.Tile(0, 2).GetComponent<SpriteRenderer>().color);
                Assert.NotEqual(game.Tile(6, 2).HighlightColor, game.Tile(6, 2).GetComponent<SpriteRenderer>().color);

                var start = game.Squad.GetComponent<GSPlaceable>().Node;
                // An order to a hex out of reach leaves the squad on its node and does not spend
                // its turn.
                game.Play("rclick world " + GsGame.At(6, 2), "wait 30");
                Assert.Same(start, game.Squad.GetComponent<GSPlaceable>().Node);
                Assert.Equal(1, game.Squad.Turns);
                // Nor onto the castle's hex.
                game.Play("rclick world " + GsGame.At(GsScene.CastleColumn, GsScene.CastleRow), "wait 30");
                Assert.Same(start, game.Squad.GetComponent<GSPlaceable>().Node);

                game.Play("rclick world " + GsGame.At(0, 2));
                // The turn is spent as soon as the order is given, before the walk ends. WaitUntil
                // then allows up to 300 frames for the arrival.
                Assert.Equal(0, game.Squad.Turns);
                game.WaitUntil(() => game.Squad.GetComponent<GSPlaceable>().Node == game.Node(0, 2), 300);
                // The starting node no longer holds a placeable once the squad has left it.
                Assert.Null(start.Placeable);
                Assert.Equal(GsScene.HexPosition(0, 2), (Vector2)game.Squad.transform.position);
                // The first image of the turn bar is switched off while the turn is spent.
                Assert.False(game.Squad.GetComponent<GSTurnBar>().Turns[0].enabled);

                // No turns left until Blue's next turn.
                game.Play("rclick world " + GsGame.At(1, 1), "wait 30");
                Assert.Same(game.Node(0, 2), game.Squad.GetComponent<GSPlaceable>().Node);

                // Backspace passes Red's turn straight back to Blue, which renews the squad's turn
                // and its bar.
                game.Play("key Backspace", "wait 2");
                Assert.True(game.Squad.GetComponent<GSTurnBar>().Turns[0].enabled);
                game.Play("rclick world " + GsGame.At(1, 1));
                game.WaitUntil(() => game.Squad.GetComponent<GSPlaceable>().Node == game.Node(1, 1), 300);
            }
        }

        [Fact]
        public void TheCastleTrainsAQueuedSquadOverItsOwnersTurns()
        {
            var created = new List<GameObject>();
            UnityAction<Notification> onCreated = n => created.Add((GameObject)n.UserInfo);
            using (var game = new GsGame())
            {
                NotificationCenter.Default.AddObserver(onCreated, GSProduction.SquadCreatedNotification);
                try
                {
                    game.Play("click world " + GsGame.At(GsScene.CastleColumn, GsScene.CastleRow));
                    // Three presses on the production option queue three products.
                    game.Play("ui GSProductionOptionCell", "ui GSProductionOptionCell", "ui GSProductionOptionCell");
                    Assert.Equal(3, game.QueuedIcons());
                    // A click on a queue slot takes that product out again.
                    game.Play("ui GSProductionQueueCell#2");
                    Assert.Equal(2, game.QueuedIcons());

                    // Building turns the remaining queue into the castle's BuildOrder, here with
                    // two units.
                    game.Play("ui GSBuildButton");
                    var order = game.Castle.GetComponent<GSProduction>().BuildOrder;
                    Assert.NotNull(order);
                    Assert.Equal(2, order.QueuedUnits.Count);
                    Assert.Equal("Current Unit: " + GsScene.SwordsmanTurns, game.Text("CurrentUnitRemainingTurns"));
                    // The squad total is the per-unit time times two units; with
                    // GsScene.SwordsmanTurns = 3 it would read "Squad: 6".
                    Assert.Equal("Squad: " + 2 * GsScene.SwordsmanTurns, game.Text("SquadRemainingTurns"));

                    // Each of Blue's turns trains one turn (Red's do not).
                    for (var turn = 1; turn < 2 * GsScene.SwordsmanTurns; turn++)
                    {
                        game.Play("key Backspace", "wait 2");
                    }

                    Assert.Empty(created);
                    Assert.Equal(1, order.TurnsRemaining);
                    // The last of Blue's turns completes the order. It creates the squad and
                    // clears BuildOrder.
                    game.Play("key Backspace", "wait 2");

                    var squad = Assert.Single(created);
                    Assert.Null(game.Castle.GetComponent<GSProduction>().BuildOrder);
                    // The squad holds one GSSwordsman component per queued unit.
                    Assert.Equal(2, squad.GetComponents<GSSwordsman>().Length);
                    Assert.Same(game.Blue, squad.GetComponent<GSLoyal>().Player);
                    var node = squad.GetComponent<GSPlaceable>().Node;
                    Assert.Same(squad.GetComponent<GSPlaceable>(), node.Placeable);
                    // The new squad stands on a hex connected to the castle's hex and owns that
                    // node.
                    Assert.Contains(node, game.Castle.GetComponent<GSPlaceable>().Node.Connections);

                    // The new squad is Blue's to move at once.
                    game.Play("click world " + GsGame.At(node.Position), "rclick world " + GsGame.At(GsScene.CastleColumn + 1, GsScene.CastleRow + 1));
                    game.WaitUntil(() => squad.GetComponent<GSPlaceable>().Node == game.Node(GsScene.CastleColumn + 1, GsScene.CastleRow + 1), 300);
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onCreated, GSProduction.SquadCreatedNotification);
                }
            }
        }
        [Fact]
        public void APlayerStartsWithItsInitialResourcesAndPaysOnlyAWholePrice()
        {
            using (var game = new GsGame())
            {
                var blue = game.Blue;
                Assert.Equal(GsScene.StartGold, blue.GetResourceStat(EResourceType.Gold));
                Assert.Equal(GsScene.StartWood, blue.GetResourceStat(EResourceType.Wood));

                // Enough gold but too little wood: nothing is taken.
                Assert.False(blue.Pay(new InGameResources(50, GsScene.StartWood + 1)));
                Assert.Equal(GsScene.StartGold, blue.GetResourceStat(EResourceType.Gold));
                Assert.Equal(GsScene.StartWood, blue.GetResourceStat(EResourceType.Wood));

                Assert.True(blue.Pay(new InGameResources(50, 30)));
                Assert.Equal(GsScene.StartGold - 50, blue.GetResourceStat(EResourceType.Gold));
                Assert.Equal(GsScene.StartWood - 30, blue.GetResourceStat(EResourceType.Wood));
                // Refund puts back exactly what the accepted payment took.
                blue.Refund(new InGameResources(50, 30));
                Assert.Equal(GsScene.StartGold, blue.GetResourceStat(EResourceType.Gold));
                Assert.Equal(GsScene.StartWood, blue.GetResourceStat(EResourceType.Wood));
            }
        }
    }

    /// <summary>The GS scene started by the Host, with the Host's commands for input.</summary>
    public sealed class GsGame : IDisposable
    {
        /// <summary>
        /// The order of steps matters. The player loop is reset first, then a unique data folder
        /// and a log with its command reader are created, then the Host starts at the hex scene.
        /// One waited frame lets the scene's objects exist before any property looks them up.
        /// </summary>
        public GsGame()
        {
            PlayerLoop.Reset();
            DataPath = Path.Combine(Path.GetTempPath(), "gs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Log = new StringWriter();
            Input = new Commands(Log);
            Program.Start(DataPath, GsScene.Name, Log, 1);
            Play("wait 1");
        }

        public string DataPath { get; }
        public StringWriter Log { get; }
        public Commands Input { get; }

        /// <summary>
        /// These look their objects up by name on every read, so they follow the scene as it
        /// currently is.
        /// </summary>
        public GSSquad Squad => GameObject.Find("Squad").GetComponent<GSSquad>();
        public GSEntity Castle => GameObject.Find("Castle").GetComponent<GSEntity>();
        public GSPlayer Blue => GSPlayerManager.Default.GetAllPlayers().First(p => p.PlayerName == "Blue");

        /// <summary>
        /// Hex tiles are found by their names, "Hex col row".
        /// </summary>
        public GS.GSMap.Hex Tile(int col, int row) => GameObject.Find("Hex " + col + " " + row).GetComponent<GS.GSMap.Hex>();

        /// <summary>
        /// The node comes from the map by the hex's world position, the same conversion the At
        /// helpers use.
        /// </summary>
        public GS.GSMap.HexNode Node(int col, int row) => HexMap.Default.GetNode(GsScene.HexPosition(col, row));

        public string Text(string name) => Commands.FindUi(name).GetComponent<Text>().text;

        /// <summary>
        /// Counts the queue cells whose icon image is enabled, that is, the filled queue slots.
        /// </summary>
        public int QueuedIcons() => UnityEngine.Object.FindObjectsOfType<GSProductionQueueCell>().Count(c => c.GetComponent<Image>().enabled);

        public static string At(int col, int row) => At(GsScene.HexPosition(col, row));

        /// <summary>
        /// Invariant formatting keeps "." as the decimal point whatever the culture, so (1.5, 2)
        /// becomes "1.5 2".
        /// </summary>
        public static string At(Vector2 v) => FormattableString.Invariant($"{v.x} {v.y}");

        public void Play(params string[] lines)
        {
            // Lines run in the order given, each through the same Commands instance and log.
            foreach (var line in lines) Input.Execute(line);
        }

        /// <summary>
        /// Waits one frame at a time, for at most the given number of frames, stopping early once
        /// the condition holds. The final assertion carries the whole log as its message.
        /// </summary>
        public void WaitUntil(Func<bool> condition, int frames)
        {
            for (var i = 0; i < frames && !condition(); i++)
            {
                Play("wait 1");
            }

            Assert.True(condition(), Log.ToString());
        }

        public void Dispose()
        {
            // The reset runs before the folder is deleted, and a failed delete is ignored.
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
}
