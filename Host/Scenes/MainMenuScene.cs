/*
 * Assembles the main menu scene in code: one canvas, a GameMenu object, a sound object and one
 * panel for each menu screen. Build creates the shared pieces first and hands the same canvas and
 * GameMenu to each Build method. Each of those makes a root panel, adds the screen component and
 * wires its fields and buttons through Set. Every screen except MainMenu starts inactive. Tables
 * follow one pattern: a cell prefab, then a TableView and a table component on one object, with
 * the table given the prefab's cell and the view.
 */
using System.Collections.Generic;
using Host.Configs;
using UI;
using UI.GameMenu;
using UI.GameMenu.Components;
using UI.GameMenu.Tables;
using UI.InGame.Tables;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The MainMenu scene: the main screen (MainMenu), GameMenu, its screens ProfileMenu (shown while
    /// there is no profile), CampaignMenu, SkirmishMenu, LoadCampaignGameMenu, SettingsMenu and
    /// WorkshopMenu, with their tables and cell prefabs, GameMenuSounds (music, button sounds) and an
    /// EventSystem. The buttons are named for the `ui` command.
    /// </summary>
    public static class MainMenuScene
    {
        public static void Build()
        {
            var canvas = Canvas("MenuCanvas");
            var gameMenu = new GameObject("GameMenu").AddComponent<GameMenu>();

            // Two AudioSources sit on one object: the first, looping, carries the menu music and
            // the second carries the button effects. Neither plays on Awake, so sound starts only
            // when something calls them.
            var sounds = new GameObject("GameMenuSounds");
            var music = sounds.AddComponent<AudioSource>();
            music.clip = Blank.Clip("MenuMusic");
            music.loop = true;
            music.playOnAwake = false;
            var effects = sounds.AddComponent<AudioSource>();
            effects.playOnAwake = false;
            Set(sounds.AddComponent<GameMenuSounds>(), "_musicAudioSource", music);
            // GetComponent returns the GameMenuSounds added on the line above, so all four fields
            // land on that one component.
            Set(sounds.GetComponent<GameMenuSounds>(), "_effectsAudioSource", effects);
            Set(sounds.GetComponent<GameMenuSounds>(), "_buttonHighlightClip", Blank.Clip("ButtonHighlight"));
            Set(sounds.GetComponent<GameMenuSounds>(), "_buttonClickClip", Blank.Clip("ButtonClick"));

            // The main screen is built first and the others follow. Each of the others is
            // deactivated as it is built, so only MainMenu is active when Build returns.
            BuildMain(canvas, gameMenu);
            BuildProfileMenu(canvas, gameMenu);
            BuildCampaignMenu(canvas, gameMenu);
            BuildSkirmishMenu(canvas, gameMenu);
            BuildLoadMenu(canvas, gameMenu);
            BuildSettingsMenu(canvas, gameMenu);
            BuildWorkshopMenu(canvas, gameMenu);
        }

        /// <summary>A button that also plays the menu's highlight and click sounds.</summary>
        private static Button MenuButton(string name, Transform parent, UnityAction onClick, float x = 0f, float y = 0f)
        {
            // MenuButtonSounds goes on the same object as the Button component that Button has
            // just built.
            var button = Button(name, parent, onClick, x, y);
            button.gameObject.AddComponent<MenuButtonSounds>();
            return button;
        }

        /// <summary>
        /// Makes a 200×20 slider over a plain Image, with its value limited to 0..1. The settings
        /// screen uses it for its three volume controls.
        /// </summary>
        private static Slider Slider(string name, Transform parent, float x, float y)
        {
            var gameObject = Ui(name, parent, x, y, 200f, 20f);
            gameObject.AddComponent<Image>();
            var slider = gameObject.AddComponent<Slider>();
            slider.minValue = 0f;
            slider.maxValue = 1f;
            return slider;
        }

        /// <summary>
        /// Makes a 400×20 bar at height y, with a foreground image that spans the whole bar. It
        /// starts hidden, and each screen that takes one gets its own.
        /// </summary>
        private static ProgressBar ProgressBar(Transform parent, float y)
        {
            var bar = Ui("ProgressBar", parent, 0f, y, 400f, 20f);
            var foreground = Image("Foreground", bar.transform, 0f, 0f, 400f, 20f);
            var progressBar = bar.AddComponent<ProgressBar>();
            Set(progressBar, "_foregroundImage", foreground.gameObject);
            bar.SetActive(false);
            return progressBar;
        }

        private static void BuildMain(Transform canvas, GameMenu gameMenu)
        {
            // This is the only screen root left active. Its buttons are stacked 40 units apart,
            // from Campaign at y 120 down to Quit at y -120.
            var root = Ui("MainMenu", canvas, 0f, 0f, 400f, 600f);
            var mainMenu = root.AddComponent<MainMenu>();
            Set(mainMenu, "_buildConfig", GameConfigs.Build);
            Set(mainMenu, "_gameMenu", gameMenu);
            Set(mainMenu, "_progressBar", ProgressBar(root.transform, -280f));
            Set(mainMenu, "_versionLabel", Label("VersionLabel", root.transform, "", 0f, -300f));
            MenuButton("CampaignButton", root.transform, mainMenu.OnClickCampaign, 0f, 120f);
            MenuButton("SkirmishButton", root.transform, mainMenu.OnClickSkirmish, 0f, 80f);
            MenuButton("LoadButton", root.transform, mainMenu.OnClickLoad, 0f, 40f);
            MenuButton("SettingsButton", root.transform, mainMenu.OnClickSettings, 0f, 0f);
            var workshop = MenuButton("WorkshopButton", root.transform, mainMenu.OnWorkshop, 0f, -40f);
            MenuButton("CreditsButton", root.transform, mainMenu.OnClickCredits, 0f, -80f);
            MenuButton("QuitButton", root.transform, mainMenu.OnClickQuit, 0f, -120f);

            // WorkshopEnabled gets the build config and a list holding only the workshop button,
            // so what it does to its Elements touches that button alone.
            var workshopEnabled = root.AddComponent<WorkshopEnabled>();
            workshopEnabled.BuildConfig = GameConfigs.Build;
            workshopEnabled.Elements = new List<GameObject> { workshop.gameObject };
        }

        private static void BuildCampaignMenu(Transform canvas, GameMenu gameMenu)
        {
            var root = Ui("CampaignMenu", canvas, 500f, 0f, 600f, 700f);
            root.SetActive(false);
            var menu = root.AddComponent<CampaignMenu>();

            // The chapter row prefab is 500×30, with the play button at x 200 and the chapter name
            // at x -60. ChapterCellListeners is added so that each instantiated cell hooks its
            // play button to OnPlay in Awake.
            var cellPrefab = GameObject.CreatePrefab("CampaignChapterCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(500f, 30f);
                var cell = prefab.AddComponent<CampaignChapterCell>();
                var play = Button("PlayButton", prefab.transform, null, 200f);
                Set(cell, "_playeButton", play);
                Set(cell, "_chapterName", Label("ChapterName", prefab.transform, "", -60f));
                prefab.AddComponent<ChapterCellListeners>();
            });

            // The chapters table reads the same campaigns config as the menu. It receives the
            // prefab's CampaignChapterCell component, not its GameObject.
            var tableObject = Ui("CampaignChaptersTable", root.transform, 0f, 0f, 500f, 300f);
            var tableView = tableObject.AddComponent<TableView>();
            var table = tableObject.AddComponent<CampaignChaptersTable>();
            Set(table, "_campaignsConfig", GameConfigs.Campaigns);
            Set(table, "_cellPrefab", cellPrefab.GetComponent<CampaignChapterCell>());
            Set(table, "_tableView", tableView);

            // One toggle a difficulty, in the GameDifficulty order, in a group: one is on at a time.
            var difficulties = Ui("DifficultyChoices", root.transform, 0f, 220f, 500f, 30f);
            var group = difficulties.AddComponent<ToggleGroup>();
            var names = new[] { "EasyToggle", "NormalToggle", "HardToggle", "ImpossibleToggle" };
            for (var i = 0; i < names.Length; i++)
            {
                // The toggles sit 120 apart starting at x -180: Easy at -180, Normal at -60, Hard
                // at 60 and Impossible at 180.
                var toggle = Toggle(names[i], difficulties.transform, -180f + 120f * i);
                toggle.group = group;
                // The new bool is dropped, so OnDifficultyChange runs on every toggle change.
                // Switching choice inside the group turns one toggle off and another on, which
                // calls it twice.
                toggle.onValueChanged.AddListener(_ => menu.OnDifficultyChange());
            }

            // The menu is given the difficulty row and the chapters table built above, so those
            // must exist before these Set calls.
            Set(menu, "_gameMenu", gameMenu);
            Set(menu, "_campaignsConfig", GameConfigs.Campaigns);
            Set(menu, "_profileNameText", Label("ProfileNameText", root.transform, "", 0f, 320f));
            Set(menu, "_campaignDescriptionText", Label("CampaignDescription", root.transform, "", 0f, 180f));
            Set(menu, "_gameDifficultyChoices", difficulties);
            Set(menu, "_orderCampaignButton", MenuButton("OrderCampaignButton", root.transform, menu.OnClickOrderCampaign, -100f, 270f));
            Set(menu, "_chaosCampaignButton", MenuButton("ChaosCampaignButton", root.transform, menu.OnClickChaosCampaign, 100f, 270f));
            Set(menu, "_chaptersTable", table);
            Set(menu, "_progressBar", ProgressBar(root.transform, -300f));
            MenuButton("ChangeProfileButton", root.transform, menu.OnClickProfileChange, 100f, -260f);
            MenuButton("CampaignBackButton", root.transform, menu.OnClickBack, -100f, -260f);
        }

        /// <summary>
        /// Builds the saved-game screen: a table of SavedGameCell rows, load, delete and back
        /// buttons, a hidden progress bar and a hidden waiting overlay.
        /// </summary>
        private static void BuildLoadMenu(Transform canvas, GameMenu gameMenu)
        {
            var root = Ui("LoadCampaignGameMenu", canvas, 500f, 0f, 500f, 600f);
            root.SetActive(false);
            var menu = root.AddComponent<LoadCampaignGameMenu>();

            var cellPrefab = GameObject.CreatePrefab("SavedGameCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 30f);
                prefab.AddComponent<Image>();
                var cell = prefab.AddComponent<SavedGameCell>();
                // Each cell is given white as its normal colour and yellow as its highlight
                // colour. The Image added above gives the row a graphic of its own.
                Set(cell, "_normalColor", Color.white);
                Set(cell, "_highlightColor", Color.yellow);
                Set(cell, "_saveName", Label("SaveName", prefab.transform, "", -80f));
                Set(cell, "_saveDate", Label("SaveDate", prefab.transform, "", 100f));
            });

            var tableObject = Ui("SavedGamesTable", root.transform, 0f, 100f, 400f, 300f);
            var tableView = tableObject.AddComponent<TableView>();
            var table = tableObject.AddComponent<SavedGamesTable>();
            Set(table, "_cellPrefab", cellPrefab.GetComponent<SavedGameCell>());
            Set(table, "_tableView", tableView);
            // The overlay covers the whole 500×600 screen and starts hidden. The menu receives it
            // as _waitingOverlay.
            var waitingOverlay = Ui("WaitingOverlay", root.transform, 0f, 0f, 500f, 600f);
            waitingOverlay.SetActive(false);

            Set(menu, "_campaignsConfig", GameConfigs.Campaigns);
            Set(menu, "_gameMenu", gameMenu);
            Set(menu, "_savesTable", table);
            Set(menu, "_loadButton", MenuButton("LoadGameButton", root.transform, menu.OnClickLoad, 0f, -140f));
            Set(menu, "_deleteButton", MenuButton("DeleteGameButton", root.transform, menu.OnClickDelete, 0f, -180f));
            Set(menu, "_progressBar", ProgressBar(root.transform, -280f));
            Set(menu, "_waitingOverlay", waitingOverlay);
            MenuButton("LoadBackButton", root.transform, menu.OnClickBack, 0f, -220f);
        }

        private static void BuildSettingsMenu(Transform canvas, GameMenu gameMenu)
        {
            var root = Ui("SettingsMenu", canvas, 500f, 0f, 500f, 600f);
            root.SetActive(false);
            var menu = root.AddComponent<SettingsMenu>();

            Set(menu, "_gameMenu", gameMenu);
            Set(menu, "_enableHealthBarsToggle", Toggle("HealthBarsToggle", root.transform, 0f, 200f));
            Set(menu, "_enableMusicToggle", Toggle("MusicToggle", root.transform, 0f, 160f));
            Set(menu, "_musicVolumeSlider", Slider("MusicVolumeSlider", root.transform, 0f, 120f));
            Set(menu, "_sfxVolumeSlider", Slider("SfxVolumeSlider", root.transform, 0f, 80f));
            Set(menu, "_voiceVolumeSlider", Slider("VoiceVolumeSlider", root.transform, 0f, 40f));
            // The root is already inactive, so the includeInactive flag is what lets
            // GetComponentsInChildren find the two toggles and three sliders. Each of them calls
            // OnChange whatever its new value is.
            foreach (var toggle in root.GetComponentsInChildren<Toggle>(true))
            {
                toggle.onValueChanged.AddListener(_ => menu.OnChange());
            }

            foreach (var slider in root.GetComponentsInChildren<Slider>(true))
            {
                slider.onValueChanged.AddListener(_ => menu.OnChange());
            }

            MenuButton("SettingsCloseButton", root.transform, menu.OnClickClose, 0f, -200f);
        }

        /// <summary>
        /// Builds the workshop screen: a map editor button at y 100, a close button at y -200 and a
        /// hidden progress bar.
        /// </summary>
        private static void BuildWorkshopMenu(Transform canvas, GameMenu gameMenu)
        {
            var root = Ui("WorkshopMenu", canvas, 500f, 0f, 500f, 600f);
            root.SetActive(false);
            var menu = root.AddComponent<WorkshopMenu>();
            Set(menu, "_gameMenu", gameMenu);
            Set(menu, "_enterMapEditorButton", MenuButton("MapEditorButton", root.transform, menu.OnClickMapEditor, 0f, 100f));
            Set(menu, "_progressBar", ProgressBar(root.transform, -280f));
            MenuButton("WorkshopCloseButton", root.transform, menu.OnClickClose, 0f, -200f);
        }

        private static void BuildProfileMenu(Transform canvas, GameMenu gameMenu)
        {
            var root = Ui("ProfileMenu", canvas, 500f, 0f, 500f, 600f);
            root.SetActive(false);
            var menu = root.AddComponent<ProfileMenu>();

            // The profile row has a selection toggle at x -180 and the profile name at its centre.
            // CellListeners is added to the prefab here, as it is on the skirmish player cell.
            var cellPrefab = GameObject.CreatePrefab("ProfileCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 30f);
                var cell = prefab.AddComponent<ProfileCell>();
                Set(cell, "_selectedToggle", Toggle("SelectedToggle", prefab.transform, -180f));
                Set(cell, "_profileName", Label("ProfileName", prefab.transform));
                prefab.AddComponent<CellListeners>();
            });

            var tableObject = Ui("ProfilesTable", root.transform, 0f, 100f, 400f, 300f);
            var tableView = tableObject.AddComponent<TableView>();
            var table = tableObject.AddComponent<ProfilesTable>();
            Set(table, "_cellPrefab", cellPrefab.GetComponent<ProfileCell>());
            Set(table, "_tableView", tableView);

            Set(menu, "_gameMenu", gameMenu);
            Set(menu, "_createNameInputField", InputField("ProfileNameInput", root.transform, 0f, -100f));
            Set(menu, "_profilesTable", table);
            // These four controls come from the plain Button builder, so they carry no
            // MenuButtonSounds.
            Button("CreateButton", root.transform, menu.OnClickCreate, 0f, -140f);
            Button("DeleteButton", root.transform, menu.OnClickDelete, 0f, -180f);
            Button("ContinueButton", root.transform, menu.OnClickContinue, 0f, -220f);
            Button("ProfileBackButton", root.transform, menu.OnClickBack, 0f, -260f);
        }

        private static void BuildSkirmishMenu(Transform canvas, GameMenu gameMenu)
        {
            var root = Ui("SkirmishMenu", canvas, 500f, 0f, 800f, 800f);
            root.SetActive(false);
            var menu = root.AddComponent<SkirmishMenu>();

            // Map rows are 300 wide, with a selection toggle and the scene name. Player rows are
            // 500 wide, with four dropdowns 120 apart, from the player at x -180 to the team at x
            // 180.
            var mapCellPrefab = GameObject.CreatePrefab("SkirmishMapCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 30f);
                prefab.AddComponent<Image>();
                var cell = prefab.AddComponent<SkirmishMapCell>();
                Set(cell, "_selectedToggle", Toggle("SelectedToggle", prefab.transform, -140f));
                Set(cell, "_sceneName", Label("SceneName", prefab.transform));
            });

            var playerCellPrefab = GameObject.CreatePrefab("SkirmishPlayerCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(500f, 30f);
                var cell = prefab.AddComponent<SkirmishPlayerCell>();
                Set(cell, "_playerDropdown", Dropdown("PlayerDropdown", prefab.transform, -180f));
                Set(cell, "_raceDropdown", Dropdown("RaceDropdown", prefab.transform, -60f));
                Set(cell, "_colorDropdown", Dropdown("ColorDropdown", prefab.transform, 60f));
                Set(cell, "_teamDropdown", Dropdown("TeamDropdown", prefab.transform, 180f));
                prefab.AddComponent<CellListeners>();
            });

            var mapsObject = Ui("SkirmishMapsTable", root.transform, -200f, 200f, 300f, 300f);
            var mapsView = mapsObject.AddComponent<TableView>();
            var mapsTable = mapsObject.AddComponent<SkirmishMapsTable>();
            // The maps table's change event is created here, already pointing at the menu's
            // OnSelectedMapChanged. Invoking it from the table therefore reaches the menu with no
            // further wiring.
            var mapChanged = new UnityEvent();
            mapChanged.AddListener(menu.OnSelectedMapChanged);
            Set(mapsTable, "_cellPrefab", mapCellPrefab.GetComponent<SkirmishMapCell>());
            Set(mapsTable, "_tableView", mapsView);
            Set(mapsTable, "_onSelectedMapChanged", mapChanged);

            var playersObject = Ui("SkirmishPlayersTable", root.transform, 0f, -100f, 500f, 200f);
            var playersView = playersObject.AddComponent<TableView>();
            var playersTable = playersObject.AddComponent<SkirmishPlayersTable>();
            // Only the players table gets the colour config; the maps table receives just its
            // prefab, view and event.
            Set(playersTable, "_colorConfig", GameConfigs.Colors);
            Set(playersTable, "_cellPrefab", playerCellPrefab.GetComponent<SkirmishPlayerCell>());
            Set(playersTable, "_tableView", playersView);

            // TopButtons holds the built-in and workshop buttons at x -100 and x 100. The menu
            // receives the group object, not the two buttons.
            var topButtons = Ui("TopButtons", root.transform, 0f, 360f, 400f, 40f);
            Button("BuiltInButton", topButtons.transform, menu.OnClickBuildIn, -100f);
            Button("WorkshopButton", topButtons.transform, menu.OnClickWorkshop, 100f);
            // Like the load screen's overlay, this one covers the full 800×800 root and starts
            // hidden.
            var waitingOverlay = Ui("WaitingOverlay", root.transform, 0f, 0f, 800f, 800f);
            waitingOverlay.SetActive(false);

            Set(menu, "_skirmishMapsConfig", GameConfigs.SkirmishMaps);
            Set(menu, "_gameMenu", gameMenu);
            Set(menu, "_backButton", Button("SkirmishBackButton", root.transform, menu.OnClickBack, -200f, -360f));
            Set(menu, "_topButtons", topButtons);
            Set(menu, "_mapName", Label("MapName", root.transform, "", 200f, 320f));
            Set(menu, "_mapImage", Image("MapImage", root.transform, 200f, 200f, 200f, 200f));
            Set(menu, "_skirmishPlayersTable", playersTable);
            Set(menu, "_skirmishMapsTableTable", mapsTable);
            Set(menu, "_playButton", Button("StartButton", root.transform, menu.OnClickStart, 200f, -360f));
            Set(menu, "_message", Label("Message", root.transform, "", 0f, -300f));
            // This is the only label on these screens built with preset text; the others start
            // empty.
            Set(menu, "_moreMapsSoonText", Label("MoreMapsSoon", root.transform, "More maps soon", -200f, 20f));
            Set(menu, "_progressBar", ProgressBar(root.transform, -330f));
            Set(menu, "_waitingOverlay", waitingOverlay);
        }
    }

    /// <summary>
    /// The inspector's OnClick entry on the chapter cell prefab's play button (Instantiate does not
    /// copy it as a run-time listener): it calls the cell's OnPlay.
    /// </summary>
    public class ChapterCellListeners : MonoBehaviour
    {
        /// <summary>
        /// Runs on each instance as it wakes and adds OnPlay to every Button under it, inactive
        /// ones included. The prefab holds only PlayButton, so that is the one hooked.
        /// </summary>
        private void Awake()
        {
            var cell = GetComponent<CampaignChapterCell>();
            foreach (var button in GetComponentsInChildren<Button>(true))
            {
                button.onClick.AddListener(cell.OnPlay);
            }
        }
    }
}
