/*
 * Builds the briefing menu in code. A canvas gets a root object that carries BriefingMenu, and the
 * images, labels, progress bar and buttons are created under that root. They are then handed to
 * the menu's serialized fields by name with Set. The campaigns config comes from GameConfigs, so
 * the menu works with the campaigns built in code.
 */
using System.Collections.Generic;
using Host.Configs;
using UI.GameMenu;
using UI.GameMenu.Components;
using UnityEngine;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The BriefingMenu scene: BriefingMenu with the campaigns config, the title and description
    /// texts, background and position images, a progress bar, and the Play and main-menu buttons.
    /// </summary>
    public static class BriefingMenuScene
    {
        public const string Name = "BriefingMenu";

        public static void Build()
        {
            var canvas = Canvas("BriefingCanvas");
            var root = Ui("BriefingMenu", canvas, 0f, 0f, 1200f, 900f);
            var menu = root.AddComponent<BriefingMenu>();

            var bar = Ui("ProgressBar", root.transform, 0f, -400f, 400f, 20f);
            var progressBar = bar.AddComponent<ProgressBar>();
            // ProgressBar takes its foreground as a GameObject, so the image's gameObject is
            // passed, not the Image.
            Set(progressBar, "_foregroundImage", Image("Foreground", bar.transform, 0f, 0f, 400f, 20f).gameObject);

            Set(menu, "_campaignsConfig", GameConfigs.Campaigns);
            Set(menu, "_backgroundImage", Image("Background", root.transform, 0f, 0f, 1200f, 900f));
            Set(menu, "_positionIndicatorImage", Image("PositionIndicator", root.transform, 0f, 0f, 20f, 20f));
            // Title and description start empty; nothing here gives them text.
            Set(menu, "_titleText", Label("Title", root.transform, "", 0f, 400f));
            Set(menu, "_descriptionText", Label("Description", root.transform, "", 0f, 300f));
            Set(menu, "_progressBar", progressBar);
            // An empty list, so the menu has no briefing graphics.
            Set(menu, "_briefingGraphics", new List<BriefingGraphics>());
            // Only the Play button is stored on the menu; the main-menu button is wired to its
            // click handler and nothing else.
            Set(menu, "_playButton", Button("PlayButton", root.transform, menu.OnClickPlay, 200f, -350f));
            Button("ToMainMenuButton", root.transform, menu.OnClickToMainMenu, -200f, -350f);
        }
    }
}
