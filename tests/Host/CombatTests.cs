using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Attack;
using Entities;
using Entities.Components.Bars;
using Host.Configs;
using Services;
using UnityEngine;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>Attacks: an ordered attack, idle aggression, and the damage rules (jobs 46, 48, 3's difficulty).</summary>
    [Collection("Engine")]
    public class CombatTests
    {
        [Fact]
        public void AnOrderedAttackChasesTheTargetAndDamagesIt()
        {
            using (var game = new SkirmishGame())
            {
                var soldier = Place(game, Races.Soldier, game.Human, new Vector2(16, 24));
                var target = Place(game, Races.Worker, Ai(), new Vector2(21, 24));
                var healthy = target.GetComponent<Healthy>();
                game.Frames(30);

                Select(game, soldier);
                game.Play("rclick world " + Fmt(target.transform.position));
                game.Frames(2);
                Assert.IsType<AttackTargetBehavior>(Task(soldier));
                game.Frames(300);

                // The target, a worker, may walk off to its base (the AI puts it back to work): the melee soldier goes
                // after it and has to reach it to do damage.
                Assert.True(healthy.CurrentHitpoints < healthy.MaxHitpoints, "the target took no damage\n" + game.Log);
            }
        }

        [Fact]
        public void AnIdleUnitAttacksAnEnemyThatComesInSight()
        {
            using (var game = new SkirmishGame())
            {
                var soldier = Place(game, Races.Soldier, game.Human, new Vector2(20, 26));
                game.Frames(30);
                Assert.Null(Task(soldier));

                var enemy = Place(game, Races.Worker, Ai(), new Vector2(25, 26));
                game.Frames(300);

                Assert.IsType<AutoAttackBehavior>(Task(soldier));
                Assert.True(enemy.GetComponent<Healthy>().CurrentHitpoints < enemy.GetComponent<Healthy>().MaxHitpoints, "the enemy took no damage");
            }
        }

        /// <summary>
        /// Melee 6-9 slashing against plated armour 1: (int)(d * 0.8) less 1.5/24 of it, truncated: 3-6 a hit. The
        /// difficulty scales only what the active player's units take: Easy x0.75 (2-4), Hard x1.2 (4-7).
        /// </summary>
        [Theory]
        [InlineData(GameDifficulty.Easy, new[] { 2, 3, 4 })]
        [InlineData(GameDifficulty.Hard, new[] { 4, 5, 6, 7 })]
        public void DifficultyScalesOnlyTheDamageThePlayersUnitsTake(GameDifficulty difficulty, int[] playerHits)
        {
            using (var game = new SkirmishGame())
            {
                SettingsManager.Default.GameDifficulty = difficulty;
                var mine = Place(game, Races.Soldier, game.Human, new Vector2(20, 26));
                var theirs = Place(game, Races.Soldier, Ai(), new Vector2(22, 26));
                var taken = new List<int>();
                var dealt = new List<int>();
                int mineHp = mine.GetComponent<Healthy>().CurrentHitpoints, theirsHp = theirs.GetComponent<Healthy>().CurrentHitpoints;
                for (var frame = 0; frame < 900; frame++)
                {
                    game.Frames(1);
                    Track(mine, ref mineHp, taken);
                    Track(theirs, ref theirsHp, dealt);
                }

                Assert.True(taken.Count >= 5 && dealt.Count >= 5, $"hits taken {taken.Count}, dealt {dealt.Count}");
                Assert.All(taken, hit => Assert.Contains(hit, playerHits));
                Assert.All(dealt, hit => Assert.Contains(hit, new[] { 3, 4, 5, 6 }));
            }
        }

        private static void Track(Entity unit, ref int hp, List<int> hits)
        {
            var now = unit.GetComponent<Healthy>().CurrentHitpoints;
            if (now < hp)
            {
                hits.Add(hp - now);
            }

            hp = now;
        }
    }
}
