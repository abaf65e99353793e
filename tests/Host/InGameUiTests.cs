using System.Linq;
using Control;
using Entities.Components;
using Level.Objectives;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Tests.Host
{
    [Collection("Engine")]
    public class InGameUiTests
    {
        [Fact]
        public void F10PausesTheGameAndEscapeResumesIt()
        {
            using (var game = new SkirmishGame())
            {
                game.Play("key F10");
                Assert.True(Active("InGameMenu"), game.Log.ToString());
                Assert.Equal(0.00001f, Time.timeScale);
                Assert.True(InputManager.InputBlocked);
                Assert.False(Active("RestartButton"));

                game.Play("key Escape");
                Assert.False(Active("InGameMenu"));
                Assert.Equal(SettingsManager.Default.GameSpeed, Time.timeScale);
                Assert.False(InputManager.InputBlocked);
            }
        }

        [Fact]
        public void ExitToTheMainMenuAsksFirst()
        {
            using (var game = new SkirmishGame())
            {
                game.Play("key F10", "ui ExitButton");
                Assert.False(Active("InGameMenu"));
                Assert.Equal("Are you sure you want to exit to main menu?", Text("ConfirmationText"));

                // Cancel goes back to the pause menu, still paused.
                game.Play("ui CancelButton");
                Assert.False(Active("ConfirmationPanel"));
                Assert.True(Active("InGameMenu"));
                Assert.Equal(0.00001f, Time.timeScale);

                game.Play("ui ExitButton", "ui ConfirmButton");
                Assert.False(Object.FindObjectsOfType<Button>().Where(b => b.name == "ConfirmButton").Single().interactable);
                game.Frames(60);
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
                Assert.Equal(1f, Time.timeScale);
            }
        }

        [Fact]
        public void F8SelectsTheIdleWorkersInTurn()
        {
            using (var game = new SkirmishGame())
            {
                game.Play("mouse 960 600");
                Assert.Equal("5", Text("IdleWorkerCount"));
                game.Play("key F8");
                var first = SelectionManager.Default.CurrentSelection.GetSelected().Single();
                Assert.NotNull(first.GetComponent<Worker>());
                game.Frames(60);
                // The camera centres on the worker, as far as the map's edge lets it (it starts at the map's centre).
                Assert.Equal(first.transform.position.y, Camera.main.transform.position.y, 1);
                Assert.InRange(Camera.main.transform.position.x, first.transform.position.x, 20f);

                game.Play("key F8");
                var second = SelectionManager.Default.CurrentSelection.GetSelected().Single();
                Assert.NotSame(first, second);
                Assert.NotNull(second.GetComponent<Worker>());
            }
        }

        [Fact]
        public void VictoryShowsTheSkirmishOverScreenWithTheMatchStats()
        {
            using (var game = new SkirmishGame())
            {
                game.Frames(60);
                Assert.False(Active("SkirmishOverMenu"));

                ConsoleCommandTests.Console(game, "victoryshallbemine");
                game.Frames(2);
                Assert.True(ObjectiveManager.Default.IsGameOver);
                Assert.True(Active("SkirmishOverMenu"), game.Log.ToString());
                Assert.Equal("Victory!", Text("TitleText"));
                Assert.Equal(0.00001f, Time.timeScale);
                // The human's group first, then the AI's (named by its colour).
                Assert.Equal("Player", Text("GroupName"));
                Assert.Equal("Blue", Text("GroupName#2"));
                var stats = GameEventsManager.Default.GetMatchStats("Player");
                Assert.Equal(stats.UnitsTrained.ToString(), Text("MatchStatsTableCell/Stats/Units/StatValue"));
                Assert.Equal(stats.ResourcesCollected.Gold.ToString(), Text("MatchStatsTableCell/Stats/Gold/StatValue"));

                // The menu key brings back the end screen, not the pause menu.
                game.Play("key F10");
                Assert.True(Active("SkirmishOverMenu"));
                Assert.False(Active("InGameMenu"));

                game.Play("ui ExitToMainMenuButton");
                game.Frames(60);
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            }
        }

        internal static bool Active(string name) => global::Host.Commands.FindUi(name) != null;

        internal static string Text(string name) => global::Host.Commands.FindUi(name).GetComponent<Text>().text;
    }
}
