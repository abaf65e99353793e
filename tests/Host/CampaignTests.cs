/*
 * Drives campaign levels end to end through CampaignGame, which sets up a temporary data folder
 * and a profile, enters the level scene through Program.Start, and feeds the Host's text commands
 * (clicks, keys, typing, UI buttons, waits) through Commands. The tests listen to
 * NotificationCenter for level start and game over, and advance frames while polling cut-scene,
 * flow and objective states. They read the saved profile afterwards. Observers added to the static
 * notification centres are removed in finally blocks. CampaignGame.Dispose puts back the
 * process-wide chop speeds that one level changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AI.Bot;
using AI.Bot.Tacticians;
using Control;
using Entities;
using Entities.Components;
using UnityEngine.SceneManagement;
using EventManagement;
using EventManagement.Flows;
using Host;
using Host.Configs;
using Host.Scenes;
using Level.Objectives;
using Serialization;
using Services;
using UI.BottomPanel.ResourceBar;
using UI.Elements;
using UI.GameMenu.Components;
using UI.InGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Tests.Host
{
    /// <summary>The campaign level: its start, cut-scene, dialogue, trigger events, objectives and scripted enemy.</summary>
    [Collection("Engine")]
    public class CampaignTests
    {
        [Fact]
        public void LevelStartIsPostedAndHidesTheResourceBar()
        {
            var posted = new List<string>();
            // Records only each notification's name, so the whole posted sequence can be compared
            // at once.
            UnityAction<Notification> onEvent = n => posted.Add(n.Name);
            // enter: false creates the profile but loads no scene yet, so the observer is in place
            // before the level posts anything.
            using (var game = new CampaignGame(enter: false))
            {
                NotificationCenter.Event.AddObserver(onEvent);
                try
                {
                    game.Enter();
                    game.Frames(1);
                }
                finally
                {
                    // NotificationCenter.Event is reached statically, so the observer is removed
                    // even if entering the level throws.
                    NotificationCenter.Event.RemoveObserver(onEvent);
                }

                // Exactly one event, LevelStart, must have been posted by the end of the first
                // frame.
                Assert.Equal(new[] { LevelEvents.LevelStart }, posted);
                // FindObjectsOfType with true includes inactive objects, and the hidden bar is one
                // of them.
                var bar = UnityEngine.Object.FindObjectsOfType<ResourceBar>(true).Single();
                Assert.False(bar.gameObject.activeSelf);
            }
        }

        [Fact]
        public void IntroCutSceneBlocksInputUntilItsFlowEnds()
        {
            using (var game = new CampaignGame())
            {
                // One frame lets the intro cut-scene start.
                game.Frames(1);
                var cutScene = CampaignGame.Find<CutScene>("IntroCutScene");
                var bottom = CampaignGame.Find<RectTransform>("BottomPanel").gameObject;
                var peasant = game.Named(game.Human, "Peasant");
                Assert.Equal(CutSceneState.Processing, cutScene.State);
                Assert.True(InputManager.InputBlocked);
                Assert.False(bottom.activeSelf);

                // A click during the cut-scene selects nothing.
                game.Play("click world " + CampaignGame.At(peasant.transform.position));
                Assert.Empty(SelectionManager.Default.CurrentSelection.GetSelected());

                // After 90 more frames the intro must be Done, input given back and the bottom
                // panel shown again.
                game.Frames(90);
                Assert.Equal(CutSceneState.Done, cutScene.State);
                Assert.False(InputManager.InputBlocked);
                Assert.True(bottom.activeSelf);
                game.Play("click world " + CampaignGame.At(peasant.transform.position));
                Assert.Contains(peasant.GetComponent<Entities.Components.Selectable>(), SelectionManager.Default.CurrentSelection.GetSelected());
            }
        }

        [Fact]
        public void DialogueShowsInTheCutScenePanelThenInABubbleOverTheSpeaker()
        {
            using (var game = new CampaignGame())
            {
                var panel = CampaignGame.Find<CutScenePanel>("CutSceneDialog");
                var lines = new List<string>();
                // Over 90 frames, every new active, non-empty text under the panel is noted once
                // as name:text; Except keeps repeats out of the list.
                for (var i = 0; i < 90; i++)
                {
                    game.Frames(1);
                    lines.AddRange(panel.GetComponentsInChildren<Text>().Where(t => t.isActiveAndEnabled && t.text.Length > 0)
                        .Select(t => t.name + ":" + t.text).Except(lines).ToList());
                }

                var captain = game.Named(game.Human, "Captain");
                // The panel's Text child must have shown the Intro line, and its Title child the
                // captain's name.
                Assert.Contains("Text:" + Line("Intro"), lines);
                Assert.Contains("Title:" + captain.Name, lines);
                // By frame 90 the cut-scene is over and its panel is inactive in the hierarchy.
                Assert.False(panel.gameObject.activeInHierarchy);

                // Outside a cut-scene the captain speaks in a bubble when he reaches the pass.
                game.Play("click world " + CampaignGame.At(captain.transform.position), "rclick world " + CampaignGame.At(CampaignLevelScene.ScoutPoint));
                string bubble = null;
                // Polls up to 600 frames for a bubble whose text is anything other than that
                // single character; bubbles still showing only that character are ignored.
                for (var i = 0; i < 600 && bubble == null; i++)
                {
                    game.Frames(1);
                    bubble = UnityEngine.Object.FindObjectsOfType<UnitTextBubble>().Select(b => b.GetComponentInChildren<Text>().text)
                        .FirstOrDefault(t => t != "\u2026");
                }

                Assert.Equal(Line("Scout"), bubble);
                // 30 frames later the bubble must be gone and ScoutFlow Done.
                game.Frames(30);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<UnitTextBubble>());
                Assert.Equal(FlowState.Done, CampaignGame.Find<Flow>("ScoutFlow").State);
            }
        }

        [Fact]
        public void TimerBringsReinforcementsAndAHintShowsWhereAUnitWalks()
        {
            using (var game = new CampaignGame())
            {
                // The intro cut-scene ends within these 90 frames, as the cut-scene test shows, so
                // the later clicks are not blocked.
                game.Frames(90);
                // The reinforcement check: the human's entities within 2 units of
                // ReinforcementPoint.
                Func<int> reinforcements = () => game.Owned(game.Human)
                    .Count(e => Vector2.Distance(e.transform.position, CampaignLevelScene.ReinforcementPoint) < 2f);
                Assert.Equal(0, reinforcements());
                var peasant = game.Named(game.Human, "Peasant");
                // The peasant is sent before the timer fires, and the Tip text is checked absent
                // first, so its later presence must come from the hint.
                game.Play("click world " + CampaignGame.At(peasant.transform.position), "rclick world " + CampaignGame.At(CampaignLevelScene.HintPoint));
                var message = CampaignGame.Find<Text>("MessageText");
                Assert.DoesNotContain("Tip:", message.text);

                // The timer fires 5 s into the level and starts the reinforcements' cut-scene: input is blocked while the
                // captain announces them, and given back after; the peasant reaches the hint on the way.
                var cutScene = CampaignGame.Find<CutScene>("ReinforcementCutScene");
                var lines = new List<string>();
                for (var i = 0; i < 300 && cutScene.State != CutSceneState.Done; i++)
                {
                    game.Frames(1);
                    // In every frame, input must be blocked exactly while the cut-scene is
                    // Processing, neither before nor after.
                    Assert.Equal(cutScene.State == CutSceneState.Processing, InputManager.InputBlocked);
                    lines.AddRange(CampaignGame.Find<CutScenePanel>("CutSceneDialog").GetComponentsInChildren<Text>()
                        .Where(t => t.isActiveAndEnabled).Select(t => t.text));
                }

                Assert.Contains(Line("Reinforcements"), lines);
                Assert.False(InputManager.InputBlocked);
                // 30 frames after the cut-scene, exactly one unit stands at ReinforcementPoint.
                game.Frames(30);
                Assert.Equal(1, reinforcements());
                // The message text carries colour markup, so the check matches from the closing
                // tag onward.
                Assert.Contains("Tip:</color> Workers gather gold at the mine.", message.text);
                Assert.True(CampaignGame.Find<EventManagement.Events.HintEvent>("MineHint").Triggered);
            }
        }

        /// <summary>The console's `cutscene` starts a cut-scene by name before the event that would.</summary>
        [Fact]
        public void TheConsoleStartsACutSceneBeforeItsEvent()
        {
            using (var game = new CampaignGame())
            {
                // The console is switched on in the shared build config here, and set back to off
                // in finally whatever happens.
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    // 100 frames stay short of the 5 s timer, so only the console can have started
                    // the cut-scene.
                    game.Frames(100);
                    // Shift with BackQuote opens the console; the command is typed and then sent
                    // with Return.
                    game.Play("key down LeftShift", "key BackQuote", "key up LeftShift", "type cutscene ReinforcementCutScene", "key Return");
                    var cutScene = CampaignGame.Find<CutScene>("ReinforcementCutScene");
                    Assert.Equal(CutSceneState.Processing, cutScene.State);
                    Assert.True(InputManager.InputBlocked);
                    for (var i = 0; i < 300 && cutScene.State != CutSceneState.Done; i++) game.Frames(1);
                    Assert.False(InputManager.InputBlocked);
                    game.Play("key down LeftShift", "key BackQuote", "key up LeftShift");
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }
            }
        }

        [Fact]
        public void VictorySavesTheLevelsProgressAndDefeatSetsTheLastLevelBack()
        {
            var results = new List<GameOverParams>();
            UnityAction<Notification> onGameOver = n => results.Add((GameOverParams)n.UserInfo);
            // Game-over params from the default centre are collected for both games; the observer
            // is removed in finally.
            NotificationCenter.Default.AddObserver(onGameOver, ObjectiveManager.GameOverNotification);
            try
            {
                // Total index 2: a win must move both CampaignProgress and LastPlayedLevel to 3,
                // the next index.
                using (var game = new CampaignGame(level: 2))
                {
                    game.Frames(60);
                    var objectives = ObjectiveManager.Default.AllObjectives.ToList();
                    // This level has exactly two objectives, and both are running at frame 60.
                    Assert.Equal(2, objectives.Count);
                    Assert.All(objectives, o => Assert.Equal(Objective.State.InProgress, o.ObjectiveState));
                    var guards = game.Owned(game.Enemy).Where(e => e.name == "EnemySoldier").ToList();
                    guards[0].ChangeHp(-100000);
                    guards[1].ChangeHp(-100000);
                    game.Frames(60);
                    // With two of the three guards dead, there is no game over yet and the first
                    // objective is still open.
                    Assert.Empty(results);
                    Assert.False(objectives[0].IsComplete);
                    guards[2].ChangeHp(-100000);
                    game.Frames(60);

                    Assert.All(objectives, o => Assert.True(o.IsComplete));
                    // Assert.Single checks that exactly one game over was posted and returns it.
                    var victory = Assert.Single(results);
                    Assert.Same(game.Human, victory.Winner);
                    Assert.False(victory.IsSkirmish);
                    var profile = CampaignSave.LoadCurrent();
                    Assert.Equal(3, profile.CampaignProgress);
                    Assert.Equal(3, profile.LastPlayedLevel);
                    Assert.True(UnityEngine.Object.FindObjectsOfType<GameOverMenu>(true).Single().gameObject.activeSelf);
                }

                results.Clear();
                // The second game makes a new data folder and profile at index 2, so progress 0
                // after the defeat shows nothing was saved, while LastPlayedLevel stays at 2.
                using (var game = new CampaignGame(level: 2))
                {
                    game.Frames(60);
                    // Killing the captain fails KeepCaptain and ends the game with no winner.
                    game.Named(game.Human, "Captain").ChangeHp(-100000);
                    game.Frames(60);

                    var defeat = Assert.Single(results);
                    Assert.Null(defeat.Winner);
                    Assert.True(CampaignGame.Find<EntitySurvivalObjective>("KeepCaptain").IsFailed());
                    var profile = CampaignSave.LoadCurrent();
                    Assert.Equal(0, profile.CampaignProgress);
                    Assert.Equal(2, profile.LastPlayedLevel);
                }
            }
            finally
            {
                NotificationCenter.Default.RemoveObserver(onGameOver, ObjectiveManager.GameOverNotification);
            }
        }

        // On a Chaos level: a composite objective starts its parts (eliminate the enemy's buildings, a timed
        // hold-out with its timer bar) and completes with both; the base's survival, waiting on it, then wins the level.
        // Losing the last building fails the survival objective instead.
        [Fact]
        public void CompositeOfEliminationAndHoldOutWinsAndLosingTheBaseLoses()
        {
            var results = new List<GameOverParams>();
            UnityAction<Notification> onGameOver = n => results.Add((GameOverParams)n.UserInfo);
            NotificationCenter.Default.AddObserver(onGameOver, ObjectiveManager.GameOverNotification);
            try
            {
                // At total index 8, a win must save CampaignProgress 9.
                using (var game = new CampaignGame(level: 8))
                {
                    game.Frames(30);
                    // The Chaos campaign's player is of its race.
                    Assert.Equal(Assemblies.Common.Enums.Race.Chaos, game.Human.Race);
                    var both = CampaignGame.Find<CompositeObjective>("DestroyAndHold");
                    var eliminate = CampaignGame.Find<EliminatePlayerObjective>("DestroyEnemy");
                    var hold = CampaignGame.Find<TimedObjective>("HoldOut");
                    var survive = CampaignGame.Find<PlayerSurvivalObjective>("KeepBase");
                    Assert.All(new Objective[] { both, eliminate, hold, survive }, o => Assert.Equal(Objective.State.InProgress, o.ObjectiveState));
                    // The composite's title counts finished parts out of two: 0/2 now, and 1/2
                    // after the elimination.
                    Assert.Equal("Destroy the enemy and hold out (0/2)", both.GetTitle());
                    var timerBar = CampaignGame.Find<UI.BottomPanel.UtilityBar.UtilityBar>("UtilityBar").gameObject;
                    Assert.True(timerBar.activeSelf);

                    // The hall alone is not enough: the elimination also waits for the barracks.
                    game.Named(game.Enemy, "EnemyHall").ChangeHp(-100000);
                    game.Frames(30);
                    Assert.False(eliminate.IsComplete);
                    game.Named(game.Enemy, "EnemyBarracks").ChangeHp(-100000);
                    // Polls up to 120 frames for the elimination to register.
                    for (var i = 0; i < 120 && !eliminate.IsComplete; i++) game.Frames(1);
                    Assert.True(eliminate.IsComplete);
                    Assert.Equal("Destroy the enemy and hold out (1/2)", both.GetTitle());
                    Assert.False(hold.IsComplete);
                    Assert.False(survive.IsComplete);
                    Assert.Empty(results);

                    // Waits HoldOutTime seconds at 60 frames a second plus one second of slack (a
                    // HoldOutTime of 30 would give 1860 frames), stopping early once a game over
                    // is posted.
                    for (var i = 0; i < (int)(CampaignLevelScene.HoldOutTime * 60) + 60 && results.Count == 0; i++) game.Frames(1);
                    Assert.True(hold.IsComplete);
                    Assert.True(both.IsComplete);
                    Assert.True(survive.IsComplete);
                    // The timer bar is hidden once the hold-out has ended.
                    Assert.False(timerBar.activeSelf);
                    Assert.Same(game.Human, Assert.Single(results).Winner);
                    Assert.Equal(9, CampaignSave.LoadCurrent().CampaignProgress);
                }

                results.Clear();
                using (var game = new CampaignGame(level: 8))
                {
                    game.Frames(30);
                    game.Named(game.Human, "TownHall").ChangeHp(-100000);
                    // Polls up to 120 frames for the game over that follows the town hall's loss.
                    for (var i = 0; i < 120 && results.Count == 0; i++) game.Frames(1);
                    Assert.Null(Assert.Single(results).Winner);
                    Assert.True(CampaignGame.Find<PlayerSurvivalObjective>("KeepBase").IsFailed());
                    // The defeat leaves the composite incomplete.
                    Assert.False(CampaignGame.Find<CompositeObjective>("DestroyAndHold").IsComplete);
                }
            }
            finally
            {
                NotificationCenter.Default.RemoveObserver(onGameOver, ObjectiveManager.GameOverNotification);
            }
        }

        // Level by level: each mission's tacticians sit on bot players of their own ("Enemy" takes the first). An
        // attack order not yet due sends nobody; once due (its time drawn from the tactician's range), each squad takes
        // the attack on the player's town hall and marches off. Mandor (Order 8) queues no attack at all.
        [Fact]
        public void EachMissionsTacticiansSendTheirSquadsWhenTheirAttacksFallDue()
        {
            // Each entry pairs a scene name with its tactician types; the scene name is turned
            // into a campaign level, then into the total index CampaignGame needs.
            foreach (var mission in CampaignLevelScene.Tacticians)
            {
                var index = GameConfigs.Campaigns.GetCampaignLevelIndexTotalIndex(GameConfigs.Campaigns.GetCampaignLevelFromSceneName(mission.Key));
                using (var game = new CampaignGame(level: index))
                {
                    // Confirms that the index maps back to that very scene.
                    Assert.Equal(mission.Key, SceneManager.GetActiveScene().name);
                    game.Frames(150);
                    var tacticians = mission.Value.Select((type, i) =>
                        (Tactician)PlayerManager.Default.GetPlayerByName(i == 0 ? "Enemy" : CampaignLevelScene.TacticianPlayerName(type)).GetComponent(type)).ToList();
                    Assert.All(tacticians, t => Assert.NotNull(t));
                    // Equal on two booleans: being Mission08MandorTactician must match having an
                    // empty PendingOrders list.
                    Assert.All(tacticians, t => Assert.Equal(t is Level.Order.Mission08MandorTactician, t.PendingOrders.Count == 0));
                    foreach (var attacker in game.Owned(game.Human).Select(e => e.GetComponent<Attacker>()).Where(a => a != null)) attacker.Hold = true;
                    var hall = (Vector2)game.Named(game.Human, "TownHall").transform.position;
                    // A tactician's attacking squad is the first squad in its bot's army that has
                    // a request, or null if none does.
                    Func<Tactician, AI.Bot.Squads.Squad> attacking = t =>
                        (AI.Bot.Squads.Squad)t.Bot.GetArmyAgent().SquadCollection.FirstOrDefault(s => s.HasRequest())?.Value;

                    var ordered = tacticians.Where(t => t.PendingOrders.Count > 0).ToList();
                    // InternalTime is set 1 short of the first pending order's ProcessTime, so 30
                    // frames later no squad may be attacking yet.
                    foreach (var tactician in ordered) tactician.InternalTime = tactician.PendingOrders[0].ProcessTime - 1;
                    game.Frames(30);
                    Assert.All(tacticians, t => Assert.Null(attacking(t)));

                    // Then InternalTime is set to exactly ProcessTime, and up to 300 frames are
                    // stepped until every ordered tactician has an attacking squad.
                    foreach (var tactician in ordered) tactician.InternalTime = tactician.PendingOrders[0].ProcessTime;
                    for (var i = 0; i < 300 && ordered.Any(t => attacking(t) == null); i++) game.Frames(1);
                    var squads = ordered.Select(attacking).ToList();
                    // An attack counts when the squad's destination lies within 3 units of the
                    // human's town hall.
                    Assert.All(squads, s => Assert.True(s != null && Vector2.Distance(s.Destination, hall) < 3, mission.Key + ": a squad has no attack on the hall"));
                    var before = squads.Select(s => Vector2.Distance(s.Position, hall)).ToList();
                    game.Frames(300);
                    // After 300 more frames, each squad must be more than 5 units nearer the hall
                    // than before: going from 40 to 34 passes, while 40 to 36 fails.
                    Assert.All(squads.Select((s, i) => before[i] - Vector2.Distance(s.Position, hall)), closer => Assert.True(closer > 5, mission.Key + ": a squad stays"));
                    Assert.All(tacticians.Except(ordered), t => Assert.Null(attacking(t)));
                    // Their bots meanwhile train at their halls (a worker, who is to build).
                    Assert.All(tacticians, t => Assert.True(t.Player.GetLoyals<Entities.Components.Production>().Any(p => p.IsProcessingTask())
                        || t.Player.GetLoyals<Entities.Units.Unit>().Any(u => u.Name == Races.Worker.Label), t.Player.PlayerName + " trains nothing"));
                }
            }
        }

        // In the events level (Order 5): the captain wounded below his mark is healed by his flow; a guard killed at
        // the enemy's post leaves the corpse that starts the flow bringing a knight; the two jailers killed, their flow's
        // line comes over the captain.
        [Fact]
        public void HpKillAndDestructionEventsStartTheirFlows()
        {
            // Total index 4 is the events level.
            using (var game = new CampaignGame(level: 4))
            {
                // Past the reinforcements' cut-scene, which would take the lines into its panel.
                for (var i = 0; i < 600 && CampaignGame.Find<CutScene>("ReinforcementCutScene").State != CutSceneState.Done; i++) game.Frames(1);
                Func<string, FlowState> state = name => CampaignGame.Find<Flow>(name).State;
                Assert.All(new[] { "CaptainWoundedFlow", "GuardKilledFlow", "CaptivesFreedFlow" }, f => Assert.Equal(FlowState.None, state(f)));
                var captain = game.Named(game.Human, "Captain");
                // The later heal check expects 420 hit points. This change leaves the captain at
                // CaptainWoundedBelow + 1: for example, with a mark of 200, a change of -219
                // leaves 201, just above the mark.
                captain.ChangeHp(-(420 - CampaignLevelScene.CaptainWoundedBelow) + 1);
                game.Frames(10);
                Assert.Equal(FlowState.None, state("CaptainWoundedFlow"));
                // Two more points put him at CaptainWoundedBelow - 1, below the mark, which must
                // start the flow.
                captain.ChangeHp(-2);
                game.Frames(10);
                Assert.Equal(FlowState.Done, state("CaptainWoundedFlow"));
                // The flow must heal him back to 420.
                Assert.Equal(420, captain.GetComponent<Entities.Components.Bars.Healthy>().CurrentHitpoints);

                // Counts the human's entities named with the Veteran's label, which is the knight
                // the flow brings.
                Func<int> knights = () => game.Owned(game.Human).Count(e => e.Name == Races.Veteran.Label);
                game.Owned(game.Enemy).First(e => e.name == "EnemySoldier").ChangeHp(-100000);
                for (var i = 0; i < 120 && state("GuardKilledFlow") != FlowState.Done; i++) game.Frames(1);
                Assert.Equal(FlowState.Done, state("GuardKilledFlow"));
                Assert.Equal(1, knights());

                // Jailers are found among all entities, whatever their owner.
                var jailers = UnityEngine.Object.FindObjectsOfType<Entity>().Where(e => e.name == "Jailer").ToList();
                jailers[0].ChangeHp(-100000);
                game.Frames(120);
                // With only one jailer down, the flow has not started after 120 frames.
                Assert.Equal(FlowState.None, state("CaptivesFreedFlow"));
                jailers[1].ChangeHp(-100000);
                string bubble = null;
                for (var i = 0; i < 120 && bubble == null; i++)
                {
                    game.Frames(1);
                    bubble = UnityEngine.Object.FindObjectsOfType<UnitTextBubble>().Select(b => b.GetComponentInChildren<Text>().text).FirstOrDefault(t => t != "\u2026");
                }

                Assert.Equal(Line("Freed"), bubble);
            }
        }

        // In the events level: the spawner's raider comes every 20 s and marches on the player's base; the raid
        // party, idle, is sent at the player's town hall; the captives' claimer, woken when their jailers fall, hands them
        // to the player; Jokes has slowed the chopping.
        [Fact]
        public void SpawnerRaidersClaimerAndJokesActInTheEventsLevel()
        {
            using (var game = new CampaignGame(level: 4))
            {
                game.Frames(60);
                // ChopSpeed is a static that the level sets: 0.33 here, against the 1 that leaving
                // the level restores.
                Assert.Equal(0.33f, AI.Commands.Extractive.ChopCommand.ChopSpeed);
                var raiders = PlayerManager.Default.GetPlayerByName("Raiders");
                var hall = (Vector2)game.Named(game.Human, "TownHall").transform.position;
                var party = game.Owned(raiders).Where(e => e.name == "Raider").ToList();
                // Each raider's current task must run an AttackMoveBehavior, compared by type
                // name.
                Assert.All(party, r => Assert.Equal("AttackMoveBehavior", r.GetComponent<Entities.Components.Control.Commanded>().GetProcessingTask()?.Behavior.GetType().Name));
                // Distances to the hall now, so the raiders' advance can be measured later.
                var distance = party.Select(r => Vector2.Distance(r.transform.position, hall)).ToList();

                var captives = UnityEngine.Object.FindObjectsOfType<Entity>().Where(e => e.name == "Captive").ToList();
                game.Frames(120);
                // For 120 frames the captives stay with another player while their jailers live.
                Assert.All(captives, c => Assert.NotSame(game.Human, c.GetComponent<Loyal>().Player));
                foreach (var jailer in UnityEngine.Object.FindObjectsOfType<Entity>().Where(e => e.name == "Jailer").ToList()) jailer.ChangeHp(-100000);
                // Allows up to 240 frames for every captive to pass to the human.
                for (var i = 0; i < 240 && captives.Any(c => c.GetComponent<Loyal>().Player != game.Human); i++) game.Frames(1);
                Assert.All(captives, c => Assert.Same(game.Human, c.GetComponent<Loyal>().Player));
                // Over this whole stretch, each raider must have come more than 5 units closer to
                // the hall.
                Assert.All(party.Select((r, i) => distance[i] - Vector2.Distance(r.transform.position, hall)), closer => Assert.True(closer > 5, "a raider stays"));

                // A wave unit is any entity owned by Raiders that is neither a raid-party Raider
                // nor a Jailer.
                Func<List<Entity>> wave = () => game.Owned(raiders).Where(e => e.name != "Raider" && e.name != "Jailer").ToList();
                Assert.Empty(wave());
                // Waits WavePause seconds at 60 frames a second, stopping as soon as the first
                // wave unit appears.
                for (var i = 0; i < CampaignLevelScene.WavePause * 60 && wave().Count == 0; i++) game.Frames(1);
                var first = Assert.Single(wave());
                Assert.True(Vector2.Distance(first.transform.position, CampaignLevelScene.SpawnPoint) < 2);
                // The next wave comes after the pause and a jitter of up to half a second.
                game.Frames((CampaignLevelScene.WavePause + 1) * 60);
                Assert.Equal(2, wave().Count);
                Assert.True(Vector2.Distance(first.transform.position, CampaignLevelScene.SpawnPoint) > 10, "the wave did not march");

                // Leaving the level gives the chopping its speed back.
                SceneManager.LoadScene(SceneRegistry.MainMenu);
                // WaitForScene allows 120 frames for the menu to become the active scene.
                game.WaitForScene(SceneRegistry.MainMenu);
                Assert.Equal(1f, AI.Commands.Extractive.ChopCommand.ChopSpeed);
            }
        }

        // The hero's experience, skill points and attributes won in a level come back in the next one, entered
        // from the victory screen's Continue through the briefing.
        [Fact]
        public void AHeroCarriesHisExperienceSkillPointsAndAttributesIntoTheNextLevel()
        {
            using (var game = new CampaignGame(level: 1))
            {
                game.Frames(60);
                var hero = game.Named(game.Human, "Cyran");
                var experienced = hero.GetComponent<Experienced>();
                var heroic = hero.GetComponent<Heroic>();
                Assert.Equal(1, experienced.CurrentLevel);
                // Tops experience up to exactly 1300 whatever the hero starts with; one frame
                // later he must be level 2.
                experienced.AddExperiencePoints(1300 - experienced.ExperiencePoints);
                game.Frames(1);
                Assert.Equal(2, experienced.CurrentLevel);
                // Unmodified values are compared so that only the spent point can change the
                // number.
                var fresh = (int)heroic.Constitution.GetUnmodifiedValue();
                heroic.SpendPoint(HeroicAttribute.Constitution);
                var constitution = (int)heroic.Constitution.GetUnmodifiedValue();
                Assert.True(constitution > fresh);
                // Skill points after the spend are kept for the check in the next level.
                var skillPoints = heroic.SkillPoints;
                var attributePoints = heroic.AttributePoints;

                foreach (var guard in game.Owned(game.Enemy).Where(e => e.name == "EnemySoldier"))
                {
                    guard.ChangeHp(-100000);
                }

                game.Frames(60);
                Assert.Equal("Victory!", CampaignGame.Find<Text>("TitleText").text);
                game.Play("ui ContinueButton");
                game.WaitForScene(BriefingMenuScene.Name);
                // PlayButton may not be interactable at once, so up to 60 frames are waited before
                // it is pressed.
                for (var i = 0; i < 60 && !Commands.FindUi("PlayButton").GetComponent<Button>().IsInteractable(); i++) game.Frames(1);
                game.Play("ui PlayButton");
                game.WaitForScene(GameConfigs.CampaignLevelScene("Order", 3));
                game.Frames(5);
                // ObjectiveManager's private _campaignLevel, read through ConfigUtil.Get, shows
                // the new level is 3.
                Assert.Equal(3, ConfigUtil.Get(ObjectiveManager.Default, "_campaignLevel"));

                // The hero is found again in the newly loaded scene.
                hero = game.Named(game.Human, "Cyran");
                Assert.Equal(1300, hero.GetComponent<Experienced>().ExperiencePoints);
                Assert.Equal(2, hero.GetComponent<Experienced>().CurrentLevel);
                Assert.Equal(skillPoints, hero.GetComponent<Heroic>().SkillPoints);
                Assert.Equal(constitution, (int)hero.GetComponent<Heroic>().Constitution.GetUnmodifiedValue());
            }
        }

        /// <summary>
        /// Looks up a dialogue line's text by key in CampaignLevelScene.Dialogs, so tests compare
        /// against the same text the level shows.
        /// </summary>
        private static string Line(string key) => CampaignLevelScene.Dialogs.Get(key).Text;
    }

    /// <summary>
    /// A campaign level's scene (Host/Scenes/CampaignLevelScene.cs), entered as the briefing enters it: a profile
    /// whose last played level is the level (its total index, from 0), a MenuContext made from it, and the level's
    /// scene. Input goes through the Host's commands.
    /// </summary>
    public sealed class CampaignGame : IDisposable
    {
        /// <summary>
        /// The seed passed to Program.Start on every Enter.
        /// </summary>
        public const int Seed = 1;

        /// <summary>
        /// Sets everything up before anything reads it: resets the loop, points the persistent data
        /// path at a fresh temporary folder, creates one profile and sets its last played level.
        /// With enter false, loading the scene is left to the caller's Enter.
        /// </summary>
        public CampaignGame(int level = 1, bool enter = true)
        {
            // Reset comes first, so the previous test's engine state does not reach this game.
            PlayerLoop.Reset();
            DataPath = Path.Combine(Path.GetTempPath(), "campaign-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Application.SetPersistentDataPath(DataPath);
            Log = new StringWriter();
            Input = new Commands(Log);
            // The profile is written under the new data path, so each game has its own single
            // profile.
            CampaignSave.CreateNewSave("Tester");
            CampaignSave.LoadCurrent().SetLastPlayedLevel(level);
            if (enter)
            {
                Enter();
            }
        }

        public string DataPath { get; }
        public StringWriter Log { get; }
        public Commands Input { get; }

        /// <summary>
        /// Players are looked up by name on each access, so these properties follow scene changes.
        /// </summary>
        public Player Human => PlayerManager.Default.GetPlayerByName("Player");
        public Player Enemy => PlayerManager.Default.GetPlayerByName("Enemy");

        /// <summary>Loads the level with a menu context of the current profile, as BriefingMenu does.</summary>
        public void Enter()
        {
            // DontDestroyOnLoad keeps the MenuContext alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(MenuContext.Create(CampaignSave.LoadCurrent()));
            // The scene comes from the profile's LastPlayedLevel, read as a total index.
            Program.Start(DataPath, GameConfigs.Campaigns.GetCampaignLevelFromTotalIndex(CampaignSave.LoadCurrent().LastPlayedLevel).Scene, Log, Seed);
        }

        /// <summary>
        /// Includes inactive components and takes the first with that name; First throws if there
        /// is none.
        /// </summary>
        public static T Find<T>(string name) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>(true).First(c => c.name == name);

        /// <summary>
        /// The invariant culture always writes a dot as the decimal separator: (12.5, 3) gives
        /// "12.5 3" whatever the machine's locale.
        /// </summary>
        public static string At(Vector2 v) => FormattableString.Invariant($"{v.x} {v.y}");

        /// <summary>
        /// Entities whose Loyal belongs to the player; the null-conditional leaves out entities
        /// with no Loyal.
        /// </summary>
        public List<Entity> Owned(Player player) =>
            UnityEngine.Object.FindObjectsOfType<Entity>().Where(e => e.GetComponent<Loyal>()?.Player == player).ToList();

        /// <summary>
        /// The first entity of that owner whose GameObject name equals the label; throws if there
        /// is none.
        /// </summary>
        public Entity Named(Player owner, string label) => Owned(owner).First(e => e.name == label);

        public void Play(params string[] lines)
        {
            foreach (var line in lines) Input.Execute(line);
        }

        /// <summary>
        /// Frames go through the wait command, so the Host's Commands do the stepping.
        /// </summary>
        public void Frames(int count) => Play("wait " + count);

        /// <summary>
        /// Steps single frames until the named scene is active or the frames run out, then asserts
        /// that it is active.
        /// </summary>
        public void WaitForScene(string name, int frames = 120)
        {
            for (var i = 0; i < frames && SceneManager.GetActiveScene().name != name; i++) Frames(1);
            Assert.Equal(name, SceneManager.GetActiveScene().name);
        }

        public void Dispose()
        {
            // The loop is reset before the temporary folder is deleted.
            PlayerLoop.Reset();
            // The events level's Jokes change the chop speed for the whole process.
            AI.Commands.Extractive.ChopCommand.ChopSpeed = 1f;
            AI.Commands.Extractive.ChopCommand.CollectionSpeedMultiplayer = 1f;
            // An IOException from the delete, such as from a file still held open, is swallowed so
            // the test does not fail during cleanup.
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
