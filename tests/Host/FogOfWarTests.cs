using System.Linq;
using Entities.Components;
using Fow;
using Host.Configs;
using Maps;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>Fog of war on the skirmish map: the human's sight clears fog, enemy units hide in it, and it can be turned off.</summary>
    [Collection("Engine")]
    public class FogOfWarTests
    {
        [Fact]
        public void SightClearsFogAndEnemiesInFogStayHidden()
        {
            using (var game = new SkirmishGame())
            {
                var fog = FogOfWar.Default;
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
                game.Frames(30);
                // The human's base is seen; the far side of the map is still unexplored; the AI sees its own base only.
                Assert.False(fog.IsInPartialFog(new Vector2(12, 18), 0));
                Assert.True(fog.IsInCompleteFog(new Vector2(30, 12), 0));
                Assert.True(fog.IsInCompleteFog(new Vector2(52, 52), 0));
                var aiGroup = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var enemy = Races.Soldier.Create(aiGroup);
                Map.Default.Place(enemy, new Vector2(30, 12), true);
                game.Frames(30);
                var hideAble = enemy.GetComponent<HideAble>();
                var body = enemy.GetComponent<SpriteRenderer>();
                Assert.NotEqual(0, enemy.GetComponent<FogOfWarUnit>().FogGroup);
                Assert.True(hideAble.IsHidden(0), "enemy at " + (Vector2)enemy.transform.position + " worker at " + (Vector2)worker.transform.position);
                Assert.False(body.enabled, "an enemy in the fog is drawn");

                // The worker walks up to it: the fog clears and the enemy shows.
                game.Play("click world " + Fmt(worker.transform.position), "rclick world 25 13");
                game.Frames(500);
                Assert.False(fog.IsInPartialFog(new Vector2(30, 12), 0));
                Assert.False(hideAble.IsHidden(0));
                Assert.True(body.enabled, "an enemy in sight is not drawn");

                // Walking away leaves the spot explored: it fades back to partial fog, never to unexplored.
                game.Play("rclick world 12 18");
                game.Frames(600);
                Assert.True(fog.IsInPartialFog(new Vector2(30, 12), 0));
                Assert.False(fog.IsInCompleteFog(new Vector2(30, 12), 0));

                // With the fog off, every unit shows.
                fog.enabled = false;
                game.Frames(2);
                Assert.False(hideAble.IsHidden(0));
                Assert.True(body.enabled);
            }
        }

        private static string Fmt(Vector2 v) => System.FormattableString.Invariant($"{v.x} {v.y}");
    }
}
