/*
 * Builds flows by hand on a campaign game and runs them with simulated frames and input, checking
 * what each flow does to the level. Each flow is one GameObject holding a Flow and its FlowUnit
 * components. Unit attaches a unit with the trigger that fires it and the unit that trigger
 * watches, and Data binds a game unit to a UnitFlowData for the units that act on one. A test
 * starts its flow by a key, a console command or a direct OnStart call. It then advances frames
 * and checks the flow and unit states and their effects on the world.
 */
using System.Linq;
using AI.Bot;
using Assemblies.Common.Enums;
using Entities.Components;
using Entities.Units;
using EventManagement.Data;
using EventManagement.Flows;
using EventManagement.Flows.AI;
using EventManagement.Flows.Behavioral;
using EventManagement.Flows.Expressive;
using EventManagement.Flows.Management;
using Host.Configs;
using Level.Objectives;
using Maps;
using Services;
using UnityEngine;
using Utils;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// Flows on the campaign level: a flow authored on one object with units of each kind, chained by their
    /// triggers, started by its key; Escape skipping a skippable flow and not an unskippable one.
    /// </summary>
    [Collection("Engine")]
    public class FlowTests
    {
        /// <summary>
        /// Every unit is added to the same object as the Flow. The trigger chooses what fires the
        /// unit, and after names the unit whose start or end that trigger watches; the tests leave
        /// it null for FlowStart units.
        /// </summary>
        private static T Unit<T>(GameObject flow, FlowUnitTrigger trigger, FlowUnit after = null) where T : FlowUnit
        {
            var unit = flow.AddComponent<T>();
            unit.UnitTrigger = trigger;
            unit.TriggerFlow = after;
            return unit;
        }

        private static UnitFlowData Data(Unit unit)
        {
            var data = new GameObject("Data").AddComponent<UnitFlowData>();
            data.SetUnit(unit);
            return data;
        }

        [Fact]
        public void FlowStartedByItsKeyRunsEachKindOfUnitInTriggerOrder()
        {
            using (var game = new CampaignGame())
            {
                game.Frames(90);
                var captain = (Unit)game.Named(game.Human, "Captain");
                var enemySoldier = (Unit)game.Named(game.Enemy, "EnemySoldier");
                var point = new GameObject("Point").AddComponent<FlowPlaceholder>();
                point.transform.position = new Vector3(20, 20, 0);
                var go = new GameObject("TestFlow");
                var flow = go.AddComponent<Flow>();
                flow.StartOn = KeyCode.G;

                // Management: a unit placed; then the camera on it; then a fade in.
                var place = Unit<PlaceUnitProductFlowUnit>(go, FlowUnitTrigger.FlowStart)
                    .Set("_unitProduct", Races.Soldier).Set("_player", game.Human).Set("_placeholder", point);
                // The chain is: place at the flow's start, camera at place's end, fade at camera's
                // end, and kill and objective at fade's start. Bot also starts with the flow but
                // waits its delay. So two frames after G, the fade is still processing while the
                // kill and the objective have already happened.
                var camera = Unit<CameraFlowUnit>(go, FlowUnitTrigger.FlowUnitEnd, place);
                camera.Placeholder = point;
                camera.LockCamera = false;
                var fade = Unit<UIFadeUnit>(go, FlowUnitTrigger.FlowUnitEnd, camera).Set("_fadeDuration", 0.5f);
                // AI: the enemy's bot switched off, a second after the start.
                var bot = Unit<ActivateBotFlowUnit>(go, FlowUnitTrigger.FlowStart);
                bot.Bots.Add(game.Enemy.GetComponent<Bot>());
                bot.Enabled = false;
                bot.Delay = 1f;
                // Management: the enemy soldier killed, and the guards' objective completed, at the fade's start.
                var kill = Unit<KillEntityFlowUnit>(go, FlowUnitTrigger.FlowUnitStart, fade)
                    .Set("_entities", new System.Collections.Generic.List<Entities.Entity> { enemySoldier });
                var objective = Unit<ObjectiveFlowUnit>(go, FlowUnitTrigger.FlowUnitStart, fade);
                objective.Objective = CampaignGame.Find<EntityKillObjective>("DefeatGuards");
                objective.CompleteObj = true;
                game.Frames(1);

                var soldiers = game.Owned(game.Human).Count(e => e.GetComponent<Unit>() != null);
                game.Frames(30);
                Assert.Equal(FlowState.None, flow.State);
                game.Play("key G");
                game.Frames(2);
                Assert.Equal(FlowState.Processing, flow.State);
                Assert.Equal(soldiers + 1, game.Owned(game.Human).Count(e => e.GetComponent<Unit>() != null));
                // Casting to Vector2 drops z, so only the camera's position on the map plane is
                // compared with the placeholder.
                Assert.Equal((Vector2)point.transform.position, (Vector2)MainCamera.Default.transform.position);
                Assert.False(enemySoldier.IsAlive);
                Assert.True(objective.Objective.IsComplete);
                Assert.True(game.Enemy.GetComponent<Bot>().enabled);
                Assert.Equal(FlowUnitState.Processing, fade.State);

                game.Frames(60);
                Assert.False(game.Enemy.GetComponent<Bot>().enabled);
                Assert.Equal(FlowState.Done, flow.State);
                Assert.All(go.GetComponents<FlowUnit>(), u => Assert.True(u.IsDone()));
                Assert.False(CampaignGame.Find<RectTransform>("BlackOverlay").gameObject.activeSelf);
                Assert.Equal(SettingsManager.Default.GameSpeed, Time.timeScale);

                // Done: the key does not start it again.
                game.Play("key G");
                Assert.Equal(soldiers + 1, game.Owned(game.Human).Count(e => e.GetComponent<Unit>() != null));
            }
        }

        [Fact]
        public void AnAnimationStartedAsTheLastOneEndsPlaysToItsEnd()
        {
            using (var game = new CampaignGame())
            {
                game.Frames(90);
                var captain = (Unit)game.Named(game.Human, "Captain");
                var go = new GameObject("AnimateFlow");
                var flow = go.AddComponent<Flow>();
                flow.StartOn = KeyCode.G;
                // Two clips in a row: the second starts from the first one's end.
                var first = Unit<AnimateFlowUnit>(go, FlowUnitTrigger.FlowStart);
                var second = Unit<AnimateFlowUnit>(go, FlowUnitTrigger.FlowUnitEnd, first);
                foreach (var animate in new[] { first, second })
                {
                    animate.UnitData = Data(captain);
                    animate.Animation = "Die";
                }

                game.Frames(1);
                game.Play("key G");
                game.Frames(120);
                Assert.True(first.IsDone());
                Assert.True(second.IsDone());
                Assert.Equal(FlowState.Done, flow.State);
            }
        }

        // Behavioural units, the flow started by the console's `flow <name>`: a walking peasant stopped, the
        // captain marched to a point, then (at the move's end) the soldier sent at an enemy until it falls.
        [Fact]
        public void ConsoleFlowCommandRunsBehaviouralUnitsStopMoveThenAttack()
        {
            using (var game = new CampaignGame())
            {
                game.Frames(90);
                var captain = (Unit)game.Named(game.Human, "Captain");
                var soldier = (Unit)game.Named(game.Human, "Soldier");
                var peasant = (Unit)game.Named(game.Human, "Peasant");
                // The enemy's bot is off, so its army does not call the foe away.
                game.Enemy.GetComponent<Bot>().enabled = false;
                var foe = Races.Soldier.Create(game.Enemy);
                Map.Default.Place(foe, new Vector2(22, 16), true);
                foe.ChangeHp(-380);
                // Nobody fights on his own: only the flow's orders count.
                foreach (var entity in new Entities.Entity[] { captain, soldier, peasant, foe }) entity.GetComponent<Attacker>().Hold = true;
                var point = new GameObject("MarchPoint").AddComponent<FlowPlaceholder>();
                point.transform.position = new Vector3(20, 10, 0);

                var go = new GameObject("March");
                go.AddComponent<Flow>();
                // Stop and move both fire at the flow's start, while attack waits for move's end.
                var stop = Unit<StopAllTasksFlowUnit>(go, FlowUnitTrigger.FlowStart);
                stop.UnitData = Data(peasant);
                var move = Unit<MoveFlowUnit>(go, FlowUnitTrigger.FlowStart);
                move.UnitData.Add(Data(captain));
                move.Placeholder = point;
                var attack = Unit<AttackFlowUnit>(go, FlowUnitTrigger.FlowUnitEnd, move);
                attack.UnitData.Add(Data(soldier));
                attack.Target = Data((Unit)foe);
                game.Frames(1);

                game.Play("click world " + CampaignGame.At(peasant.transform.position), "rclick world 4 30");
                game.Frames(20);
                var walked = (Vector2)peasant.transform.position;
                Assert.NotEqual(FlowState.Processing, go.GetComponent<Flow>().State);
                // The flow command is one of the console's non-cheat commands, there when the build enables the console.
                GameConfigs.Build.SetConsoleEnabled(true);
                // The finally block turns the console back off even if typing the command throws.
                // The Engine collection's other tests then start with it disabled.
                try
                {
                    Console(game, "flow March");
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }

                Assert.Equal(FlowState.Processing, go.GetComponent<Flow>().State);
                game.Frames(60);
                // Moving less than 1.5 units in 60 frames shows that the stop unit halted the
                // peasant's walk.
                Assert.True(Vector2.Distance(walked, peasant.transform.position) < 1.5f, "the peasant walked on");
                Assert.Equal(FlowUnitState.Processing, move.State);
                Assert.True(foe.IsAlive);

                // The captain arrives, which ends the move and starts the attack.
                for (var i = 0; i < 600 && move.State != FlowUnitState.Done; i++) game.Frames(1);
                Assert.True(Vector2.Distance(captain.transform.position, point.transform.position) < 1.5f);
                // The attack leaves None only when its trigger fires. Any other state shows that
                // the move's end started it.
                Assert.NotEqual(FlowUnitState.None, attack.State);
                for (var i = 0; i < 900 && go.GetComponent<Flow>().State != FlowState.Done; i++) game.Frames(1);
                Assert.False(foe.IsAlive);
                Assert.All(go.GetComponents<FlowUnit>(), u => Assert.True(u.IsDone()));
                Assert.Equal(FlowState.Done, go.GetComponent<Flow>().State);
            }
        }

        /// <summary>Opens the console (Shift+`), types the command, submits it with Enter and closes the console.</summary>
        private static void Console(CampaignGame game, string command)
        {
            // One frame passes between submitting with Return and closing the console with the
            // same Shift+BackQuote chord.
            game.Play("key down LeftShift", "key BackQuote", "key up LeftShift", "type " + command, "key Return");
            game.Frames(1);
            game.Play("key down LeftShift", "key BackQuote", "key up LeftShift");
        }

        [Fact]
        public void EscapeSkipsASkippableFlowButNotAnUnskippableOne()
        {
            using (var game = new CampaignGame())
            {
                game.Frames(90);
                var captain = (Unit)game.Named(game.Human, "Captain");
                // The two flows differ only in Skippable. Each starts a six second fade to black
                // and a talk line with a five second delay, both at the flow's start.
                Flow Make(string name, bool skippable)
                {
                    var go = new GameObject(name);
                    var flow = go.AddComponent<Flow>();
                    flow.Skippable = skippable;
                    flow.DialogConfig = global::Host.Scenes.CampaignLevelScene.Dialogs;
                    // A 6 s fade, and a line that waits 5 s.
                    Unit<UIFadeUnit>(go, FlowUnitTrigger.FlowStart).Set("_fadeToBlack", true).Set("_fadeDuration", 6f);
                    var talk = Unit<TalkFlowUnit>(go, FlowUnitTrigger.FlowStart);
                    talk.DialogKey = "Scout";
                    talk.UnitData = Data(captain);
                    talk.ShowTextBubble = true;
                    talk.Delay = 5f;
                    return flow;
                }

                var skippable = Make("Skippable", true);
                var unskippable = Make("Unskippable", false);
                game.Frames(1);
                // Neither flow has a StartOn key, so both are started by calling OnStart directly.
                unskippable.OnStart();
                game.Frames(10);
                game.Play("key Escape");
                game.Frames(10);
                Assert.Equal(FlowState.Processing, unskippable.State);
                game.Frames(400);
                Assert.Equal(FlowState.Done, unskippable.State);

                skippable.OnStart();
                game.Frames(10);
                game.Play("key Escape");
                game.Frames(2);
                // Two frames after Escape the flow is Done, long before its fade or the talk's
                // delay could have ended.
                Assert.Equal(FlowState.Done, skippable.State);
                // The fade cancelled at full black, the waiting line ended without being shown.
                Assert.Equal(1f, CampaignGame.Find<RectTransform>("BlackOverlay").GetComponent<UnityEngine.UI.Image>().color.a);
                Assert.Empty(Object.FindObjectsOfType<UI.Elements.UnitTextBubble>());
            }
        }
    }
}
