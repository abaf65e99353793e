using Host.Configs;
using UI.GameMenu;
using UI.GameMenu.Components;
using UI.GameMenu.Tables;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The MainMenu scene: the main screen (MainMenu), GameMenu, and the two screens a skirmish start
    /// goes through: ProfileMenu (shown while there is no profile) and SkirmishMenu, with their tables
    /// and cell prefabs, GameMenuSounds and an EventSystem. The buttons are named for the `ui` command.
    /// </summary>
    public static class MainMenuScene
    {
        public static void Build()
        {
            var canvas = Canvas("MenuCanvas");
            var gameMenu = new GameObject("GameMenu").AddComponent<GameMenu>();

            var sounds = new GameObject("GameMenuSounds");
            var music = sounds.AddComponent<AudioSource>();
            var effects = sounds.AddComponent<AudioSource>();
            Set(sounds.AddComponent<GameMenuSounds>(), "_musicAudioSource", music);
            Set(sounds.GetComponent<GameMenuSounds>(), "_effectsAudioSource", effects);

            BuildMain(canvas, gameMenu);
            BuildProfileMenu(canvas, gameMenu);
            BuildSkirmishMenu(canvas, gameMenu);
        }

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
            var root = Ui("MainMenu", canvas, 0f, 0f, 400f, 600f);
            var mainMenu = root.AddComponent<MainMenu>();
            Set(mainMenu, "_buildConfig", GameConfigs.Build);
            Set(mainMenu, "_gameMenu", gameMenu);
            Set(mainMenu, "_progressBar", ProgressBar(root.transform, -280f));
            Set(mainMenu, "_versionLabel", Label("VersionLabel", root.transform, "", 0f, -300f));
            Button("CampaignButton", root.transform, mainMenu.OnClickCampaign, 0f, 120f);
            Button("SkirmishButton", root.transform, mainMenu.OnClickSkirmish, 0f, 80f);
            Button("LoadButton", root.transform, mainMenu.OnClickLoad, 0f, 40f);
            Button("SettingsButton", root.transform, mainMenu.OnClickSettings, 0f, 0f);
            Button("QuitButton", root.transform, mainMenu.OnClickQuit, 0f, -40f);
        }

        private static void BuildProfileMenu(Transform canvas, GameMenu gameMenu)
        {
            var root = Ui("ProfileMenu", canvas, 500f, 0f, 500f, 600f);
            root.SetActive(false);
            var menu = root.AddComponent<ProfileMenu>();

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
            var mapChanged = new UnityEvent();
            mapChanged.AddListener(menu.OnSelectedMapChanged);
            Set(mapsTable, "_cellPrefab", mapCellPrefab.GetComponent<SkirmishMapCell>());
            Set(mapsTable, "_tableView", mapsView);
            Set(mapsTable, "_onSelectedMapChanged", mapChanged);

            var playersObject = Ui("SkirmishPlayersTable", root.transform, 0f, -100f, 500f, 200f);
            var playersView = playersObject.AddComponent<TableView>();
            var playersTable = playersObject.AddComponent<SkirmishPlayersTable>();
            Set(playersTable, "_colorConfig", GameConfigs.Colors);
            Set(playersTable, "_cellPrefab", playerCellPrefab.GetComponent<SkirmishPlayerCell>());
            Set(playersTable, "_tableView", playersView);

            var topButtons = Ui("TopButtons", root.transform, 0f, 360f, 400f, 40f);
            Button("BuiltInButton", topButtons.transform, menu.OnClickBuildIn);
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
            Set(menu, "_moreMapsSoonText", Label("MoreMapsSoon", root.transform, "More maps soon", -200f, 20f));
            Set(menu, "_progressBar", ProgressBar(root.transform, -330f));
            Set(menu, "_waitingOverlay", waitingOverlay);
        }
    }
}
