/*
 * Builds the credits screen in code: a root that carries Credits, a Content object with three
 * fixed labels that Credits receives as its content transform, a progress bar that starts
 * inactive, and a Cancel button calling Credits.OnClickCancel.
 */
using UI;
using UI.GameMenu.Components;
using UnityEngine;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>The Credits scene: Credits scrolling its content (a list of names), a progress bar and a Cancel button.</summary>
    public static class CreditsScene
    {
        public const string Name = "Credits";

        public static void Build()
        {
            var canvas = Canvas("CreditsCanvas");
            var root = Ui("Credits", canvas, 0f, 0f, 1920f, 1080f);
            var credits = root.AddComponent<Credits>();

            var content = Ui("Content", root.transform, 0f, 0f, 800f, 600f);
            Label("Design", content.transform, "Game design: the team", 0f, 200f);
            Label("Code", content.transform, "Programming: the team", 0f, 150f);
            Label("Thanks", content.transform, "Thank you for playing", 0f, 100f);

            var bar = Ui("ProgressBar", root.transform, 0f, -500f, 400f, 20f);
            var progressBar = bar.AddComponent<ProgressBar>();
            Set(progressBar, "_foregroundImage", Image("Foreground", bar.transform, 0f, 0f, 400f, 20f).gameObject);
            // The bar starts inactive, so it stays hidden until something activates it.
            bar.SetActive(false);

            // The explicit cast throws InvalidCastException unless Content's transform is a
            // RectTransform.
            Set(credits, "_contentTransform", (RectTransform)content.transform);
            Set(credits, "_progressBar", progressBar);
            Button("CancelButton", root.transform, credits.OnClickCancel, 800f, -480f);
        }
    }
}
