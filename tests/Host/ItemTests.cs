using System.Linq;
using AI.Behaviors;
using Entities;
using Entities.Components;
using Host.Configs;
using Host.Scenes;
using Maps;
using Placeables.Components;
using UnityEngine;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>Items on the ground: a hero picks them up with a right click (job 58).</summary>
    [Collection("Engine")]
    public class ItemTests
    {
        [Fact]
        public void AHeroPicksUpADroppedTrophyByRightClickUnlessItsBackpackIsFull()
        {
            using (var game = new SkirmishGame())
            {
                var hero = Place(game, Races.Hero, game.Human, new Vector2(16, 26));
                LookAt(game, new Vector2(18, 29));
                var backpack = hero.GetComponent<Backpacker>();
                // A brigand dies by the hero and drops its trophy (Creep.Died).
                var creeps = CombatTests.Creeps();
                var brigand = Place(game, SkirmishMapScene.CreepProduct(), creeps, new Vector2(22, 30));
                brigand.ChangeHp(-100000);
                game.Frames(30);
                var fang = Object.FindObjectsOfType<Pickable>().Single(p => p.name == "Fang");
                Assert.Empty(backpack.Items);

                Order(game, hero, fang.transform.position);
                Assert.IsType<PickupBehavior>(Task(hero));
                for (var i = 0; i < 600 && fang != null; i++)
                {
                    game.Frames(1);
                }

                Assert.True(fang == null, "the fang is still on the ground; the hero is at " + hero.transform.position);
                Assert.Equal("Fang", backpack.Items.Single().ItemConfig.name);
                Assert.Contains(backpack.GetAbilities(), a => a.GetAbility() == backpack.Items[0].ItemConfig);

                // With a full backpack the right click on an item is a move: the hero walks there and leaves it lying.
                for (var i = 1; i < 6; i++)
                {
                    backpack.Add(backpack.Items[0].ItemConfig.CreateItem());
                }

                Assert.True(backpack.IsFull());
                var other = Place(game, SkirmishMapScene.CreepProduct(), creeps, new Vector2(16, 32));
                other.ChangeHp(-100000);
                game.Frames(30);
                var second = Object.FindObjectsOfType<Pickable>().Single(p => p.name == "Fang");
                // The hero is still selected.
                game.Play("rclick world " + Fmt(second.transform.position));
                game.Frames(2);
                Assert.IsNotType<PickupBehavior>(Task(hero));
                game.Frames(300);
                Assert.True(second != null);
                Assert.True(Vector2.Distance(hero.transform.position, second.transform.position) < 1.5f, "the hero is at " + hero.transform.position);
                Assert.Equal(6, backpack.Items.Count);
            }
        }
    }
}
