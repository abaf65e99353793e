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

        // DotO Arena, picked on the Skirmish screen, starts through SkirmishLoader with the menu's slots; the slots'
        // barracks fill their squads; a kill pays the killer's slot gold and wood under a floating text; a fallen hero is
        // trained again at no cost.
        [Fact]
        public void FromTheSkirmishScreenKillsPayTheSlotsAndAFallenHeroComesBackFree()
        {
            using (var run = new MainMenuTests.MenuRun(prepare: _ => Serialization.CampaignSave.CreateNewSave("Tester")))
            {
                try
                {
                    run.Play("ui SkirmishButton", "ui SceneName#2");
                    Assert.Equal("DotO Arena", run.Text("MapName"));
                    run.Play("select PlayerDropdown#2 1", "ui StartButton");
                    run.WaitForScene(DotOScene.Name);
                    Assert.Equal(new[] { SceneRegistry.MainMenu, SceneRegistry.SkirmishLoader, DotOScene.Name }, run.Loaded);
                    var input = run.Input;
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

                    // The human's hero pulls down the enemy's middle farm: the basic and the building reward, shown over it.
                    var hero = Hero(human);
                    var farm = UnityEngine.Object.FindObjectsOfType<Entities.Buildings.Building>()
                        .Single(b => b.name == "Farm" && (Vector2)b.transform.position == DotOScene.Farms[1]);
                    farm.GetComponent<Healthy>().ChangeHitpoints(1, true);
                    var before = Resources(human);
                    input.Execute("click world 32 28");
                    input.Execute("rclick world 36 32");
                    Until(input, () => !farm.IsAlive, 1200);
                    var reward = Sum(DotOScene.BasicReward, DotOScene.BuildingReward);
                    Assert.Equal(Sum(before, reward), Resources(human));
                    Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.text == "+" + reward[0] + " gold +" + reward[1] + " wood");

                    // The enemy's hero fells ours: the enemy earns the hero's bounty, and the human's altar trains the hero
                    // again, its cost paid back.
                    hero.GetComponent<Attacker>().Hold = true;
                    hero.GetComponent<Healthy>().ChangeHitpoints(1, true);
                    before = Resources(human);
                    var enemyBefore = Resources(enemy);
                    Until(input, () => !hero.IsAlive, 1200);
                    Assert.Equal(Sum(enemyBefore, DotOScene.BasicReward, DotOScene.HeroReward), Resources(enemy));
                    Assert.Equal(before, Resources(human));
                    Until(input, () => Hero(human) != null, 6000);

                    // Meanwhile the human's barracks filled his squad, handed to the agent that sends it down the lane (the
                    // enemy's, one farm short, has no room for a second swordsman beside its hero).
                    var lane = UnityEngine.Object.FindObjectsOfType<EventManagement.Data.UnitCollectionFlowData>().Single(c => c.name == "Lane0");
                    Assert.True(lane.GetUnits().Count >= DotOScene.SquadSize, "no squad went down the lane");

                    // The altar objective waits on the enemy's altar; losing one's own altar loses the arena.
                    var keep = UnityEngine.Object.FindObjectsOfType<Level.Objectives.EntitySurvivalObjective>().Single();
                    Assert.Equal(Level.Objectives.Objective.State.InProgress, keep.ObjectiveState);
                    UnityEngine.Object.FindObjectsOfType<Entities.Buildings.Order.HeroProduction>().Single(a => human.IsOwned(a.GetComponent<Loyal>()))
                        .ChangeHp(-100000);
                    input.Execute("wait 60");
                    Assert.True(keep.IsFailed());
                    Assert.Equal("Defeat!", run.Text("TitleText"));
                }
                finally
                {
                    _output.WriteLine(run.Log.ToString());
                }
            }
        }
    }
}
