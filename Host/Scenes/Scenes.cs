/*
 * Builds the game's scenes in code rather than from scene assets. SceneRegistry gives SceneManager
 * each scene name together with the callback that builds that scene. The scene builders use
 * UiBuilder to create UI objects and to set serialized fields through reflection, the way the
 * inspector would. CellListeners, placed on table cell prefabs, adds in Awake the listeners that
 * each instantiated cell needs.
 */
using System;
using System.Reflection;
using UI.GameMenu.Tables;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>The scene registry: the build settings, MainMenu first (build index 0).</summary>
    public static class SceneRegistry
    {
        public const string MainMenu = "MainMenu";
        public const string SkirmishLoader = "SkirmishLoader";

        /// <summary>
        /// Static for the process and with no locking; it only records that registration has
        /// started.
        /// </summary>
        private static bool _registered;

        /// <summary>Registers the scenes by name with the engine's SceneManager (once per process).</summary>
        public static void RegisterAll()
        {
            if (_registered)
            {
                return;
            }

            // Set before any registration, so if a RegisterScene call throws, later calls return
            // early and the remaining scenes stay unregistered.
            _registered = true;
            SceneManager.RegisterScene(MainMenu, MainMenuScene.Build);
            SceneManager.RegisterScene(SkirmishLoader, SkirmishLoaderScene.Build);
            SceneManager.RegisterScene(Configs.GameConfigs.SkirmishMapName, SkirmishMapScene.Build);
            SceneManager.RegisterScene(MapEditorScene.Name, MapEditorScene.Build);
            SceneManager.RegisterScene(CustomMapScene.Name, CustomMapScene.Build);
            SceneManager.RegisterScene(IntroScene.Name, IntroScene.Build);
            SceneManager.RegisterScene(BriefingMenuScene.Name, BriefingMenuScene.Build);
            SceneManager.RegisterScene(CreditsScene.Name, CreditsScene.Build);
            // Each campaign level's scene, built for its level (numbered from 1 across the campaigns).
            var level = 0;
            foreach (var campaign in Configs.GameConfigs.Campaigns.Campaigns)
            {
                foreach (var campaignLevel in campaign.CampaignLevels)
                {
                    // Copied into a fresh local on each pass so each lambda keeps its own value;
                    // if the lambdas captured level itself, every level would get the final count.
                    // With two campaigns of 3 and 2 levels, the levels get numbers 1 to 3 and then
                    // 4 to 5.
                    var number = ++level;
                    SceneManager.RegisterScene(campaignLevel.Scene, () => CampaignLevelScene.Build(number));
                }
            }

            SceneManager.RegisterScene(GsScene.Name, GsScene.Build);
            SceneManager.RegisterScene(DotOScene.Name, DotOScene.Build);
        }
    }

    /// <summary>Helpers the scene builders share: serialized fields set as the inspector would, and UI objects.</summary>
    public static class UiBuilder
    {
        /// <summary>
        /// DeclaredOnly limits each GetField call to a single type, which is why Set walks BaseType
        /// itself; NonPublic lets it reach private fields declared on base classes.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Sets a (usually private, serialized) field, looked up through the base classes.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            // Starts at the runtime type, not T, and the first match wins, so a same-named field
            // in a derived class hides the base one; a null target throws at GetType.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, Flags);
                if (info != null)
                {
                    // Reflection throws ArgumentException here if value cannot be assigned to the
                    // field's type.
                    info.SetValue(target, value);
                    return target;
                }
            }

            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        /// <summary>A UI object under parent, its rectangle centred at (x, y) from the parent's centre.</summary>
        public static GameObject Ui(string name, Transform parent, float x = 0f, float y = 0f, float width = 160f, float height = 30f)
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)gameObject.transform;
            // With no parent the object stays at the scene root, as Canvas relies on.
            if (parent != null)
            {
                rect.SetParent(parent, false);
            }

            rect.sizeDelta = new Vector2(width, height);
            // A new RectTransform has its anchors at the parent's centre, so (x, y) is an offset
            // from that centre.
            rect.anchoredPosition = new Vector2(x, y);
            return gameObject;
        }

        public static Text Label(string name, Transform parent, string text = "", float x = 0f, float y = 0f)
        {
            var label = Ui(name, parent, x, y).AddComponent<Text>();
            label.text = text;
            // Keeps the label from catching clicks meant for the control it sits on.
            label.raycastTarget = false;
            return label;
        }

        public static Image Image(string name, Transform parent, float x = 0f, float y = 0f, float width = 160f, float height = 30f)
        {
            return Ui(name, parent, x, y, width, height).AddComponent<Image>();
        }

        /// <summary>A button whose click calls the action (the inspector's OnClick entry).</summary>
        public static Button Button(string name, Transform parent, UnityAction onClick, float x = 0f, float y = 0f)
        {
            var gameObject = Ui(name, parent, x, y);
            gameObject.AddComponent<Image>();
            var button = gameObject.AddComponent<Button>();
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }

            // Drops a trailing "Button" (6 characters) for the caption, so "StartButton" shows
            // "Start", while a name of just "Button" gives an empty caption.
            Label("Text", gameObject.transform, name.EndsWith("Button") ? name.Substring(0, name.Length - 6) : name);
            return button;
        }

        public static Toggle Toggle(string name, Transform parent, float x = 0f, float y = 0f)
        {
            var gameObject = Ui(name, parent, x, y, 20f, 20f);
            gameObject.AddComponent<Image>();
            return gameObject.AddComponent<Toggle>();
        }

        public static Dropdown Dropdown(string name, Transform parent, float x = 0f, float y = 0f)
        {
            var gameObject = Ui(name, parent, x, y, 120f, 30f);
            gameObject.AddComponent<Image>();
            var dropdown = gameObject.AddComponent<Dropdown>();
            // The dropdown writes the selected option's text into captionText, so it needs this
            // label to show a selection.
            dropdown.captionText = Label("Label", gameObject.transform);
            return dropdown;
        }

        public static InputField InputField(string name, Transform parent, float x = 0f, float y = 0f)
        {
            var gameObject = Ui(name, parent, x, y, 200f, 30f);
            gameObject.AddComponent<Image>();
            var field = gameObject.AddComponent<InputField>();
            // InputField draws its typed text through textComponent, so without this label nothing
            // would show.
            field.textComponent = Label("Text", gameObject.transform);
            return field;
        }

        /// <summary>A screen-space canvas covering the screen, and an EventSystem.</summary>
        public static Transform Canvas(string name)
        {
            // Sized to the screen at the moment it is built; later screen changes do not resize it
            // here.
            var gameObject = Ui(name, null, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height);
            gameObject.AddComponent<Canvas>();
            gameObject.AddComponent<CanvasScaler>();
            gameObject.AddComponent<GraphicRaycaster>();
            // Clicks on buttons, toggles and dropdowns go through an EventSystem, so each call to
            // Canvas also creates one.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            return gameObject.transform;
        }
    }

    /// <summary>
    /// The inspector's listener entries on a table cell prefab, which Instantiate does not copy as
    /// run-time listeners: the player cell's dropdowns call OnValueChanged, the profile cell's toggle
    /// calls OnSelected.
    /// </summary>
    public class CellListeners : MonoBehaviour
    {
        /// <summary>
        /// Runs on each instantiated copy, so every listener captures the cell of its own instance;
        /// one object can carry both kinds of cell.
        /// </summary>
        private void Awake()
        {
            var playerCell = GetComponent<SkirmishPlayerCell>();
            if (playerCell != null)
            {
                // The true argument includes inactive children; the new value is discarded because
                // OnValueChanged takes no argument.
                foreach (var dropdown in GetComponentsInChildren<Dropdown>(true))
                {
                    dropdown.onValueChanged.AddListener(_ => playerCell.OnValueChanged());
                }
            }

            var profileCell = GetComponent<ProfileCell>();
            if (profileCell != null)
            {
                foreach (var toggle in GetComponentsInChildren<Toggle>(true))
                {
                    // Fires when a toggle turns on and also when it turns off, so OnSelected runs
                    // both ways.
                    toggle.onValueChanged.AddListener(_ => profileCell.OnSelected());
                }
            }
        }
    }
}
