/*
 * Runs whole skirmish games through SkirmishGame and checks the bot of the player named Player1
 * through the requests it accepts: attack, train worker, move, defend and train soldier. Each test
 * builds the state it needs, often the four-soldier squad from SquadOfFour, advances the
 * simulation with game.Frames or the local Frames and StepUntil helpers, and then asserts on
 * squads, request status or owned entities. The scheduler test plugs a TurnProbe agent into two
 * bots to time their turns. The tactician test walks a scripted opening by its internal clock
 * before the skirmish agent takes over.
 */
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
                // Player1 is the AI slot; Single fails the test if setup made more or fewer than
                // one such player.
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var bot = ai.GetComponent<Bot>();
                var soldiers = SquadOfFour(game, ai);
                var army = bot.GetArmyAgent();

                // The squad goes over the scene's waypoints, by the map's centre.
                bot.AddRequest(new AttackRequest(bot, game.Human));
                // 1500 frames give the squad time to march the waypoint route to the human's base
                // before positions are checked.
                game.Frames(1500);

                // The army may hold empty squads, and exactly one must have members; sealed with a
                // pending request means it is committed to the attack.
                var squad = army.SquadCollection.Single(s => s.Count() > 0);
                Assert.True(squad.Value.Sealed && squad.HasRequest(), "the squad is not on the attack");
                Assert.Equal(4, squad.Count());
                var townHall = game.Owned(game.Human).OfType<Building>().Single();
                // Every soldier must end within 10 units of the human's single building; the
                // failure message lists the positions of those still out of range.
                var far = soldiers.Where(s => Vector2.Distance(s.transform.position, townHall.transform.position) > 10).ToList();
                Assert.True(far.Count == 0, "soldiers still far from the enemy base: " + string.Join(" ", far.Select(s => (Vector2)s.transform.position)));
            }
        }

        [Fact]
        public void SkirmishSetupSetsRelationsObjectiveAndAgentsAndLeavesEmptySlotsIdle()
        {
            // With aiIntelligence 2 the slot's bot is expected to play at Difficulty.Medium, as
            // asserted below.
            using (var game = new SkirmishGame(aiIntelligence: 2))
            {
                var players = PlayerManager.Default;
                var human = game.Human;
                var ai = players.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var creeps = players.GetPlayerByName(global::Host.Scenes.SkirmishMapScene.CreepsPlayerName);
                // Relations are checked both ways between human and AI, and the creeps are hostile
                // to each side.
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(human, ai));
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(ai, human));
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(creeps, ai));
                Assert.Equal(Relation.Enemy, players.GetRelationBetween(human, creeps));

                // The bot plays the race's agent config at the slot's difficulty; the human's agents stay off.
                Assert.Equal(global::Difficulty.Medium, ai.Difficulty);
                Assert.Equal("Blue", ai.StatsGroup);
                Assert.Equal("Player", human.StatsGroup);
                // Assert.Same requires the SkirmishAgent to hold the very Races.Agent config
                // object.
                Assert.Same(Races.Agent, ai.GetComponent<SkirmishAgent>().Config);
                Assert.True(ai.GetComponent<Bot>().enabled && ai.GetComponent<SkirmishTactician>().enabled);
                Assert.False(human.GetComponent<Bot>().enabled);
                Assert.True(human.GetComponents<Agent>().All(a => !a.enabled));

                // The human's mandatory "Destroy all enemies" objective fails once the human holds no building.
                var objective = Object.FindObjectsOfType<SkirmishObjective>().Single();
                Assert.True(objective.Title == "Destroy all enemies" && objective.IsMandatory && objective.Player == human);
                Assert.Equal(Objective.State.InProgress, objective.ObjectiveState);
                // Before any building is destroyed, 100 frames must leave the objective running,
                // so it neither fails nor completes on its own.
                game.Frames(100);
                Assert.Equal(Objective.State.InProgress, objective.ObjectiveState);
                foreach (var building in game.Owned(human).OfType<Building>())
                {
                    // Object.Destroy takes effect later in the frame, so the following Frames call
                    // is what lets the objective notice the loss.
                    Object.Destroy(building.gameObject);
                }

                game.Frames(100);
                Assert.Equal(Objective.State.Failed, objective.ObjectiveState);
            }

            // An empty slot gets no base, no workers and no acting agents.
            using (var game = new SkirmishGame(aiIntelligence: -1))
            {
                // With aiIntelligence -1 the other Player slot is empty; that player is the one,
                // besides the human, whose name starts with Player.
                var empty = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName != game.Human.PlayerName && p.PlayerName.StartsWith("Player"));
                // 300 frames give any base or worker spawn time to appear, so an empty list means
                // none was made.
                game.Frames(300);
                Assert.Empty(game.Owned(empty));
                Assert.True(empty.GetComponents<Agent>().All(a => !a.enabled));
                // An empty slot is Neutral to the human, not Enemy as the filled slot is in the
                // first game.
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
                // Baseline count of units with a Worker component, so any increase means a worker
                // was trained.
                var workers = game.Owned(ai).Count(e => e.GetComponent<Worker>() != null);
                bot.AddRequest(new TrainWorkerRequest(bot, Races.Worker));
                var trained = false;
                // Polls in steps of 100 frames, up to 3000 frames in all, stopping as soon as the
                // count rises.
                for (var i = 0; i < 30 && !trained; i++)
                {
                    game.Frames(100);
                    trained = game.Owned(ai).Count(e => e.GetComponent<Worker>() != null) > workers;
                }

                Assert.True(trained, "no worker was trained");
            }
        }
            [Fact]
        public void MoveAndDefendRequestsLeadTheSquadAndEndWithTheirOrders()
        {
            using (var game = new SkirmishGame())
            {
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var bot = ai.GetComponent<Bot>();
                var soldiers = SquadOfFour(game, ai);
                var army = bot.GetArmyAgent();
                // The one squad that holds the four soldiers; its Value is read again at each
                // check below.
                var squad = army.SquadCollection.Single(s => s.Count() > 0);

                // Move: the squad walks to the point and the request is done when it arrives.
                var target = new Vector2(30, 44);
                var move = new MoveRequest(bot, target);
                bot.AddRequest(move);
                var moving = false;
                // Up to 150 polls of 20 frames. The flag moving latches true if any poll sees the
                // squad Moving toward exactly the requested point, since that state may be over by
                // the time the request is Done.
                for (var i = 0; i < 150 && move.GetRequestStatus() != AI.Bot.Packets.RequestStatus.Done; i++)
                {
                    game.Frames(20);
                    moving |= squad.Value.State == AI.Bot.Squads.SquadState.Moving && squad.Value.Destination == target;
                }

                Assert.True(moving, "the squad never took the move order");
                Assert.Equal(AI.Bot.Packets.RequestStatus.Done, move.GetRequestStatus());
                // Arrival is judged loosely: the squad's position must lie within 4 units of the
                // target.
                Assert.True(Vector2.Distance(squad.Value.Position, target) < 4, "the squad stopped at " + squad.Value.Position);

                // Defend: an enemy at a defence point draws the sealed squad there; the defence ends, unsealed, once it is gone.
                var intruder = Races.Soldier.Create(game.Human);
                Map.Default.Place(intruder, new Vector2(30, 56), true);
                intruder.GetComponent<Attacker>().Hold = true;
                var position = new AI.Bot.Agents.DefensePosition(new Vector2(30, 56));
                position.CalculateSeverity(ai);
                var defend = new DefendRequest(bot, position);
                bot.AddRequest(defend);
                var sealedOnDefence = false;
                for (var i = 0; i < 150 && defend.GetRequestStatus() != AI.Bot.Packets.RequestStatus.Done; i++)
                {
                    game.Frames(20);
                    // Latches as with the move: at some poll the squad must be both sealed and
                    // Defending.
                    sealedOnDefence |= squad.Value.Sealed && squad.Value.State == AI.Bot.Squads.SquadState.Defending;
                }

                Assert.True(sealedOnDefence, "the squad never went to defend, sealed");
                // The intruder counts as beaten if Unity reports it destroyed, which the
                // overloaded == null shows, or if its hit points are at or below zero.
                Assert.True(intruder == null || intruder.GetComponent<Healthy>().CurrentHitpoints <= 0, "the intruder survived");
                Assert.Equal(AI.Bot.Packets.RequestStatus.Done, defend.GetRequestStatus());
                // Once the defence is Done, the seal must be lifted.
                Assert.False(squad.Value.Sealed);
            }
        }

        [Fact]
        public void SchedulerGivesEachBotItsTurnInRotation()
        {
            using (var game = new SkirmishGame())
            {
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var humanBot = game.Human.GetComponent<Bot>();
                // In a skirmish the human's Bot is off, as the setup test asserts; switching it on
                // puts two bots in the rotation.
                humanBot.enabled = true;
                // TurnProbe is an Agent, so adding it to a player's object lets it record that
                // bot's managing and realtime turns, stamped with Time.fixedTime.
                var mine = game.Human.gameObject.AddComponent<TurnProbe>();
                var theirs = ai.gameObject.AddComponent<TurnProbe>();
                // Over 600 frames, the assertions expect each bot to get at least 3 managing turns
                // and 30 realtime turns.
                game.Frames(600);

                // Each bot gets a managing turn about every 2 s and a realtime turn about every 0.2 s, the bots taking turns.
                foreach (var probe in new[] { mine, theirs })
                {
                    Assert.True(probe.Managing.Count >= 3 && probe.Realtime.Count >= 30);
                    // Gaps are differences of consecutive timestamps: for example, managing turns
                    // at 2.0, 4.05 and 6.1 give gaps of 2.05 and 2.05, inside the 1.9 to 2.15
                    // range.
                    Assert.All(Gaps(probe.Managing), gap => Assert.InRange(gap, 1.9f, 2.15f));
                    Assert.All(Gaps(probe.Realtime), gap => Assert.InRange(gap, 0.18f, 0.26f));
                }

                // Both bots' managing timestamps are tagged by owner and merged in time order;
                // every neighbouring pair must differ, so the turns go human, ai, human, and so
                // on.
                var order = mine.Managing.Select(t => (t, "human")).Concat(theirs.Managing.Select(t => (t, "ai"))).OrderBy(x => x.t).Select(x => x.Item2).ToList();
                Assert.True(order.Zip(order.Skip(1), (a, b) => a != b).All(x => x), "turns not alternating: " + string.Join(" ", order));

                // A switched-off bot loses its turns without speeding up the others; a bot whose update throws keeps its place.
                humanBot.enabled = false;
                theirs.Throw = true;
                // Only the managing lists are cleared; the realtime lists keep growing but are not
                // checked again.
                mine.Managing.Clear();
                theirs.Managing.Clear();
                game.Frames(600);
                Assert.Empty(mine.Managing);
                Assert.True(theirs.Managing.Count >= 3);
                // The throwing probe records each turn before it throws, so its list still shows
                // every turn it was given; gaps of 1.9 to 2.15 s show no turn was skipped or
                // doubled.
                Assert.All(Gaps(theirs.Managing), gap => Assert.InRange(gap, 1.9f, 2.15f));
            }
        }

        [Fact]
        public void SkirmishTacticianRunsItsOpeningThenHandsOverToTheSkirmishAgent()
        {
            using (var game = new SkirmishGame())
            {
                // The scene's opening: a farm at 2 s, a barracks at 10 s, a swordsman at 20 s.
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var tactician = ai.GetComponent<SkirmishTactician>();
                var bot = ai.GetComponent<Bot>();
                var agent = ai.GetComponent<SkirmishAgent>();
                // The three order ids are compared sorted, so the test does not depend on the
                // order of PendingOrders.
                Assert.Equal(new[] { "buildBuilding1", "buildBuilding2", "trainSoldier3" }, tactician.PendingOrders.Select(o => o.Id).OrderBy(id => id));
                Assert.False(agent.enabled);
                // Finished farms before the opening, so the loop further down waits for one that
                // is actually built.
                var farms = Farms(ai);

                // Nothing is asked before its time; the farm falls due first and leaves the plan, the agent still off.
                StepUntil(() => tactician.InternalTime > 1.9f);
                Assert.Empty(bot.GetRequests<BuildRequest>());
                // Just after 2 s the farm order leaves PendingOrders, which drops from 3 to 2.
                StepUntil(() => tactician.InternalTime > 2.1f);
                Assert.Equal(2, tactician.PendingOrders.Count);
                StepUntil(() => tactician.InternalTime > 10.1f);
                // After 10 s the barracks order is gone too, leaving only the soldier order.
                Assert.Equal("trainSoldier3", tactician.PendingOrders.Single().Id);
                Assert.False(agent.enabled);
                StepUntil(() => tactician.InternalTime > 20.1f);
                Assert.Empty(tactician.PendingOrders);

                // With the plan done the skirmish agent takes over; the farm comes true.
                Frames(5);
                Assert.True(agent.enabled);
                // Up to 40 polls of 100 frames for construction to finish; Farms ignores
                // BuildingConstruction, so a building site alone does not count.
                for (var i = 0; i < 40 && Farms(ai) == farms; i++)
                {
                    Frames(100);
                }

                Assert.True(Farms(ai) > farms, "the farm never came");

                // Its far attacks go over the scene's waypoints: from its squad point by the map's centre to the human's.
                var route = (System.Collections.Generic.List<Vector2>)ConfigUtil.Get(tactician.GetWaypointGuide(new Vector2(12, 12), new Vector2(46, 46)), "_route");
                Assert.Equal(new[] { new Vector2(46, 46), global::Host.Scenes.SkirmishMapScene.Centre, new Vector2(18, 18), new Vector2(12, 12) }, route);
            }
        }

        [Fact]
        public void TrainingASoldierWithNoBarracksRequestsTheBarracks()
        {
            using (var game = new SkirmishGame())
            {
                var ai = PlayerManager.Default.GetAllPlayers().Single(p => p.PlayerName == "Player1");
                var bot = ai.GetComponent<Bot>();
                ai.GetComponent<SkirmishTactician>().enabled = false;
                ai.GetComponent<SkirmishAgent>().enabled = false;
                // The AI starts without a barracks, which is the precondition for the dependency
                // to appear.
                Assert.DoesNotContain(ai.GetLoyals<Building>(), b => b.ID == "Barracks");
                // Even with NeedDependants set to false, the check below expects a BuildRequest
                // for the barracks to be queued.
                var train = new TrainSoldierRequest(bot, Races.Soldier, 10) { NeedDependants = false };
                bot.AddRequest(train);

                // The soldier's unmet dependency turns into a request for a barracks; the soldier waits for it.
                game.Frames(300);
                // The results of GetRequests<BuildRequest> are cast back to BuildRequest so each
                // request's product can be read.
                var builds = bot.GetRequests<BuildRequest>().Cast<BuildRequest>().Select(r => r.GetProduct()).ToList();
                Assert.Contains(Races.Barracks, builds);
                // The soldier request must stay Pending while its barracks does not exist.
                Assert.Equal(AI.Bot.Packets.RequestStatus.Pending, train.GetRequestStatus());
            }
        }

        /// <summary>
        /// Counts finished farms only: a building still under construction is a
        /// BuildingConstruction and is left out.
        /// </summary>
        private static int Farms(Player player) =>
            player.GetLoyals<Building>().Count(b => b.ID == "Farm" && !(b is BuildingConstruction));

        /// <summary>
        /// Steps single frames until the condition holds and gives up silently after 1000 frames;
        /// callers assert afterwards.
        /// </summary>
        private static void StepUntil(System.Func<bool> done)
        {
            for (var i = 0; i < 1000 && !done(); i++) PlayerLoop.Step();
        }

        /// <summary>
        /// Steps the engine loop directly, count times, without going through SkirmishGame's frame
        /// helper.
        /// </summary>
        private static void Frames(int count)
        {
            for (var i = 0; i < count; i++) PlayerLoop.Step();
        }

        /// <summary>
        /// Differences between consecutive times: [1, 3, 6] gives [2, 3]. Fewer than two times give
        /// nothing, so the count checks beside each use are what keep the gap checks meaningful.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<float> Gaps(System.Collections.Generic.List<float> times) =>
            times.Zip(times.Skip(1), (a, b) => b - a);

        /// <summary>An agent that only notes when the scheduler gives its bot a turn.</summary>
        public class TurnProbe : Agent
        {
            /// <summary>
            /// Time.fixedTime of each managing turn, in the order the turns came.
            /// </summary>
            public readonly System.Collections.Generic.List<float> Managing = new System.Collections.Generic.List<float>();
            /// <summary>
            /// Time.fixedTime of each realtime turn.
            /// </summary>
            public readonly System.Collections.Generic.List<float> Realtime = new System.Collections.Generic.List<float>();
            /// <summary>
            /// When set, each managing turn throws after it has been recorded.
            /// </summary>
            public bool Throw;

            public override void Clear()
            {
            }

            public override bool Distribute(Loyal loyal) => false;

            public override bool Abandon(Loyal loyal) => false;

            public override void ManagingUpdate()
            {
                Managing.Add(Time.fixedTime);
                // The time is added before the throw, so a failing turn still shows in Managing.
                if (Throw) throw new System.InvalidOperationException("a failing agent");
            }

            public override void RealtimeUpdate() => Realtime.Add(Time.fixedTime);
        }

        /// <summary>Four soldiers of the AI's in its army agent's squad, beside a finished barracks.</summary>
        private static System.Collections.Generic.List<Unit> SquadOfFour(SkirmishGame game, Player ai)
        {
            // A finished barracks is placed for the AI at (44,54), ten units above the soldiers'
            // row in y.
            var barracks = Object.Instantiate(Races.Barracks.Prefab);
            Map.Default.Place(barracks.GetComponent<global::Placeable>(), new Vector2(44, 54), true);
            barracks.GetComponent<Loyal>().SetPlayer(ai);
            // The four soldiers are placed side by side at x 44 to 47, y 44.
            var soldiers = Enumerable.Range(0, 4).Select(i =>
            {
                var unit = Races.Soldier.Create(ai);
                Map.Default.Place(unit, new Vector2(44 + i, 44), true);
                return unit;
            }).ToList();
            // 200 frames let the army agent take in the new soldiers; the assertion makes sure all
            // four were handed over before any test relies on the squad.
            game.Frames(200);
            Assert.Equal(4, ai.GetComponent<Bot>().GetArmyAgent().UnitCollection.Count());
            return soldiers;
        }
    }
}
