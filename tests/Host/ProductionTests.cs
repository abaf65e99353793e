using System.Linq;
using Control;
using Entities.Components;
using Services;
using Supplies;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests.Host
{
    /// <summary>Production at a building through its command card: training, the queue, costs and refunds.</summary>
    [Collection("Engine")]
    public class ProductionTests
    {
        private const int ProduceSlot = 0;
        private static readonly Vector2 TownHall = new Vector2(12, 12);

        [Fact]
        public void TheTownHallTrainsAPaidPeasantAndHoldsFivePlusOne()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var created = 0;
                UnityAction<Notification> onCreated = n => created++;
                NotificationCenter.Default.AddObserver(onCreated, "UnitProduct.UnitCreatedNotification");
                try
                {
                    game.Play("click world " + CommandCardTests.Fmt(TownHall));
                    var hall = SelectionManager.Default.CurrentSelection.GetSelected().Single().GetComponent<Production>();
                    Assert.Equal("ProducePeasant", CommandCardTests.CardAbility(ProduceSlot));
                    var peasants = game.Owned(player).Count(e => e.GetComponent<Worker>() != null);

                    // Seven clicks: one in progress and five queued are paid, the seventh is refused.
                    for (var i = 0; i < 7; i++)
                    {
                        game.Play(CommandCardTests.Cell(ProduceSlot));
                    }

                    Assert.True(hall.IsProcessingTask());
                    Assert.Equal(5, hall.GetTasks().Count());
                    Assert.Equal(500 - 6 * 50, player.GetResourceStat(EResourceType.Gold));

                    // Escape with the hall selected cancels the peasant in progress and refunds it.
                    game.Play("key Escape");
                    Assert.Equal(500 - 5 * 50, player.GetResourceStat(EResourceType.Gold));

                    // 12 s a peasant: the next one appears by the hall.
                    game.Frames(800);
                    Assert.True(created >= 1, game.Log.ToString());
                    Assert.Equal(peasants + 1, game.Owned(player).Count(e => e.GetComponent<Worker>() != null));
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onCreated, "UnitProduct.UnitCreatedNotification");
                }
            }
        }
    }
}
