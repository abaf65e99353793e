/*
 * Runs two skirmish scenarios and follows gold and wood through the deposit notifications that
 * depositories post. Each test registers an observer on NotificationCenter.Default and removes it
 * in finally, so no observer outlives its test. The first test sends two workers out, waits for
 * the first deposit and its flash text, and then compares the player's totals with the sum of the
 * recorded deposits. The second builds a farther Town Hall, hands an idle worker a load of gold,
 * and checks that the load lands at the hall the worker was ordered to. Workers, Order and Task
 * come from UnitCommandTests through the static import.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Buildings;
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
                // Every deposit is recorded, whoever made it. The list is filtered to the human
                // player later.
                UnityAction<Notification> onDeposit = n => deposits.Add((ResourcesDepositedParameters)n.UserInfo);
                NotificationCenter.Default.AddObserver(onDeposit, Depository.ResourceDepositedNotification);
                try
                {
                    var workers = Workers(game);
                    var start = game.Human.GetResources();
                    int gold = start.Gold, wood = start.Wood;

                    // Between them, the two orders must yield both a gold and a wood deposit,
                    // since both are asserted below.
                    Order(game, workers[0], new Vector2(11.5f, 3.5f));
                    Order(game, workers[1], new Vector2(19, 12));
                    // The first load shows its amount rising over the worker.
                    var frames = 0;
                    // The count of frames to the first deposit is kept so that the whole run stays
                    // at 1500 frames. For example, a first deposit at frame 400 leaves 1100 frames
                    // to play.
                    for (; frames < 1500 && deposits.Count == 0; frames++)
                    {
                        game.Frames(1);
                    }

                    // Exactly one flash text may be on screen at the moment of the first deposit.
                    var flash = Assert.Single(UnityEngine.Object.FindObjectsOfType<UI.Elements.WorldFlashText>());
                    Assert.Matches("^(Gold|Wood) \\+10$", flash.GetComponent<UnityEngine.UI.Text>().text);
                    game.Frames(1500 - frames);

                    // Only the human's deposits with a positive amount are counted.
                    var mine = deposits.Where(d => d.Player == game.Human && d.Amount > 0).ToList();
                    var now = game.Human.GetResources();
                    // Full loads of 10 (the resources' capacity), no upkeep taken at 5 workers.
                    Assert.Contains(mine, d => d.ResourceType == EResourceType.Gold && d.Amount == 10);
                    Assert.Contains(mine, d => d.ResourceType == EResourceType.Wood && d.Amount == 10);
                    // The totals must equal the start plus the deposits, so nothing else may add
                    // to or take from them during the run.
                    Assert.Equal(gold + mine.Where(d => d.ResourceType == EResourceType.Gold).Sum(d => d.Amount), now.Gold);
                    Assert.Equal(wood + mine.Where(d => d.ResourceType == EResourceType.Wood).Sum(d => d.Amount), now.Wood);
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onDeposit);
                }
            }
        }

        [Fact]
        public void AWorkerCarryingGoldTakesItToTheDepositoryItIsOrderedTo()
        {
            using (var game = new SkirmishGame())
            {
                // A second Town Hall, farther from the worker than the first.
                var hall = game.Owned(game.Human).Single(e => e.GetComponent<Depository>() != null);
                var townHall = global::Host.Configs.Races.MainBuilding;
                var buildTime = townHall.BuildTime;
                Entity far;
                try
                {
                    // Build time 1 gets the second hall finished within the 900-frame wait. The
                    // finally block restores the configured value.
                    townHall.BuildTime = 1;
                    SpellTests.Build(game, townHall, 0, SpellTests.Site);
                    far = CommandCardTests.WaitFor(game, 900, () => game.Owned(game.Human)
                        .FirstOrDefault(e => e != hall && e.GetComponent<Depository>() != null && !(e is BuildingConstruction)));
                }
                finally
                {
                    townHall.BuildTime = buildTime;
                }

                // The idle worker (no task) nearest the original hall is chosen. The next
                // assertion confirms that hall is closer than the new one, so a deposit at the new
                // hall shows the order was followed rather than the nearest depository.
                var worker = Workers(game).Where(w => Task(w) == null)
                    .OrderBy(w => Vector2.Distance(w.transform.position, hall.transform.position)).First();
                Assert.True(Vector2.Distance(worker.transform.position, hall.transform.position) < Vector2.Distance(worker.transform.position, far.transform.position));
                // The 10 gold is given directly, so the worker is already carrying a load when
                // ordered.
                worker.GetComponent<ResourceCollector>().AddResourceCarrying(EResourceType.Gold, 10);
                var depositories = new List<object>();
                UnityAction<Notification> onDeposit = n =>
                {
                    // Only the sender of the human's deposits is recorded, which is the Depository
                    // component compared below.
                    if (((ResourcesDepositedParameters)n.UserInfo).Player == game.Human) depositories.Add(n.Sender);
                };
                NotificationCenter.Default.AddObserver(onDeposit, Depository.ResourceDepositedNotification);
                try
                {
                    Order(game, worker, far.transform.position);
                    CommandCardTests.WaitFor(game, 1200, () => depositories.FirstOrDefault());
                    // Distinct lets repeated deposits at the far hall pass, while any deposit at
                    // the near hall fails.
                    Assert.Equal(new object[] { far.GetComponent<Depository>() }, depositories.Distinct());
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onDeposit);
                }
            }
        }
    }
}
