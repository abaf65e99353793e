using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Units;
using Entities.Units.Order;
using EventManagement.Flows;
using EventManagement.Flows.Behavioral;
using Host.Configs;
using Maps;
using Placeables;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// Transport drop (job 62): a campaign flow's DropUnitsFlowUnit tells the listed gunships to drop what they carry,
    /// one unit at a time below the gunship, and passes over units that are not gunships.
    /// </summary>
    [Collection("Engine")]
    public class TransportTests
    {
        private static Unit Place(Configuration.Product.UnitProduct product, Player owner, Vector2 at)
        {
            var unit = (Unit)product.Create(owner);
            Map.Default.Place(unit.GetComponent<Placeable>(), at, true);
            return unit;
        }

        [Fact]
        public void AFlowMakesTheGunshipDropItsUnitsOneByOneBelowIt()
        {
            using (var game = new CampaignGame())
            {
                game.Frames(30);
                var at = new Vector2(20, 16);
                var gunship = (Gunship)Place(Races.Gunship, game.Human, at);
                var carried = new List<Unit>();
                for (var i = 0; i < 2; i++)
                {
                    // Carried: out of play and out of sight until dropped.
                    var soldier = Place(Races.Soldier, game.Human, new Vector2(30 + 2 * i, 30));
                    soldier.SetActive(false);
                    soldier.gameObject.SetActive(false);
                    carried.Add(soldier);
                }

                gunship.Units.AddRange(carried);
                var captain = (Unit)game.Named(game.Human, "Captain");
                var go = new GameObject("DropFlow");
                var flow = go.AddComponent<Flow>();
                flow.StartOn = KeyCode.G;
                var drop = go.AddComponent<DropUnitsFlowUnit>();
                drop.UnitTrigger = FlowUnitTrigger.FlowStart;
                drop.Unit.Add(captain);
                drop.Unit.Add(gunship);
                game.Frames(1);
                var captainAt = captain.transform.position;

                game.Play("key G");
                var seen = new List<int>();
                for (var frame = 0; frame < 300 && gunship.Units.Count > 0; frame++)
                {
                    game.Frames(1);
                    var dropped = carried.Count(u => u.gameObject.activeSelf);
                    if (seen.Count == 0 || seen.Last() != dropped) seen.Add(dropped);
                }

                game.Frames(2);
                // In list order, never two at once, each placed one below the gunship, in play again.
                Assert.Equal(new[] { 0, 1, 2 }, seen);
                Assert.Empty(gunship.Units);
                Assert.All(carried, u =>
                {
                    Assert.True(u.Active);
                    Assert.True(Vector2.Distance(u.transform.position, at + Vector2.down) < 1.5f, "dropped at " + u.transform.position);
                });
                // The captain, no gunship, is left as it was.
                Assert.Equal(captainAt, captain.transform.position);
            }
        }
    }
}
