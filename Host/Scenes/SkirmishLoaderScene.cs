/*
 * Builds the skirmish loading screen under its own canvas. It makes an 800 x 400 SkirmishLoader
 * root with a 400 x 20 progress bar 150 px below its centre and empty title and description labels
 * above it. It then hands the skirmish maps config, both labels and the bar to the loader's named
 * fields.
 */
using Host.Configs;
using UI.GameMenu;
using UI.GameMenu.Components;
using UnityEngine;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>The SkirmishLoader scene: SkirmishLoader with the skirmish maps config, its title and description texts and a progress bar.</summary>
    public static class SkirmishLoaderScene
    {
        public static void Build()
        {
            var canvas = Canvas("LoaderCanvas");
            var root = Ui("SkirmishLoader", canvas, 0f, 0f, 800f, 400f);
            var loader = root.AddComponent<SkirmishLoader>();

            var bar = Ui("ProgressBar", root.transform, 0f, -150f, 400f, 20f);
            var progressBar = bar.AddComponent<ProgressBar>();
            // The bar's foreground is a full-width image child, and the bar receives that image's
            // GameObject rather than the Image itself.
            Set(progressBar, "_foregroundImage", Image("Foreground", bar.transform, 0f, 0f, 400f, 20f).gameObject);

            Set(loader, "_skirmishMapsConfig", GameConfigs.SkirmishMaps);
            Set(loader, "_titleText", Label("Title", root.transform, "", 0f, 150f));
            Set(loader, "_descriptionText", Label("Description", root.transform, "", 0f, 100f));
            Set(loader, "_progressBar", progressBar);
        }
    }
}
