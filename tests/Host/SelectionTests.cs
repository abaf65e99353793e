/*
 * Drives a fresh skirmish game through scripted input strings (pointer moves, drags, clicks, keys
 * and frame waits) and checks what the SelectionManager, the main camera and the cursor texture
 * show afterwards. Each test owns its game inside a using block, and the Engine collection makes
 * xUnit run these tests one after another rather than in parallel. The helpers at the end read the
 * current selection, sort it by instance ID so that comparisons ignore order, find the human's
 * workers and buildings, spawn Soldier units for any player, and format positions for the command
 * strings. Clicks are kept apart by waits, except where a double click is meant.
 */
using System.Collections.Generic;
using System.Linq;
using Control;
using Entities;
using Entities.Components;
using Host.Configs;
using Maps;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>The camera, selecting units, control groups, sub-groups and the cursor.</summary>
    [Collection("Engine")]
    public class SelectionTests
    {
        /// <summary>
        /// World point clicked to pick the main building; the opening box from 9,9 to 15,20 also
        /// covers it.
        /// </summary>
        private static readonly Vector2 TownHall = new Vector2(12, 12);

        [Fact]
        public void BoxClickShiftCtrlAndDoubleClickSelectByTheRules()
        {
            using (var game = new SkirmishGame())
            {
                var peasants = Peasants(game);
                // The one player besides the human named Player1; Single throws if there is none
                // or more than one.
                var enemy = PlayerManager.Default.GetAllPlayers().Single(p => p != game.Human && p.PlayerName == "Player1");
                var foes = new[] { Spawn(enemy, new Vector2(24, 16)), Spawn(enemy, new Vector2(25, 16)) };
                // Parks the pointer mid-screen before any world input, since a pointer at a screen
                // edge scrolls the camera, as the edge test shows.
                game.Play("mouse 960 540");
                game.Frames(5);

                // A box over the Town Hall and the peasants takes the units only (units beat buildings).
                game.Play("drag world 9 9 15 20");
                Assert.Equal(Sorted(peasants), Sorted(Selected()));
                Assert.True(SelectionManager.Default.CurrentSelection.HasControl);

                // A clean click on the Town Hall replaces the selection; Shift cannot mix a unit into it.
                game.Play("click world " + Fmt(TownHall));
                Assert.Equal(new[] { Of(game, "MainBuilding") }, Selected());
                game.Play("wait 30", "key down LeftShift", "click world " + Fmt(peasants[0]), "key up LeftShift");
                Assert.Equal(new[] { Of(game, "MainBuilding") }, Selected());

                // Shift adds a unit to units; a clean click on units that are all selected deselects them.
                var soldiers = new[] { Spawn(game.Human, new Vector2(22, 18)), Spawn(game.Human, new Vector2(26, 18)) }
                    .Select(e => e.GetComponent<Selectable>()).ToList();
                game.Play("wait 30", "click world " + Fmt(soldiers[0]));
                game.Play("wait 30", "key down LeftShift", "click world " + Fmt(soldiers[1]), "key up LeftShift");
                Assert.Equal(Sorted(soldiers), Sorted(Selected()));
                // Both soldiers are selected here, so clicking the first drops it and leaves only
                // the second.
                game.Play("wait 30", "click world " + Fmt(soldiers[0]));
                Assert.Equal(new[] { soldiers[1] }, Selected());
                game.Play("wait 30", "click world " + Fmt(soldiers[1]));
                Assert.Empty(Selected());

                // Ctrl-click (with a commandable selection) and a double click take every unit of that type in view.
                game.Play("wait 30", "click world " + Fmt(soldiers[0]), "wait 30");
                game.Play("key down LeftControl", "click world " + Fmt(soldiers[0]), "key up LeftControl");
                Assert.Equal(Sorted(soldiers), Sorted(Selected()));
                // Clicking the Town Hall first means the double click below starts from a building
                // selection, not from the soldiers already chosen.
                game.Play("wait 30", "click world " + Fmt(TownHall), "wait 30");
                game.Play("click world " + Fmt(soldiers[1]), "click world " + Fmt(soldiers[1]));
                Assert.Equal(Sorted(soldiers), Sorted(Selected()));

                // Foreign units: own units win a mixed box, and of foreign ones only one is taken, without control.
                game.Play("wait 30", "drag world 22 15 27 17");
                Assert.Single(Selected());
                Assert.Contains(Selected().Single(), foes.Select(f => f.GetComponent<Selectable>()));
                Assert.False(SelectionManager.Default.CurrentSelection.HasControl);
                // Widened to y 19, the box now holds the soldiers too, and own units replace the
                // foe.
                game.Play("drag world 22 15 27 19");
                Assert.Equal(Sorted(soldiers), Sorted(Selected()));
            }
        }

        [Fact]
        public void SelectionIsCappedAt24OwnUnits()
        {
            using (var game = new SkirmishGame())
            {
                for (var i = 0; i < 25; i++)
                {
                    // Lays 25 soldiers on a 5 by 5 grid: i = 24 gives x 22 + 4 = 26 and y 8 + 4 =
                    // 12, so the drag from 21,7 to 28,14 covers all of them.
                    Spawn(game.Human, new Vector2(22 + i % 5, 8 + i / 5));
                }

                game.Play("mouse 960 540", "wait 5", "drag world 21 7 28 14");
                Assert.Equal(24, Selected().Count);
            }
        }

        [Fact]
        public void ControlGroupsSetAddRecallAndCentreOnADoublePress()
        {
            using (var game = new SkirmishGame())
            {
                var peasants = Peasants(game);
                game.Play("mouse 960 540", "wait 5");

                // Ctrl+1 keeps a copy of the selection, Shift+1 adds to it.
                game.Play("click world " + Fmt(peasants[0]));
                game.Play("key down LeftControl", "key 1", "key up LeftControl");
                game.Play("wait 30", "click world " + Fmt(peasants[1]));
                game.Play("key down LeftShift", "key 1", "key up LeftShift");
                // Added again, a member is not held twice.
                game.Play("key down LeftShift", "key 1", "key up LeftShift");
                Assert.Equal(2, SelectionManager.Default.GetValidShorcutGroups()[KeyCode.Alpha1].Count);
                game.Play("wait 30", "click world " + Fmt(TownHall));
                game.Play("key down LeftControl", "key 2", "key up LeftControl");
                // Ctrl+2 stores the Town Hall and leaves the selection unchanged.
                Assert.Equal(new[] { Of(game, "MainBuilding") }, Selected());

                // A press recalls the group; a single press leaves the camera where it is.
                var cameraBefore = Camera.main.transform.position;
                // At 60 frames a second, as the edge test assumes, a 60-frame wait is a full
                // second, so this press cannot pair with an earlier one into a double press.
                game.Play("wait 60", "key 1");
                Assert.Equal(Sorted(peasants.Take(2)), Sorted(Selected()));
                Assert.Equal(cameraBefore, Camera.main.transform.position);

                // Pressed twice within half a second, the camera centres on the group's first member.
                game.Play("wait 30", "click world " + Fmt(TownHall), "wait 60", "key 1", "key 1", "wait 5");
                var first = SelectionManager.Default.GetValidShorcutGroups()[KeyCode.Alpha1].First();
                Assert.NotEqual(cameraBefore.y, Camera.main.transform.position.y);
                // Compared to one decimal place, because the camera is only expected to land near
                // the member's y.
                Assert.Equal(first.transform.position.y, Camera.main.transform.position.y, 1);
                Assert.Equal(Sorted(peasants.Take(2)), Sorted(Selected()));

                game.Play("key 2");
                Assert.Equal(new[] { Of(game, "MainBuilding") }, Selected());
            }
        }

        [Fact]
        public void ReturnFollowsTheSelectedUnitUntilTheCameraIsScrolled()
        {
            using (var game = new SkirmishGame())
            {
                var peasant = Peasants(game)[0];
                game.Play("mouse 960 540", "wait 5", "click world " + Fmt(peasant));
                // Avoidance takes only free points, so it may first walk round the peasants by the town hall.
                game.Play("rclick world 28 19", "key Return", "wait 360");
                var unit = peasant.transform.position;
                Assert.True(unit.x > 24, "the peasant did not walk: " + unit);
                // Following keeps the camera 2 units below the unit on y and level with it on x,
                // both checked to the nearest whole unit.
                Assert.Equal(unit.y - 2, Camera.main.transform.position.y, 0);
                Assert.Equal(unit.x, Camera.main.transform.position.x, 0);

                // Scrolling stops following.
                game.Play("key down LeftArrow", "wait 10", "key up LeftArrow", "wait 30");
                var camera = Camera.main.transform.position;
                // The peasant is sent 6 units away, yet the camera must not move, because the
                // arrow-key scroll ended the following.
                game.Play("rclick world " + Fmt(new Vector2(unit.x - 6, unit.y)), "wait 120");
                Assert.Equal(camera, Camera.main.transform.position);
            }
        }

        [Fact]
        public void CameraScrollsByKeysAndScreenEdgesWithinTheMap()
        {
            using (var game = new SkirmishGame())
            {
                game.Play("mouse 960 540", "wait 5");
                var start = Camera.main.transform.position;
                game.Play("key down RightArrow", "wait 30", "key up RightArrow", "wait 30");
                var afterKey = Camera.main.transform.position;
                // Holding the key for 30 frames must carry the camera more than 3 units right
                // without changing y.
                Assert.True(afterKey.x > start.x + 3, $"{start} -> {afterKey}");
                Assert.Equal(start.y, afterKey.y);

                // The mouse at the top edge scrolls up at the settings' speed.
                game.Play("mouse 960 1075", "wait 30", "mouse 960 540");
                var afterEdge = Camera.main.transform.position;
                var speed = SettingsManager.Default.CustomizedScrollSpeed;
                // The 30 waited frames and the frame of the move back make 31 frames at 60 a
                // second; at a speed of 20 that is 20 × 31 / 60 ≈ 10.3 units, checked to whole
                // units.
                Assert.Equal(afterKey.y + speed * 31 / 60f, afterEdge.y, 0);

                // Far to the left it stops at the map's edge (a view and a third of a half-width in); a pointer sent
                // beyond the screen stops at its edge.
                game.Play("mouse -500 540");
                // A pointer sent past the left edge is clamped to x 0.
                Assert.Equal(0f, Input.mousePosition.x);
                game.Play("wait 600", "mouse 960 540");
                var halfWidth = SettingsManager.Default.ViewSize / 2f;
                // After 600 frames at the left edge the camera stops at 1.3 half-widths; with a
                // ViewSize of 20 that is 10 × 1.3 = 13.
                Assert.Equal(halfWidth * 1.3f, Camera.main.transform.position.x, 1);
            }
        }

        [Fact]
        public void TabCyclesTheSubGroupsOfAMixedSelection()
        {
            using (var game = new SkirmishGame())
            {
                // Two soldiers next to the peasants make the mixed selection whose sub-groups Tab
                // cycles.
                Spawn(game.Human, new Vector2(15, 18));
                Spawn(game.Human, new Vector2(15, 17));
                var changes = new List<string>();
                // Records the current group name on every change notification, so the list shows
                // which steps raised one.
                UnityEngine.Events.UnityAction<Notification> onChange = n => changes.Add(GroupName());
                NotificationCenter.Default.AddObserver(onChange, SelectionManager.SelectedGroupChangedNotification);
                try
                {
                    // With nothing selected, Tab does nothing.
                    game.Play("mouse 960 540", "wait 5", "key Tab");
                    Assert.Empty(changes);
                    // Tab on an empty selection must do nothing and log no exception.
                    Assert.DoesNotContain("[exception]", game.Log.ToString());

                    game.Play("drag world 10 16 16 20");
                    // Seven units in all; the Swordsman sub-group below holds the two spawned
                    // soldiers.
                    Assert.Equal(7, Selected().Count);
                    Assert.Equal("Peasant", GroupName());

                    game.Play("key Tab");
                    Assert.Equal("Swordsman", GroupName());
                    Assert.Equal(2, SelectionManager.Default.CurrentSelection.GetSelectGroup().Get().Count());
                    game.Play("key Tab");
                    Assert.Equal("Peasant", GroupName());

                    // Shift+Tab goes back, wrapping from the first group to the last.
                    game.Play("key down LeftShift", "key Tab", "key up LeftShift");
                    Assert.Equal("Swordsman", GroupName());
                    // Exactly three entries: the drag itself added none, and each Tab or Shift+Tab
                    // added one.
                    Assert.Equal(new[] { "Swordsman", "Peasant", "Swordsman" }, changes);
                }
                finally
                {
                    // Removed in finally so the observer does not outlive this test, even when an
                    // assertion fails.
                    NotificationCenter.Default.RemoveObserver(onChange, SelectionManager.SelectedGroupChangedNotification);
                }
            }
        }

        [Fact]
        public void CursorShowsInfoOverSelectablesOnly()
        {
            using (var game = new SkirmishGame())
            {
                var peasant = Peasants(game)[0];
                // Screen turns the peasant's world position into screen coordinates for the mouse
                // command.
                game.Play("mouse " + SkirmishGame.Screen(peasant.transform.position), "wait 20");
                Assert.Equal(CursorState.Info.ToString(), Cursor.CurrentTexture.name);

                game.Play("mouse " + SkirmishGame.Screen(new Vector2(20, 14)), "wait 20");
                Assert.Equal(CursorState.Default.ToString(), Cursor.CurrentTexture.name);

                // Over the bottom panel nothing is looked up.
                var onPanel = Camera.main.ScreenToWorldPoint(new Vector3(960, 100, 0));
                Spawn(game.Human, onPanel);
                game.Play("mouse 960 100", "wait 20");
                Assert.Equal(CursorState.Default.ToString(), Cursor.CurrentTexture.name);
            }
        }

        /// <summary>
        /// Null when the selection has no current group.
        /// </summary>
        private static string GroupName() => SelectionManager.Default.CurrentSelection.GetSelectGroup()?.Name;

        private static List<Selectable> Selected() => SelectionManager.Default.CurrentSelection.GetSelected().ToList();

        /// <summary>
        /// Instance IDs give a stable order, so two selections compare equal whatever order they
        /// were built in.
        /// </summary>
        private static List<Selectable> Sorted(IEnumerable<Selectable> selectables) =>
            selectables.OrderBy(s => s.GetInstanceID()).ToList();

        /// <summary>
        /// Ordered by x and then y, so peasants[0] is the left-most worker and the same one in each
        /// run.
        /// </summary>
        private static List<Selectable> Peasants(SkirmishGame game) =>
            game.Owned(game.Human).Where(e => e.GetComponent<Worker>() != null).Select(e => e.GetComponent<Selectable>())
                .OrderBy(s => s.transform.position.x).ThenBy(s => s.transform.position.y).ToList();

        /// <summary>
        /// Single throws unless exactly one owned entity has the ID.
        /// </summary>
        private static Selectable Of(SkirmishGame game, string id) =>
            game.Owned(game.Human).Single(e => e.ID == id).GetComponent<Selectable>();

        private static Entity Spawn(Player player, Vector2 position)
        {
            var unit = Races.Soldier.Create(player);
            Map.Default.Place(unit, position, true);
            return unit;
        }

        private static string Fmt(Selectable selectable) => Fmt((Vector2)selectable.transform.position);

        /// <summary>
        /// Invariant formatting keeps the decimal point a dot in any locale, so the command strings
        /// always split into two numbers.
        /// </summary>
        private static string Fmt(Vector2 v) => System.FormattableString.Invariant($"{v.x} {v.y}");
    }
}
