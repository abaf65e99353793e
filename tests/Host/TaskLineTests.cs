using System.Collections.Generic;
using System.Linq;
using Host.Configs;
using Services;
using UnityEngine;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>
    /// Flags and task lines (job 89): the selected own unit's orders shown as flags by its TaskVisualizer, taken back to
    /// the pool when it is deselected.
    /// </summary>
    [Collection("Engine")]
    public class TaskLineTests
    {
        private const int GuardSlot = 4;

        private static List<Vector2> ShownFlags() =>
            Object.FindObjectsOfType<Flag>().Where(f => f.gameObject.activeInHierarchy).Select(f => (Vector2)f.transform.position).ToList();

        private static void AssertFlagsAt(params Vector2[] points)
        {
            var flags = ShownFlags();
            Assert.True(points.Length == flags.Count, "flags at " + string.Join(" ", flags));
            Assert.All(points, p => Assert.True(flags.Any(f => Vector2.Distance(f, p) < 0.5f), $"no flag at {p}: flags at " + string.Join(" ", flags)));
        }

        [Fact]
        public void QueuedOrdersAndAGuardPatrolShowFlagsWhileTheUnitIsSelected()
        {
            using (var game = new SkirmishGame())
            {
                var worker = Workers(game)[2];
                LookAt(game, new Vector2(12, 22));
                Select(game, worker);
                // An order running, two more queued with Shift: a flag on each queued order.
                var second = new Vector2(6, 25);
                var third = new Vector2(18, 25);
                game.Play("rclick world 2 28");
                game.Play("key down LeftShift", "rclick world " + Fmt(second), "rclick world " + Fmt(third), "key up LeftShift");
                game.Frames(20);
                AssertFlagsAt(second, third);

                // Another unit selected: the flags go back to the pool; selected again: shown again.
                Select(game, Workers(game).First(w => w != worker));
                Assert.Empty(ShownFlags());
                Select(game, worker);
                AssertFlagsAt(second, third);

                // A soldier on guard: a flag on its post and on the guarded point, none for the worker it replaced.
                var post = new Vector2(16, 26);
                var point = new Vector2(24, 26);
                var soldier = Place(game, Races.Soldier, game.Human, post);
                LookAt(game, new Vector2(20, 29));
                game.Frames(30);
                Select(game, soldier);
                game.Play(CommandCardTests.Cell(GuardSlot), "click world " + Fmt(point));
                game.Frames(20);
                AssertFlagsAt(post, point);
            }
        }
    }
}
