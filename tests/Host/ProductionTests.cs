/*
 * Tests production at the human's starting hall in a skirmish game. Each test sends input strings
 * through game.Play, then checks the selected building's Production queue, the player's gold,
 * wood, tier and income, unit counts, armour and the UI text. Races is static and shared, so tests
 * that shorten build times save the old values and put them back in finally. Notification
 * observers are removed in finally for the same reason. Train and WaitUntil poll the game frame by
 * frame. Income and SpawnSoldiers set up and measure the upkeep penalty.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Abilities;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Host.Configs;
using Maps;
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
        /// <summary>
        /// Command card cell indices for CommandCardTests.Cell and CardAbility; each test first
        /// asserts which ability a cell holds, so a changed card layout fails early.
        /// </summary>
        private const int ProduceSlot = 0;
        private const int RallySlot = 8;
        private const int ArmorSlot = 3;
        private const int TierSlot = 4;
        private static readonly Vector2 GoldMine = new Vector2(12, 4);
        /// <summary>
        /// The human's starting hall on the skirmish map; clicking this point selects it.
        /// </summary>
        private static readonly Vector2 TownHall = new Vector2(12, 12);

        [Fact]
        public void TheTownHallTrainsAPaidPeasantAndHoldsFivePlusOne()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var created = 0;
                // NotificationCenter.Default is global, so this closure over a local is removed in
                // finally; otherwise it would keep counting during later tests.
                UnityAction<Notification> onCreated = n => created++;
                NotificationCenter.Default.AddObserver(onCreated, "UnitProduct.UnitCreatedNotification");
                try
                {
                    game.Play("click world " + CommandCardTests.Fmt(TownHall));
                    var hall = SelectionManager.Default.CurrentSelection.GetSelected().Single().GetComponent<Production>();
                    Assert.Equal("ProducePeasant", CommandCardTests.CardAbility(ProduceSlot));
                    // Worker count before training, so the final check asks for exactly one new
                    // peasant.
                    var peasants = game.Owned(player).Count(e => e.GetComponent<Worker>() != null);

                    // Seven clicks: one in progress and five queued are paid, the seventh is refused.
                    for (var i = 0; i < 7; i++)
                    {
                        // Seven clicks at 50 gold each from 500: six are charged, leaving 500 -
                        // 300 = 200, and the seventh only shows the message.
                        game.Play(CommandCardTests.Cell(ProduceSlot));
                    }

                    // The peasant in progress is not part of GetTasks, so five queued plus one in
                    // progress accounts for all six paid clicks.
                    Assert.True(hall.IsProcessingTask());
                    Assert.Equal(5, hall.GetTasks().Count());
                    Assert.Equal(500 - 6 * 50, player.GetResourceStat(EResourceType.Gold));
                    Assert.Equal("Queue is full", InGameUiTests.Text("MessageContainer/Text"));

                    // Escape with the hall selected cancels the peasant in progress and refunds it.
                    game.Play("key Escape");
                    // Only the cancelled peasant is refunded: 200 + 50 = 250, which is 500 - 5 *
                    // 50.
                    Assert.Equal(500 - 5 * 50, player.GetResourceStat(EResourceType.Gold));

                    // 12 s a peasant: the next one appears by the hall.
                    game.Frames(800);
                    // Any number of creations passes; the game log is the failure message to help
                    // diagnose a stall.
                    Assert.True(created >= 1, game.Log.ToString());
                    // The cancelled peasant never appears, so only the next queued one has
                    // finished by now.
                    Assert.Equal(peasants + 1, game.Owned(player).Count(e => e.GetComponent<Worker>() != null));
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onCreated, "UnitProduct.UnitCreatedNotification");
                }
            }
        }
            [Fact]
        public void NewPeasantsWalkToTheRallyPointSetByHotkeyOrButton()
        {
            // Races.Build() runs before BuildTime is read, so the value saved for restoring is the
            // built one.
            Races.Build();
            var buildTime = Races.Worker.BuildTime;
            // A one-unit build time lets Train's 300-frame wait find the peasant; Races is static,
            // so the finally block puts the old value back.
            Races.Worker.BuildTime = 1;
            try
            {
                using (var game = new SkirmishGame())
                {
                    var player = game.Human;
                    game.Play("click world " + CommandCardTests.Fmt(TownHall));
                    Assert.Equal("Abilities.SetRallyPointAbility", CommandCardTests.CardAbility(RallySlot));

                    // The hotkey arms it, a click on open ground sets it and shows its flag; the next peasant walks there.
                    var rally = new Vector2(20, 17);
                    game.Play("key Y");
                    // The hotkey only arms the ability as the active group; nothing is set until
                    // the world click.
                    Assert.Equal("Abilities.SetRallyPointAbility", AbilityGroupManager.Default.ActiveAbilityGroup?.Ability.Identifier);
                    game.Play("click world " + CommandCardTests.Fmt(rally));
                    // The click sets the point and disarms the ability, so a later click is an
                    // ordinary one.
                    Assert.Null(AbilityGroupManager.Default.ActiveAbilityGroup);
                    game.Frames(30);
                    // The flag must be active and within half a unit of the clicked point.
                    Assert.Contains(Object.FindObjectsOfType<Flag>(), f => f.gameObject.activeInHierarchy && Vector2.Distance(f.transform.position, rally) < 0.5f);
                    var first = Train(game, player);
                    // The peasant has to come within 1.5 units, not reach the exact point, within
                    // at most 600 frames.
                    Assert.True(WaitUntil(game, 600, () => Vector2.Distance(first.transform.position, rally) < 1.5f),
                        "the peasant stopped at " + first.transform.position);

                    // The button arms it too, and a new point replaces the old one.
                    var second = new Vector2(5, 16);
                    // Play runs its inputs in order: the button arms the ability, then the click
                    // places the new point.
                    game.Play(CommandCardTests.Cell(RallySlot), "click world " + CommandCardTests.Fmt(second));
                    var next = Train(game, player);
                    Assert.True(WaitUntil(game, 600, () => Vector2.Distance(next.transform.position, second) < 1.5f),
                        "the peasant stopped at " + next.transform.position);
                }
            }
            finally
            {
                Races.Worker.BuildTime = buildTime;
            }
        }

        /// <summary>Trains one peasant at the selected Town Hall and returns it once it stands outside.</summary>
        private static Entity Train(SkirmishGame game, Player player)
        {
            // Snapshot of the player's entities, so any worker outside it is the newly trained
            // one.
            var before = new HashSet<Entity>(game.Owned(player));
            game.Play(CommandCardTests.Cell(ProduceSlot));
            // WaitFor keeps checking for up to 300 frames; null means no new worker appeared.
            var peasant = CommandCardTests.WaitFor(game, 300, () => game.Owned(player).FirstOrDefault(e => !before.Contains(e) && e.GetComponent<Worker>() != null));
            Assert.True(peasant != null, game.Log.ToString());
            game.Frames(2);
            return peasant;
        }

        /// <summary>
        /// Checks done every 10 frames, so a limit that is not a multiple of 10 rounds up. For
        /// example, 600 allows at most 60 checks. The final done() call means a condition met on
        /// the last step still counts.
        /// </summary>
        private static bool WaitUntil(SkirmishGame game, int frames, System.Func<bool> done)
        {
            for (var i = 0; i < frames && !done(); i += 10)
            {
                game.Frames(10);
            }

            return done();
        }

        [Fact]
        public void IncomeLosesAQuarterFromSixtyPercentUpkeepAndAHalfFromEightyFive()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                // The penalties below are fractions of this 120 limit.
                Assert.Equal(120, player.UpkeepLimit);

                // Five peasants (1 each) and 33 swordsmen (2 each): 71 of 120 is 59%, no penalty yet.
                SpawnSoldiers(player, 33);
                // 5 peasants plus 33 soldiers at 2 each is 71 of 120, about 59%, so 100 gold comes
                // in whole.
                Assert.Equal(100, Income(player, 100, UpkeepLevel.None));
                SpawnSoldiers(player, 1);
                // One more soldier gives 73 of 120, about 61%, and 100 becomes 75.
                Assert.Equal(75, Income(player, 100, UpkeepLevel.Low));
                // 101 is 84%, still a quarter; 103 is 85%, a half.
                SpawnSoldiers(player, 14);
                // Fourteen more soldiers give 101 of 120, about 84%, still in the Low band.
                Assert.Equal(75, Income(player, 100, UpkeepLevel.Low));
                SpawnSoldiers(player, 1);
                // One more gives 103 of 120, about 86%, so half is kept.
                Assert.Equal(50, Income(player, 100, UpkeepLevel.High));
                // The High level halves small amounts too: 10 becomes 5.
                Assert.Equal(5, Income(player, 10, UpkeepLevel.High));
            }
        }

        [Fact]
        public void BotIncomeIsRaisedByAThirdOnMediumAndByThreeFifthsOnHard()
        {
            // Levels 1 to 3 map 10 gold to 10, 13 and 16: a third more on 10 is 13.33, kept as 13,
            // and three fifths more is 16.
            foreach (var (intelligence, expected) in new[] { (1, 10), (2, 13), (3, 16) })
            {
                using (var game = new SkirmishGame(aiIntelligence: intelligence))
                {
                    // The bot is the only player in the Blue stats group.
                    var bot = Object.FindObjectsOfType<Player>().Single(p => p.StatsGroup == "Blue");
                    Assert.Equal(expected, Income(bot, 10, UpkeepLevel.None));
                }
            }
        }

        [Fact]
        public void TheTownHallResearchesArmourForOldAndNewUnitsAndRisesToAKeep()
        {
            Races.Build();
            // All three build times are saved as one tuple and restored together by deconstruction
            // in finally.
            var times = (Races.ArmorUpgrade.BuildTime, Races.TierUpgrade.BuildTime, Races.Worker.BuildTime);
            Races.ArmorUpgrade.BuildTime = 1;
            Races.TierUpgrade.BuildTime = 1;
            Races.Worker.BuildTime = 1;
            try
            {
                using (var game = new SkirmishGame())
                {
                    var player = game.Human;
                    var peasant = game.Owned(player).First(e => e.GetComponent<Worker>() != null);
                    game.Play("click world " + CommandCardTests.Fmt(TownHall));
                    // The hall's Entity is read here rather than its Production, because the test
                    // checks its Armor.
                    var hall = SelectionManager.Default.CurrentSelection.GetSelected().Single().GetComponent<Entity>();
                    Assert.Equal("ProduceIronPlating", CommandCardTests.CardAbility(ArmorSlot));
                    Assert.Equal("ProduceKeep", CommandCardTests.CardAbility(TierSlot));
                    var gold = player.GetResourceStat(EResourceType.Gold);
                    var wood = player.GetResourceStat(EResourceType.Wood);
                    var tier = player.Tier;

                    // Both are paid when queued; the plating (hotkey I) reaches every unit and building the player has.
                    game.Play("key I", CommandCardTests.Cell(TierSlot));
                    // These are the combined costs of both queued researches, taken at queue time
                    // before either finishes.
                    Assert.Equal(gold - 300, player.GetResourceStat(EResourceType.Gold));
                    Assert.Equal(wood - 150, player.GetResourceStat(EResourceType.Wood));
                    // Only the tier rise is awaited; the plating, queued first, is checked
                    // straight after.
                    Assert.True(WaitUntil(game, 300, () => player.Tier == 2), "tier " + player.Tier);
                    // The tier taken before queueing was below 2, so the rise came from the Keep.
                    Assert.True(tier < 2);
                    // Peasant armour with the plating applied to a unit that already existed.
                    Assert.Equal(3f, peasant.Armor.GetModifiedValue());
                    // The plating also raises buildings: the hall's modified armour is 4.
                    Assert.Equal(4f, hall.Armor.GetModifiedValue());

                    // Researched, neither is offered again; a peasant trained afterwards has the plating too.
                    Assert.NotEqual("ProduceIronPlating", CommandCardTests.CardAbility(ArmorSlot));
                    Assert.NotEqual("ProduceKeep", CommandCardTests.CardAbility(TierSlot));
                    // Worker BuildTime is still 1 here, so Train finishes within its wait.
                    var trained = Train(game, player);
                    Assert.Equal(3f, trained.Armor.GetModifiedValue());
                }
            }
            finally
            {
                (Races.ArmorUpgrade.BuildTime, Races.TierUpgrade.BuildTime, Races.Worker.BuildTime) = times;
            }
        }

        [Fact]
        public void UpgradeAllResearchesTheGlobalUpgradesOfTheActivePlayerOnly()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var bot = Object.FindObjectsOfType<Player>().Single(p => p.StatsGroup == "Blue");
                var gold = player.GetResourceStat(EResourceType.Gold);
                // The console command takes effect at once, with no frames run.
                ConsoleCommandTests.Console(game, "upgradeall");

                // Free and at once: the plating (Global research) is done; the Keep (researched at the hall) is not.
                Assert.True(Races.ArmorUpgrade.IsProduced(player));
                // Only Global research is granted; the Keep is researched at the hall, so it stays
                // unproduced.
                Assert.False(Races.TierUpgrade.IsProduced(player));
                // The bot does not get the plating.
                Assert.False(Races.ArmorUpgrade.IsProduced(bot));
                // The research is free: gold is unchanged.
                Assert.Equal(gold, player.GetResourceStat(EResourceType.Gold));
                // Every existing worker of the player already has the plated armour of 3.
                Assert.All(game.Owned(player).Where(e => e.GetComponent<Worker>() != null), e => Assert.Equal(3f, e.Armor.GetModifiedValue()));
            }
        }

        [Fact]
        public void TrainingIsRefusedWithNotEnoughFoodWhenThePopulationIsFull()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var messages = new List<string>();
                // Records each shown message's text; a payload that is not a UIMessage is recorded
                // as null.
                UnityAction<Notification> onMessage = n => messages.Add((n.UserInfo as UI.BottomPanel.MessagesPanel.UIMessage)?.Text);
                NotificationCenter.Default.AddObserver(onMessage, "MessageContainer.ShowMessageNotification");
                try
                {
                    // The hall feeds 10: five more peasants fill it.
                    for (var i = 0; i < 5; i++)
                    {
                        // Five placed workers plus the starting ones use all the food the hall
                        // gives.
                        Map.Default.Place(Races.Worker.Create(player), new Vector2(30 + i, 20), true);
                    }

                    // Two frames pass before population is read.
                    game.Frames(2);
                    Assert.Equal(0, player.GetAvailablePopulation());
                    game.Play("click world " + CommandCardTests.Fmt(TownHall));
                    var hall = SelectionManager.Default.CurrentSelection.GetSelected().Single().GetComponent<Production>();
                    var gold = player.GetResourceStat(EResourceType.Gold);
                    // This click must be refused before any payment.
                    game.Play(CommandCardTests.Cell(ProduceSlot));

                    Assert.Contains("Not enough food", messages);
                    // The bottom panel shows it, with the hall's name, and the low-food sound plays.
                    Assert.Equal("Not enough food", InGameUiTests.Text("MessageContainer/Text"));
                    Assert.Equal("Town Hall", InGameUiTests.Text("MessageContainer/Author"));
                    // Single requires exactly one generic source to be playing, and it must be the
                    // low-food clip.
                    Assert.Equal("FoodIsLowOrder", Object.FindObjectOfType<GlobalAudio>().GenericSources.Single(a => a.isPlaying).clip.name);
                    // The refusal leaves nothing in progress, nothing queued and the gold
                    // unchanged.
                    Assert.False(hall.IsProcessingTask());
                    Assert.Empty(hall.GetTasks());
                    Assert.Equal(gold, player.GetResourceStat(EResourceType.Gold));
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onMessage, "MessageContainer.ShowMessageNotification");
                }
            }
        }

        /// <summary>
        /// Returns the gold actually credited and asserts the upkeep level AddResource reports. For
        /// example, 100 at Low adds 75.
        /// </summary>
        private static int Income(Player player, int amount, UpkeepLevel level)
        {
            var before = player.GetResourceStat(EResourceType.Gold);
            player.AddResource(EResourceType.Gold, amount, out var actual);
            Assert.Equal(level, actual);
            return player.GetResourceStat(EResourceType.Gold) - before;
        }

        private static void SpawnSoldiers(Player player, int count)
        {
            for (var i = 0; i < count; i++)
            {
                var unit = Races.Soldier.Create(player);
                // Places soldiers eight to a row from (30, 20). A batch is shifted in y by count %
                // 3 * 4, which is 0, 4 or 8: a batch of 14 starts at y = 28.
                Map.Default.Place(unit, new Vector2(30 + i % 8, 20 + i / 8 + count % 3 * 4), true);
            }
        }
    }
}
