using System.Collections.Generic;
using System.Linq;
using AI.Behaviors;
using AI.Behaviors.Attack;
using AI.Behaviors.ExtractResource;
using AI.Behaviors.Move;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Host.Configs;
using Maps;
using Placeables;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>Orders given with the mouse: select, then right click (jobs 44, 45, 54).</summary>
    [Collection("Engine")]
    public class UnitCommandTests
    {
        [Fact]
        public void ABoxSelectedGroupMovesInFormationToTheRightClickedGround()
        {
            using (var game = new SkirmishGame())
            {
                var workers = Workers(game);
                LookAt(game, new Vector2(16, 20));
                game.Play("drag world 10 16 14 20");
                Assert.Equal(5, SelectionManager.Default.CurrentSelection.GetSelected().Count());

                var target = new Vector2(22, 24);
                game.Play("rclick world " + Fmt(target));
                game.Frames(600);
                // In formation: centred on the point, each worker on its own spot.
                var spots = string.Join(" ", workers.Select(w => w.transform.position));
                var centre = workers.Aggregate(Vector2.zero, (sum, w) => sum + (Vector2)w.transform.position) / workers.Count;
                Assert.True(Vector2.Distance(centre, target) < 1f, $"workers at {spots}, ordered to {target}");
                Assert.All(workers, w => Assert.True(Vector2.Distance(w.transform.position, target) < 5f, $"workers at {spots}"));
                for (var i = 0; i < workers.Count; i++)
                {
                    for (var j = i + 1; j < workers.Count; j++)
                    {
                        Assert.True(Vector2.Distance(workers[i].transform.position, workers[j].transform.position) > 0.4f,
                            $"workers {i} and {j} share a spot at {workers[i].transform.position}");
                    }
                }
            }
        }

        [Fact]
        public void RightClickGivesTheHighestPriorityOrderTheTargetAllows()
        {
            using (var game = new SkirmishGame())
            {
                var workers = Workers(game);

                // A gold mine: mine (before move).
                Order(game, workers[1], new Vector2(11.5f, 3.5f));
                Assert.IsType<ExtractGoldBehavior>(Task(workers[1]));

                // A tree: chop (before move).
                Order(game, workers[2], new Vector2(19, 12));
                Assert.IsType<ExtractWoodBehavior>(Task(workers[2]));

                // A friendly unit is no target for an attack: the order is a move.
                Order(game, workers[3], workers[4].transform.position);
                Assert.IsType<MoveBehavior>(Task(workers[3]));

                // A damaged own building: repair (before move).
                var hall = game.Owned(game.Human).First(e => e.GetComponent<Depository>() != null);
                hall.ChangeHp(-300);
                Order(game, workers[4], hall.transform.position);
                Assert.IsType<RepairBehavior>(Task(workers[4]));

                // An enemy in sight: attack (before move).
                Select(game, workers[0]);
                var enemy = Place(game, Races.Soldier, Ai(), new Vector2(17, 20));
                game.Frames(30);
                var performed = new List<string>();
                UnityEngine.Events.UnityAction<Services.Notification> onPerformed = n =>
                {
                    var v = ((Abilities.AbilityGroupManager.AbilityPerformedParameters)n.UserInfo).Validation;
                    performed.Add(v.Ability.GetType().Name + " " + v.Bag?.TargetObject?.name);
                };
                Services.NotificationCenter.Default.AddObserver(onPerformed, Abilities.AbilityGroupManager.AbilityPerformedNotification);
                game.Play("rclick world " + Fmt(enemy.transform.position));
                game.Frames(2);
                Assert.True(Task(workers[0]) is AttackTargetBehavior, Task(workers[0]) + ", orders performed: " + string.Join(", ", performed));
            }
        }

        [Fact]
        public void AWorkerRepairsADamagedBuildingAndPaysForIt()
        {
            using (var game = new SkirmishGame())
            {
                var worker = Workers(game)[0];
                var hall = game.Owned(game.Human).First(e => e.GetComponent<Depository>() != null);
                var healthy = hall.GetComponent<Entities.Components.Bars.Healthy>();
                hall.ChangeHp(-300);
                var resources = game.Human.GetResources();
                int gold = resources.Gold, wood = resources.Wood;

                Order(game, worker, hall.transform.position);
                game.Frames(900);

                Assert.True(healthy.CurrentHitpoints > 1200, $"hall at {healthy.CurrentHitpoints} hp\n{game.Log}");
                resources = game.Human.GetResources();
                Assert.True(resources.Gold < gold || resources.Wood < wood, $"repair was free: {resources.Gold} gold, {resources.Wood} wood");
            }
        }

        [Fact]
        public void AutoRepairTakesMechanicalUnitsAsTheOrderDoes()
        {
            using (var game = new SkirmishGame())
            {
                var soldier = Place(game, Races.Soldier, game.Human, new Vector2(14, 21));
                var machine = Place(game, Races.Soldier, game.Human, new Vector2(10, 21));
                machine.NatureType = Assemblies.Common.Enums.UnitNatureType.Mechanical;
                soldier.ChangeHp(-100);
                machine.ChangeHp(-100);
                game.Frames(900);

                // The soldier only regenerates a few points; the machine is repaired whole.
                Assert.True(soldier.GetComponent<Entities.Components.Bars.Healthy>().MissingHitpoints > 80, "the soldier was repaired");
                Assert.Equal(0, machine.GetComponent<Entities.Components.Bars.Healthy>().MissingHitpoints);
            }
        }

        internal static List<Entity> Workers(SkirmishGame game) =>
            game.Owned(game.Human).Where(e => e.GetComponent<Worker>() != null).OrderBy(e => e.transform.position.y).ToList();

        internal static global::Player Ai() => Object.FindObjectsOfType<global::Player>().Single(p => p.PlayerName == "Player1");

        /// <summary>A unit made the way the game makes one (UnitProduct.Create), placed on the map.</summary>
        internal static Entity Place(SkirmishGame game, Configuration.Product.UnitProduct product, global::Player owner, Vector2 at)
        {
            var unit = product.Create(owner);
            Map.Default.Place(unit.GetComponent<Placeable>(), at, true);
            return unit;
        }

        /// <summary>Click-selects the unit, then right-clicks the point (each brought into view first).</summary>
        internal static void Order(SkirmishGame game, Entity unit, Vector2 at)
        {
            Select(game, unit);
            LookAt(game, at);
            game.Play("rclick world " + Fmt(at));
            game.Frames(2);
        }

        internal static void Select(SkirmishGame game, Entity unit)
        {
            // Apart from any earlier click, so it is no double click (which selects the type).
            game.Frames(60);
            // Brought into view (above the bottom panel) first, as a player scrolls to it.
            var screen = Camera.main.WorldToScreenPoint(unit.transform.position);
            if (screen.x < 0 || screen.x >= Screen.width || screen.y < 200 || screen.y >= Screen.height)
            {
                LookAt(game, unit.transform.position);
            }

            game.Play("click world " + Fmt(unit.transform.position));
            Assert.Equal(new[] { unit.GetComponent<Selectable>() }, SelectionManager.Default.CurrentSelection.GetSelected().ToArray());
        }

        /// <summary>
        /// The unit's order: its running task, or the order queued behind an auto-attack that stepped in first (the
        /// auto-trigger may run in the frame between the order's dispatch and the unit reading its queue).
        /// </summary>
        internal static ABehavior Task(Entity unit)
        {
            var commanded = unit.GetComponent<Commanded>();
            var current = commanded.GetProcessingTask()?.Behavior;
            var queued = commanded.GetTasks().Select(t => t.Behavior).FirstOrDefault();
            return current is AutoAttackBehavior && queued != null ? queued : current;
        }

        /// <summary>
        /// Centres the camera on a point (as the minimap or a unit portrait does) and rests the mouse in the middle of
        /// the screen, away from the edges that scroll the view, so clicks around the point land on screen.
        /// </summary>
        internal static void LookAt(SkirmishGame game, Vector2 at)
        {
            MainCamera.Default.SetOnPosition(new Vector3(at.x, at.y, -10f), true);
            game.Play("mouse 960 540");
        }

        internal static string Fmt(Vector2 v) => System.FormattableString.Invariant($"{v.x} {v.y}");
    }
}
