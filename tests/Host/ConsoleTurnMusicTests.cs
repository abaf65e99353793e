using System.Linq;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Host.Configs;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>The console's `turn` and `music` commands, typed as a player types them.</summary>
    [Collection("Engine")]
    public class ConsoleTurnMusicTests
    {
        [Fact]
        public void TurnRotatesTheSelectionThroughItsSkinsDirections()
        {
            using (var game = new SkirmishGame())
            {
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                var animated = worker.GetComponent<Animated>();
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    Select(game, worker);
                    // The peasants stand facing west (Left); each turn steps to the next direction clockwise.
                    Assert.Equal(Direction.Left, animated.GetDirection());
                    ConsoleCommandTests.Console(game, "turn");
                    Assert.Equal(Direction.UpLeftLeft, animated.GetDirection());
                    ConsoleCommandTests.Console(game, "turn");
                    Assert.Equal(Direction.UpLeft, animated.GetDirection());
                    // The clips follow the direction: the chop clip is now the one for UpLeft.
                    Assert.Equal(Direction.UpLeft, animated.GetClip("Chop").Direction);
                    // ma moves the trigger in the clip of every direction the skin supports.
                    ConsoleCommandTests.Console(game, "ma Chop Perform 0");
                    Assert.Equal(16, Performs(animated).Count(t => t.Index == 0));

                    // A building's skin has one direction: SetDirection refuses the next one.
                    var hall = game.Owned(game.Human).First(e => e.GetComponent<Worker>() == null && e.GetComponent<Movable>() == null);
                    Select(game, hall);
                    ConsoleCommandTests.Console(game, "turn");
                    Assert.Equal(Direction.DownRight, hall.GetComponent<Animated>().GetDirection());

                    // A unit sent west faces its way.
                    Select(game, worker);
                    var to = worker.transform.position + new Vector3(-6, 0, 0);
                    game.Play("rclick world " + System.FormattableString.Invariant($"{to.x} {to.y}"));
                    for (var i = 0; i < 300 && animated.GetDirection() != Direction.Left; i++)
                    {
                        game.Frames(1);
                    }

                    Assert.Equal(Direction.Left, animated.GetDirection());
                }
                finally
                {
                    foreach (var perform in Performs(animated))
                    {
                        perform.Index = 1;
                    }

                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        /// <summary>The "Perform" trigger of the unit's chop clip in each direction.</summary>
        private static Animations.AnimationClipTrigger[] Performs(Animated animated) =>
            animated.GetSupportedDirections()
                .Select(d => animated.RenderedConfig.GetAnimationsCollection().GetClip("Default", "Chop", d).Triggers.Single(t => t.Name == "Perform"))
                .ToArray();

        [Fact]
        public void MusicPlaysTheNextSongOfThePlayersRaceAndWrapsAround()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    game.Frames(10);
                    var source = MusicControl.Default.GetComponent<AudioSource>();
                    Assert.True(source.isPlaying);
                    var first = source.clip;
                    Assert.StartsWith("MusicOrder", first.name);

                    var second = NextSong(game, source);
                    Assert.StartsWith("MusicOrder", second.name);
                    Assert.NotEqual(first, second);
                    // The fade-out over, the new song plays at the music volume again.
                    Assert.True(source.isPlaying);
                    Assert.Equal(first.name == "MusicOrder1" ? "MusicOrder2" : "MusicOrder1", second.name);

                    // Past the race's last song it starts again from the first.
                    Assert.Equal(first, NextSong(game, source));
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        /// <summary>Types `music` and waits (fade-out included) until another song plays; returns it.</summary>
        private static AudioClip NextSong(SkirmishGame game, AudioSource source)
        {
            var playing = source.clip;
            ConsoleCommandTests.Console(game, "music");
            for (var i = 0; i < 300 && source.clip == playing; i++)
            {
                game.Frames(1);
            }

            return source.clip;
        }

        private static void Select(SkirmishGame game, Entity entity)
        {
            game.Play("click world " + System.FormattableString.Invariant($"{entity.transform.position.x} {entity.transform.position.y}"));
            Assert.Equal(entity.GetComponent<Selectable>(), Control.SelectionManager.Default.CurrentSelection.GetSelected().Single());
        }
    }
}
