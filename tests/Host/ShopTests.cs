using System.Linq;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Host.Scenes;
using Services;
using UnityEngine;
using Xunit;
using Supplies;

namespace Tests.Host
{
    /// <summary>The neutral shop: a hero standing by it buys an item into its backpack through the shop's command card.</summary>
    [Collection("Engine")]
    public class ShopTests
    {
        /// <summary>
        /// The hero walks to the shop; its Potion's tooltip tells what it does; without 100 gold nothing is sold;
        /// with it the potion goes into the backpack, once per cooldown; the hero drinks it with its key (1).
        /// </summary>
        [Fact]
        public void TheHeroBuysAPotionWithTheGoldForItOncePerCooldownAndDrinksIt()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var hero = HeroTests.TrainHero(game);
                var backpack = hero.GetComponent<Backpacker>();
                var shop = Object.FindObjectsOfType<Entities.Buildings.Neutral.Shop>().Single();
                game.Play("key F1");
                UnitCommandTests.LookAt(game, SkirmishMapScene.ShopSite);
                game.Play("rclick world " + CommandCardTests.Fmt(SkirmishMapScene.ShopSite + new Vector2(0, -3)));

                // The shop looks for a hero every 3 s; its slots start on their 5 s cooldown.
                Assert.True(CommandCardTests.WaitFor(game, 600, () => shop.Heroic) != null);
                game.Frames(300);
                game.Play("click world " + CommandCardTests.Fmt(SkirmishMapScene.ShopSite));
                Assert.Equal("ProducePotion", CommandCardTests.CardAbility(0));
                game.Play("mouse " + CommandCardTests.Fmt(SkirmishMapScene.CardSlot(0)));
                Assert.Contains("A healing draught.", InGameUiTests.Text("ActionTooltip/Description"));

                // The Altar and the hero left 25 gold.
                Assert.Equal(25, player.GetResourceStat(EResourceType.Gold));
                game.Play(CommandCardTests.Cell(0));
                Assert.Empty(backpack.Items);
                Assert.Equal(25, player.GetResourceStat(EResourceType.Gold));

                // The cheat pays the selection's owner: the hero's, then the shop again.
                game.Play("key F1");
                ConsoleCommandTests.Console(game, "ineedgold");
                game.Play("click world " + CommandCardTests.Fmt(SkirmishMapScene.ShopSite));
                var gold = player.GetResourceStat(EResourceType.Gold);
                game.Play(CommandCardTests.Cell(0));
                Assert.Equal(new[] { Races.Potion }, backpack.Items.Select(i => i.ItemConfig));
                Assert.Equal(gold - 100, player.GetResourceStat(EResourceType.Gold));

                // At once again: the slot is cooling down, nothing is sold.
                game.Play(CommandCardTests.Cell(0));
                Assert.Single(backpack.Items);
                Assert.Equal(gold - 100, player.GetResourceStat(EResourceType.Gold));

                var healthy = hero.GetComponent<Healthy>();
                healthy.ChangeHitpoints(100, true);
                game.Play("key F1", "key 1");
                Assert.Equal(300, healthy.CurrentHitpoints);
                Assert.Empty(backpack.Items);
            }
        }
    }
}
