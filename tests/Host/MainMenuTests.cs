using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using Host.Configs;
using Host.Scenes;
using Serialization;
using Services;
using UI.GameMenu;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// The main menu and its screens, driven as a player drives them: `ui` clicks, `select`, `type`,
    /// keys and mouse points through the Host's commands.
    /// </summary>
    [Collection("Engine")]
    public class MainMenuTests
    {
        /// <summary>
        /// The Host started at a scene with a new data folder (profiles, settings and saves start
        /// empty), recording each scene loaded.
        /// </summary>
        internal sealed class MenuRun : IDisposable
        {
            private readonly UnityAction<Scene, LoadSceneMode> _onLoaded;

            public MenuRun(string scene = SceneRegistry.MainMenu, Action<string> prepare = null)
            {
                PlayerLoop.Reset();
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                DataPath = Path.Combine(Path.GetTempPath(), "menu-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(DataPath);
                Application.SetPersistentDataPath(DataPath);
                prepare?.Invoke(DataPath);
                _onLoaded = (loaded, mode) => Loaded.Add(loaded.name);
                SceneManager.sceneLoaded += _onLoaded;
                Log = new StringWriter();
                global::Host.Program.Start(DataPath, scene, Log, 1);
                Input = new Commands(Log);
            }

            public string DataPath { get; }
            public StringWriter Log { get; }
            public Commands Input { get; }
            public List<string> Loaded { get; } = new List<string>();

            public string Scene => SceneManager.GetActiveScene().name;

            public void Play(params string[] lines)
            {
                foreach (var line in lines) Input.Execute(line);
            }

            public void Frames(int count) => Play("wait " + count);

            /// <summary>Runs frames until the scene is active (at most the given number).</summary>
            public void WaitForScene(string name, int frames = 120)
            {
                for (var i = 0; i < frames && Scene != name; i++) Play("wait 1");
                Assert.True(Scene == name, "scene " + Scene + ", not " + name + "\n" + Log);
            }

            public GameObject Ui(string name) => Commands.FindUi(name);

            public string Text(string name) => Ui(name).GetComponent<Text>().text;

            public bool Shown(string name) => Ui(name) != null;

            /// <summary>The screen point at the centre of a UI object.</summary>
            public static string Point(GameObject ui, float fraction = 0.5f)
            {
                var corners = new Vector3[4];
                ((RectTransform)ui.transform).GetWorldCorners(corners);
                var x = corners[0].x + (corners[2].x - corners[0].x) * fraction;
                var y = (corners[0].y + corners[2].y) / 2f;
                return FormattableString.Invariant($"{x:0.##} {y:0.##}");
            }

            public void Dispose()
            {
                SceneManager.sceneLoaded -= _onLoaded;
                PlayerLoop.Reset();
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                try
                {
                    Directory.Delete(DataPath, true);
                }
                catch (IOException)
                {
                }
            }
        }

        private static void Profile(string name, int progress)
        {
            CampaignSave.CreateNewSave(name);
            if (progress > 0)
            {
                CampaignSave.LoadCurrent().SetProgress(progress, new List<LevelEntitySave>());
            }
        }

        private static AudioSource Music => UnityEngine.Object.FindObjectOfType<GameMenuSounds>().GetComponents<AudioSource>()[0];

        private static AudioSource Effects => UnityEngine.Object.FindObjectOfType<GameMenuSounds>().GetComponents<AudioSource>()[1];

        // The main menu shows the version, keeps the cursor confined, plays its music
        // and the buttons' sounds (not for a button that cannot be used), and Quit quits.
        [Fact]
        public void MainMenuShowsVersionConfinesCursorPlaysSoundsAndQuits()
        {
            using (var run = new MenuRun())
            {
                Assert.Equal(SceneRegistry.MainMenu, run.Scene);
                Assert.Equal("Version " + Application.version, run.Text("VersionLabel"));
                Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
                Cursor.lockState = CursorLockMode.None;
                run.Frames(1);
                Assert.Equal(CursorLockMode.Confined, Cursor.lockState);

                // Music plays at the customized volume (default 0.5 → 0.2).
                Assert.True(Music.isPlaying);
                Assert.Equal(0.2f, Music.volume, 3);

                run.Play("mouse " + MenuRun.Point(run.Ui("SettingsButton")));
                Assert.Equal("ButtonHighlight", Effects.isPlaying ? Effects.clip.name : null);
                run.Play("click " + MenuRun.Point(run.Ui("SettingsButton")));
                Assert.Equal("ButtonClick", Effects.isPlaying ? Effects.clip.name : null);
                Assert.True(run.Shown("SettingsCloseButton"));

                // A button that cannot be used stays silent.
                Effects.clip = null;
                run.Ui("LoadButton").GetComponent<Button>().interactable = false;
                run.Play("mouse " + MenuRun.Point(run.Ui("LoadButton")), "click " + MenuRun.Point(run.Ui("LoadButton")));
                Assert.Null(Effects.clip);

                Assert.False(run.Input.Finished);
                run.Play("ui QuitButton");
                Assert.True(Application.IsQuitRequested);
                Assert.True(run.Input.Finished);
            }
        }

        // Without a profile, Campaign opens the profile screen; from the campaign screen the
        // profile screen lists the profiles, an empty name creates nothing, Delete removes the selected
        // profile, Continue makes the selected one current and opens the campaign.
        [Fact]
        public void ProfileScreenCreatesDeletesAndContinues()
        {
            using (var run = new MenuRun())
            {
                run.Play("ui CampaignButton");
                Assert.True(run.Shown("CreateButton"));
                Assert.False(run.Shown("CampaignBackButton"));
            }

            using (var run = new MenuRun(prepare: _ => CampaignSave.CreateNewSave("Bob")))
            {
                run.Play("ui CampaignButton");
                Assert.Equal("Profile: Bob (Normal)", run.Text("ProfileNameText"));
                run.Play("ui ChangeProfileButton");
                Assert.True(run.Shown("CreateButton"));
                Assert.Equal(1, Row("Bob"));

                run.Play("ui CreateButton");
                Assert.Single(CampaignSave.GetCampaignSaveList());
                run.Play("ui ProfileNameInput", "type Ann", "ui CreateButton");
                Assert.Equal(new[] { "Ann", "Bob" }, CampaignSave.GetCampaignSaveList().Select(p => p.Name).OrderBy(n => n));
                Assert.True(Row("Ann") > 0);

                // Select Bob's row, delete it: Ann is left and selected.
                run.Play("ui SelectedToggle#" + Row("Bob"));
                run.Play("ui DeleteButton");
                Assert.Equal(new[] { "Ann" }, CampaignSave.GetCampaignSaveList().Select(p => p.Name));
                Assert.Equal(0, Row("Bob"));

                run.Play("ui ContinueButton");
                Assert.Equal("Ann", CampaignSave.LoadCurrent().Name);
                Assert.False(run.Shown("CreateButton"));
                Assert.Equal("Profile: Ann (Normal)", run.Text("ProfileNameText"));
            }
        }

        // The row (from 1, top down) of the profile cell whose name starts with the given name.
        private static int Row(string name)
        {
            var cells = UnityEngine.Object.FindObjectsOfType<UI.GameMenu.Tables.ProfileCell>()
                .Where(c => c.gameObject.activeInHierarchy)
                .OrderByDescending(c => c.transform.position.y)
                .ToList();
            return cells.FindIndex(c => c.GetComponentsInChildren<Text>().Any(t => t.text.StartsWith(name + " "))) + 1;
        }

        // The chapters listed follow the profile's progress, the Chaos campaign unlocks at
        // progress 8, and the difficulty toggles set GameDifficulty.
        [Fact]
        public void CampaignScreenListsChaptersUnlocksChaosAndSetsDifficulty()
        {
            using (var run = new MenuRun(prepare: _ => Profile("Ann", 7)))
            {
                run.Play("ui CampaignButton");
                Assert.Equal("The Order campaign.", run.Text("CampaignDescription"));
                Assert.Equal(8, Chapters().Count);
                Assert.Equal("Order 01 ♦ Order level 1", Chapters()[0]);
                Assert.False(run.Ui("ChaosCampaignButton").GetComponent<Button>().IsInteractable());
                Assert.Equal("Profile: Ann (Normal)", run.Text("ProfileNameText"));
                Assert.True(run.Ui("NormalToggle").GetComponent<Toggle>().isOn);

                run.Play("ui HardToggle");
                Assert.Equal(GameDifficulty.Hard, SettingsManager.Default.GameDifficulty);
                Assert.Equal("Profile: Ann (Hard)", run.Text("ProfileNameText"));
                Assert.False(run.Ui("NormalToggle").GetComponent<Toggle>().isOn);
                run.Play("ui ImpossibleToggle");
                Assert.Equal(GameDifficulty.Impossible, SettingsManager.Default.GameDifficulty);

                // Progress 8 (the first Chaos level): the Chaos campaign opens, with its first chapter only.
                run.Play("ui CampaignBackButton");
                CampaignSave.LoadCurrent().SetProgress(8, new List<LevelEntitySave>());
                run.Play("ui CampaignButton");
                Assert.True(run.Ui("ChaosCampaignButton").GetComponent<Button>().IsInteractable());
                Assert.Equal(new[] { "Chaos 01 ♦ Chaos level 1" }, Chapters());
                Assert.True(run.Ui("ImpossibleToggle").GetComponent<Toggle>().isOn);
                run.Play("ui OrderCampaignButton");
                Assert.Equal(8, Chapters().Count);
                run.Play("ui ChaosCampaignButton");
                Assert.Equal("The Chaos campaign.", run.Text("CampaignDescription"));
            }
        }

        private static List<string> Chapters() =>
            UnityEngine.Object.FindObjectsOfType<UI.GameMenu.Tables.CampaignChapterCell>()
                .Where(c => c.gameObject.activeInHierarchy)
                .OrderByDescending(c => c.transform.position.y)
                .Select(c => c.transform.Find("ChapterName").GetComponent<Text>().text)
                .ToList();

        // A later level goes to the briefing, which loads the level in the background and
        // enters it only on Play.
        [Fact]
        public void PlayingALevelShowsItsBriefingAndPlayEntersTheLevel()
        {
            using (var run = new MenuRun(prepare: _ => Profile("Ann", 2)))
            {
                run.Play("ui CampaignButton", "ui PlayButton#3");
                Assert.Equal(2, CampaignSave.LoadCurrent().LastPlayedLevel);
                run.WaitForScene(BriefingMenuScene.Name);
                Assert.Equal("Order 03 ♦ Order level 3", run.Text("Title"));
                Assert.Equal("Order mission 3.", run.Text("Description"));

                run.Frames(60);
                Assert.Equal(BriefingMenuScene.Name, run.Scene);
                Assert.True(run.Ui("PlayButton").GetComponent<Button>().IsInteractable());
                run.Play("ui PlayButton");
                run.WaitForScene(GameConfigs.CampaignLevelScene("Order", 3));
            }
        }

        // The briefing's Main menu button goes back to the main menu; the level loading behind it never
        // gets a frame.
        [Fact]
        public void BriefingMainMenuButtonGoesBackWithoutEnteringTheLevel()
        {
            using (var run = new MenuRun(prepare: _ => Profile("Ann", 2)))
            {
                run.Play("ui CampaignButton", "ui PlayButton#3");
                run.WaitForScene(BriefingMenuScene.Name);
                run.Frames(60);
                run.Play("ui ToMainMenuButton");
                Assert.Equal(SceneRegistry.MainMenu, run.Scene);
                run.Frames(60);
                Assert.Equal(SceneRegistry.MainMenu, run.Scene);
                Assert.True(run.Shown("CampaignButton"));
            }
        }

        // The first level plays the intro: its slides and subtitles in time, then the
        // briefing; Esc skips it; without a profile it ends at the main menu.
        [Fact]
        public void FirstLevelPlaysTheIntroWhichEndsInTheBriefingOrIsSkipped()
        {
            using (var run = new MenuRun(prepare: _ => Profile("Ann", 0)))
            {
                run.Play("ui CampaignButton", "ui PlayButton#1");
                run.WaitForScene(IntroScene.Name);
                var slide = run.Ui("Slide").GetComponent<Image>();
                run.Frames(60);
                var first = slide.sprite;
                Assert.NotNull(first);
                Assert.Equal("Long ago, Zallara was at peace.", run.Text("Subtitle"));
                run.Frames((int)(IntroScene.SlideLength * 60));
                Assert.NotEqual(first, slide.sprite);
                Assert.Equal("The war came back.", run.Text("Subtitle"));
                Assert.Equal(IntroScene.Name, run.Scene);
                run.WaitForScene(BriefingMenuScene.Name, (int)(IntroScene.SlideLength * 60) + 60);
                Assert.Equal("Order 01 ♦ Order level 1", run.Text("Title"));
            }

            using (var run = new MenuRun(IntroScene.Name, _ => Profile("Ann", 0)))
            {
                run.Frames(30);
                run.Play("key Escape", "key Escape");
                run.WaitForScene(BriefingMenuScene.Name, 30);
            }

            using (var run = new MenuRun(IntroScene.Name))
            {
                run.Frames(30);
                run.Play("key Escape", "key Escape");
                run.WaitForScene(SceneRegistry.MainMenu, 30);
            }
        }

        // With one team the start is refused with a message that clears after 5 s; the
        // slots' player type, race, colour (only free ones offered) and team go to the map.
        [Fact]
        public void SkirmishStartIsRefusedWithOneTeamAndCarriesTheSlotsChoices()
        {
            using (var run = new MenuRun(prepare: _ => Profile("Ann", 0)))
            {
                run.Play("ui SkirmishButton");
                Assert.Equal("Skirmish 01", run.Text("MapName"));
                Assert.False(run.Ui("PlayerDropdown#1").GetComponent<Dropdown>().IsInteractable());

                // Slot 2 empty: one team.
                run.Play("ui StartButton");
                Assert.Equal("Skirmish requires at least two players in different teams", run.Text("Message"));
                run.Frames(5 * 60 + 10);
                Assert.True(string.IsNullOrEmpty(run.Text("Message")));

                // Slot 2 an AI on slot 1's team: still one team.
                run.Play("select PlayerDropdown#2 3", "select TeamDropdown#2 0", "ui StartButton");
                Assert.Equal("Skirmish requires at least two players in different teams", run.Text("Message"));
                Assert.DoesNotContain(SceneRegistry.SkirmishLoader, run.Loaded);

                // Slot 1 Chaos and Green (slot 2's Blue is not offered to it), slot 2 on team 2.
                var colours = run.Ui("ColorDropdown#1").GetComponent<Dropdown>().options.Count;
                Assert.Equal(GameConfigs.Colors.PlayerColors.Count - 1, colours);
                run.Play("select RaceDropdown#1 1", "select ColorDropdown#1 1", "select TeamDropdown#2 1", "ui StartButton");
                var players = MenuContext.Default.SkirmishPlayers;
                Assert.Equal(GameConfigs.SkirmishMapName, MenuContext.Default.SkirmishMapName);
                Assert.Equal(2, players.Count);
                Assert.Equal((0, Assemblies.Common.Enums.Race.Chaos, "Green", 0), (players[0].Intelligence, players[0].Race, players[0].ColorName, players[0].Team));
                Assert.Equal((3, Assemblies.Common.Enums.Race.Order, "Blue", 1), (players[1].Intelligence, players[1].Race, players[1].ColorName, players[1].Team));
                run.WaitForScene(SceneRegistry.SkirmishLoader);
            }
        }

        // The settings screen applies music on/off and volume to the menu music at once, and
        // writes GameSettings.json only on close; the next start reads it (music stays off).
        [Fact]
        public void SettingsApplyToTheMusicAndAreWrittenOnClose()
        {
            const string settingsFile = "GameSettings.json";
            string json;
            using (var run = new MenuRun())
            {
                run.Play("ui SettingsButton");
                Assert.True(run.Ui("MusicToggle").GetComponent<Toggle>().isOn);
                Assert.Equal(0.5f, run.Ui("MusicVolumeSlider").GetComponent<Slider>().value, 3);

                run.Play("click " + MenuRun.Point(run.Ui("MusicVolumeSlider"), 0.75f));
                Assert.Equal(0.75f, SettingsManager.Default.MusicVolume, 2);
                Assert.Equal(0.3f, Music.volume, 2);
                run.Play("click " + MenuRun.Point(run.Ui("SfxVolumeSlider"), 0.25f));
                Assert.Equal(0.25f, SettingsManager.Default.SfxVolume, 2);
                run.Play("ui MusicToggle", "ui HealthBarsToggle");
                Assert.False(Music.isPlaying);
                Assert.False(SettingsManager.Default.ShowHealthbars);
                Assert.False(File.Exists(Path.Combine(run.DataPath, settingsFile)));

                run.Play("ui SettingsCloseButton");
                Assert.False(run.Shown("SettingsCloseButton"));
                json = File.ReadAllText(Path.Combine(run.DataPath, settingsFile));
                var saved = JsonUtility.FromJson<Settings>(json);
                Assert.False(saved.MusicEnabled);
                Assert.False(saved.ShowHealthbars);
                Assert.Equal(0.75f, saved.MusicVolume, 2);
                Assert.Equal(0.25f, saved.SfxVolume, 2);
            }

            using (var run = new MenuRun(prepare: path => File.WriteAllText(Path.Combine(path, settingsFile), json)))
            {
                Assert.False(Music.isPlaying);
                run.Play("ui SettingsButton");
                Assert.False(run.Ui("MusicToggle").GetComponent<Toggle>().isOn);
                Assert.Equal(0.75f, run.Ui("MusicVolumeSlider").GetComponent<Slider>().value, 2);
                run.Play("ui MusicToggle");
                Assert.True(Music.isPlaying);
            }
        }

        // Credits scroll their content up and stop once it has left the view; Esc and Cancel go
        // back to the main menu.
        [Fact]
        public void CreditsScrollAndGoBackOnEscOrCancel()
        {
            using (var run = new MenuRun())
            {
                run.Play("ui CreditsButton");
                run.WaitForScene(CreditsScene.Name);
                var content = (RectTransform)run.Ui("Content").transform;
                var start = content.anchoredPosition.y;
                run.Frames(60);
                Assert.Equal(start + 50f, content.anchoredPosition.y, 0);
                run.Frames(12 * 60);
                var end = content.anchoredPosition.y;
                Assert.True(end >= content.rect.height, "the credits stopped at " + end);
                run.Frames(60);
                Assert.Equal(end, content.anchoredPosition.y);

                run.Play("key Escape");
                run.WaitForScene(SceneRegistry.MainMenu);
                run.Play("ui CreditsButton");
                run.WaitForScene(CreditsScene.Name);
                run.Play("ui CancelButton");
                run.WaitForScene(SceneRegistry.MainMenu);
                Assert.Equal(new[] { "MainMenu", "Credits", "MainMenu", "Credits", "MainMenu" }, run.Loaded);
            }
        }

        // The Workshop screen (shown as the build config enables it) enters the map editor; its
        // button is locked while the editor loads.
        [Fact]
        public void WorkshopScreenEntersTheMapEditor()
        {
            using (var run = new MenuRun())
            {
                run.Play("ui WorkshopButton");
                Assert.True(run.Shown("MapEditorButton"));
                run.Play("ui WorkshopCloseButton");
                Assert.False(run.Shown("MapEditorButton"));
                run.Play("ui WorkshopButton", "ui MapEditorButton");
                Assert.False(run.Ui("MapEditorButton").GetComponent<Button>().IsInteractable());
                run.WaitForScene(MapEditorScene.Name);
            }
        }

        // The Load screen lists the profile's saved games; Load and Delete wait for a row; Delete
        // removes the save, Load enters a skirmish save through SkirmishLoader with the save.
        [Fact]
        public void LoadScreenDeletesAndLoadsASavedSkirmish()
        {
            using (var run = new MenuRun(prepare: _ => Profile("Ann", 0)))
            {
                // Two saves of a skirmish, made in the map scene (the in-game save menu's call).
                run.Play("ui SkirmishButton", "select PlayerDropdown#2 1", "ui StartButton");
                run.WaitForScene(GameConfigs.SkirmishMapName, 300);
                run.Frames(30);
                var profile = CampaignSave.LoadCurrent().Identifier;
                GameSaveManager.Default.SaveGame("First", profile);
                run.Frames(30);
                GameSaveManager.Default.SaveGame("Second", profile);
                SceneManager.LoadScene(SceneRegistry.MainMenu);
                run.WaitForScene(SceneRegistry.MainMenu);
                run.Loaded.Clear();

                run.Play("ui LoadButton");
                Assert.Equal(new[] { "Second", "First" }, SaveNames());
                Assert.False(run.Ui("LoadGameButton").GetComponent<Button>().IsInteractable());
                Assert.False(run.Ui("DeleteGameButton").GetComponent<Button>().IsInteractable());

                run.Play("ui SavedGameCell#1", "ui DeleteGameButton");
                Assert.Equal(new[] { "First" }, SaveNames());
                Assert.Equal(new[] { "First" }, GameSaveManager.Default.GetSavedGamesMetadata(profile).Select(m => m.Name));
                Assert.False(run.Ui("DeleteGameButton").GetComponent<Button>().IsInteractable());

                run.Play("ui SavedGameCell#1", "ui LoadGameButton");
                Assert.True(MenuContext.Default.HasGameSave);
                run.WaitForScene(GameConfigs.SkirmishMapName, 300);
                Assert.Equal(new[] { SceneRegistry.SkirmishLoader, GameConfigs.SkirmishMapName }, run.Loaded);
            }
        }

        // A campaign save: Load goes through the briefing, which enters the saved level at once
        // (no Play click), and the level starts from the save (the player's gold, a wounded unit, the hero with its
        // experience).
        [Fact]
        public void LoadScreenEntersASavedMissionThroughTheBriefing()
        {
            using (var run = new MenuRun(prepare: _ => Profile("Ann", 2)))
            {
                run.Play("ui CampaignButton", "ui PlayButton#3");
                run.WaitForScene(BriefingMenuScene.Name);
                for (var i = 0; i < 60 && !run.Ui("PlayButton").GetComponent<Button>().IsInteractable(); i++) run.Frames(1);
                run.Play("ui PlayButton");
                run.WaitForScene(GameConfigs.CampaignLevelScene("Order", 3));
                run.Frames(5);
                Player().AddResource(Supplies.EResourceType.Gold, 700, out _);
                Captain().ChangeHp(-7);
                var hp = Captain().GetComponent<Entities.Components.Bars.Healthy>().CurrentHitpoints;
                var captainLabel = Captain().Name;
                var experienced = Hero().GetComponent<Entities.Components.Experienced>();
                experienced.AddExperiencePoints(1300 - experienced.ExperiencePoints);
                GameSaveManager.Default.SaveGame("Mission", CampaignSave.LoadCurrent().Identifier);
                SceneManager.LoadScene(SceneRegistry.MainMenu);
                run.WaitForScene(SceneRegistry.MainMenu);
                run.Loaded.Clear();

                run.Play("ui LoadButton");
                Assert.Equal(new[] { "Mission" }, SaveNames());
                run.Play("ui SavedGameCell#1", "ui LoadGameButton");
                Assert.False(run.Ui("LoadGameButton").GetComponent<Button>().IsInteractable());
                run.WaitForScene(GameConfigs.CampaignLevelScene("Order", 3), 120);
                // The level uses the loaded context once; no second one is left behind for a later level.
                Assert.Null(MenuContext.Default);
                Assert.Equal(new[] { BriefingMenuScene.Name, GameConfigs.CampaignLevelScene("Order", 3) }, run.Loaded);
                run.Frames(5);
                Assert.Equal(1200, Player().GetResourceStat(Supplies.EResourceType.Gold));
                // Restored units are named by their product: the wounded captain is the one swordsman short of full health.
                var swordsmen = UnityEngine.Object.FindObjectsOfType<Entities.Entity>().Where(e => e.name == captainLabel)
                    .Select(e => e.GetComponent<Entities.Components.Bars.Healthy>().CurrentHitpoints).ToList();
                Assert.Equal(5, swordsmen.Count);
                Assert.Single(swordsmen, h => h == hp);
                Assert.Equal(1300, Hero().GetComponent<Entities.Components.Experienced>().ExperiencePoints);
                Assert.DoesNotContain("[error]", run.Log.ToString());
            }
        }

        private static global::Player Player() => Services.PlayerManager.Default.GetPlayerByName("Player");

        private static Entities.Entity Hero() =>
            UnityEngine.Object.FindObjectsOfType<Entities.Entity>().Single(e => e.GetComponent<Entities.Components.Heroic>() != null);

        private static Entities.Entity Captain() => UnityEngine.Object.FindObjectsOfType<Entities.Entity>().Single(e => e.name == "Captain");

        private static List<string> SaveNames() =>
            UnityEngine.Object.FindObjectsOfType<UI.InGame.Tables.SavedGameCell>()
                .Where(c => c.gameObject.activeInHierarchy)
                .OrderByDescending(c => c.transform.position.y)
                .Select(c => c.transform.Find("SaveName").GetComponent<Text>().text)
                .ToList();
    }
}
