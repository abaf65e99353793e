using System.Linq;
using AI.Behaviors;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Host.Scenes;
using Placeables.Components;
using UnityEngine;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>
    /// Items on the ground and in the backpack: a hero picks them up with a right click (job 58), uses, moves and drops
    /// them from the backpack panel (job 78).
    /// </summary>
    [Collection("Engine")]
    public class ItemTests
    {
        /// <summary>
        /// The door's key and a potion lie on the map; a worker (no backpack) sent to one only walks there, the
        /// hero takes each into its backpack, in order.
        /// </summary>
        [Fact]
        public void TheHeroPicksUpTheItemsOnTheMapAWorkerOnlyWalksToThem()
        {
            using (var game = new SkirmishGame())
            {
                var hero = HeroTests.TrainHero(game);
                var worker = Workers(game).Last();
                Order(game, worker, SkirmishMapScene.PotionSite);
                Assert.IsNotType<PickupBehavior>(Task(worker));
                game.Frames(400);
                Assert.True(Vector2.Distance(worker.transform.position, SkirmishMapScene.PotionSite) < 1.5f, "the worker is at " + worker.transform.position);
                Assert.NotNull(Lying("Potion"));

                var backpack = hero.GetComponent<Backpacker>();
                PickUp(game, hero, SkirmishMapScene.KeySite);
                PickUp(game, hero, SkirmishMapScene.PotionSite);
                Assert.Equal(new[] { "DoorKey", "Potion" }, backpack.Items.Select(i => i.ItemConfig.name));
                Assert.Null(Lying("DoorKey"));
                Assert.Null(Lying("Potion"));
            }
        }

        /// <summary>
        /// The backpack panel shows the hero's items; hovering one shows its tooltip, a drag onto another cell
        /// swaps the two (and their keys), a click uses a potion (it heals, and its last charge leaves the backpack), a
        /// right click drops an item back on the ground.
        /// </summary>
        [Fact]
        public void BackpackItemsAreSwappedByADragUsedByAClickAndDroppedByARightClick()
        {
            using (var game = new SkirmishGame())
            {
                var hero = HeroTests.TrainHero(game);
                PickUp(game, hero, SkirmishMapScene.KeySite);
                PickUp(game, hero, SkirmishMapScene.PotionSite);
                Assert.Equal(new[] { "DoorKey", "Potion" }, Cells());

                game.Play("mouse " + Fmt(SkirmishMapScene.BackpackSlot(1)));
                Assert.Contains("Potion", InGameUiTests.Text("ActionTooltip/Title"));
                Assert.Contains("A healing draught.", InGameUiTests.Text("ActionTooltip/Description"));
                Assert.Contains("Restores 200 HP", InGameUiTests.Text("ActionTooltip/Description"));

                game.Play("drag " + Fmt(SkirmishMapScene.BackpackSlot(0)) + " " + Fmt(SkirmishMapScene.BackpackSlot(1)));
                Assert.Equal(new[] { "Potion", "DoorKey" }, Cells());
                Assert.DoesNotContain("[exception]", game.Log.ToString());
                Assert.Equal(new[] { KeyCode.Alpha1, KeyCode.Alpha2 },
                    new[] { "Potion", "DoorKey" }.Select(name => hero.GetComponent<Backpacker>().GetAbilities().Single(m => m.GetAbility().Identifier == name).Shortcut));

                var healthy = hero.GetComponent<Healthy>();
                healthy.ChangeHitpoints(100, true);
                game.Play("click " + Fmt(SkirmishMapScene.BackpackSlot(0)));
                Assert.Equal(300, healthy.CurrentHitpoints);
                Assert.Equal(new[] { null, "DoorKey" }, Cells());

                game.Play("rclick " + Fmt(SkirmishMapScene.BackpackSlot(1)));
                game.Frames(2);
                Assert.Empty(hero.GetComponent<Backpacker>().Items);
                Assert.True(Vector2.Distance(Lying("DoorKey").transform.position, hero.transform.position) < 1.5f);
            }
        }

        /// <summary>The items the first two backpack cells show (null for an empty one).</summary>
        private static string[] Cells() => new[] { 1, 2 }.Select(i =>
            global::Host.Commands.FindUi("BackpackItem#" + i).GetComponent<UI.Elements.ActionButton>().GetAction()?.Ability.Identifier).ToArray();

        /// <summary>The item of that name lying on the map, or null.</summary>
        internal static Pickable Lying(string name) => Object.FindObjectsOfType<Pickable>().FirstOrDefault(p => p.name == name);

        /// <summary>Selects the hero (F1) and right-clicks the item lying at the site; waits until it is taken.</summary>
        internal static void PickUp(SkirmishGame game, Entity hero, Vector2 site)
        {
            var item = Object.FindObjectsOfType<Pickable>().OrderBy(p => Vector2.Distance(p.transform.position, site)).First();
            game.Play("key F1");
            LookAt(game, item.transform.position);
            game.Play("rclick world " + Fmt(item.transform.position));
            game.Frames(2);
            Assert.True(item == null || Task(hero) is PickupBehavior);
            for (var i = 0; i < 900 && item != null; i++)
            {
                game.Frames(1);
            }

            Assert.True(item == null, "the item is still on the ground; the hero is at " + hero.transform.position);
        }
    }
}
