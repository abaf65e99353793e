/*
 * Checks gathering in a skirmish from order to deposit. The test listens for the depository's
 * deposit notification and orders two workers, through helpers from UnitCommandTests, to a gold
 * mine point and a tree point. It then steps frames until the first deposit, checks the floating
 * "+10" text at that moment, and finishes a fixed budget of 1500 frames. Finally the human's
 * deposits must include a full gold load and a full wood load and must account exactly for the
 * change in the human's stock.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Services;
using Supplies;
using UnityEngine.Events;
using Xunit;
using static Tests.Host.UnitCommandTests;
using Vector2 = UnityEngine.Vector2;

namespace Tests.Host
{
    /// <summary>Workers sent to a gold mine and a tree bring loads back to the town hall (jobs 55, 56, 57).</summary>
    [Collection("Engine")]
    public class EconomyOrderTests
    {
        [Fact]
        public void WorkersMineGoldAndChopWoodAndDepositTheirLoads()
        {
            using (var game = new SkirmishGame())
            {
                var deposits = new List<ResourcesDepositedParameters>();
                // Each deposit notification carries a ResourcesDepositedParameters as its
                // UserInfo.
                UnityAction<Notification> onDeposit = n => deposits.Add((ResourcesDepositedParameters)n.UserInfo);
                NotificationCenter.Default.AddObserver(onDeposit, Depository.ResourceDepositedNotification);
                try
                {
                    var workers = Workers(game);
                    var start = game.Human.GetResources();
                    int gold = start.Gold, wood = start.Wood;

                    Order(game, workers[0], new Vector2(11.5f, 3.5f));
                    Order(game, workers[1], new Vector2(19, 12));
                    // The first load shows its amount rising over the worker.
                    var frames = 0;
                    for (; frames < 1500 && deposits.Count == 0; frames++)
                    {
                        game.Frames(1);
                    }

                    var flash = Assert.Single(UnityEngine.Object.FindObjectsOfType<UI.Elements.WorldFlashText>());
                    Assert.Matches("^(Gold|Wood) \\+10$", flash.GetComponent<UnityEngine.UI.Text>().text);
                    game.Frames(1500 - frames);

                    // Only the human's positive deposits count; deposits by other players are
                    // ignored.
                    var mine = deposits.Where(d => d.Player == game.Human && d.Amount > 0).ToList();
                    var now = game.Human.GetResources();
                    // Full loads of 10 (the resources' capacity), no upkeep taken at 5 workers.
                    Assert.Contains(mine, d => d.ResourceType == EResourceType.Gold && d.Amount == 10);
                    Assert.Contains(mine, d => d.ResourceType == EResourceType.Wood && d.Amount == 10);
                    // Stock must equal the start plus every deposit of that type. A start of 500
                    // gold with two gold loads of 10 must read 520.
                    Assert.Equal(gold + mine.Where(d => d.ResourceType == EResourceType.Gold).Sum(d => d.Amount), now.Gold);
                    Assert.Equal(wood + mine.Where(d => d.ResourceType == EResourceType.Wood).Sum(d => d.Amount), now.Wood);
                }
                finally
                {
                    // The observer is removed even on failure, so it never collects deposits from
                    // later tests.
                    NotificationCenter.Default.RemoveObserver(onDeposit);
                }
            }
        }
    }
}
