using System.Collections.Generic;
using System.Linq;
using Entities.Units;
using Entities.Units.Order;
using Host.Configs;
using Host.Scenes;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// Transport drop (job 62): in the campaign level with the drop, the level's timed flow (DropUnitsFlowUnit) tells the
    /// player's Gunship to drop what it carries, one unit at a time below it.
    /// </summary>
    [Collection("Engine")]
    public class TransportTests
    {
        [Fact]
        public void TheLevelsFlowMakesTheGunshipDropItsUnitsOneByOneBelowIt()
        {
            var level = GameConfigs.Campaigns.GetCampaignLevelIndexTotalIndex(GameConfigs.Campaigns.GetCampaignLevelFromSceneName(CampaignLevelScene.DropLevel));
            using (var game = new CampaignGame(level))
            {
                game.Frames(30);
                var gunship = (Gunship)game.Named(game.Human, "Gunship");
                var carried = new List<Unit>(gunship.Units);
                // Carried: out of play and out of sight until dropped.
                Assert.Equal(new[] { "Knight", "Swordsman" }, carried.Select(u => u.name));
                Assert.All(carried, u => Assert.False(u.gameObject.activeSelf));

                var seen = new List<int>();
                for (var frame = 0; frame < (CampaignLevelScene.DropTime + 3) * 60 && gunship.Units.Count > 0; frame++)
                {
                    game.Frames(1);
                    var dropped = carried.Count(u => u.gameObject.activeSelf);
                    if (seen.Count == 0 || seen.Last() != dropped) seen.Add(dropped);
                }

                game.Frames(2);
                // In list order, never two at once, each placed one below the gunship, in play again and the player's.
                Assert.Equal(new[] { 0, 1, 2 }, seen);
                Assert.Empty(gunship.Units);
                Assert.All(carried, u =>
                {
                    Assert.True(u.Active);
                    Assert.Same(game.Human, u.GetComponent<Entities.Components.Loyal>().Player);
                    Assert.True(Vector2.Distance(u.transform.position, CampaignLevelScene.DropPoint + Vector2.down) < 1.5f, "dropped at " + u.transform.position);
                });
            }
        }
    }
}
