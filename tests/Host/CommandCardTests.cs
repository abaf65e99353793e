/*
 * Drives a skirmish game through scripted input strings (world clicks, keys and `ui ActionCell#n`
 * presses) and checks the worker's command card: its build page, its hotkeys, right clicks on
 * autocast buttons, a disabled button and the orders the buttons give. Each test opens its own
 * SkirmishGame in a using block. Shared helpers select the first worker, poll for objects in steps
 * of ten frames and turn zero-based card slots into one-based cell names. The farm test lowers
 * Races.Farm.BuildTime around its game and puts the value back in finally, because that setting
 * outlives the test.
 */
using System.Linq;
using Abilities;
using AI.Behaviors;
using Control;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Control;
using Host.Configs;
using Host.Scenes;
using Supplies;
using UI.Elements;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// The command card (the overlay's ActionsPanel): its buttons clicked through `ui ActionCell#n` (slot n-1),
    /// their hotkeys, right clicks on them, and the orders they give.
    /// </summary>
    [Collection("Engine")]
    public class CommandCardTests
    {
        // The worker's card: Attack Move 3, Stop 7 [S], Build 8 [B], Repair 9; the build page: Town Hall 0,
        // Farm 1, Barracks 2, Altar 3, Cancel 11 [Esc].
        private const int StopSlot = 7;
        private const int BuildMenuSlot = 8;
        private const int RepairSlot = 9;
        private const int FarmSlot = 1;
        private const int BarracksSlot = 2;
        private const int CancelSlot = 11;

        /// <summary>
        /// One world point serves three uses: the pointer target and click that place the farm, and
        /// the right click that cancels an armed placement.
        /// </summary>
        private static readonly Vector2 FarmSite = new Vector2(8, 21);

        [Fact]
        public void BuildMenuPlacesAFarmThatIsPaidForAndFinished()
        {
            Races.Build();
            // The configured build time is saved before it is lowered to 2. The finally block
            // restores it even when an assertion in BuildAFarm throws, so later tests see the
            // configured value.
            var buildTime = Races.Farm.BuildTime;
            Races.Farm.BuildTime = 2;
            try
            {
                BuildAFarm();
            }
            finally
            {
                Races.Farm.BuildTime = buildTime;
            }
        }

        private static void BuildAFarm()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var worker = SelectWorker(game);
                // On the worker's default page, slot 8 is the build menu.
                Assert.Equal("BuildMenu", CardAbility(BuildMenuSlot));

                // The build menu is a page of its own: the hotkey opens it, its Cancel closes it.
                game.Play("key B");
                Assert.Equal("BuildFarm", CardAbility(FarmSlot));
                Assert.Null(CardAbility(StopSlot));
                Assert.Equal("Abilities.CancelAbility", CardAbility(CancelSlot));

                // Clicking the Farm slot only arms the ability: the card leaves its default setup
                // and a BuildingShadow follows the pointer. The mouse move and click that follow
                // place it, and the card returns to default.
                game.Play(Cell(FarmSlot));
                Assert.False(AbilityGroupManager.Default.IsDefaultSetup());
                Assert.NotNull(Object.FindObjectOfType<BuildingShadow>());
                game.Play("mouse world " + Fmt(FarmSite), "click world " + Fmt(FarmSite));
                Assert.True(AbilityGroupManager.Default.IsDefaultSetup());

                // The scaffold exists only once the worker has reached the site, so this polls for
                // up to 600 frames.
                var construction = WaitFor(game, 600, () => Object.FindObjectOfType<BuildingConstruction>());
                Assert.True(construction != null, game.Log.ToString());
                // The farm costs 80 gold and 40 wood, taken from the starting 500 and 250 by the
                // time the scaffold stands.
                Assert.Equal(500 - 80, player.GetResourceStat(EResourceType.Gold));
                Assert.Equal(250 - 40, player.GetResourceStat(EResourceType.Wood));

                var farm = WaitFor(game, 600, () => game.Owned(player).FirstOrDefault(e => e.ID == "Farm" && !(e is BuildingConstruction)));
                Assert.True(farm != null, game.Log.ToString());
                // Unity's overloaded == makes a destroyed object equal null even though the
                // reference is still held. Assert.Null would check the bare reference instead.
                Assert.True(construction == null);
                // The finished farm adds 8 to the 10 population provided at the start.
                Assert.Equal(10 + 8, player.GetProvidedPopulation());
                Assert.True(worker.IsAlive);
            }
        }

        [Fact]
        public void AnArmedAbilityIsCancelledByEscapeOrARightClick()
        {
            using (var game = new SkirmishGame())
            {
                var worker = SelectWorker(game);
                // The start position is kept so the end can show that the worker never walked to
                // the site.
                Vector2 start = worker.transform.position;

                game.Play("key B", Cell(FarmSlot));
                Assert.False(AbilityGroupManager.Default.IsDefaultSetup());
                game.Play("key Escape");
                Assert.True(AbilityGroupManager.Default.IsDefaultSetup());
                Assert.Null(Object.FindObjectOfType<BuildingShadow>());
                Assert.Equal("BuildMenu", CardAbility(BuildMenuSlot));

                game.Play("key B", Cell(FarmSlot));
                Assert.False(AbilityGroupManager.Default.IsDefaultSetup());
                // A right click on the map, not only Escape, disarms the placement and removes the
                // shadow.
                game.Play("rclick world " + Fmt(FarmSite));
                Assert.True(AbilityGroupManager.Default.IsDefaultSetup());
                Assert.Null(Object.FindObjectOfType<BuildingShadow>());

                // Nothing was built or paid, and the worker stayed.
                game.Frames(120);
                // Gold is still the full 500, so the cancelled placement cost nothing.
                Assert.Null(Object.FindObjectOfType<BuildingConstruction>());
                Assert.Equal(500, game.Human.GetResourceStat(EResourceType.Gold));
                Assert.True(Vector2.Distance(start, worker.transform.position) < 0.5f);
            }
        }

        [Fact]
        public void StopHaltsAMovingWorkerByButtonAndByHotkey()
        {
            using (var game = new SkirmishGame())
            {
                var worker = SelectWorker(game);
                // The target is 12 units north of the worker.
                var target = (Vector2)worker.transform.position + new Vector2(0, 12);

                // The same scenario runs twice, first with the Stop button and then with the S
                // hotkey. The second run starts from wherever the first one stopped.
                foreach (var stop in new[] { Cell(StopSlot), "key S" })
                {
                    game.Play("rclick world " + Fmt(target));
                    // Thirty frames let the worker start walking, so the stop has motion to halt.
                    game.Frames(30);
                    Vector2 moving = worker.transform.position;
                    game.Play(stop);
                    game.Frames(120);
                    Vector2 stopped = worker.transform.position;
                    game.Frames(120);
                    // The worker is sampled 120 frames after the stop and again 120 later. It must
                    // move less than 0.01 between samples, and less than 2 units from where it was
                    // when stopped.
                    Assert.True(Vector2.Distance(stopped, worker.transform.position) < 0.01f, stop + ": still moving");
                    Assert.True(Vector2.Distance(moving, stopped) < 2f, stop + ": walked on to " + stopped);
                    // Staying more than 5 units from the target shows the worker never arrived.
                    Assert.True(Vector2.Distance(target, worker.transform.position) > 5f);
                }
            }
        }

        [Fact]
        public void RightClickOnTheRepairButtonTogglesAutoRepair()
        {
            using (var game = new SkirmishGame())
            {
                var worker = SelectWorker(game);
                // The worker's single RepairBehavior is found among its commanded behaviors. Its
                // autocast starts enabled.
                var repair = worker.GetComponent<Commanded>().GetBehaviors().Values.OfType<RepairBehavior>().Single();
                Assert.True(repair.HasAutoTriggerEnabled());

                // The right click is aimed at the slot's point from SkirmishMapScene.CardSlot. It
                // toggles autocast without arming repair, so the card stays in its default setup.
                var slot = SkirmishMapScene.CardSlot(RepairSlot);
                game.Play("rclick " + Fmt(slot));
                Assert.False(repair.HasAutoTriggerEnabled());
                Assert.True(AbilityGroupManager.Default.IsDefaultSetup());

                game.Play("rclick " + Fmt(slot));
                Assert.True(repair.HasAutoTriggerEnabled());

                // Buttons without autocast ignore the right click.
                game.Play("rclick " + Fmt(SkirmishMapScene.CardSlot(StopSlot)));
                Assert.True(repair.HasAutoTriggerEnabled());
            }
        }

        [Fact]
        public void TheBarracksButtonIsDisabledAndNamesTheFarmItRequires()
        {
            using (var game = new SkirmishGame())
            {
                SelectWorker(game);
                game.Play("key B");
                // Slot 2 of the build page, opened by B.
                var barracks = CardButton(BarracksSlot).GetAction();
                Assert.Equal("BuildBarracks", barracks.Ability.Identifier);
                Assert.False(barracks.CanUse);
                // A disabled button both reports CanUse false and shows its not-clickable overlay
                // image.
                Assert.True(NotClickable(BarracksSlot));
                var description = barracks.GetDescription();
                Assert.Contains("Requires:", description);
                // Searching only from "Requires:" onward makes sure Farm is named in the
                // requirement, not elsewhere in the description.
                Assert.Contains("Farm", description.Substring(description.IndexOf("Requires:")));
                Assert.True(CardButton(FarmSlot).GetAction().CanUse);
                Assert.False(NotClickable(FarmSlot));
                Assert.DoesNotContain("Requires:", CardButton(FarmSlot).GetAction().GetDescription());
                // Only the disabled button is dimmed.
                Assert.Equal(0.35f, Opacity(BarracksSlot));
                Assert.Equal(1f, Opacity(FarmSlot));

                // A click on it is refused, as its hotkey is: nothing is armed to place.
                game.Play(Cell(BarracksSlot));
                Assert.Null(Object.FindObjectOfType<BuildingShadow>());
            }
        }

        [Fact]
        public void EscapeOnTheScaffoldCancelsItRefundsAndSelectsTheWorker()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var worker = SelectWorker(game);
                // The whole placement (open the page, arm the farm, aim, click) is played as one
                // sequence.
                game.Play("key B", Cell(FarmSlot), "mouse world " + Fmt(FarmSite), "click world " + Fmt(FarmSite));
                var construction = WaitFor(game, 600, () => Object.FindObjectOfType<BuildingConstruction>());
                Assert.True(construction != null, game.Log.ToString());
                Assert.Equal(500 - 80, player.GetResourceStat(EResourceType.Gold));
                // The worker is inside, but its selector stays where it stood: the click takes the scaffold's far side.
                Vector2 site = construction.transform.position;
                // This point lies 0.8 units past the scaffold's centre, on the side away from the
                // worker. For example, a worker at (6, 21) and a site at (8, 21) give the
                // direction (1, 0) and a click at (8.8, 21).
                Vector2 away = site + ((site - (Vector2)worker.transform.position).normalized * 0.8f);
                // The pointer stays on the scaffold, on screen (its hover marks the selection for a clean click to drop).
                UnitCommandTests.LookAt(game, site);
                game.Play("click world " + Fmt(away));
                Assert.Contains(construction.GetComponent<Selectable>(), SelectionManager.Default.CurrentSelection.GetSelected());
                game.Play("key Escape");
                // The scaffold collapses (it shakes and sinks for about a second), then leaves the map.
                game.Frames(90);
                Assert.True(construction == null);
                // The refund is full: 80 gold and 40 wood come back.
                Assert.Equal(500, player.GetResourceStat(EResourceType.Gold));
                Assert.Equal(250, player.GetResourceStat(EResourceType.Wood));
                // After the cancel, the selection is exactly the worker, no longer the scaffold.
                Assert.Equal(new[] { worker.GetComponent<Selectable>() }, SelectionManager.Default.CurrentSelection.GetSelected());
                Assert.Null(game.Owned(player).FirstOrDefault(e => e.ID == "Farm"));
                // The worker, hidden inside during construction, is active in the hierarchy again.
                Assert.True(worker.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Reads the button's private `_notClickableImage` field by name. Its enabled flag is the
        /// overlay shown on a button that cannot be used.
        /// </summary>
        private static bool NotClickable(int slot) => ((UnityEngine.UI.Image)ConfigUtil.Get(CardButton(slot), "_notClickableImage")).enabled;

        /// <summary>
        /// Reads the `_Opacity` float from the material of the button's main image. A disabled
        /// button is expected at 0.35, an enabled one at 1.
        /// </summary>
        private static float Opacity(int slot) => ((UnityEngine.UI.Image)ConfigUtil.Get(CardButton(slot), "_mainImage")).material.GetFloat("_Opacity");

        internal static Entity SelectWorker(SkirmishGame game)
        {
            // The first owned entity with a Worker component is selected by clicking at its
            // position.
            var worker = game.Owned(game.Human).First(e => e.GetComponent<Worker>() != null);
            game.Play("click world " + Fmt(worker.transform.position));
            Assert.Contains(worker.GetComponent<Selectable>(), SelectionManager.Default.CurrentSelection.GetSelected());
            return worker;
        }

        /// <summary>
        /// Probes before each ten-frame step. With frames = 600 it probes 60 times, the last time
        /// at frame 590. It then advances the final 10 frames and returns null without probing
        /// again.
        /// </summary>
        internal static T WaitFor<T>(SkirmishGame game, int frames, System.Func<T> probe) where T : class
        {
            for (var i = 0; i < frames; i += 10)
            {
                var found = probe();
                // A destroyed Unity object is a non-null reference that compares equal to null, so
                // it counts as not found.
                if (found != null && !(found is Object o && o == null))
                {
                    return found;
                }

                game.Frames(10);
            }

            return null;
        }

        /// <summary>The `ui` command that clicks a command-card slot.</summary>
        internal static string Cell(int slot) => "ui ActionCell#" + (slot + 1);

        /// <summary>
        /// Cells are named from 1, so slot 0 is ActionCell#1.
        /// </summary>
        internal static ActionButton CardButton(int slot) => global::Host.Commands.FindUi("ActionCell#" + (slot + 1)).GetComponent<ActionButton>();

        /// <summary>The identifier of the ability shown in a slot, or null when the slot is empty.</summary>
        internal static string CardAbility(int slot) => CardButton(slot).GetAction()?.Ability.Identifier;

        /// <summary>
        /// Invariant formatting keeps '.' as the decimal mark whatever the machine's culture, so
        /// (11.5, 3.5) becomes "11.5 3.5", the space-separated form the input commands take.
        /// </summary>
        internal static string Fmt(Vector2 v) => System.FormattableString.Invariant($"{v.x} {v.y}");
    }
}
