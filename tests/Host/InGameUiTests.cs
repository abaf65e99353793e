/*
 * Exercises the in-game interface of a skirmish started by SkirmishGame. Covered are the pause,
 * exit and end menus, settings, the minimap, cinematic mode, tooltips, the middle panel's
 * selection and production queue, attack alerts, click markers, dialogue bubbles and the report of
 * the `state` command. Each test sends input as Host command lines such as "key", "click",
 * "rclick", "mouse", "drag" and "ui", then inspects live objects or UI objects found by name
 * through Commands.FindUi. Tests that change saved settings or build flags clear or restore them
 * in finally. The helpers at the end format screen points invariantly and read UI text.
 */
using System.Collections.Generic;
using System.Linq;
using Control;
using Entities.Components;
using Level.Objectives;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UI.Elements;
using Utils;
using Host.Configs;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// Sharing the "Engine" collection makes xUnit run these tests one after another with the other
    /// Host tests, never in parallel on the one engine.
    /// </summary>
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
                // Pausing sets the time scale to exactly 0.00001, not to 0, and the test compares
                // that exact value.
                Assert.Equal(0.00001f, Time.timeScale);
                Assert.True(InputManager.InputBlocked);
                // The skirmish's pause menu has no RestartButton.
                Assert.False(Active("RestartButton"));

                game.Play("key Escape");
                Assert.False(Active("InGameMenu"));
                // Resuming restores the configured game speed rather than a fixed 1.
                Assert.Equal(SettingsManager.Default.GameSpeed, Time.timeScale);
                Assert.False(InputManager.InputBlocked);

                // The Menu button at the top right opens it too.
                game.Play("click " + At(FindUi("MenuButton")));
                Assert.True(Active("InGameMenu"));
            }
        }

        [Fact]
        public void ABuildingBelowTwoThirdsOfItsHitPointsBurnsUntilMended()
        {
            using (var game = new SkirmishGame())
            {
                // At the start the hall is the human's only building; Single would fail if there
                // were another.
                var hall = game.Owned(game.Human).Single(e => e is Entities.Buildings.Building);
                // The console is switched on only for this test and switched off again in finally.
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    // Clicking (12, 12) selects the hall, so the console's "hp" changes apply to
                    // it.
                    game.Play("click world 12 12");
                    ConsoleCommandTests.Console(game, "hp -600");
                    var fire = hall.GetComponentInChildren<Effects.SpriteEffect>();
                    Assert.Equal("Fire", fire.name);
                    game.Frames(60);
                    // Still burning a second later, its fire playing its clip.
                    Assert.True(fire.gameObject.activeInHierarchy);
                    Assert.Equal("Effect", fire.GetComponent<Animated>().GetClipGroup());
                    // No "[exception]" marker may appear in the log while the fire plays.
                    Assert.DoesNotContain("[exception]", game.Log.ToString());

                    ConsoleCommandTests.Console(game, "hp 600");
                    game.Frames(2);
                    // Restoring the hit points removes the fire effect within two frames.
                    Assert.Null(hall.GetComponentInChildren<Effects.SpriteEffect>());
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void TheStateShowsTheSoundsTheCommandCardTheCursorTheHealthBarsAndAHiddenUi()
        {
            using (var game = new SkirmishGame())
            {
                // Settings and saves are cleared before and after, because the test switches
                // health bars off in the settings.
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                // Cinematic mode must be allowed for Right-Shift+H to hide the UI at the end.
                GameConfigs.Build.SetCinematicModeEnabled(true);
                try
                {
                    // A peasant trained at the hall: its "ready" alert plays over the music.
                    game.Play("click world 12 12", CommandCardTests.Cell(0));
                    var workers = Object.FindObjectsOfType<Worker>().Length;
                    // Waits at most 900 frames for the worker count to grow.
                    for (var i = 0; i < 900 && Object.FindObjectsOfType<Worker>().Length == workers; i++)
                    {
                        game.Frames(1);
                    }

                    // Keeps the one line of the state report that starts with "sounds playing: ".
                    var sounds = State(game).Split('\n').Single(l => l.StartsWith("sounds playing: "));
                    Assert.Contains("MusicControl MusicOrder", sounds);
                    Assert.Contains("GlobalAudio WorkerReadyOrder", sounds);

                    // A worker's card, its Repair autocast switched off then on again by right clicks.
                    var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                    game.Play("click world " + CommandCardTests.Fmt(worker.transform.position));
                    // CardSlot(9) is the screen point of the tenth card slot, which holds Repair
                    // on a worker's card.
                    var repair = global::Host.Scenes.SkirmishMapScene.CardSlot(9);
                    game.Play("rclick " + Fmt(repair.x, repair.y));
                    Assert.Contains("Repair (usable, autocast off)", State(game));
                    game.Play("rclick " + Fmt(repair.x, repair.y));
                    var card = State(game).Split('\n').Single(l => l.StartsWith("command card: "));
                    Assert.StartsWith("command card: Attack Move (usable), Stop", card);
                    Assert.EndsWith("Repair (usable, autocast on)", card);

                    // The cursor over an enemy in sight.
                    var enemy = UnitCommandTests.Place(game, Races.Soldier, UnitCommandTests.Ai(), (Vector2)worker.transform.position + new Vector2(3, 0));
                    // The mouse rests over the enemy's screen position for 20 frames before the
                    // cursor is read.
                    game.Play("mouse " + SkirmishGame.Screen(enemy.transform.position), "wait 20");
                    Assert.Contains("cursor: Attack", State(game));

                    // Health bars switched off in the settings show while Left Alt is held.
                    game.Play("key F10", "ui SettingsButton", "ui HealthBarsToggle", "ui SettingsMenu/CloseButton", "key Escape");
                    Assert.Contains("health bars: hidden", State(game));
                    game.Play("key down LeftAlt");
                    Assert.Contains("health bars: shown", State(game));
                    game.Play("key up LeftAlt");

                    // Right-Shift+H hides the UI.
                    Assert.Contains("ui: shown", State(game));
                    game.Play("key down RightShift", "key H", "key up RightShift");
                    Assert.Contains("ui: hidden", State(game));
                }
                finally
                {
                    GameConfigs.Build.SetCinematicModeEnabled(false);
                    Tests.Game.DataFolder.ForgetSettingsAndSaves();
                }
            }
        }

        [Fact]
        public void TheMinimapTogglesSwitchToAlliedColoursAndHideTheGround()
        {
            using (var game = new SkirmishGame())
            {
                // Two frames let the minimap icons take their colours before they are read.
                game.Frames(2);
                var own = MinimapIcon(game.Owned(game.Human).First());
                var enemy = MinimapIcon(game.Owned(UnitCommandTests.Ai()).First());
                Assert.Equal(Color.red, own.color);
                Assert.Equal(Color.blue, enemy.color);

                game.Play("ui AlliedModeToggle");
                // Allied mode recolours both icons and still keeps own and enemy apart; a second
                // press restores red.
                Assert.NotEqual(Color.red, own.color);
                Assert.NotEqual(Color.blue, enemy.color);
                Assert.NotEqual(own.color, enemy.color);
                game.Play("ui AlliedModeToggle");
                Assert.Equal(Color.red, own.color);

                var ground = FindUi("MiniMap/Container/Ground").GetComponent<RawImage>();
                Assert.True(ground.enabled);
                game.Play("ui BackgroundModeToggle");
                Assert.False(ground.enabled);
            }
        }

        /// <summary>
        /// Reads the Minimaped component's "_spriteRenderer" field through ConfigUtil.Get to get
        /// the icon whose colour is compared.
        /// </summary>
        private static SpriteRenderer MinimapIcon(Entities.Entity entity) =>
            (SpriteRenderer)ConfigUtil.Get(entity.GetComponent<UI.BottomPanel.MiniMapPanel.Minimaped>(), "_spriteRenderer");

        /// <summary>What the `state` command prints now.</summary>
        private static string State(SkirmishGame game)
        {
            // The log length is noted before `state` runs, so only that command's new output is
            // returned. If the log holds 1200 characters and the report adds 300, Substring(1200)
            // returns those 300.
            var start = game.Log.GetStringBuilder().Length;
            game.Play("state");
            return game.Log.ToString().Substring(start);
        }

        [Fact]
        public void ExitToTheMainMenuAsksFirst()
        {
            using (var game = new SkirmishGame())
            {
                game.Play("key F10", "ui ExitButton");
                Assert.False(Active("InGameMenu"));
                // Exit hides the pause menu and shows a confirmation with this exact question.
                Assert.Equal("Are you sure you want to exit to main menu?", Text("ConfirmationText"));

                // Cancel goes back to the pause menu, still paused.
                game.Play("ui CancelButton");
                Assert.False(Active("ConfirmationPanel"));
                Assert.True(Active("InGameMenu"));
                Assert.Equal(0.00001f, Time.timeScale);

                game.Play("ui ExitButton", "ui ConfirmButton");
                // Confirming makes the confirm button non-interactable.
                Assert.False(Object.FindObjectsOfType<Button>().Where(b => b.name == "ConfirmButton").Single().interactable);
                game.Frames(60);
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
                // After the switch to the main menu the time scale is back to 1.
                Assert.Equal(1f, Time.timeScale);
            }
        }

        [Fact]
        public void F8AndTheIdleWorkerButtonSelectTheIdleWorkersInTurn()
        {
            using (var game = new SkirmishGame())
            {
                // The pointer is moved to screen point (960, 600) before the idle count is read.
                game.Play("mouse 960 600");
                Assert.Equal("5", Text("IdleWorkerCount"));
                game.Play("key F8");
                var first = SelectionManager.Default.CurrentSelection.GetSelected().Single();
                Assert.NotNull(first.GetComponent<Worker>());
                game.Frames(60);
                // The camera centres on the worker, as far as the map's edge lets it (it starts at the map's centre).
                Assert.Equal(first.transform.position.y, Camera.main.transform.position.y, 1);
                Assert.InRange(Camera.main.transform.position.x, first.transform.position.x, 20f);

                // The button does as F8 does.
                game.Play("ui IdleWorkerButton");
                var second = SelectionManager.Default.CurrentSelection.GetSelected().Single();
                // A second press moves on to a different idle worker.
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

                // ConsoleCommandTests.Console sends "victoryshallbemine", which ends the game in a
                // victory.
                ConsoleCommandTests.Console(game, "victoryshallbemine");
                game.Frames(2);
                Assert.True(ObjectiveManager.Default.IsGameOver);
                Assert.True(Active("SkirmishOverMenu"), game.Log.ToString());
                Assert.Equal("Victory!", Text("TitleText"));
                Assert.Equal(0.00001f, Time.timeScale);
                // The human's group first, then the AI's (named by its colour).
                Assert.Equal("Player", Text("GroupName"));
                Assert.Equal("Blue", Text("GroupName#2"));
                // There are exactly two groups; no third "GroupName" exists.
                Assert.Null(global::Host.Commands.FindUi("GroupName#3"));
                Assert.DoesNotContain("[exception]", game.Log.ToString());
                // The table's cells show the "Player" stats as plain integer text.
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

        [Fact]
        public void TheMiddlePanelShowsTheSelectionAndItsProductionQueue()
        {
            using (var game = new SkirmishGame())
            {
                // Several selected: one cell each, no entity detail.
                game.Play("drag world 8 15 16 21");
                var selected = SelectionManager.Default.CurrentSelection.GetSelected().Count();
                Assert.Equal(5, selected);
                // One cell per selected unit: the fifth cell exists and the sixth does not.
                Assert.True(Active("SelectionGroupCell#5"), game.Log.ToString());
                Assert.False(Active("SelectionGroupCell#6"));
                Assert.False(Active("EntityDetail"));

                // A cell's click selects its unit alone: its detail replaces the grid.
                game.Play("ui SelectionGroupCell#2");
                var worker = SelectionManager.Default.CurrentSelection.GetSelected().Single().GetComponent<Entities.Components.Bars.Healthy>();
                Assert.False(Active("SelectionGroup"));
                Assert.Equal(worker.GetComponent<Entities.Entity>().Name, Text("EntityDetail/Title"));
                // Hit points read as "current/max".
                Assert.Equal($"{worker.CurrentHitpoints}/{worker.MaxHitpoints}", Text("Hitpoints"));
                Assert.True(Active("Attributes"));
                Assert.True(Active("Melee"));
                Assert.False(Active("Magic"));

                // A producing building shows its queue; a queued cell's click cancels that task, the current
                // cell's click the one in progress, each refunded.
                game.Play("click world " + CommandCardTests.Fmt(new Vector2(12, 12)));
                var hall = SelectionManager.Default.CurrentSelection.GetSelected().Single().GetComponent<Production>();
                Assert.True(Active("Attributes"));
                // Three presses on the hall's first cell queue three peasants: one in progress and
                // two queued.
                game.Play(CommandCardTests.Cell(0), CommandCardTests.Cell(0), CommandCardTests.Cell(0));
                Assert.True(Active("ProductionQueue"));
                Assert.False(Active("Attributes"));
                Assert.Equal(hall.GetProcessingTask().Product.Label, Text("CurrentTask"));
                Assert.Equal(2, QueuedCells());
                var gold = game.Human.GetResourceStat(Supplies.EResourceType.Gold);
                game.Play("ui QueueCell#1");
                Assert.Single(hall.GetTasks());
                Assert.Equal(1, QueuedCells());
                // Each cancelled peasant refunds 50 gold, so the stock is 50 up after the first
                // cancel and 100 up after the second.
                Assert.Equal(gold + 50, game.Human.GetResourceStat(Supplies.EResourceType.Gold));
                game.Play("ui CurrentTaskCell");
                Assert.Empty(hall.GetTasks());
                Assert.Equal(gold + 100, game.Human.GetResourceStat(Supplies.EResourceType.Gold));
                // The last task moves up and runs on; when it is cancelled too the panel goes back to attributes.
                game.Play("ui CurrentTaskCell");
                Assert.False(hall.IsProcessingTask());
                Assert.True(Active("Attributes"), game.Log.ToString());
                Assert.False(Active("ProductionQueue"));
            }
        }

        [Fact]
        public void HealthBarsFollowTheSettingAndShowWhileLeftAltIsHeld()
        {
            using (var game = new SkirmishGame())
            {
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                try
                {
                    var bar = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null)
                        .GetComponent<Entities.Components.Bars.Healthy>().Bar.gameObject;
                    game.Frames(2);
                    // Health bars show by default with the settings cleared.
                    Assert.True(bar.activeSelf);

                    game.Play("key F10", "ui SettingsButton", "ui HealthBarsToggle");
                    Assert.False(SettingsManager.Default.ShowHealthbars);
                    Assert.False(bar.activeSelf);
                    game.Play("ui SettingsMenu/CloseButton", "key Escape");
                    Assert.False(Active("InGameMenu"));

                    // Holding Left Alt shows the bar despite the setting, and releasing the key
                    // hides it again.
                    game.Play("key down LeftAlt");
                    Assert.True(bar.activeSelf);
                    game.Play("key up LeftAlt");
                    Assert.False(bar.activeSelf);
                }
                finally
                {
                    Tests.Game.DataFolder.ForgetSettingsAndSaves();
                }
            }
        }

        [Fact]
        public void InGameSettingsApplyAndAreWrittenOnClose()
        {
            using (var game = new SkirmishGame())
            {
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                try
                {
                    // Settings are saved as GameSettings.json in the game's data folder.
                    var file = System.IO.Path.Combine(game.DataPath, "GameSettings.json");
                    game.Play("key F10", "ui SettingsButton");
                    Assert.False(Active("InGameMenu"));
                    Assert.True(FindUi("NormalToggle").GetComponent<Toggle>().isOn);

                    // Game speed 0.5..2: three quarters of the slider is 1.625; it applies when play resumes.
                    game.Play("click " + Point(FindUi("GameSpeedSlider"), 0.75f), "ui HardToggle", "ui MusicToggle");
                    Assert.Equal(1.625f, SettingsManager.Default.GameSpeed, 2);
                    Assert.Equal(GameDifficulty.Hard, SettingsManager.Default.GameDifficulty);
                    Assert.False(SettingsManager.Default.MusicEnabled);
                    // The game stays paused while the settings are open, and nothing is written
                    // before Close.
                    Assert.Equal(0.00001f, Time.timeScale);
                    Assert.False(System.IO.File.Exists(file));

                    // Close goes back to the pause menu and writes the file; Escape resumes at the new speed.
                    game.Play("ui SettingsMenu/CloseButton");
                    Assert.True(Active("InGameMenu"));
                    // JsonUtility reads the saved file back into Settings to check the difficulty
                    // and music flag.
                    var saved = JsonUtility.FromJson<Settings>(System.IO.File.ReadAllText(file));
                    Assert.Equal((GameDifficulty.Hard, false), (saved.GameDifficulty, saved.MusicEnabled));
                    game.Play("key Escape");
                    Assert.Equal(1.625f, Time.timeScale, 2);
                }
                finally
                {
                    Tests.Game.DataFolder.ForgetSettingsAndSaves();
                }
            }
        }

        [Fact]
        public void AMinimapClickMovesTheCameraAndARightClickOrdersTheSelection()
        {
            using (var game = new SkirmishGame())
            {
                // MinimapRect is the minimap's rectangle in screen coordinates.
                var map = global::Host.Scenes.SkirmishMapScene.MinimapRect;
                game.Frames(2);
                // A worker selected at the base, in view.
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                game.Play("click world " + CommandCardTests.Fmt(worker.transform.position));
                // A quarter across, three quarters up: the camera centres there, as far as the map's edge lets it.
                game.Play("click " + Fmt(map.x + map.width * 0.25f, map.y + map.height * 0.75f));
                // The expected camera point is the same fraction of the map's columns and rows,
                // clamped by Restrain. On an 80 by 80 map that is (20, 60) before clamping.
                var expected = MainCamera.Default.Restrain(new Vector3(0.25f * Maps.Map.Default.Columns, 0.75f * Maps.Map.Default.Rows));
                Assert.Equal(expected.x, Camera.main.transform.position.x, 1);
                Assert.Equal(expected.y, Camera.main.transform.position.y, 1);
                Assert.True(expected.y > 40f);

                // With the worker selected, a right click on the minimap sends it to that point of the map.
                var target = new Vector2(0.5f * Maps.Map.Default.Columns, 0.5f * Maps.Map.Default.Rows);
                var camera = Camera.main.transform.position;
                var start = Vector2.Distance(worker.transform.position, target);
                game.Play("rclick " + Fmt(map.center.x, map.center.y));
                // The order does not move the camera (the minimap's centre is 15 tiles below it).
                Assert.InRange(Vector2.Distance(camera, Camera.main.transform.position), 0f, 2f);
                Assert.True(start > 10f);
                // Waits at most 600 frames for the worker to come 4 units closer to the target.
                for (var i = 0; i < 600 && Vector2.Distance(worker.transform.position, target) > start - 4f; i++)
                {
                    game.Frames(1);
                }

                Assert.InRange(Vector2.Distance(worker.transform.position, target), 0f, start - 4f);
            }
        }

        [Fact]
        public void RightShiftHTogglesCinematicModeWhenTheBuildAllowsIt()
        {
            using (var game = new SkirmishGame())
            {
                var canvas = UI.UIOverlay.Default.GetComponent<Canvas>();
                var bar = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null)
                    .GetComponent<Entities.Components.Bars.Healthy>().Bar.gameObject;
                var alerts = game.Human.GetComponent<Level.Notifications.NotificationManager>();
                game.Frames(2);
                // Without the build flag, Right-Shift+H leaves the canvas enabled.
                game.Play("key down RightShift", "key H", "key up RightShift");
                Assert.True(canvas.enabled);

                GameConfigs.Build.SetCinematicModeEnabled(true);
                try
                {
                    game.Play("key down RightShift", "key H", "key up RightShift");
                    Assert.False(canvas.enabled);
                    Assert.False(bar.activeSelf);
                    // Forty frames on, the player's notification manager is still disabled.
                    game.Frames(40);
                    Assert.False(alerts.enabled);

                    game.Play("key down RightShift", "key H", "key up RightShift");
                    Assert.True(canvas.enabled);
                    Assert.True(bar.activeSelf);
                    Assert.True(alerts.enabled);
                    // Hiding and showing does not change the ShowHealthbars setting.
                    Assert.True(SettingsManager.Default.ShowHealthbars);
                }
                finally
                {
                    GameConfigs.Build.SetCinematicModeEnabled(false);
                }
            }
        }

        [Fact]
        public void AnAttackOnTheOwnUnitsMarksTheMinimapAndSpaceJumpsToIt()
        {
            using (var game = new SkirmishGame())
            {
                var markers = new List<Vector2>();
                // Each minimap marker notification carries a MiniMapNotification with its world
                // position.
                UnityEngine.Events.UnityAction<Notification> onMarker = n => markers.Add(((Level.Notifications.MiniMapNotification)n.UserInfo).Position);
                NotificationCenter.Default.AddObserver(onMarker, "MiniMap.MinimapMarker");
                try
                {
                    // Looking far away (the minimap's top right): a fight within 20 of the camera is seen, not alerted.
                    var map = global::Host.Scenes.SkirmishMapScene.MinimapRect;
                    game.Frames(2);
                    // A click 5 pixels inside the minimap's top-right corner moves the camera far
                    // from the base.
                    game.Play("click " + Fmt(map.xMax - 5f, map.yMax - 5f));
                    var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                    // An AI soldier placed 2 units from a worker starts the fight that raises the
                    // alert.
                    UnitCommandTests.Place(game, Races.Soldier, UnitCommandTests.Ai(), (Vector2)worker.transform.position + new Vector2(2, 0));
                    for (var i = 0; i < 600 && markers.Count == 0; i++)
                    {
                        game.Frames(1);
                    }

                    Assert.NotEmpty(markers);
                    Assert.True(Object.FindObjectsOfType<UI.BottomPanel.MiniMapPanel.MiniMapMarker>().Any(m => m.gameObject.activeInHierarchy));

                    // Space centres the camera on the alert.
                    game.Play("key Space");
                    // Space moves the camera to the latest marker, clamped by Restrain.
                    var expected = MainCamera.Default.Restrain(markers.Last());
                    Assert.Equal(expected.x, Camera.main.transform.position.x, 1);
                    Assert.Equal(expected.y, Camera.main.transform.position.y, 1);
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onMarker, "MiniMap.MinimapMarker");
                }
            }
        }

        [Fact]
        public void HoveringTheArmorAndDamageOfTheSelectedUnitShowsTheirTables()
        {
            using (var game = new SkirmishGame())
            {
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                game.Play("click world " + CommandCardTests.Fmt(worker.transform.position));
                Assert.False(Active("ActionTooltip"));

                game.Play("mouse " + At(FindUi("ArmorRow")));
                Assert.True(Active("ActionTooltip"), game.Log.ToString());
                Assert.Equal(worker.ArmorType + " Armor", Text("ActionTooltip/Title"));
                // The tooltip shows 100 − (coefficient × 100 − 100), truncated. A coefficient of
                // 1.2 shows "80%", and 0.9 shows "110%".
                var coefficient = Entities.Entity.GetArmorCoefficient(worker.ArmorType, Entities.Components.Attack.AttackType.Slashing) * 100;
                Assert.Contains($"vs Slashing attack: {(int)(100 - (coefficient - 100))}%", Text("ActionTooltip/Description"));
                // The armour tooltip has no resources panel.
                Assert.False(Active("ActionTooltip/ResourcesPanel"));

                game.Play("mouse " + At(FindUi("MeleeRow")));
                Assert.Equal("Attack", Text("ActionTooltip/Title"));
                Assert.StartsWith("Slashing attack effectivness", Text("ActionTooltip/Description"));

                game.Play("mouse 960 600");
                Assert.False(Active("ActionTooltip"));
            }
        }

        [Fact]
        public void AnOrderShowsAClickMarkerThatFadesWhenItsClipEnds()
        {
            using (var game = new SkirmishGame())
            {
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                game.Play("click world " + CommandCardTests.Fmt(worker.transform.position));
                var target = (Vector2)worker.transform.position + new Vector2(3, 3);
                game.Play("rclick world " + CommandCardTests.Fmt(target));
                // Only enabled markers count, since hidden ones stay in the pool.
                var shown = Object.FindObjectsOfType<MarkerPool.Marker>().Where(m => m.GetComponent<SpriteRenderer>().enabled).ToList();
                var marker = Assert.Single(shown);
                Assert.Equal(Color.green, marker.GetComponent<SpriteRenderer>().color);
                // A move order's marker is green and lies within 0.5 units of the clicked point.
                Assert.InRange(Vector2.Distance(marker.transform.position, target), 0f, 0.5f);

                // Three frames of 0.2 s: gone within a second.
                game.Frames(60);
                Assert.False(marker.GetComponent<SpriteRenderer>().enabled);
            }
        }

        [Fact]
        public void ADialogueBubbleFollowsItsUnitAndEndsWithItsCallback()
        {
            using (var game = new SkirmishGame())
            {
                var worker = (Entities.Units.Unit)game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                var finished = 0;
                // 120 frames pass before the bubble is shown.
                game.Frames(120);
                // As a talk flow shows a line: no clip, then 0.5 s.
                UI.UIOverlay.Default.ShowUnitBubbleDialog(worker, "Ready to work", null, false, 0.5f, () => finished++);
                game.Frames(1);
                var bubble = Object.FindObjectsOfType<UnitTextBubble>().Single();
                Assert.Equal("Ready to work", bubble.GetComponentInChildren<Text>().text);
                // The bubble's screen position must match, to whole pixels, the point 1.5 units
                // above the worker.
                var above = Camera.main.WorldToScreenPoint(worker.transform.position + (Vector3)(Vector2.up * 1.5f));
                Assert.Equal(above.x, bubble.transform.position.x, 0);
                Assert.Equal(above.y, bubble.transform.position.y, 0);

                game.Frames(60);
                // After the duration the callback has run exactly once and the bubble is gone.
                Assert.Equal(1, finished);
                Assert.Empty(Object.FindObjectsOfType<UnitTextBubble>());
            }
        }

        [Fact]
        public void HoveringACommandCellShowsItsTooltipWithTheCosts()
        {
            using (var game = new SkirmishGame())
            {
                game.Play("click world " + CommandCardTests.Fmt(new Vector2(12, 12)));
                Assert.False(Active("ActionTooltip"));
                // Slot 0 of the hall's card trains the peasant, whose Races.Worker data gives the
                // expected values.
                var slot = global::Host.Scenes.SkirmishMapScene.CardSlot(0);
                var peasant = Races.Worker;
                // Twice: the tooltip is filled while hidden.
                for (var i = 0; i < 2; i++)
                {
                    game.Play("mouse " + Fmt(slot.x, slot.y));
                    Assert.True(Active("ActionTooltip"), game.Log.ToString());
                    // Gold shows the cost and wood has no row. Food shows the negated upkeep. Time
                    // uses the "###." format, so a build time of 45.6 reads "46s".
                    Assert.Equal(peasant.Cost.Gold.ToString(), Text("ActionTooltip/ResourcesPanel/Gold"));
                    Assert.False(Active("ActionTooltip/ResourcesPanel/Wood"));
                    Assert.Equal((-peasant.Upkeep).ToString(), Text("ActionTooltip/ResourcesPanel/Food"));
                    Assert.Equal($"{peasant.BuildTime:###.}s", Text("ActionTooltip/ResourcesPanel/Time"));
                    Assert.False(Active("ActionTooltip/SpellPanel"));

                    game.Play("mouse 960 600");
                    Assert.False(Active("ActionTooltip"));
                }
            }
        }

        /// <summary>
        /// Uses the UI object's transform position as the screen point.
        /// </summary>
        private static string At(GameObject ui) => Fmt(ui.transform.position.x, ui.transform.position.y);

        /// <summary>
        /// Invariant formatting keeps "." as the decimal point, for example "960 600.5".
        /// </summary>
        private static string Fmt(float x, float y) => System.FormattableString.Invariant($"{x} {y}");

        private static GameObject FindUi(string name) => global::Host.Commands.FindUi(name);

        /// <summary>The screen point at a fraction of a UI object's width, at its middle height.</summary>
        internal static string Point(GameObject ui, float fraction)
        {
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corners
            // 0 and 2 span the width and height. A slider from x 100 to 300 at fraction 0.75 gives
            // x 250.
            var corners = new Vector3[4];
            ((RectTransform)ui.transform).GetWorldCorners(corners);
            var x = corners[0].x + (corners[2].x - corners[0].x) * fraction;
            return System.FormattableString.Invariant($"{x:0.##} {(corners[0].y + corners[2].y) / 2f:0.##}");
        }

        /// <summary>
        /// Counts only the queued cells named "QueueCell" whose image is enabled, leaving out the
        /// current task's cell.
        /// </summary>
        private static int QueuedCells() =>
            Object.FindObjectsOfType<UI.BottomPanel.MiddlePanel.EntityDetail.ProductionQueueCell>()
                .Count(c => c.name == "QueueCell" && c.GetComponent<Image>().enabled);

        /// <summary>
        /// A UI object counts as active when FindUi returns it.
        /// </summary>
        internal static bool Active(string name) => global::Host.Commands.FindUi(name) != null;

        internal static string Text(string name) => global::Host.Commands.FindUi(name).GetComponent<Text>().text;
    }
}
