/*
 * Builds the intro scene in code: a canvas, a camera tagged MainCamera, a hidden progress bar, two
 * blank slides with silent voice clips and two timed subtitles. An Intro component receives all of
 * these through Set, along with an IntroFade transition that sits on the same object as the voice
 * AudioSource. Every call creates new objects, so Build is meant to run once per scene.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UI.GameMenu.Components;
using UI.Transitions;
using UI.Transitions.transitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes.UiBuilder;

namespace Host.Scenes
{
    /// <summary>
    /// The Intro scene: Intro (with its voice AudioSource) showing two slides of 3 seconds with a
    /// voice clip each, two subtitles, a logo, a camera, a progress bar and a screen transition.
    /// </summary>
    public static class IntroScene
    {
        public const string Name = "Intro";
        /// <summary>
        /// Seconds per slide. It sizes each voice clip and offsets the second slide's subtitle.
        /// </summary>
        public const float SlideLength = 3f;

        public static void Build()
        {
            var canvas = Canvas("IntroCanvas");
            var camera = new GameObject("MainCamera");
            camera.tag = "MainCamera";

            var bar = Ui("ProgressBar", canvas, 0f, -500f, 400f, 20f);
            var progressBar = bar.AddComponent<ProgressBar>();
            Set(progressBar, "_foregroundImage", Image("Foreground", bar.transform, 0f, 0f, 400f, 20f).gameObject);
            bar.SetActive(false);

            var slides = new List<IntroSlide>();
            for (var i = 1; i <= 2; i++)
            {
                // Each clip holds 44100 × 3 = 132300 mono samples at 44100 Hz, so it lasts exactly
                // one slide. The sprite is a blank 4×4 texture with a centred pivot.
                slides.Add(new IntroSlide
                {
                    Sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)),
                    AudioClip = AudioClip.Create("IntroVoice" + i, (int)(44100 * SlideLength), 1, 44100, false),
                    Length = SlideLength
                });
            }

            // Start times count in seconds from the beginning of the intro. 0.5 to 2.5 falls in
            // slide one and 3.5 to 5.5 in slide two, so each subtitle ends inside its 3-second
            // slide.
            var subtitles = new List<IntroSubtitle>
            {
                new IntroSubtitle { Start = SlideLength + 0.5f, Duration = 2f, Text = "The war came back." },
                new IntroSubtitle { Start = 0.5f, Duration = 2f, Text = "Long ago, Zallara was at peace." }
            };

            var intro = new GameObject("Intro");
            intro.AddComponent<AudioSource>();
            var component = intro.AddComponent<Intro>();
            Set(component, "_mainCamera", camera.AddComponent<Camera>());
            Set(component, "_canvas", canvas.GetComponent<Canvas>());
            Set(component, "_image", Image("Slide", canvas, 0f, 0f, 1920f, 1080f));
            Set(component, "_logo", Image("Logo", canvas, 0f, 300f, 400f, 100f));
            Set(component, "_subtitle", Label("Subtitle", canvas, "", 0f, -400f));
            Set(component, "_progressBar", progressBar);
            Set(component, "_slides", slides);
            Set(component, "_subtitles", subtitles);
            Set(component, "_transition", intro.AddComponent<IntroFade>());
        }
    }

    /// <summary>The intro's screen transition: the screen stays covered for a quarter second.</summary>
    public class IntroFade : AbstractMonoTransition
    {
        public override Shader shaderForTransition() => null;

        public override Mesh meshForDisplay() => null;

        public override Texture2D textureForDisplay() => null;

        /// <summary>
        /// Keeps the screen covered for 0.25 s before the transition goes on. The shader, mesh and
        /// texture overrides above return null.
        /// </summary>
        public override IEnumerator onScreenObscured(TransitionKit transitionKit)
        {
            yield return new WaitForSeconds(0.25f);
        }
    }
}
