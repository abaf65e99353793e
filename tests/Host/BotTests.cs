using System.Linq;
using Assemblies.Common.Enums;
using AI.Bot;
using AI.Bot.Agents;
using AI.Bot.Packets.Requests;
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Tacticians;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Units;
using Host.Configs;
using Level.Objectives;
using Maps;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>The bot AI driven through its own requests, as the console's `attack` command and the tacticians drive it.</summary>
    [Collection("Engine")]
    public class BotTests
    {
        [Fact]
        public void AttackRequestSendsTheBotsSquadAtTheEnemyBase()
        {
            using (var game = new SkirmishGame())
            {
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var bot = ai.GetComponent<Bot>();
                // A finished barracks lets the army agent fill its squad with the soldiers the bot owns.
                var barracks = Object.Instantiate(Races.Barracks.Prefab);
                Map.Default.Place(barracks.GetComponent<global::Placeable>(), new Vector2(44, 54), true);
                barracks.GetComponent<Loyal>().SetPlayer(ai);
                var soldiers = Enumerable.Range(0, 4).Select(i =>
                {
                    var unit = Races.Soldier.Create(ai);
                    Map.Default.Place(unit, new Vector2(44 + i, 44), true);
                    return unit;
                }).ToList();
                game.Frames(200);
                var army = bot.GetArmyAgent();
                Assert.Equal(4, army.UnitCollection.Count());

                bot.AddRequest(new AttackRequest(bot, game.Human));
                game.Frames(1200);

                var squad = army.SquadCollection.Single(s => s.Count() > 0);
                Assert.True(squad.Value.Sealed && squad.HasRequest(), "the squad is not on the attack");
                Assert.Equal(4, squad.Count());
                var townHall = game.Owned(game.Human).OfType<Building>().Single();
                var far = soldiers.Where(s => Vector2.Distance(s.transform.position, townHall.transform.position) > 10).ToList();
                Assert.True(far.Count == 0, "soldiers still far from the enemy base: " + string.Join(" ", far.Select(s => (Vector2)s.transform.position)));
            }
        }

        [Fact]
        public void SkirmishSetupSetsRelationsObjectiveAndAgentsAndLeavesEmptySlotsIdle()
        {
            using (var game = new SkirmishGame(aiIntelligence: 2))
            {
                var players = PlayerManager.Default;
                var human = game.Human;
                var ai = players.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var creeps = players.GetPlayerByName(global::Host.Scenes.SkirmishMapScene.CreepsPlayerName);
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(human, ai));
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(ai, human));
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(creeps, ai));
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(human, creeps));

                // The bot plays the race's agent config at the slot's difficulty; the human's agents stay off.
                Assert.Equal(global::Difficulty.Medium, ai.Difficulty);
                Assert.Equal("Blue", ai.StatsGroup);
                Assert.Equal("Player", human.StatsGroup);
                Assert.Same(Races.Agent, ai.GetComponent<SkirmishAgent>().Config);
                Assert.True(ai.GetComponent<Bot>().enabled && ai.GetComponent<SkirmishTactician>().enabled);
                Assert.False(human.GetComponent<Bot>().enabled);
                Assert.True(human.GetComponents<Agent>().All(a => !a.enabled));

                // The human's mandatory "Destroy all enemies" objective fails once the human holds no building.
                var objective = Object.FindObjectsOfType<SkirmishObjective>().Single();
                Assert.True(objective.Title == "Destroy all enemies" && objective.IsMandatory && objective.Player == human);
                Assert.Equal(Objective.State.InProgress, objective.ObjectiveState);
                game.Frames(100);
                Assert.Equal(Objective.State.InProgress, objective.ObjectiveState);
                foreach (var building in game.Owned(human).OfType<Building>())
                {
                    Object.Destroy(building.gameObject);
                }

                game.Frames(100);
                Assert.Equal(Objective.State.Failed, objective.ObjectiveState);
            }

            // An empty slot gets no base, no workers and no acting agents.
            using (var game = new SkirmishGame(aiIntelligence: -1))
            {
                var empty = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName != game.Human.PlayerName && p.PlayerName.StartsWith("Player"));
                game.Frames(300);
                Assert.Empty(game.Owned(empty));
                Assert.True(empty.GetComponents<Agent>().All(a => !a.enabled));
                Assert.Equal(Relation.Neutral, PlayerManager.Default.GetRelationBetween(game.Human, empty));
                // With no enemy bot left to beat, the objective is won at once.
                Assert.Equal(Objective.State.Completed, Object.FindObjectsOfType<SkirmishObjective>().Single().ObjectiveState);
            }
        }

        [Fact]
        public void TrainWorkerRequestTrainsAWorkerWithoutTheSkirmishPlan()
        {
            using (var game = new SkirmishGame())
            {
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var bot = ai.GetComponent<Bot>();
                // Only the requests below drive the bot: its own skirmish plan stays off.
                ai.GetComponent<SkirmishTactician>().enabled = false;
                ai.GetComponent<SkirmishAgent>().enabled = false;
                var workers = game.Owned(ai).Count(e => e.GetComponent<Worker>() != null);
                bot.AddRequest(new TrainWorkerRequest(bot, Races.Worker));
                var trained = false;
                for (var i = 0; i < 30 && !trained; i++)
                {
                    game.Frames(100);
                    trained = game.Owned(ai).Count(e => e.GetComponent<Worker>() != null) > workers;
                }

                Assert.True(trained, "no worker was trained");
            }
        }
    }
}
