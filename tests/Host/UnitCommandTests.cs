using System.Linq;
using Control;
using Entities.Components;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    [Collection("Engine")]
    public class UnitCommandTests
    {
        [Fact]
        public void ClickSelectsAWorkerAndRightClickMovesIt()
        {
            using (var game = new SkirmishGame())
            {
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                Vector2 start = worker.transform.position;
                game.Play("click world " + Fmt(start));
                Assert.Contains(worker.GetComponent<Selectable>(), SelectionManager.Default.CurrentSelection.GetSelected());

                var target = start + new Vector2(6, 0);
                game.Play("rclick world " + Fmt(target));
                game.Frames(600);
                Assert.True(Vector2.Distance(worker.transform.position, target) < 1.5f,
                    $"worker at {worker.transform.position}, ordered to {target}\n{game.Log}");
            }
        }

        private static string Fmt(Vector2 v) => System.FormattableString.Invariant($"{v.x} {v.y}");
    }
}
