/*
 * Uses the in-game console the way a player would, playing the keystrokes into a running skirmish
 * and reading the console's output text. Each test then checks what the command changed:
 * resources, hit points, speed, ownership, bot requests, modifiers, animation triggers, experience
 * or the debug panel. Cheats run as they stand; for the other commands most tests switch the
 * console on through GameConfigs.Build and switch it off again in a finally block, since that
 * setting is shared static state. One test instead runs the whole host program from the main menu
 * with a script file and captures standard output. The Console helper at the bottom opens the
 * console, submits a command, closes it again and is reused by other test classes.
 */
using System.Linq;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Services.Debug;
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
                // Text, imported from InGameUiTests, reads the label of a named UI element; the
                // HUD starts at 500 gold.
                Assert.Equal("500", Text("Gold"));
                // The cheat succeeds while the console is still disabled and answers "done"
                // followed by a newline.
                Assert.Equal("done\n", Console(game, "ineedgold"));
                // The cheat adds 10000 to both gold and wood, and the HUD labels follow.
                Assert.Equal(10500, game.Human.GetResourceStat(EResourceType.Gold));
                Assert.Equal(10250, game.Human.GetResourceStat(EResourceType.Wood));
                Assert.Equal("10500", Text("Gold"));
                Assert.Equal("10250", Text("Wood"));

                // An ordinary command is refused while the console is disabled, even though the
                // cheat above ran.
                Assert.Equal("Command not found", Console(game, "hp 5"));

                var fog = Object.FindObjectOfType<Fow.FogOfWar>();
                Assert.True(fog.enabled);
                // fow also runs with the console disabled; it turns off the fog component and
                // relabels its debug button.
                Console(game, "fow");
                Assert.False(fog.enabled);
                Assert.Equal("Fow Off", Text("FowButton/Text"));
            }
        }

        [Fact]
        public void TheHostsConsoleAndCinematicOptionsSwitchThemOnAsABuildWould()
        {
            // A fresh temp path per run keeps data folders from colliding; the script file sits
            // beside it with a .txt extension.
            var dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "options-" + System.Guid.NewGuid().ToString("N"));
            var input = dataPath + ".txt";
            // MainMenu: a profile, the Skirmish screen, slot 2 an AI, Start; then the console's help and Right-Shift+H.
            System.IO.File.WriteAllLines(input, new[]
            {
                "ui SkirmishButton", "ui ProfileNameInput", "type Player", "ui CreateButton", "ui ProfileBackButton", "ui SkirmishButton",
                "select PlayerDropdown#2 1", "ui StartButton", "wait 60",
                "key down LeftShift", "key BackQuote", "key up LeftShift", "type help", "key Return", "wait 10", "state",
                "key down RightShift", "key H", "key up RightShift", "state"
            });
            // Standard output is redirected into a StringWriter so the program's log can be
            // searched; the original writer is kept so it can be restored.
            var output = new System.IO.StringWriter();
            var standardOutput = System.Console.Out;
            try
            {
                // The player loop and saved settings are reset before Main starts, so the menu
                // flow begins with no profile; that is why the script creates one.
                PlayerLoop.Reset();
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                System.Console.SetOut(output);
                // Main gets a data folder, seed 1, the console and cinematic switches, the
                // starting scene MainMenu and the script to run, and must return 0.
                Assert.Equal(0, global::Host.Program.Main(new[] { "--data", dataPath, "--seed", "1", "--console", "--cinematic", "MainMenu", input }));
                var printed = output.ToString();
                Assert.Contains("[scene] Skirmish01 loaded", printed);
                Assert.Contains("ConsoleOutput: Available commands: animate, attack, bot,", printed);
                // The cinematic Right-Shift+H chord hid the UI, as the final `state` line reports.
                Assert.Contains("ui: hidden", printed);
            }
            finally
            {
                // Main leaves the console and cinematic flags switched on in the shared build
                // config. They are turned off here, and the loop, settings and temp files are
                // cleared so later tests start clean.
                System.Console.SetOut(standardOutput);
                GameConfigs.Build.SetConsoleEnabled(false);
                GameConfigs.Build.SetCinematicModeEnabled(false);
                PlayerLoop.Reset();
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                System.IO.File.Delete(input);
                if (System.IO.Directory.Exists(dataPath))
                {
                    System.IO.Directory.Delete(dataPath, true);
                }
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
                    // Select also asserts that the worker is the only unit selected, so the
                    // commands below act on it alone.
                    Select(game, worker);
                    var hp = worker.GetComponent<Healthy>().CurrentHitpoints;
                    // hp adds its argument to the current hit points, so -10 lowers them by
                    // exactly 10.
                    Console(game, "hp -10");
                    Assert.Equal(hp - 10, worker.GetComponent<Healthy>().CurrentHitpoints);

                    var speed = worker.GetComponent<Movable>().SpeedAttribute.GetModifiedValue();
                    // speed adds 2 to the modified movement speed.
                    Console(game, "speed 2");
                    Assert.Equal(speed + 2, worker.GetComponent<Movable>().SpeedAttribute.GetModifiedValue());

                    Console(game, "kill");
                    game.Frames(5);
                    // After kill, the worker is either already destroyed (Unity's equality makes
                    // it equal null) or left at zero hit points or less.
                    Assert.True(worker == null || worker.GetComponent<Healthy>().CurrentHitpoints <= 0);

                    // player: every selected unit goes to the named player; a name no player has is refused.
                    game.Play("drag world 8 15 16 21");
                    var selected = SelectionManager.Default.CurrentSelection.GetSelected().Select(u => u.GetComponent<Loyal>()).ToList();
                    Assert.Equal(workers.Count - 1, selected.Count);
                    Console(game, "player Nobody");
                    // A name no player has leaves every selected unit with the human.
                    Assert.All(selected, loyal => Assert.Same(game.Human, loyal.Player));
                    // The refusal is thrown mid-submit and leaves the console's field focused until it closes: a pause before the next.
                    game.Frames(10);
                    // A real player name moves the whole selection to that player.
                    Console(game, "player Player1");
                    Assert.All(selected, loyal => Assert.Equal("Player1", loyal.Player.PlayerName));
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void TrainHasTheAisBotTrainFourSoldiers()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    // The human (slot 1) has a switched-off bot; the AI's is the one that trains.
                    var bot = Object.FindObjectsOfType<AI.Bot.Bot>().Single(b => b.enabled);
                    // Only the enabled bot is counted; train must queue four more soldier requests
                    // than it had.
                    var before = Trains(bot);
                    Assert.Equal("done\n", Console(game, "train"));
                    Assert.Equal(before + 4, Trains(bot));
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        /// <summary>
        /// Counts the bot's train requests whose product is Races.Soldier, ignoring any other units
        /// it is training.
        /// </summary>
        private static int Trains(AI.Bot.Bot bot) =>
            bot.GetRequests<AI.Bot.Packets.Requests.TrainSoldierRequest>().Cast<AI.Bot.Packets.Requests.TrainSoldierRequest>()
                .Count(r => r.GetProduct() == Races.Soldier);

        [Fact]
        public void KillallOnTheOwnBaseLosesTheSkirmish()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    // killall runs with one of the human's workers selected; within 120 frames the
                    // defeat screen is showing.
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

        [Fact]
        public void IddqdMakesTheActivePlayersUnitsGodlike()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    var workers = game.Owned(game.Human).Where(e => e.GetComponent<Worker>() != null).ToList();
                    // iddqd marks units with a modifier identified by the full type name of
                    // ConsoleGodlikeModifier.
                    Assert.Equal("done\n", Console(game, "iddqd"));
                    var identifier = typeof(global::Console.ConsoleGodlikeModifier).FullName;
                    Assert.All(workers, w => Assert.True(w.GetComponent<Modifiable>().HasModifier(identifier)));
                    game.Frames(60);
                    // The modifier is still present 60 frames later, so it does not wear off on
                    // its own.
                    Assert.All(workers, w => Assert.True(w.GetComponent<Modifiable>().HasModifier(identifier)));
                    var enemy = Object.FindObjectsOfType<Worker>().First(w => w.GetComponent<Loyal>().Player != game.Human);
                    // Only the active player's units are affected: an enemy worker lacks the
                    // modifier.
                    Assert.False(enemy.GetComponent<Modifiable>().HasModifier(identifier));
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void AnimationCommandsSetTheSelectedUnitsStateAndTriggerFrames()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                var animated = worker.GetComponent<Animated>();
                // The Chop clip's Perform trigger frame is recorded before ma edits it and
                // restored in finally, so later tests see the clip as it was.
                var chop = animated.GetClip("Chop");
                var perform = chop.Triggers.Single(t => t.Name == "Perform");
                var frame = perform.Index;
                try
                {
                    Select(game, worker);
                    // animate sets the selected unit's animation state by name.
                    Console(game, "animate Walk");
                    Assert.Equal("Walk", animated.GetState());

                    // ma: the clip's trigger moves to the given frame.
                    Console(game, "ma Chop Perform 0");
                    Assert.Equal(0, perform.Index);
                    // An odd name/frame list is refused.
                    Console(game, "ma Chop Perform");
                    Assert.Equal(0, perform.Index);
                }
                finally
                {
                    perform.Index = frame;
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void XpRaisesTheSelectedHerosExperience()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    // A hero is created for the human and placed at (16, 20); two frames let it
                    // settle in the scene before it is clicked.
                    var hero = Races.Hero.Create(game.Human);
                    Maps.Map.Default.Place(hero, new Vector2(16, 20), true);
                    game.Frames(2);
                    Select(game, hero);
                    var experienced = hero.GetComponent<Experienced>();
                    var level = experienced.CurrentLevel;
                    // Granting exactly the points still needed for the next level raises the hero
                    // by exactly one level.
                    Console(game, "xp " + experienced.NextLevelExperiencePoints);
                    Assert.Equal(level + 1, experienced.CurrentLevel);
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void AttackSendsTheNamedBotAtTheNamedPlayer()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    var bot = Object.FindObjectsOfType<AI.Bot.Bot>().Single(b => b.enabled);
                    // attack takes the bot's object name and the target player's object name.
                    Console(game, "attack " + bot.gameObject.name + " " + game.Human.gameObject.name);
                    game.Frames(2);
                    // After two frames the bot holds exactly one AttackRequest, and it targets the
                    // human.
                    var attack = bot.GetRequests<AI.Bot.Packets.Requests.Army.AttackRequest>().Cast<AI.Bot.Packets.Requests.Army.AttackRequest>().Single();
                    Assert.Same(game.Human, attack.AttackPlayer);
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void TheDebugPanelTogglesOverlaysAndSetsTheGameSpeed()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    // dbg slides the debug buttons in and out.
                    var panel = (RectTransform)global::Host.Commands.FindUi("SceneDebugPanel").transform;
                    // The panel's closed height is recorded; dbg moves it to -10, and a second dbg
                    // puts it back.
                    var closed = panel.anchoredPosition.y;
                    Console(game, "dbg");
                    Assert.Equal(-10f, panel.anchoredPosition.y);
                    Console(game, "dbg");
                    Assert.Equal(closed, panel.anchoredPosition.y);

                    // The console shows the frame time.
                    Assert.EndsWith("fps)", Text("ConsoleFps"));

                    // bot opens the bot debug panel on the first bot, with its stats.
                    Console(game, "bot");
                    // bot turns on bot debugging for the first bot and shows its panel; 30 frames
                    // let the stats fill in before they are read.
                    Assert.Equal("Bot On", Text("BotButton/Text"));
                    Assert.True(Active("BotDebug"));
                    game.Frames(30);
                    Assert.StartsWith("Gold:", Text("BotStats"));
                    // Clicking the bot button a second time hides the panel again.
                    game.Play("ui BotButton");
                    Assert.False(Active("BotDebug"));

                    // Entity debugging puts an overlay on every unit.
                    game.Play("ui EntityButton");
                    Assert.Equal("Ent. On", Text("EntityButton/Text"));
                    var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                    Assert.True(worker.GetComponent<UnitDebug>().enabled);
                    game.Play("ui EntityButton");
                    Assert.False(worker.GetComponent<UnitDebug>().enabled);

                    // Speed presets scale time and the physics step.
                    game.Play("ui Speed5Toggle");
                    Assert.Equal(5f, Time.timeScale);
                    Assert.Equal(0.1f, Time.fixedDeltaTime, 3);
                    game.Play("ui Speed1Toggle");
                    Assert.Equal(1f, Time.timeScale);
                    Assert.Equal(0.02f, Time.fixedDeltaTime, 3);
                }
                finally
                {
                    // The physics step is reset here, so an assertion that fails part way still
                    // leaves the normal 0.02 for later tests.
                    Time.fixedDeltaTime = 0.02f;
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        /// <summary>
        /// Clicks the entity's position and requires it to be the only thing selected, which is
        /// stricter than CommandCardTests.SelectWorker.
        /// </summary>
        private static void Select(SkirmishGame game, Entity entity)
        {
            game.Play("click world " + System.FormattableString.Invariant($"{entity.transform.position.x} {entity.transform.position.y}"));
            Assert.Equal(entity.GetComponent<Selectable>(), SelectionManager.Default.CurrentSelection.GetSelected().Single());
        }

        /// <summary>Opens the console (Shift+`), types the command, submits it with Enter and closes the console; returns its output.</summary>
        internal static string Console(SkirmishGame game, string command)
        {
            // Left Shift plus backquote opens the console, the command is typed, and Return
            // submits it.
            game.Play("key down LeftShift", "key BackQuote", "key up LeftShift", "type " + command, "key Return");
            // The output is read straight after the submit, before any frames pass; the same chord
            // closes the console after a 10-frame pause.
            var output = Text("ConsoleOutput");
            game.Frames(10);
            game.Play("key down LeftShift", "key BackQuote", "key up LeftShift");
            return output;
        }
    }
}
