using System.Linq;
using Entities.Components;
using Host.Configs;
using Host.Scenes;
using Maps;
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
        [Fact]
        public void AHeroByTheShopBuysAPotionOncePerCooldown()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var hero = Races.Hero.Create(player);
                Map.Default.Place(hero, SkirmishMapScene.ShopSite + new Vector2(0, -3), true);
                hero.GetComponent<Attacker>().Hold = true;
                var backpack = hero.GetComponent<Backpacker>();
                var shop = Object.FindObjectsOfType<Entities.Buildings.Neutral.Shop>().Single();

                // The shop looks for a hero every 3 s; its slots start on their 5 s cooldown.
                Assert.True(CommandCardTests.WaitFor(game, 400, () => shop.Heroic) != null);
                game.Frames(150);
                game.Play("click world " + CommandCardTests.Fmt(SkirmishMapScene.ShopSite));
                Assert.Equal("ProducePotion", CommandCardTests.CardAbility(0));
                var gold = player.GetResourceStat(EResourceType.Gold);
                game.Play(CommandCardTests.Cell(0));
                Assert.Equal(new[] { Races.Potion }, backpack.Items.Select(i => i.ItemConfig));
                Assert.Equal(gold - 100, player.GetResourceStat(EResourceType.Gold));

                // At once again: the slot is cooling down, nothing is sold.
                game.Play(CommandCardTests.Cell(0));
                Assert.Single(backpack.Items);
                Assert.Equal(gold - 100, player.GetResourceStat(EResourceType.Gold));

                // Cooled down, but the hero has walked off: the shop lets it go and sells nothing.
                game.Frames(320);
                hero.transform.position = SkirmishMapScene.ShopSite + new Vector2(0, -8);
                game.Frames(2);
                Assert.Null(shop.Heroic);
                game.Play(CommandCardTests.Cell(0));
                Assert.Single(backpack.Items);
                Assert.Equal(gold - 100, player.GetResourceStat(EResourceType.Gold));
            }
        }
    }
}
