/*
 * Exercises combat in a running skirmish. Each test opens a SkirmishGame, then places units or
 * trains and builds them with helpers from other test classes. It drives them with scripted clicks
 * and keys through game.Play and advances the engine with game.Frames. It then asserts on the
 * unit's current behavior (Task), its hitpoints, its position or the audio clips playing. Most
 * waits poll frame by frame under a cap, so a test moves on as soon as its condition holds. The
 * private helpers WaitNear and Track sample position and hitpoints between frames.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Attack;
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
    /// <summary>Attacks: an ordered attack, idle aggression, attack-move, guard, and the damage rules (jobs 46, 47, 48, 49, 3's difficulty).</summary>
    [Collection("Engine")]
    public class CombatTests
    {
        /// <summary>
        /// A dead unit's corpse plays its Die clip, which cries Death and Grunt; a destroyed building (the Shop)
        /// plays Collapse, shakes and sinks, then leaves the map.
        /// </summary>
        [Fact]
        public void ADeadUnitCriesAndADestroyedBuildingCollapsesBeforeLeavingTheMap()
        {
            using (var game = new SkirmishGame())
            {
                // Rebuilt on every call from all AudioSources in the scene, so each check sees
                // only the clips playing in the current frame.
                List<string> Playing() => Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToList();
                var soldier = Place(game, Races.Soldier, game.Human, new Vector2(16, 24));
                game.Frames(2);
                soldier.ChangeHp(-100000);
                // Waits at most 90 frames for Death to start, then requires Grunt to be playing at
                // that same moment; if Death never starts, the Grunt assertion decides the outcome
                // after the cap.
                for (var i = 0; i < 90 && !Playing().Contains("Death"); i++) game.Frames(1);
                Assert.Contains("Grunt", Playing());

                // The Shop is already on the map and found in the scene, not placed by the test.
                var shop = Object.FindObjectOfType<Entities.Buildings.Neutral.Shop>();
                var origin = shop.transform.position;
                shop.ChangeHp(-100000);
                game.Frames(1);
                // Collapse must already be playing one frame after the fatal damage.
                Assert.Contains("Collapse", Playing());
                game.Frames(40);
                // After 40 frames the Shop must still exist (Unity's overloaded != reports a
                // destroyed object as null) yet sit lower than where it stood, so it is sinking.
                Assert.True(shop != null && shop.transform.position.y < origin.y);
                game.Frames(60);
                // Sixty frames later the object has been destroyed, which Unity's == reports as
                // null.
                Assert.True(shop == null);
            }
        }

        [Fact]
        public void AnOrderedAttackChasesTheTargetAndDamagesIt()
        {
            using (var game = new SkirmishGame())
            {
                var soldier = Place(game, Races.Soldier, game.Human, new Vector2(16, 24));
                // The target stands five units east of the soldier on the same row.
                var target = Place(game, Races.Worker, Ai(), new Vector2(21, 24));
                var healthy = target.GetComponent<Healthy>();
                game.Frames(30);

                // The unit's voice answers the select and the attack order.
                var voice = soldier.GetComponent<Entities.Units.UnitAudible>().AudioSources[Configuration.Entities.AudioSourceType.Voice];
                Select(game, soldier);
                // A silent source yields null instead of a stale clip name, so the assertion only
                // passes while Select is actually playing.
                Assert.Equal("Select", voice.isPlaying ? voice.clip.name : null);
                game.Frames(20);
                // A right-click on the target's position issues the attack order; Fmt writes the
                // coordinates in the form the script expects.
                game.Play("rclick world " + Fmt(target.transform.position));
                Assert.Equal("Attack", voice.isPlaying ? voice.clip.name : null);
                game.Frames(2);
                Assert.IsType<AttackTargetBehavior>(Task(soldier));
                // Three hundred frames give the soldier time to chase and land at least one hit.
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
                // With no enemy near, the soldier holds no task after 30 frames, which establishes
                // it as idle.
                Assert.Null(Task(soldier));

                // The enemy appears five units away only after the soldier is idle, so any attack
                // must come from the soldier noticing it.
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
                // The difficulty is set on the shared settings before any unit is placed, so every
                // hit in the fight is scaled under it.
                SettingsManager.Default.GameDifficulty = difficulty;
                var mine = Place(game, Races.Soldier, game.Human, new Vector2(20, 26));
                var theirs = Place(game, Races.Soldier, Ai(), new Vector2(22, 26));
                var taken = new List<int>();
                var dealt = new List<int>();
                // Starting hitpoints form the baseline that Track compares against on each frame.
                int mineHp = mine.GetComponent<Healthy>().CurrentHitpoints, theirsHp = theirs.GetComponent<Healthy>().CurrentHitpoints;
                // Sampling after every single frame makes each drop one hit; two hits in the same
                // frame would show as one larger drop.
                for (var frame = 0; frame < 900; frame++)
                {
                    game.Frames(1);
                    Track(mine, ref mineHp, taken);
                    Track(theirs, ref theirsHp, dealt);
                }

                // At least five hits each way are required, so the range checks below cannot pass
                // on an empty or tiny sample.
                Assert.True(taken.Count >= 5 && dealt.Count >= 5, $"hits taken {taken.Count}, dealt {dealt.Count}");
                Assert.All(taken, hit => Assert.Contains(hit, playerHits));
                // Hits on the AI soldier stay 3-6 under both difficulties; for a roll of 9,
                // (int)(9 * 0.8) = 7, less 7 * 1.5 / 24 ≈ 0.44, truncates to 6.
                Assert.All(dealt, hit => Assert.Contains(hit, new[] { 3, 4, 5, 6 }));
            }
        }

        [Fact]
        public void AttackMoveBreaksOffToKillAnEnemyOnTheWayThenWalksOn()
        {
            // The enemy is a creep standing by the way, out of sight of the start.
            using (var game = new SkirmishGame())
            {
                var soldier = Place(game, Races.Soldier, game.Human, new Vector2(16, 26));
                // The creep stands three units off the straight path from (16, 26) to the
                // destination (36, 26).
                var creep = Place(game, Races.Soldier, Creeps(), new Vector2(26, 29));
                creep.GetComponent<Attacker>().Hold = true;
                creep.GetComponent<Healthy>().ChangeHitpoints(20, true);
                var destination = new Vector2(36, 26);
                LookAt(game, new Vector2(26, 26));
                game.Frames(30);

                Select(game, soldier);
                // Confirms that card slot 3 holds AttackMove before the test clicks it.
                Assert.Equal("AttackMove", CommandCardTests.CardButton(AttackMoveSlot).GetAction().Ability.Identifier);
                game.Play(CommandCardTests.Cell(AttackMoveSlot), "click world " + Fmt(destination));
                game.Frames(2);
                Assert.IsType<AttackMoveBehavior>(Task(soldier));

                var closest = float.MaxValue;
                // The loop runs until the creep is dead and the soldier has dropped its task, or
                // until 1500 frames pass.
                for (var i = 0; i < 1500 && (creep.IsAlive || Task(soldier) != null); i++)
                {
                    game.Frames(1);
                    if (creep.IsAlive)
                    {
                        // The nearest approach is only recorded for the failure message, to tell a
                        // soldier that never closed in from one that fought and lost.
                        closest = Mathf.Min(closest, Vector2.Distance(soldier.transform.position, creep.transform.position));
                    }
                }

                Assert.False(creep.IsAlive, $"the creep lived; the soldier came within {closest}\n{game.Log}");
                // The soldier must end up within 1.5 units of the destination, which shows it
                // resumed the move after the kill.
                Assert.True(Vector2.Distance(soldier.transform.position, destination) < 1.5f, "the soldier stopped at " + soldier.transform.position);
                Assert.Null(Task(soldier));
            }
        }

        [Fact]
        public void AttackMoveWalksOnAfterAFightLongerThanItsFormationLasts()
        {
            // Two soldiers walk in formation; the creep on the way is healed once, so the fight outlasts the
            // formation anchor (40 s).
            using (var game = new SkirmishGame())
            {
                // The two soldiers start one row apart so that a single drag box selects both.
                var soldiers = new[] { Place(game, Races.Soldier, game.Human, new Vector2(16, 26)), Place(game, Races.Soldier, game.Human, new Vector2(16, 25)) };
                var creep = Place(game, Races.Soldier, Creeps(), new Vector2(26, 29));
                creep.GetComponent<Attacker>().Hold = true;
                var destination = new Vector2(36, 26);
                LookAt(game, new Vector2(26, 26));
                game.Frames(30);

                // The drag from (15, 24) to (17, 27) selects both soldiers before the AttackMove
                // cell and the destination click.
                game.Play("drag world 15 24 17 27", CommandCardTests.Cell(AttackMoveSlot), "click world " + Fmt(destination));
                var healed = false;
                for (var i = 0; i < 6000 && (creep.IsAlive || soldiers.Any(s => Task(s) != null)); i++)
                {
                    game.Frames(1);
                    var healthy = creep.GetComponent<Healthy>();
                    // The first time the creep falls below 100 HP it is restored to full, exactly
                    // once, so the fight lasts roughly twice as long.
                    if (!healed && healthy.CurrentHitpoints < 100)
                    {
                        healthy.ChangeHitpoints(healthy.MaxHitpoints, true);
                        healed = true;
                    }
                }

                Assert.False(creep.IsAlive);
                // The tolerance is 3 units rather than 1.5, since two soldiers in formation cannot
                // both stand on the point.
                Assert.All(soldiers, s => Assert.True(Vector2.Distance(s.transform.position, destination) < 3f, "a soldier stopped at " + s.transform.position));
            }
        }

        [Fact]
        public void GuardPatrolsBetweenItsPostAndThePointAndShiftAddsAPoint()
        {
            using (var game = new SkirmishGame())
            {
                var post = new Vector2(16, 26);
                var point = new Vector2(24, 26);
                var soldier = Place(game, Races.Soldier, game.Human, post);
                LookAt(game, new Vector2(20, 29));
                game.Frames(30);

                Select(game, soldier);
                game.Play(CommandCardTests.Cell(GuardSlot), "click world " + Fmt(point));
                game.Frames(2);
                // The behavior instance is kept so that later checks can show whether new orders
                // reuse it or replace it.
                var guard = Assert.IsType<GuardBehavior>(Task(soldier));

                // There and back, and there again.
                foreach (var stop in new[] { point, post, point })
                {
                    // Each leg may take up to 900 frames; the order of stops proves the unit
                    // returns to its post between visits to the point.
                    Assert.True(WaitNear(game, soldier, stop, 900), $"no patrol to {stop}: at {soldier.transform.position}");
                }

                // Shift with the Guard order adds a third point to the running patrol.
                var third = new Vector2(24, 32);
                // Shift is held down around both the cell and the world click, then released, so
                // the Guard order is issued as queued.
                game.Play("key down LeftShift", CommandCardTests.Cell(GuardSlot), "click world " + Fmt(third), "key up LeftShift");
                game.Frames(2);
                // The same instance must still run, now with three positions: the post, the first
                // point and the new one.
                Assert.Same(guard, Task(soldier));
                Assert.Equal(3, guard.GuardPositions.Count);
                Assert.True(WaitNear(game, soldier, third, 1800), $"no patrol to {third}: at {soldier.transform.position}");

                // A new Guard order without Shift replaces the patrol.
                var other = new Vector2(16, 32);
                game.Play(CommandCardTests.Cell(GuardSlot), "click world " + Fmt(other));
                Assert.True(WaitNear(game, soldier, other, 900), $"no patrol to {other}: at {soldier.transform.position}");
                Assert.IsType<GuardBehavior>(Task(soldier));
                // These checks read the instance captured earlier, so a plain Guard order must
                // reset that instance to two positions, with the new point second.
                Assert.Equal(2, guard.GuardPositions.Count);
                Assert.True(Vector2.Distance(other, guard.GuardPositions[1]) < 0.1f, "guarding " + guard.GuardPositions[1]);
            }
        }

        /// <summary>
        /// The Catapult, trained at the Barracks (slot 6), shoots the ground its Shoot order (slot 4) names, over
        /// and over: the enemy beside the point is hit by the splash.
        /// </summary>
        [Fact]
        public void TheCatapultShootsTheGroundItIsToldTo()
        {
            using (var game = new SkirmishGame())
            {
                // The console command is issued before training, presumably so the Catapult's cost
                // can be paid.
                ConsoleCommandTests.Console(game, "ineedgold");
                var catapult = SpellTests.Train(game, SpellTests.Barracks(game), Races.Catapult, 6, SpellTests.Rally);
                var point = new Vector2(27, 30);
                // The enemy stands 0.8 units to one side of the aimed point, so any damage it
                // takes comes from the splash.
                var enemy = Place(game, Races.Soldier, Ai(), point + new Vector2(0.8f, 0));
                enemy.GetComponent<Attacker>().Hold = true;
                var healthy = enemy.GetComponent<Healthy>();
                LookAt(game, point);
                Select(game, catapult);
                Assert.Equal("Shoot", CommandCardTests.CardAbility(ShootSlot));

                game.Play(CommandCardTests.Cell(ShootSlot), "click world " + Fmt(point));
                game.Frames(2);
                Assert.IsType<ShootBehavior>(Task(catapult));
                game.Frames(600);
                // At least 40 HP must be lost in 600 frames, more than a single shot is expected
                // to deal.
                Assert.True(healthy.MaxHitpoints - healthy.CurrentHitpoints >= 40, $"the enemy lost {healthy.MaxHitpoints - healthy.CurrentHitpoints} HP\n{game.Log}");
                // The catapult must still hold ShootBehavior afterwards, which shows the order
                // repeats rather than ending after one shot.
                Assert.IsType<ShootBehavior>(Task(catapult));
            }
        }

        /// <summary>The Tower a worker builds (build page slot 5) shoots an enemy within its range, not one beyond.</summary>
        [Fact]
        public void TheTowerShootsAnEnemyInItsRange()
        {
            using (var game = new SkirmishGame())
            {
                var tower = SpellTests.Build(game, Races.Tower, 5, new Vector2(17, 23));
                // The near soldier is about 4.1 units from the tower and the far one is 10 units
                // away; both hold so they neither close in nor flee.
                var near = Place(game, Races.Soldier, Ai(), new Vector2(21, 24));
                var far = Place(game, Races.Soldier, Ai(), new Vector2(17, 33));
                near.GetComponent<Attacker>().Hold = true;
                far.GetComponent<Attacker>().Hold = true;
                game.Frames(300);

                Assert.True(near.GetComponent<Healthy>().CurrentHitpoints < near.GetComponent<Healthy>().MaxHitpoints, "the tower did not shoot\n" + game.Log);
                Assert.Equal(far.GetComponent<Healthy>().MaxHitpoints, far.GetComponent<Healthy>().CurrentHitpoints);
                // The tower must still stand where the worker was told to build it.
                Assert.True(Vector2.Distance(tower.transform.position, new Vector2(17, 23)) < 1f);
            }
        }

        /// <summary>
        /// Shoot and Guard share slot 4 without conflict, as they sit on different units' cards:
        /// the Catapult's and the soldier's.
        /// </summary>
        private const int ShootSlot = 4;
        private const int AttackMoveSlot = 3;
        private const int GuardSlot = 4;

        /// <summary>
        /// Single throws unless exactly one player is named "Creeps".
        /// </summary>
        internal static global::Player Creeps() => Object.FindObjectsOfType<global::Player>().Single(p => p.PlayerName == "Creeps");

        /// <summary>
        /// Checks the distance before advancing, so a unit already within 1 unit returns true at
        /// once; with frames = 900 it checks at most 180 times, every 5 frames.
        /// </summary>
        private static bool WaitNear(SkirmishGame game, Entity unit, Vector2 point, int frames)
        {
            for (var i = 0; i < frames; i += 5)
            {
                if (Vector2.Distance(unit.transform.position, point) < 1f)
                {
                    return true;
                }

                game.Frames(5);
            }

            return false;
        }

        /// <summary>
        /// Records each drop against the last sample, while a rise (a heal) is never recorded but
        /// still moves the baseline up.
        /// </summary>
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
