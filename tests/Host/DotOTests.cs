using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Units;
using Host;
using Host.Configs;
using Host.Scenes;
using Maps;
using Objects;
using Placeables;
using UI.GameMenu.Components;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests.Host
{
    /// <summary>The DotO hero arena, entered as the Skirmish screen enters a skirmish map (a MenuContext with the slots).</summary>
    [Collection("Engine")]
    public class DotOTests
    {
        private readonly ITestOutputHelper _output;

        public DotOTests(ITestOutputHelper output)
        {
            _output = output;
        }

        private static Player Slot(int index) => UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.PlayerName == "Player" + index);

        private static Unit Hero(Player owner) =>
            UnityEngine.Object.FindObjectsOfType<Unit>().SingleOrDefault(u => u.GetComponent<Heroic>() != null && u.IsAlive && u.GetComponent<Loyal>().Player == owner);

        private static int[] Resources(Player player) => new[] { player.GetResources().Gold, player.GetResources().Wood };

        private static int[] Sum(params int[][] rewards) => new[] { rewards.Sum(r => r[0]), rewards.Sum(r => r[1]) };

        private static void Until(Commands input, Func<bool> done, int frames)
        {
            for (var i = 0; i < frames && !done(); i += 10)
            {
                input.Execute("wait 10");
            }

            Assert.True(done(), "not within " + frames + " frames");
        }

        [Fact]
        public void KillsPayTheSlotsAndAFallenHeroComesBackFree()
        {
            var dataPath = Path.Combine(Path.GetTempPath(), "doto-" + Guid.NewGuid().ToString("N"));
            var log = new StringWriter();
            PlayerLoop.Reset();
            Tests.Game.DataFolder.ForgetSettingsAndSaves();
            try
            {
                var input = new Commands(log);
                var players = new List<SkirmishPlayer>
                {
                    new SkirmishPlayer { Intelligence = 0, ColorName = "Red", Race = Race.Order, Team = 0 },
                    new SkirmishPlayer { Intelligence = 1, ColorName = "Blue", Race = Race.Order, Team = 1 }
                };
                UnityEngine.Object.DontDestroyOnLoad(MenuContext.Create(DotOScene.Name, players));
                Program.Start(dataPath, DotOScene.Name, log, 1);
                input.Execute("wait 5");

                // The menu's slots: the first is the human, the other gets the hero agent; both at tier 3 with the hero.
                Player human = Slot(0), enemy = Slot(1);
                Assert.True(human.Active);
                Assert.False(enemy.Active);
                Assert.Equal("Blue", enemy.Color);
                Assert.False(human.GetComponent<DotOHeroAgent>().enabled);
                Assert.True(enemy.GetComponent<DotOHeroAgent>().enabled);
                Assert.Equal(3, human.Tier);
                Assert.Equal(Races.Hero, human.AllowdHeroes.First());

                // The human's hero pulls down the enemy's farm: the basic and the building reward.
                var hero = Hero(human);
                var farm = UnityEngine.Object.FindObjectsOfType<Entities.Buildings.Building>()
                    .Single(b => b.name == "Farm" && b.GetComponent<Loyal>().Player == enemy);
                farm.GetComponent<Healthy>().ChangeHitpoints(1, true);
                var before = Resources(human);
                input.Execute("click world 32 28");
                input.Execute("rclick world 36 32");
                Until(input, () => !farm.IsAlive, 1200);
                Assert.Equal(Sum(before, DotOScene.BasicReward, DotOScene.BuildingReward), Resources(human));

                // An enemy soldier fells the hero: the enemy earns the hero's bounty, and the human's altar trains the
                // hero again at no cost.
                hero.GetComponent<Attacker>().Hold = true;
                hero.GetComponent<Healthy>().ChangeHitpoints(1, true);
                var soldier = UnityEngine.Object.Instantiate(Races.Soldier.Prefab);
                soldier.GetComponent<Loyal>().Set("_player", enemy);
                Map.Default.Place(soldier.GetComponent<Placeable>(), (Vector2)hero.transform.position + new Vector2(1, 0), false);
                before = Resources(human);
                var enemyBefore = Resources(enemy);
                Until(input, () => !hero.IsAlive, 600);
                Assert.Equal(Sum(enemyBefore, DotOScene.BasicReward, DotOScene.HeroReward), Resources(enemy));
                Assert.Equal(before, Resources(human));
                Until(input, () => Hero(human) != null, 6000);
                Assert.Equal(before, Resources(human));
            }
            finally
            {
                _output.WriteLine(log.ToString());
                PlayerLoop.Reset();
                Tests.Game.DataFolder.ForgetSettingsAndSaves();
                try
                {
                    Directory.Delete(dataPath, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
