/*
 * Builds the overlay's menus, the bottom panel's resource bar and messages, the menu button, the
 * click marker clip, the unit bubbles and the debug console. MakeMenus is the entry point. It puts
 * every menu, each built hidden and 600 x 600, under a full-screen root at the screen's centre,
 * stores each menu script on the overlay's named fields, and then calls the other builders in
 * turn. Several steps read objects the overlay or scene must already hold: `_bottomPanel`,
 * `_menuButton`, `_topPanelContainer` and the object named MarkerPool. Buttons, toggles, sliders
 * and input fields get listeners that call the menus' handlers, mostly discarding the value
 * passed.
 */
using Console;
using Host.Configs;
using Services.Debug;
using UI.BottomPanel.ResourceBar;
using UI.Elements;
using UI.GameMenu.Components;
using UI.InGame;
using UI.InGame.Tables;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The overlay's menus and panels (pause menu, confirmation, save/load, settings, objectives, skirmish-over
    /// screen), the resource bar and the in-game console, with the fields and button entries their scripts use.
    /// </summary>
    public static partial class SkirmishMapScene
    {
        static partial void MakeMenus(GameObject overlay, UI.UIOverlay component)
        {
            // The menus centred on the screen (the overlay's own rectangle sits at the screen's corner).
            var root = Ui("Menus", overlay.transform, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height).transform;
            component.Set("_inGameMenu", InGameMenu(root))
                .Set("_confirmationPanel", ConfirmationPanel(root))
                .Set("_skirmishOverMenu", SkirmishOverMenu(root))
                .Set("_saveGameMenu", SaveGameMenu(root))
                .Set("_loadGameMenu", LoadGameMenu(root))
                .Set("_settingsMenu", SettingsMenu(root))
                .Set("_objectivesMenu", ObjectivesMenu(root));
            // These builders read the bottom panel, the menu button and the top panel container
            // from the overlay and MarkerPool from the scene, so those must exist before MakeMenus
            // runs.
            MakeResourceBar(component);
            MakeMessages(component);
            MakeMenuButton(component);
            MakeClickMarker();
            MakeBubbles(component);
            // Cinematic mode is entered by enabling the component (Right Shift + H, when the build allows it).
            overlay.AddComponent<UI.CinematicMode>().enabled = false;
            MakeConsole(overlay.transform);
        }

        private static GameObject Menu(Transform parent, string name)
        {
            var menu = Ui(name, parent, 0f, 0f, 600f, 600f);
            // Every menu is built inactive and 600 x 600 at the root's centre.
            menu.SetActive(false);
            return menu;
        }

        private static InGameMenu InGameMenu(Transform parent)
        {
            var root = Menu(parent, "InGameMenu");
            var menu = root.AddComponent<InGameMenu>();
            // Buttons run 40 px apart from y 200 down to 0. Only save, load and restart are kept
            // in the menu's fields.
            Button("ObjectivesButton", root.transform, menu.OnObjectivesClick, 0f, 200f);
            Button("SettingsButton", root.transform, menu.OnSettingsClick, 0f, 160f);
            Set(menu, "_saveButton", Button("SaveButton", root.transform, menu.OnSaveGameClick, 0f, 120f));
            Set(menu, "_loadButton", Button("LoadButton", root.transform, menu.OnLoadGameClick, 0f, 80f));
            Set(menu, "_restartButton", Button("RestartButton", root.transform, menu.OnRestartClick, 0f, 40f));
            Button("ExitButton", root.transform, menu.OnClickExitToMainMenu, 0f, 0f);
            return menu;
        }

        private static ConfirmationPanel ConfirmationPanel(Transform parent)
        {
            var root = Menu(parent, "ConfirmationPanel");
            var panel = root.AddComponent<ConfirmationPanel>();
            Set(panel, "_confirmationText", Label("ConfirmationText", root.transform, "", 0f, 100f));
            // Confirm sits 100 px left of centre and cancel 100 px right.
            Button("ConfirmButton", root.transform, panel.OnConfirmClick, -100f, 0f);
            Button("CancelButton", root.transform, panel.OnCancelClick, 100f, 0f);
            return panel;
        }

        private static SkirmishOverMenu SkirmishOverMenu(Transform parent)
        {
            var root = Menu(parent, "SkirmishOverMenu");
            var menu = root.AddComponent<SkirmishOverMenu>();
            Set(menu, "_titleText", Label("TitleText", root.transform, "", 0f, 250f));
            Set(menu, "_matchStatsTable", MatchStatsTable(root.transform));
            Button("ExitToMainMenuButton", root.transform, menu.OnClickExitToMainMenu, 0f, -250f);
            return menu;
        }

        internal static MatchStatsTable MatchStatsTable(Transform parent)
        {
            // The stat prefab is built first because the cell prefab's builder reads its
            // MatchStatsTableCellStat component.
            var statPrefab = GameObject.CreatePrefab("MatchStatsTableCellStat", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(80f, 30f);
                var stat = prefab.AddComponent<MatchStatsTableCellStat>();
                Set(stat, "_statName", Label("StatName", prefab.transform));
                Set(stat, "_statValue", Label("StatValue", prefab.transform));
                Set(stat, "_statBar", Ui("StatBar", prefab.transform, 0f, -10f, 80f, 5f).AddComponent<TinyBar>());
            });
            var cellPrefab = GameObject.CreatePrefab("MatchStatsTableCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(500f, 40f);
                var cell = prefab.AddComponent<MatchStatsTableCell>();
                Set(cell, "_groupName", Label("GroupName", prefab.transform, "", -200f));
                Set(cell, "_container", Ui("Stats", prefab.transform, 50f, 0f, 400f, 40f));
                // The cell is given the stat prefab's component, not its GameObject.
                Set(cell, "_statPrefab", statPrefab.GetComponent<MatchStatsTableCellStat>());
            });
            var tableObject = Ui("MatchStatsTable", parent, 0f, 0f, 500f, 400f);
            var table = tableObject.AddComponent<MatchStatsTable>();
            Set(table, "_cellPrefab", cellPrefab.GetComponent<MatchStatsTableCell>());
            // The TableView is added to the same object as the table.
            Set(table, "_tableView", tableObject.AddComponent<TableView>());
            return table;
        }

        private static SavedGamesTable SavedGamesTable(Transform parent)
        {
            var cellPrefab = GameObject.CreatePrefab("SavedGameCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 30f);
                prefab.AddComponent<Image>();
                var cell = prefab.AddComponent<SavedGameCell>();
                // Cell colours: white normally, yellow when highlighted.
                Set(cell, "_normalColor", Color.white);
                Set(cell, "_highlightColor", Color.yellow);
                Set(cell, "_saveName", Label("SaveName", prefab.transform, "", -100f));
                Set(cell, "_saveDate", Label("SaveDate", prefab.transform, "", 100f));
            });
            // The saves table is 400 x 300, 100 px above the menu's centre. The save and load
            // menus each build their own table.
            var tableObject = Ui("SavedGamesTable", parent, 0f, 100f, 400f, 300f);
            var table = tableObject.AddComponent<SavedGamesTable>();
            Set(table, "_cellPrefab", cellPrefab.GetComponent<SavedGameCell>());
            Set(table, "_tableView", tableObject.AddComponent<TableView>());
            return table;
        }

        private static SaveGameMenu SaveGameMenu(Transform parent)
        {
            var root = Menu(parent, "SaveGameMenu");
            var menu = root.AddComponent<SaveGameMenu>();
            Set(menu, "_campaignsConfig", GameConfigs.Campaigns);
            Set(menu, "_skirmishMapsConfig", GameConfigs.SkirmishMaps);
            Set(menu, "_savesTable", SavedGamesTable(root.transform));
            var nameField = InputField("SaveNameInput", root.transform, 0f, -100f);
            // The listener discards the typed text, since OnInput takes no argument.
            nameField.onValueChanged.AddListener(_ => menu.OnInput());
            Set(menu, "_nameInputField", nameField);
            // Save sits 100 px left of centre and close 100 px right, both at y -150.
            Set(menu, "_saveButton", Button("SaveGameButton", root.transform, menu.OnClickSave, -100f, -150f));
            Button("CloseButton", root.transform, menu.OnClickClose, 100f, -150f);
            return menu;
        }

        private static LoadGameMenu LoadGameMenu(Transform parent)
        {
            var root = Menu(parent, "LoadGameMenu");
            var menu = root.AddComponent<LoadGameMenu>();
            Set(menu, "_campaignsConfig", GameConfigs.Campaigns);
            Set(menu, "_skirmishMapsConfig", GameConfigs.SkirmishMaps);
            Set(menu, "_savesTable", SavedGamesTable(root.transform));
            // Load, delete and close sit at x -150, 0 and 150, all at y -150.
            Set(menu, "_loadButton", Button("LoadGameButton", root.transform, menu.OnClickLoad, -150f, -150f));
            Set(menu, "_deleteButton", Button("DeleteGameButton", root.transform, menu.OnClickDelete, 0f, -150f));
            Button("CloseButton", root.transform, menu.OnClickClose, 150f, -150f);
            // The hidden waiting overlay covers the whole 600 x 600 load menu.
            var waiting = Ui("WaitingOverlay", root.transform, 0f, 0f, 600f, 600f);
            waiting.SetActive(false);
            Set(menu, "_waitingOverlay", waiting);
            return menu;
        }

        private static InGameSettingsMenu SettingsMenu(Transform parent)
        {
            var root = Menu(parent, "SettingsMenu");
            var menu = root.AddComponent<InGameSettingsMenu>();
            var healthBars = Toggle("HealthBarsToggle", root.transform, 0f, 200f);
            // Both toggles call OnChange on any change and discard the new value.
            healthBars.onValueChanged.AddListener(_ => menu.OnChange());
            var music = Toggle("MusicToggle", root.transform, 0f, 160f);
            music.onValueChanged.AddListener(_ => menu.OnChange());
            var difficulty = Ui("DifficultyChoices", root.transform, 0f, 120f, 400f, 30f);
            var group = difficulty.AddComponent<ToggleGroup>();
            // Makes one toggle per GameDifficulty name, in declaration order, all in one
            // ToggleGroup. Every change, on or off, calls OnChange, so switching difficulty calls
            // it for both the toggle turned off and the one turned on.
            foreach (var name in System.Enum.GetNames(typeof(Services.GameDifficulty)))
            {
                var choice = Toggle(name + "Toggle", difficulty.transform);
                choice.group = group;
                choice.onValueChanged.AddListener(_ => menu.OnChange());
            }

            Set(menu, "_enableHealthBarsToggle", healthBars);
            Set(menu, "_enableMusicToggle", music);
            Set(menu, "_gameDifficultyChoices", difficulty);
            // Ranges: scroll speed 0.1 to 2, view size 5 to 12, game speed 0.5 to 2, and the three
            // volumes 0 to 1. Rows step down 40 px from y 80 to -120. The sfx and voice sliders
            // share one handler.
            Set(menu, "_scrollSpeedSlider", Slider("ScrollSpeedSlider", root.transform, 80f, 0.1f, 2f, menu.OnScrollSpeedChange));
            Set(menu, "_viewSizeSlider", Slider("ViewSizeSlider", root.transform, 40f, 5f, 12f, menu.OnViewSizeChange));
            Set(menu, "_gameSpeedSlider", Slider("GameSpeedSlider", root.transform, 0f, 0.5f, 2f, menu.OnGameSpeedChange));
            Set(menu, "_musicVolumeSlider", Slider("MusicVolumeSlider", root.transform, -40f, 0f, 1f, menu.OnMusicVolumeChange));
            Set(menu, "_sfxVolumeSlider", Slider("SfxVolumeSlider", root.transform, -80f, 0f, 1f, menu.OnSfxOrVoiceVolumeChange));
            Set(menu, "_voiceVolumeSlider", Slider("VoiceVolumeSlider", root.transform, -120f, 0f, 1f, menu.OnSfxOrVoiceVolumeChange));
            Button("CloseButton", root.transform, menu.OnClickClose, 0f, -200f);
            return menu;
        }

        private static Slider Slider(string name, Transform parent, float y, float min, float max, UnityEngine.Events.UnityAction onChange)
        {
            var gameObject = Ui(name, parent, 0f, y, 200f, 20f);
            gameObject.AddComponent<Image>();
            var slider = gameObject.AddComponent<Slider>();
            // The range is set before the listener is attached, so any clamping of the starting
            // value calls no handler. The listener then discards the value and calls the
            // parameterless handler.
            slider.minValue = min;
            slider.maxValue = max;
            slider.onValueChanged.AddListener(_ => onChange());
            return slider;
        }

        private static ObjectivesMenu ObjectivesMenu(Transform parent)
        {
            var root = Menu(parent, "ObjectivesMenu");
            var menu = root.AddComponent<ObjectivesMenu>();
            var cellPrefab = GameObject.CreatePrefab("ObjectiveCell", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 30f);
                var cell = prefab.AddComponent<ObjectiveCell>();
                // The completed toggle sits 180 px left of the cell's centre, with the name at the
                // centre.
                Set(cell, "_completedToggle", Toggle("CompletedToggle", prefab.transform, -180f));
                Set(cell, "_objetiveName", Label("ObjectiveName", prefab.transform));
            });
            var tableObject = Ui("ObjectivesTable", root.transform, 0f, 50f, 400f, 300f);
            var table = tableObject.AddComponent<ObjectivesTable>();
            Set(table, "_cellPrefab", cellPrefab.GetComponent<ObjectiveCell>());
            Set(table, "_tableView", tableObject.AddComponent<TableView>());
            // Field names here are used exactly as the scripts spell them.
            Set(menu, "_objectivestTable", table);
            // The close button's entry calls the overlay, as the menu has no handler of its own.
            Button("CloseButton", root.transform, () => UI.UIOverlay.Default.ToggleInGameMenu(), 0f, -200f);
            return menu;
        }

        /// <summary>
        /// The bottom panel's messages (UI.BottomPanel.MessagesPanel: ability and production errors), its cells: the
        /// author's icon, the text, the author, and the sound a message without a sound of its own plays.
        /// </summary>
        private static void MakeMessages(UI.UIOverlay component)
        {
            var bottom = (GameObject)ConfigUtil.Get(component, "_bottomPanel");
            // The message container is 400 x 40, 130 px above the bottom panel's centre. The icon
            // sits at its left, the author 10 px above its centre and the text 10 px below.
            var root = Ui("MessageContainer", bottom.transform, 0f, 130f, 400f, 40f);
            var icon = Image("Icon", root.transform, -180f, 0f, 32f, 32f);
            // The icon gets its own Material, like the portraits.
            icon.material = new Material(Shader.Find("UI/Default"));
            var sound = root.AddComponent<AudioSource>();
            // With playOnAwake off, the blank clip does not sound when the object starts. The clip
            // is given a length of one second.
            sound.playOnAwake = false;
            sound.clip = Blank.Clip("Message");
            sound.clip.length = 1f;
            var panel = root.AddComponent<UI.BottomPanel.MessagesPanel.MessagesPanel>();
            Set(panel, "_icon", icon);
            Set(panel, "_text", Label("Text", root.transform, "", 20f, -10f));
            Set(panel, "_author", Label("Author", root.transform, "", 20f, 10f));
            Set(panel, "_audioSource", sound);
            Set(panel, "_defaultSprite", Races.BlankIcon);
        }

        /// <summary>The menu button at the top right; its click entry opens the pause menu (leaves a test play).</summary>
        private static void MakeMenuButton(UI.UIOverlay component)
        {
            var button = (GameObject)ConfigUtil.Get(component, "_menuButton");
            ((RectTransform)button.transform).sizeDelta = new Vector2(100f, 30f);
            // A 100 x 30 button centred at (W - 60, H - 25) leaves 10 px to the screen's right and
            // top edges.
            button.transform.position = new Vector3(Screen.width - 60f, Screen.height - 25f, 0f);
            button.AddComponent<Image>();
            // Each click toggles the pause menu through the overlay.
            button.AddComponent<Button>().onClick.AddListener(component.ToggleInGameMenu);
        }

        /// <summary>The click marker's clip (the pool made in MakeServices): three blank frames of a fifth of a second.</summary>
        private static void MakeClickMarker()
        {
            var clip = ConfigUtil.Asset<Animations.AnimationClip>("ClickMarker");
            // Three frames of 0.2 s, 0.6 s in all.
            clip.Frames = new System.Collections.Generic.List<Animations.Frame>
            {
                new Animations.Frame(Blank.Sprite, 0.2f), new Animations.Frame(Blank.Sprite, 0.2f), new Animations.Frame(Blank.Sprite, 0.2f)
            };
            // The pool is found by object name and must exist before this runs.
            GameObject.Find("MarkerPool").GetComponent<MarkerPool>().Set("_animationClip", clip);
        }

        /// <summary>The bubbles shown over units in the top panel: a line of text (dialogue), an icon (a locked door).</summary>
        private static void MakeBubbles(UI.UIOverlay component)
        {
            // The top panel covers the screen, its lower left corner at the screen's: the bubbles, anchored there, are
            // placed at their screen point less the panel's lower offset.
            var top = (RectTransform)((GameObject)ConfigUtil.Get(component, "_topPanelContainer")).transform;
            // Sized to the screen and centred on it, the top panel's lower left corner meets the
            // screen's.
            top.sizeDelta = new Vector2(Screen.width, Screen.height);
            top.anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            component.Set("_unitBubblePrefab", GameObject.CreatePrefab("UnitTextBubble", prefab =>
            {
                var rect = prefab.AddComponent<RectTransform>();
                // Anchors at (0, 0) make anchoredPosition an offset from the top panel's lower
                // left corner.
                rect.anchorMin = rect.anchorMax = Vector2.zero;
                rect.sizeDelta = new Vector2(200f, 40f);
                var bubble = prefab.AddComponent<UnitTextBubble>();
                Set(bubble, "_text", Label("BubbleText", prefab.transform));
                Set(bubble, "_rectTransform", rect);
            }));
            // The text rising over a point of the map (a deposit's resources, a promotion, a miss).
            component.Set("_worldFlashTextPrefab", GameObject.CreatePrefab("WorldFlashText", prefab =>
            {
                var rect = prefab.AddComponent<RectTransform>();
                rect.anchorMin = rect.anchorMax = Vector2.zero;
                rect.sizeDelta = new Vector2(200f, 30f);
                var label = prefab.AddComponent<Text>();
                // The flash text takes no pointer events, so it never blocks clicks on what lies
                // beneath it.
                label.raycastTarget = false;
                var text = prefab.AddComponent<WorldFlashText>();
                Set(text, "_text", label);
                Set(text, "_rectTransform", rect);
            }));
            component.Set("_unitIconBubblePrefab", GameObject.CreatePrefab("UnitIconBubble", prefab =>
            {
                var rect = prefab.AddComponent<RectTransform>();
                rect.anchorMin = rect.anchorMax = Vector2.zero;
                // The icon bubble is 40 x 40, with its image filling it.
                rect.sizeDelta = new Vector2(40f, 40f);
                var bubble = prefab.AddComponent<UnitIconBubble>();
                Set(bubble, "_image", Image("BubbleIcon", prefab.transform, 0f, 0f, 40f, 40f));
                Set(bubble, "_rectTransform", rect);
            }));
        }

        private static void MakeResourceBar(UI.UIOverlay component)
        {
            var bottom = (GameObject)ConfigUtil.Get(component, "_bottomPanel");
            // Four labels 100 px apart, gold at -150 through upkeep at 150, on a 400 x 30 bar 80
            // px above the bottom panel's centre.
            var bar = Ui("ResourceBar", bottom.transform, 0f, 80f, 400f, 30f).AddComponent<ResourceBar>();
            Set(bar, "_gold", Label("Gold", bar.transform, "", -150f));
            Set(bar, "_wood", Label("Wood", bar.transform, "", -50f));
            Set(bar, "_food", Label("Food", bar.transform, "", 50f));
            Set(bar, "_upkeep", Label("Upkeep", bar.transform, "", 150f));
        }

        /// <summary>The console (closed: pushed up by its own height) with the debug panel its commands reach.</summary>
        private static void MakeConsole(Transform parent)
        {
            // The manager is a new root object outside the overlay and is given the build config.
            new GameObject("ConsoleManager").AddComponent<ConsoleManager>().Set("_buildConfig", GameConfigs.Build);
            // Placed at y 200, its own height above the open position; `_openY` below is set to 0.
            var root = Ui("MatrixConsole", parent, 0f, 200f, 800f, 200f);
            var console = root.AddComponent<MatrixConsole>();
            var input = InputField("ConsoleInput", root.transform, 0f, -80f);
            // Ending an edit calls OnEditEnd, and the submitted text passed to the listener is
            // discarded.
            input.onEndEdit.AddListener(_ => console.OnEditEnd());
            var debug = Ui("SceneDebugPanel", root.transform, 0f, 100f, 600f, 100f);
            debug.AddComponent<DebugManager>();
            var panel = debug.AddComponent<SceneDebugPanel>();
            // The panel keeps each button's child Text, not the Button. The three buttons sit at x
            // -200, 0 and 200.
            Set(panel, "_fowButton", Button("FowButton", debug.transform, panel.OnToggleFow, -200f).GetComponentInChildren<Text>());
            Set(panel, "_entityButton", Button("EntityButton", debug.transform, panel.OnToggleEntityDebug).GetComponentInChildren<Text>());
            Set(panel, "_botButton", Button("BotButton", debug.transform, panel.OnToggleBotDebug, 200f).GetComponentInChildren<Text>());
            Set(console, "_rectTransform", (RectTransform)root.transform);
            Set(console, "_input", input);
            Set(console, "_outputText", Label("ConsoleOutput", root.transform, "", 0f, 0f));
            Set(console, "_fps", Label("ConsoleFps", root.transform, "", 300f, 80f));
            Set(console, "_sceneDebugTransform", (RectTransform)debug.transform);
            Set(console, "_openY", 0f);
            // The speed presets go into the debug panel, and the bot debug is built under the
            // console root after everything else.
            SpeedPresets(debug.transform, panel);
            Set(console, "_botDebug", BotDebug(root.transform));
        }

        /// <summary>The debug panel's game-speed presets: x0.25, x1 (on), x1.5, x5, x10, one toggle group.</summary>
        private static void SpeedPresets(Transform debug, SceneDebugPanel panel)
        {
            // Toggles are 60 px apart from x -120 to 120. Only Speed1 (i == 1) starts on, and that
            // is set before the group and listener are attached, so building them calls no
            // handler.
            var group = Ui("SpeedPresets", debug, 0f, -40f, 300f, 20f).AddComponent<ToggleGroup>();
            var names = new[] { "Speed025", "Speed1", "Speed15", "Speed5", "Speed10" };
            for (var i = 0; i < names.Length; i++)
            {
                var toggle = Toggle(names[i] + "Toggle", group.transform, -120f + i * 60f);
                toggle.isOn = i == 1;
                toggle.group = group;
                toggle.onValueChanged.AddListener(on =>
                {
                    // Only the toggle turning on calls the panel, so switching presets within the
                    // group calls OnSpeedToggleChange once rather than also for the toggle turning
                    // off.
                    if (on)
                    {
                        panel.OnSpeedToggleChange();
                    }
                });
            }
        }

        /// <summary>The bot debug panel (closed): a choice of bot, its stats, its request queue and its agents' queues.</summary>
        private static BotDebug BotDebug(Transform parent)
        {
            var root = Ui("BotDebug", parent, 0f, -300f, 600f, 300f);
            var debug = root.AddComponent<BotDebug>();
            var choices = Ui("BotChoices", root.transform, 0f, 130f, 400f, 20f);
            var group = choices.AddComponent<ToggleGroup>();
            // Two choices at x -100 and 100, both named BotChoice, each with an empty label 60 px
            // to its right. The listener runs on any change, so switching from one to the other
            // calls OnSelectedBotChanged for both toggles.
            for (var i = 0; i < 2; i++)
            {
                var choice = Toggle("BotChoice", choices.transform, -100f + i * 200f);
                choice.group = group;
                Label("Text", choice.transform, "", 60f);
                choice.onValueChanged.AddListener(_ => debug.OnSelectedBotChanged());
            }

            // The queue item prefab is made first because the agent prefab's builder reads it. The
            // bot's own queue also uses it as its item prefab.
            var itemPrefab = GameObject.CreatePrefab("AgentQueueItem", prefab =>
            {
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);
                var item = prefab.AddComponent<AgentQueueItemDebug>();
                Set(item, "_priorityLabel", Label("Priority", prefab.transform));
                Set(item, "_image", prefab.AddComponent<Image>());
            }).GetComponent<AgentQueueItemDebug>();
            var agentPrefab = GameObject.CreatePrefab("BotAgent", prefab =>
            {
                // Each agent row is 600 x 20: a title 200 px left of centre and a 400 px queue
                // container 100 px right of it.
                prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(600f, 20f);
                var agent = prefab.AddComponent<BotAgentDebug>();
                Set(agent, "_titleLabel", Label("AgentTitle", prefab.transform, "", -200f));
                Set(agent, "_queueContainer", Ui("AgentQueue", prefab.transform, 100f, 0f, 400f, 20f));
                Set(agent, "_queueContainerItemPrefab", itemPrefab);
            }).GetComponent<BotAgentDebug>();
            Set(debug, "_botChoicesContainer", choices);
            Set(debug, "_botStats", Label("BotStats", root.transform, "", 0f, 100f));
            Set(debug, "_queueContainer", Ui("BotQueue", root.transform, 0f, 70f, 600f, 20f));
            Set(debug, "_queueContainerItemPrefab", itemPrefab);
            Set(debug, "_agentsContainer", Ui("BotAgents", root.transform, 0f, -50f, 600f, 200f));
            Set(debug, "_agentDebugPrefab", agentPrefab);
            // The request sprite list starts empty.
            Set(debug, "_requestSprites", new System.Collections.Generic.List<Sprite>());
            // The bot debug panel is built inactive, 300 px below the console's centre.
            root.SetActive(false);
            return debug;
        }
    }
}
