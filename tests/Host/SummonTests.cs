using System.Linq;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Host.Scenes;
using Modifiers;
using Services;
using UnityEngine;
using Xunit;
using static Tests.Host.SpellTests;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>
    /// Summons and corpses (job 70) and the Cleric's corpse spells (job 67): a fallen unit leaves a corpse (CorpsePool);
    /// the Cleric, trained at the Magic Hallow, raises a skeleton from a corpse near the clicked point for mana, one at a
    /// time (Raise Dead, CastSummonAbility); with no corpse near, nothing is cast; the summons die with their summoner.
    /// Its other spells consume a corpse to blast those around it, heal it or refill its mana, and its Dark Ritual
    /// takes the curse off an own unit.
    /// </summary>
    [Collection("Engine")]
    public class SummonTests
    {
        private const int RaiseDeadSlot = 4;
        private const int ExplosionSlot = 5;
        private const int DrainSlot = 6;
        private const int BloodToManaSlot = 7;
        private const int RitualSlot = 8;

        private static Corpse[] Corpses() => Object.FindObjectsOfType<Corpse>().Where(c => c.gameObject.activeInHierarchy).ToArray();

        private static Entity Fallen(SkirmishGame game, Vector2 at)
        {
            var soldier = Place(game, Races.Soldier, Ai(), at);
            soldier.GetComponent<Attacker>().Hold = true;
            game.Frames(2);
            soldier.ChangeHp(-100000);
            game.Frames(120);
            return soldier;
        }

        private static Entity Cleric(SkirmishGame game)
        {
            ConsoleCommandTests.Console(game, "ineedgold");
            return Train(game, Build(game, Races.MagicHallow, HallowBuildSlot, Site), Races.Summoner, 0, Rally);
        }

        [Fact]
        public void RaiseDeadTurnsACorpseIntoASkeletonForMana()
        {
            using (var game = new SkirmishGame())
            {
                var cleric = Cleric(game);
                var first = new Vector2(16, 30);
                var second = new Vector2(24, 30);
                Fallen(game, first);
                Fallen(game, second);
                Assert.Equal(2, Corpses().Length);

                var summoner = cleric.GetComponent<Summoner>();
                var energy = cleric.GetComponent<Energized>();
                LookAt(game, new Vector2(20, 28));
                Select(game, cleric);

                // No corpse near the point: nothing cast, no mana spent.
                var mana = energy.CurrentEnergy;
                Cast(game, RaiseDeadSlot, new Vector2(12, 33));
                game.Frames(120);
                Assert.Empty(summoner.Summons);
                Assert.True(energy.CurrentEnergy >= mana, $"mana {mana} -> {energy.CurrentEnergy}");
                mana = energy.CurrentEnergy;

                // On a corpse: 25 mana, the corpse taken, a skeleton of the caster's where it lay.
                Cast(game, RaiseDeadSlot, first + new Vector2(0.5f, 0));
                game.Frames(120);
                var raised = Assert.Single(summoner.Summons);
                Assert.Equal(Races.Skeleton.ID, raised.ID);
                Assert.Same(game.Human, raised.GetComponent<Loyal>().Player);
                Assert.True(Vector2.Distance(raised.transform.position, first) < 1.5f, "raised at " + raised.transform.position);
                Assert.InRange(mana - energy.CurrentEnergy, 20, 25);
                mana = energy.CurrentEnergy;
                Assert.Single(Corpses());

                // One at a time: the second raised replaces the first.
                Cast(game, RaiseDeadSlot, second);
                game.Frames(120);
                var replacing = Assert.Single(summoner.Summons);
                Assert.NotSame(raised, replacing);
                Assert.False(raised.IsAlive);
                Assert.InRange(mana - energy.CurrentEnergy, 20, 25);

                // The summons die with their summoner.
                cleric.ChangeHp(-100000);
                game.Frames(2);
                Assert.False(replacing.IsAlive);
            }
        }

        [Fact]
        public void TheClericBlastsDrainsAndTurnsCorpsesToManaAndLiftsACurse()
        {
            using (var game = new SkirmishGame())
            using (var messages = new Messages())
            {
                var cleric = Cleric(game);
                var healthy = cleric.GetComponent<Healthy>();
                var energy = cleric.GetComponent<Energized>();
                var blast = new Vector2(25, 28);
                Fallen(game, blast);
                Fallen(game, new Vector2(16, 30));
                Fallen(game, new Vector2(18, 32));
                var enemies = Enemies(game, blast + new Vector2(0.8f, 0), 1).Concat(Enemies(game, blast + new Vector2(0.8f, -1), 1)).ToList();
                var own = Place(game, Races.Soldier, game.Human, blast + new Vector2(-2.2f, 0.5f));
                own.GetComponent<Attacker>().Hold = true;
                LookAt(game, new Vector2(21, 29));
                Select(game, cleric);
                // The player casts them himself: Drain Blood's and Dark Ritual's autocast off (a right click on each).
                game.Play("rclick " + CommandCardTests.Fmt(SkirmishMapScene.CardSlot(DrainSlot)),
                    "rclick " + CommandCardTests.Fmt(SkirmishMapScene.CardSlot(RitualSlot)));

                // Corpse Explosion (slot 5) away from any corpse: refused.
                Cast(game, ExplosionSlot, new Vector2(12, 33));
                Assert.Contains("Invalid target", messages);
                game.Play("key Escape");

                // On the corpse among the enemies: they are blasted (the own soldier a third as much), all left rotting.
                var hp = Hp(enemies);
                var ownHp = Hp(own);
                var mana = energy.CurrentEnergy;
                Cast(game, ExplosionSlot, blast);
                game.Frames(120);
                Assert.True(hp - Hp(enemies) > 80, $"the blast took {hp - Hp(enemies)} HP");
                Assert.InRange(ownHp - Hp(own), 1, (hp - Hp(enemies)) / 4);
                Assert.InRange(mana - energy.CurrentEnergy, 28, 30);
                Assert.True(own.GetComponent<Modifiable>().HasModifier("Rot"));
                Assert.True(enemies[0].GetComponent<Modifiable>().HasModifier("Rot"));

                // Dark Ritual (slot 8) on a rotting enemy, which has no blessing to take: refused.
                Cast(game, RitualSlot, enemies[0].transform.position);
                Assert.Equal(2, messages.Count(m => m == "Invalid target"));
                game.Play("key Escape");
                // On the own rotting soldier: the rot is gone, the Cleric gains 30 mana for it (the ritual costs 20).
                mana = energy.CurrentEnergy;
                Cast(game, RitualSlot, own.transform.position);
                game.Frames(60);
                Assert.False(own.GetComponent<Modifiable>().HasModifier("Rot"));
                Assert.InRange(energy.CurrentEnergy - mana, 9, 12);

                // Drain Blood (slot 6) on a corpse: 20 mana, the corpse gone, 10 HP a second for 5 s.
                cleric.ChangeHp(-100);
                hp = Hp(cleric);
                var corpses = Corpses().Length;
                mana = energy.CurrentEnergy;
                Cast(game, DrainSlot, new Vector2(16, 30));
                game.Frames(420);
                Assert.InRange(Hp(cleric) - hp, 45, 60);
                Assert.InRange(mana - energy.CurrentEnergy, 18, 20);
                Assert.Equal(corpses - 1, Corpses().Length);

                // Blood to Mana (slot 7) on the last: 10 mana a second for 3 s.
                mana = energy.CurrentEnergy;
                Cast(game, BloodToManaSlot, new Vector2(18, 32));
                game.Frames(300);
                Assert.InRange(energy.CurrentEnergy - mana, 28, 35);
                Assert.Equal(corpses - 2, Corpses().Length);
            }
        }
    }
}
