using System.Linq;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Maps;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>Job 79: heroes gain experience from kills and level up.</summary>
    [Collection("Engine")]
    public class HeroTests
    {
        [Fact]
        public void KillsShareExperienceAndALevelUpGrantsPoints()
        {
            using (var game = new SkirmishGame())
            {
                var enemy = PlayerManager.Default.GetAllPlayers().Single(p => p != game.Human && p.PlayerName == "Player1");
                var hero = Spawn(game.Human, new Vector2(20, 18));
                // The companion stands within the 12-unit share radius but holds, out of the fights, so the hero makes
                // every kill.
                var companion = Spawn(game.Human, new Vector2(20, 29));
                companion.GetComponent<Attacker>().Hold = true;
                game.Frames(5);
                var experienced = hero.GetComponent<Experienced>();
                var heroic = hero.GetComponent<Heroic>();
                Assert.Equal(1, experienced.CurrentLevel);
                Assert.Equal(300, hero.XpValue);
                Assert.Equal(1, heroic.SkillPoints);

                // Level 1 starts at 600 points. A level-1 hero is worth 300: a third to the killer, the rest split among
                // the killer's units near by.
                Assert.Equal(600, experienced.ExperiencePoints);
                var victim = Weakened(Spawn(enemy, new Vector2(21, 18)));
                game.Frames(150);
                Assert.False(victim.IsAlive, "the hero did not kill its foe\n" + game.Log);
                Assert.Equal(800, experienced.ExperiencePoints);
                Assert.Equal(700, companion.GetComponent<Experienced>().ExperiencePoints);

                // Three more kills pass 1300 points: level 2, with a skill point and five attribute points.
                var attributePoints = heroic.AttributePoints;
                var levelUps = 0;
                UnityEngine.Events.UnityAction<Notification> onLevelUp = n => levelUps += n.Sender == (object)experienced ? 1 : 0;
                NotificationCenter.Default.AddObserver(onLevelUp, Experienced.LevelUpNotification);
                try
                {
                    foreach (var spot in new[] { new Vector2(21, 17), new Vector2(19, 17), new Vector2(19, 18) })
                    {
                        var next = Weakened(Spawn(enemy, spot));
                        game.Frames(150);
                        Assert.False(next.IsAlive);
                    }

                    Assert.Equal(2, experienced.CurrentLevel);
                    Assert.Equal(1, levelUps);
                    Assert.Equal(1, companion.GetComponent<Experienced>().CurrentLevel);
                    Assert.Equal(2, heroic.SkillPoints);
                    Assert.Equal(attributePoints + 5, heroic.AttributePoints);
                    Assert.Equal(600, hero.XpValue);
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onLevelUp, Experienced.LevelUpNotification);
                }
            }
        }

        private static Entity Weakened(Entity entity)
        {
            entity.GetComponent<Healthy>().ChangeHitpoints(1, true);
            return entity;
        }

        private static Entity Spawn(Player player, Vector2 position)
        {
            var unit = Races.Hero.Create(player);
            Map.Default.Place(unit, position, true);
            return unit;
        }
    }
}
