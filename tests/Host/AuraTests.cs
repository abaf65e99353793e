using System.Linq;
using Entities;
using Entities.Components;
using Host.Configs;
using UI.BottomPanel.MiddlePanel.EntityDetail;
using UnityEngine;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>
    /// Auras and modifiers (job 69): the Captain, trained at the Barracks (slot 2), has a passive aura that raises the
    /// armour of allied units near it.
    /// </summary>
    [Collection("Engine")]
    public class AuraTests
    {
        [Fact]
        public void AnAuraBuffsAlliesInRangeShowsItsIconAndFadesOnceTheyLeave()
        {
            using (var game = new SkirmishGame())
            {
                var captain = SpellTests.Train(game, SpellTests.Barracks(game), Races.Captain, 2, new Vector2(24, 28));
                var soldier = Place(game, Races.Soldier, game.Human, new Vector2(26, 28));
                // An enemy within the aura but out of reach; all hold their ground so no fight moves them.
                var enemy = Place(game, Races.Soldier, CombatTests.Creeps(), new Vector2(24, 31.5f));
                foreach (var unit in new[] { captain, soldier, enemy })
                {
                    unit.GetComponent<Attacker>().Hold = true;
                }

                LookAt(game, new Vector2(26, 28));
                var baseArmor = soldier.Armor.GetModifiedValue();
                var enemyArmor = enemy.Armor.GetModifiedValue();

                Poll(game, () => soldier.Armor.GetModifiedValue() == baseArmor + 3);
                Assert.Equal(baseArmor + 3, captain.Armor.GetModifiedValue());
                Assert.Equal(enemyArmor, enemy.Armor.GetModifiedValue());

                // Selected, the soldier's detail panel shows the modifier's icon.
                Select(game, soldier);
                game.Frames(2);
                var cell = Object.FindObjectsOfType<EntityModifierCell>().Single(c => c.gameObject.activeInHierarchy);
                Assert.Equal(Races.Leadership.Identifier, cell.Modifier.Identifier);

                // Out of range the modifier is no longer renewed and runs out.
                game.Play("rclick world 38 28");
                Poll(game, () => soldier.Armor.GetModifiedValue() == baseArmor);
                Assert.True(Vector2.Distance(soldier.transform.position, captain.transform.position) > 4f);
                Assert.Equal(baseArmor + 3, captain.Armor.GetModifiedValue());
            }
        }

        private static void Poll(SkirmishGame game, System.Func<bool> done)
        {
            for (var i = 0; i < 600 && !done(); i++)
            {
                game.Frames(1);
            }

            Assert.True(done());
        }
    }
}
