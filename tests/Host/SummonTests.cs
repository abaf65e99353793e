using System.Linq;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Services;
using UnityEngine;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>
    /// Summons and corpses (job 70): a fallen unit leaves a corpse (CorpsePool); the summoner's Raise Dead
    /// (CastSummonAbility) takes a corpse near the clicked point for mana and calls a swordsman there, kept by its
    /// Summoner one at a time; with no corpse near, nothing is cast; the summons die with their summoner.
    /// </summary>
    [Collection("Engine")]
    public class SummonTests
    {
        private const int RaiseDeadSlot = 1;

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

        [Fact]
        public void RaiseDeadTurnsACorpseIntoASummonForMana()
        {
            using (var game = new SkirmishGame())
            {
                var first = new Vector2(16, 26);
                var second = new Vector2(22, 26);
                Fallen(game, first);
                Fallen(game, second);
                Assert.Equal(2, Corpses().Length);

                var cleric = Place(game, Races.Summoner, game.Human, new Vector2(18, 22));
                var summoner = cleric.GetComponent<Summoner>();
                var energy = cleric.GetComponent<Energized>();
                LookAt(game, new Vector2(19, 24));
                game.Frames(30);
                Select(game, cleric);

                // No corpse near the point: nothing cast, no mana spent.
                var mana = energy.CurrentEnergy;
                game.Play(CommandCardTests.Cell(RaiseDeadSlot), "click world 12 28");
                game.Frames(120);
                Assert.Empty(summoner.Summons);
                Assert.True(energy.CurrentEnergy >= mana, $"mana {mana} -> {energy.CurrentEnergy}");
                mana = energy.CurrentEnergy;

                // On a corpse: 25 mana, the corpse taken, a swordsman of the caster's where it lay.
                game.Play(CommandCardTests.Cell(RaiseDeadSlot), "click world " + Fmt(first + new Vector2(0.5f, 0)));
                game.Frames(120);
                var raised = Assert.Single(summoner.Summons);
                Assert.Equal(Races.Soldier.ID, raised.ID);
                Assert.Same(game.Human, raised.GetComponent<Loyal>().Player);
                Assert.True(Vector2.Distance(raised.transform.position, first) < 1.5f, "raised at " + raised.transform.position);
                Assert.InRange(mana - energy.CurrentEnergy, 20, 25);
                mana = energy.CurrentEnergy;
                Assert.Single(Corpses());

                // One at a time: the second raised replaces the first.
                game.Play(CommandCardTests.Cell(RaiseDeadSlot), "click world " + Fmt(second));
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
    }
}
