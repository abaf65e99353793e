using System.Linq;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using UnityEngine;
using Xunit;
using static Tests.Host.SpellTests;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>
    /// Mount and dismount (job 60) and transform (job 61), from the command card of units trained at the Barracks: the
    /// Hippogriff takes the Ranger on its back and sets him down again; the Phoenix changes form and back.
    /// </summary>
    [Collection("Engine")]
    public class MountTransformTests
    {
        private const int MountSlot = 4;
        private const int DismountSlot = 5;
        private const int FrostSlot = 4;
        private const int FlameSlot = 5;

        [Fact]
        public void TheHippogriffMountsTheRangerAndSetsHimDownElsewhere()
        {
            using (var game = new SkirmishGame())
            {
                var barracks = Barracks(game);
                var ranger = Train(game, barracks, Races.Ranger, 3, new Vector2(20, 27));
                var hippogriff = Train(game, barracks, Races.Hippogriff, 4, new Vector2(25, 26));
                var mount = hippogriff.GetComponent<Mount>();
                var health = hippogriff.GetComponent<Healthy>();
                LookAt(game, new Vector2(23, 26));
                Select(game, hippogriff);
                Assert.Equal("Mount", CommandCardTests.CardAbility(MountSlot));
                Assert.Null(CommandCardTests.CardAbility(DismountSlot));
                Assert.Equal("Melee", Active(hippogriff));

                // Mount: it walks to the Ranger and takes him up; his health joins its own, it shoots his arrows.
                game.Play(CommandCardTests.Cell(MountSlot));
                for (var i = 0; i < 600 && !mount.IsMounted; i += 10)
                {
                    game.Frames(10);
                }

                Assert.Same(ranger, mount.Mounted);
                Assert.False(ranger.gameObject.activeSelf);
                Assert.Equal(450 + 300, health.MaxHitpoints);
                Assert.Equal("Mounted", hippogriff.GetComponent<Animated>().CurrentState);
                Assert.Equal("RiderArrow", Active(hippogriff));
                Assert.Equal("Dismount", CommandCardTests.CardAbility(DismountSlot));

                // Carried elsewhere and set down there: a unit of his own again, the Hippogriff biting once more.
                var there = new Vector2(28, 30);
                game.Play("rclick world " + Fmt(there));
                game.Frames(300);
                game.Play(CommandCardTests.Cell(DismountSlot));
                game.Frames(30);
                Assert.False(mount.IsMounted);
                Assert.True(ranger.gameObject.activeSelf);
                Assert.True(Vector2.Distance(ranger.transform.position, there) < 1.5f, "set down at " + ranger.transform.position);
                Assert.Equal(450, health.MaxHitpoints);
                Assert.Equal("Default", hippogriff.GetComponent<Animated>().CurrentState);
                Assert.Equal("Melee", Active(hippogriff));
                Assert.Equal("Mount", CommandCardTests.CardAbility(MountSlot));
            }
        }

        [Fact]
        public void ThePhoenixTakesTheFrostFormAndBack()
        {
            using (var game = new SkirmishGame())
            {
                ConsoleCommandTests.Console(game, "ineedgold");
                var phoenix = Train(game, Barracks(game), Races.Phoenix, 5, Rally);
                var morphable = phoenix.GetComponent<Morphable>();
                var animated = phoenix.GetComponent<Animated>();
                LookAt(game, Rally);
                Select(game, phoenix);
                Assert.Equal("Flame", morphable.Form);
                Assert.Equal("FlameBolt", Active(phoenix));
                Assert.True(CommandCardTests.CardButton(FrostSlot).GetAction().CanUse);
                Assert.False(CommandCardTests.CardButton(FlameSlot).GetAction().CanUse);

                // Frost Form: the frost skin, the claw, and the way back to Flame.
                game.Play(CommandCardTests.Cell(FrostSlot));
                game.Frames(60);
                Assert.Equal("Frost", morphable.Form);
                Assert.False(morphable.IsMorphing);
                Assert.Same(phoenix.RenderedCollectionConfig.GetConfigByName("Frost"), animated.RenderedConfig);
                Assert.Equal("FrostClaw", Active(phoenix));
                Assert.False(CommandCardTests.CardButton(FrostSlot).GetAction().CanUse);
                Assert.True(CommandCardTests.CardButton(FlameSlot).GetAction().CanUse);

                game.Play(CommandCardTests.Cell(FlameSlot));
                game.Frames(60);
                Assert.Equal("Flame", morphable.Form);
                Assert.Same(phoenix.RenderedCollectionConfig.GetConfigByName("Flame"), animated.RenderedConfig);
                Assert.Equal("FlameBolt", Active(phoenix));
            }
        }

        /// <summary>The names of the unit's active attack methods.</summary>
        private static string Active(Entity unit) => string.Join(",", unit.GetComponent<Attacker>().GetActiveAttackMethods().Select(m => m.Name));
    }
}
