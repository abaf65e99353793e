using System.Linq;
using AI.Behaviors;
using Entities.Components;
using Host.Configs;
using Host.Scenes;
using Objects;
using Placeables;
using Placeables.Components;
using UnityEngine;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>Interacting with objects on the map by a right click: doors with keys, torches, chests (job 59).</summary>
    [Collection("Engine")]
    public class InteractTests
    {
        [Fact]
        public void AHeroOpensALockedDoorWithAKeyAndLootsAChestOnce()
        {
            using (var game = new SkirmishGame())
            {
                var hero = HeroTests.TrainHero(game);
                var backpack = hero.GetComponent<Backpacker>();
                var door = Object.FindObjectsOfType<Openable>().Single();
                var torch = Object.FindObjectsOfType<Objects.Torch>().Single();
                var doorBase = door.GetComponent<Base>();
                Assert.False(Burning(torch));

                // Without a key the hero walks to the locked door and it stays shut.
                game.Play("key F1");
                LookAt(game, new Vector2(24, 28));
                RightClick(game, SkirmishMapScene.Door);
                Assert.IsType<InteractBehavior>(Task(hero));
                game.Frames(300);
                Assert.True(Vector2.Distance(hero.transform.position, SkirmishMapScene.Door) < 2.5f, "the hero is at " + hero.transform.position);
                Assert.False(door.Opened);
                Assert.True(doorBase.BaseCollider.enabled);

                // With the key, picked up where it lies, the door opens (the key is used up), lets units through and lights
                // the torch its event wires.
                ItemTests.PickUp(game, hero, SkirmishMapScene.KeySite);
                Assert.Equal("DoorKey", backpack.Items.Single().ItemConfig.name);
                LookAt(game, new Vector2(24, 28));
                RightClick(game, SkirmishMapScene.Door);
                game.Frames(300);
                Assert.True(door.Opened);
                Assert.Empty(backpack.Items);
                Assert.False(doorBase.BaseCollider.enabled);
                Assert.True(Burning(torch));

                // Doors are repeatable: the next interaction closes it, without a key, and quenches the torch.
                RightClick(game, SkirmishMapScene.Door);
                game.Frames(30);
                Assert.False(door.Opened);
                Assert.True(doorBase.BaseCollider.enabled);
                Assert.False(Burning(torch));

                // A chest drops its content beside it once, which the hero takes; afterwards a right click on it is only a
                // move.
                Assert.Null(ItemTests.Lying("Fang"));
                RightClick(game, SkirmishMapScene.Chest);
                Assert.IsType<InteractBehavior>(Task(hero));
                game.Frames(300);
                var loot = ItemTests.Lying("Fang");
                Assert.True(Vector2.Distance(loot.transform.position, SkirmishMapScene.Chest) < 1.5f, "the loot is at " + loot.transform.position);
                ItemTests.PickUp(game, hero, loot.transform.position);
                Assert.Equal("Fang", backpack.Items.Single().ItemConfig.name);
                RightClick(game, SkirmishMapScene.Chest);
                Assert.IsNotType<InteractBehavior>(Task(hero));
                game.Frames(300);
                Assert.Null(ItemTests.Lying("Fang"));
            }
        }

        /// <summary>A right click with the hero still selected.</summary>
        private static void RightClick(SkirmishGame game, Vector2 at)
        {
            game.Play("rclick world " + Fmt(at));
            game.Frames(2);
        }

        private static bool Burning(Objects.Torch torch) => (bool)ConfigUtil.Get(torch, "_burning");
    }
}
