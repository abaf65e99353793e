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
                var hero = Place(game, Races.Hero, game.Human, new Vector2(20, 28));
                LookAt(game, new Vector2(24, 28));
                var backpack = hero.GetComponent<Backpacker>();
                var door = Object.FindObjectsOfType<Openable>().Single();
                var torch = Object.FindObjectsOfType<Objects.Torch>().Single();
                var doorBase = door.GetComponent<Base>();
                Assert.False(Burning(torch));

                // Without a key the hero walks to the locked door and it stays shut.
                Order(game, hero, SkirmishMapScene.Door);
                Assert.IsType<InteractBehavior>(Task(hero));
                game.Frames(300);
                Assert.True(Vector2.Distance(hero.transform.position, SkirmishMapScene.Door) < 2.5f, "the hero is at " + hero.transform.position);
                Assert.False(door.Opened);
                Assert.True(doorBase.BaseCollider.enabled);

                // With the key the door opens at once (the hero is in reach) (the key is used up), lets units through and lights the torch its event wires.
                backpack.Add(SkirmishMapScene.DoorKey.CreateItem());
                RightClick(game, SkirmishMapScene.Door);
                game.Frames(30);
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

                // A chest drops its content beside it once; afterwards a right click on it is only a move.
                Assert.Empty(Object.FindObjectsOfType<Pickable>());
                RightClick(game, SkirmishMapScene.Chest);
                Assert.IsType<InteractBehavior>(Task(hero));
                game.Frames(300);
                var loot = Object.FindObjectsOfType<Pickable>().Single();
                Assert.Equal("Fang", loot.name);
                Assert.True(Vector2.Distance(loot.transform.position, SkirmishMapScene.Chest) < 1.5f, "the loot is at " + loot.transform.position);
                RightClick(game, SkirmishMapScene.Chest);
                Assert.IsNotType<InteractBehavior>(Task(hero));
                game.Frames(300);
                Assert.Single(Object.FindObjectsOfType<Pickable>());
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
