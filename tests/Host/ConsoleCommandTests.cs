using System.Linq;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Supplies;
using UnityEngine;
using Xunit;
using static Tests.Host.InGameUiTests;

namespace Tests.Host
{
    /// <summary>The in-game console, opened with Shift+` and submitted with Enter, as a player uses it.</summary>
    [Collection("Engine")]
    public class ConsoleCommandTests
    {
        [Fact]
        public void CheatsRunWhileTheOtherCommandsNeedTheConsoleEnabled()
        {
            using (var game = new SkirmishGame())
            {
                Assert.Equal("500", Text("Gold"));
                Assert.Equal("done\n", Console(game, "ineedgold"));
                Assert.Equal(10500, game.Human.GetResourceStat(EResourceType.Gold));
                Assert.Equal(10250, game.Human.GetResourceStat(EResourceType.Wood));
                Assert.Equal("10500", Text("Gold"));
                Assert.Equal("10250", Text("Wood"));

                Assert.Equal("Command not found", Console(game, "hp 5"));

                var fog = Object.FindObjectOfType<Fow.FogOfWar>();
                Assert.True(fog.enabled);
                Console(game, "fow");
                Assert.False(fog.enabled);
                Assert.Equal("Fow Off", Text("FowButton/Text"));
            }
        }

        [Fact]
        public void SelectionCommandsChangeTheSelectedUnits()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    var workers = game.Owned(game.Human).Where(e => e.GetComponent<Worker>() != null).ToList();
                    var worker = workers[0];
                    Select(game, worker);
                    var hp = worker.GetComponent<Healthy>().CurrentHitpoints;
                    Console(game, "hp -10");
                    Assert.Equal(hp - 10, worker.GetComponent<Healthy>().CurrentHitpoints);

                    var speed = worker.GetComponent<Movable>().SpeedAttribute.GetModifiedValue();
                    Console(game, "speed 2");
                    Assert.Equal(speed + 2, worker.GetComponent<Movable>().SpeedAttribute.GetModifiedValue());

                    Console(game, "kill");
                    game.Frames(5);
                    Assert.True(worker == null || worker.GetComponent<Healthy>().CurrentHitpoints <= 0);

                    var other = workers[1];
                    Select(game, other);
                    Console(game, "player Player1");
                    Assert.Equal("Player1", other.GetComponent<Loyal>().Player.PlayerName);
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void KillallOnTheOwnBaseLosesTheSkirmish()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    Select(game, game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null));
                    Console(game, "killall");
                    game.Frames(120);
                    Assert.True(Active("SkirmishOverMenu"), game.Log.ToString());
                    Assert.Equal("Defeat!", Text("TitleText"));
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        private static void Select(SkirmishGame game, Entity entity)
        {
            game.Play("click world " + System.FormattableString.Invariant($"{entity.transform.position.x} {entity.transform.position.y}"));
            Assert.Equal(entity.GetComponent<Selectable>(), SelectionManager.Default.CurrentSelection.GetSelected().Single());
        }

        /// <summary>Opens the console (Shift+`), types the command, submits it with Enter and closes the console; returns its output.</summary>
        internal static string Console(SkirmishGame game, string command)
        {
            game.Play("key down LeftShift", "key BackQuote", "key up LeftShift", "type " + command, "key Return");
            var output = Text("ConsoleOutput");
            game.Frames(10);
            game.Play("key down LeftShift", "key BackQuote", "key up LeftShift");
            return output;
        }
    }
}
