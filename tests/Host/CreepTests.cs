/*
 * Checks the skirmish map's creep camp in a running game. The creeps player and the human are
 * hostile both ways. The camp spawns its creeps close together, and clearing it drops one trophy
 * per creep and a single chest, then brings back a fresh set once its timer runs out. A second
 * test runs the skirmish at ten-fold speed and waits for the AI to attack the camp. Alive and Loot
 * read live units and pickups straight from the scene.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components.Bars;
using Entities.Units;
using Host.Configs;
using Host.Scenes;
using Placeables.Components;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>The skirmish map's creep camp (Host/Scenes/SkirmishMapScene.Creeps.cs): spawn, loot, respawn.</summary>
    [Collection("Engine")]
    public class CreepTests
    {
        [Fact]
        public void CampSpawnsItsCreepsDropsLootOnceWhenClearedAndRespawnsOnItsTimer()
        {
            using (var game = new SkirmishGame())
            {
                // Hostility is checked in both directions, since a relation from one player to
                // another is looked up separately from the reverse.
                var creeps = PlayerManager.Default.GetPlayerByName(SkirmishMapScene.CreepsPlayerName);
                Assert.Equal(Relation.Enemy, PlayerManager.Default.GetRelationBetween(game.Human, creeps));
                Assert.Equal(Relation.Enemy, PlayerManager.Default.GetRelationBetween(creeps, game.Human));

                var first = Alive(game, creeps);
                Assert.Equal(SkirmishMapScene.CampCreeps, first.Count);
                // The square formation around the camp, each slot pushed out by the camp's distance; none on top of another.
                foreach (var creep in first)
                {
                    // Every creep stands within 3 units of the camp centre.
                    Assert.True(Vector2.Distance(creep.transform.position, SkirmishMapScene.Camp) < 3, "creep at " + (Vector2)creep.transform.position);
                }

                // Distinct positions equal to the creep count means no two creeps share a spot.
                Assert.Equal(first.Count, first.Select(c => (Vector2)c.transform.position).Distinct().Count());

                foreach (var creep in first)
                {
                    // A huge negative change kills each creep regardless of its hit points.
                    creep.ChangeHp(-100000);
                }

                // 60 frames let the deaths go through and the loot appear.
                game.Frames(60);
                // Each creep drops its trophy (Creep.Died), the cleared camp its drop list, once.
                Assert.Equal(SkirmishMapScene.CampCreeps, Loot("Fang"));
                Assert.Equal(1, Loot("Chest"));
                Assert.Empty(Alive(game, creeps));

                // Plays until 200 frames short of the respawn timer, counting 60 frames per
                // second; the camp must still be empty, with no second chest.
                game.Frames(60 * SkirmishMapScene.CampRespawnSeconds - 200);
                Assert.Empty(Alive(game, creeps));
                Assert.Equal(1, Loot("Chest"));

                // 300 more frames pass the timer by 100, and a full new set of creeps must exist.
                game.Frames(300);
                var second = Alive(game, creeps);
                Assert.Equal(SkirmishMapScene.CampCreeps, second.Count);
                // None of the new creeps is an old entity, so the respawn creates fresh units.
                Assert.Empty(second.Intersect(first));
                foreach (var creep in second)
                {
                    Assert.True(Vector2.Distance(creep.transform.position, SkirmishMapScene.Camp) < 3, "respawned creep at " + (Vector2)creep.transform.position);
                }

                foreach (var creep in second)
                {
                    creep.ChangeHp(-100000);
                }

                game.Frames(60);
                // Clearing the respawned camp drops a second chest.
                Assert.Equal(2, Loot("Chest"));
            }
        }

        [Fact]
        public void TheSkirmishAiTakesItsFirstSquadToTheCamp()
        {
            using (var game = new SkirmishGame())
            {
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    // Watched at the debug panel's ten-fold speed.
                    ConsoleCommandTests.Console(game, "dbg");
                    // Speed 10 is only reachable once dbg has opened the debug panel.
                    game.Play("ui Speed10Toggle");
                    var creeps = Alive(game, PlayerManager.Default.GetPlayerByName(SkirmishMapScene.CreepsPlayerName));
                    var fought = false;
                    // Checks up to 60 times, every 60 frames, for a creep that is destroyed (null
                    // under Unity's equality) or below its full hit points.
                    for (var i = 0; i < 60 && !fought; i++)
                    {
                        game.Frames(60);
                        fought = creeps.Any(c => c == null || c.GetComponent<Healthy>().CurrentHitpoints < c.GetComponent<Healthy>().MaxHitpoints);
                    }

                    Assert.True(fought, "the camp was never attacked");
                    // At least one AI unit must be within 6 units of the camp, so the attack came
                    // from the AI.
                    Assert.Contains(game.Owned(UnitCommandTests.Ai()), e => e is Unit && Vector2.Distance(e.transform.position, SkirmishMapScene.Camp) < 6);
                }
                finally
                {
                    // The speed toggle changed the physics step; it is reset so later tests run at
                    // 0.02.
                    Time.fixedDeltaTime = 0.02f;
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        /// <summary>
        /// A player's living units only; buildings and dead entities are left out.
        /// </summary>
        private static List<Entity> Alive(SkirmishGame game, Player player) => game.Owned(player).Where(e => e is Unit && e.IsAlive).ToList();

        /// <summary>
        /// Pickups are matched by object name across the whole scene.
        /// </summary>
        private static int Loot(string name) => Object.FindObjectsOfType<Pickable>().Count(p => p.name == name);
    }
}
