/*
 * Places UnitSpawner and UnitClaimer objects into a SkirmishGame by hand and checks, through the
 * units' owners and positions, what they do over a run of frames. The helpers configure each
 * component by the names of its underscore fields, spawn Races.Soldier units straight onto the map
 * and count the human's soldiers by label.
 */
using System.Linq;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Units;
using Host.Configs;
using Maps;
using Objects;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>The map's helper objects that make and hand over units: UnitSpawner and UnitClaimer.</summary>
    [Collection("Engine")]
    public class SpawnerTests
    {
        [Fact]
        public void UnitSpawnerSpawnsOnItsTimerAndSendsTheUnitsOnward()
        {
            using (var game = new SkirmishGame())
            {
                var destination = new Vector2(26, 28);
                // Owned by the human and sent on to (26,28); the timings set in Spawner make it
                // spawn early and again.
                Spawner(new Vector2(20, 24), false).Set("_player", game.Human).Set("_destination", destination);
                // One that needs a caster and has none spawns nothing.
                Spawner(new Vector2(30, 20), true).Set("_player", game.Human);

                var spawned = 0;
                var frames = 0;
                // Polls every five frames, for at most 200, until a soldier appears; exactly one
                // must be found, so the second spawn has not happened yet.
                while (spawned == 0 && frames < 200)
                {
                    game.Frames(5);
                    frames += 5;
                    spawned = Soldiers(game).Count;
                }

                Assert.Equal(1, spawned);
                // Then runs twice the frames the first spawn took plus 50, so a first soldier seen
                // at frame 40 is followed by 130 more frames.
                game.Frames(frames * 2 + 50);
                var soldiers = Soldiers(game);
                Assert.True(soldiers.Count >= 2, "the spawner did not repeat");
                // No soldier within 3 of (30,20) shows that the casterless spawner stayed idle.
                Assert.True(soldiers.All(s => Vector2.Distance(s.transform.position, new Vector2(30, 20)) > 3), "the casterless spawner spawned");
                Assert.True(Vector2.Distance(soldiers.First().transform.position, destination) < 2.5f,
                    "the first unit did not go on: " + (Vector2)soldiers.First().transform.position);
            }
        }

        [Fact]
        public void UnitClaimerHandsOverOnlyUnharmedUnitsInRange()
        {
            using (var game = new SkirmishGame())
            {
                var other = PlayerManager.Default.GetPlayerByName(global::Host.Scenes.SkirmishMapScene.CreepsPlayerName);
                var center = new Vector2(30, 30);
                var unharmed = Soldier(other, center);
                var wounded = Soldier(other, center + new Vector2(1, 0));
                // Offsets of 0, 1 and 8 from the centre against a radius of 3 put two soldiers
                // inside and one outside.
                var far = Soldier(other, center + new Vector2(8, 0));
                var go = new GameObject("Claimer");
                go.transform.position = center;
                go.AddComponent<UnitClaimer>().Set("_originalOwner", other).Set("_newOwner", game.Human).Set("_radius", 3f);
                game.Frames(10);
                // The wound comes after ten frames, and the wounded soldier must still be the
                // creeps' after 150 more.
                wounded.GetComponent<Healthy>().ChangeHitpoints(-1);

                game.Frames(150);

                Assert.Same(game.Human, unharmed.GetComponent<Loyal>().Player);
                Assert.Same(other, wounded.GetComponent<Loyal>().Player);
                Assert.Same(other, far.GetComponent<Loyal>().Player);
            }
        }

        private static UnitSpawner Spawner(Vector2 position, bool requiresCaster)
        {
            var go = new GameObject("Spawner");
            go.transform.position = position;
            // Initial delay and pause of 1, no micro delay and repeat on make the spawner produce
            // soldiers again and again within the test's frame budget.
            return go.AddComponent<UnitSpawner>().Set("_spawn", Races.Soldier).Set("_requiresCaster", requiresCaster)
                .Set("_spawnInitialDelay", 1).Set("_spawnPause", 1).Set("_microDelayMiliseconds", 0).Set("_repeat", true);
        }

        private static Unit Soldier(Player player, Vector2 position)
        {
            var unit = Races.Soldier.Create(player);
            Map.Default.Place(unit, position, true);
            return unit;
        }

        private static System.Collections.Generic.List<Unit> Soldiers(SkirmishGame game) =>
            game.Owned(game.Human).OfType<Unit>().Where(u => u.Name == Races.Soldier.Label).ToList();
    }
}
