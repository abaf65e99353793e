using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Control;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Supplies;
using Host.Configs;
using Services;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Tests.Host.UnitCommandTests;

namespace Tests.Host
{
    /// <summary>
    /// Spells cast by a player (job 67) and by the AI (job 68): the casters are trained at the Magic Hallow a worker
    /// builds; each spell armed from the command card and aimed with a click costs its mana, starts its cooldown and
    /// hurts, heals or wins over its targets; a wrong target is refused with the game's message.
    /// </summary>
    [Collection("Engine")]
    public class SpellTests
    {
        internal const int HallowBuildSlot = 4;
        internal const int FarmBuildSlot = 1;
        internal const int BarracksBuildSlot = 2;
        internal static readonly Vector2 Site = new Vector2(16, 22);
        internal static readonly Vector2 Rally = new Vector2(20, 26);

        [Fact]
        public void TheMageHurtsTheEnemiesAroundThePointItCastsAt()
        {
            using (var game = new SkirmishGame())
            using (var messages = new Messages())
            {
                ConsoleCommandTests.Console(game, "ineedgold");
                var mage = Train(game, Build(game, Races.MagicHallow, HallowBuildSlot, Site), Races.Mage, 1, Rally);
                var mana = mage.GetComponent<Energized>();
                var point = new Vector2(24, 28);
                var enemies = Enemies(game, point, 3);
                // An own soldier by the point (out of the enemies' reach): the spells that name their targets pass it over.
                var own = Place(game, Races.Soldier, game.Human, point + new Vector2(-2, 2));
                own.GetComponent<Attacker>().Hold = true;
                LookAt(game, point);
                Select(game, mage);

                // Shockwave (slot 4, 40 mana, 8 s): a band of enemies before the Mage.
                var hp = Hp(enemies);
                Cast(game, 4, point);
                game.Frames(180);
                Assert.True(Hp(enemies) < hp, "the shockwave hurt nothing\n" + game.Log);
                Assert.InRange(mana.MaxEnergy - mana.CurrentEnergy, 38, 40);
                Assert.True(CommandCardTests.CardButton(4).GetAction().GetCooldownPercentage() > 0);
                // Cooling down: armed again, it is refused.
                game.Play(CommandCardTests.Cell(4));
                Assert.Contains("Not cooled down yet", messages);

                // Energy Orb (slot 5): aimed, its circle (radius 2.5) follows the pointer; it channels 10 mana a second up to
                // 80 damage, then bursts on all around.
                hp = Hp(enemies);
                var before = mana.CurrentEnergy;
                game.Play(CommandCardTests.Cell(5), "mouse world " + Fmt(point), "wait 2");
                var circle = UnityEngine.Object.FindObjectsOfType<AoeIndicator>().Single(a => a.gameObject.activeInHierarchy);
                Assert.True(Vector2.Distance(circle.transform.position, point) < 0.1f, "the circle is at " + circle.transform.position);
                Assert.Equal(5f, circle.transform.localScale.x, 2);
                game.Play("click world " + Fmt(point));
                game.Frames(420);
                Assert.True(hp - Hp(enemies) > 60, $"the orb took {hp - Hp(enemies)} HP");
                Assert.InRange(before - mana.CurrentEnergy, 30, 45);

                // Void Lightning (slot 6, 50 mana): six strikes on the enemies near the point, none on the own soldier.
                hp = Hp(enemies);
                var ownHp = Hp(own);
                Cast(game, 6, point);
                game.Frames(300);
                Assert.True(hp - Hp(enemies) > 40, $"the lightning took {hp - Hp(enemies)} HP");
                Assert.True(Hp(own) >= ownHp, "the own soldier was hit");

                // Ghost Storm (slot 7, 60 mana): ghosts fly that way for 3 s, bursting on the enemies they meet.
                hp = Hp(enemies);
                before = mana.CurrentEnergy;
                Cast(game, 7, point);
                game.Frames(300);
                Assert.True(Hp(enemies) < hp, "no ghost hit\n" + game.Log);
                Assert.InRange(before - mana.CurrentEnergy, 55, 60);
                Assert.True(Hp(own) >= ownHp, "the own soldier was hit");

                // Out of mana: the Shockwave, cooled down, is refused.
                Assert.True(mana.CurrentEnergy < 40, "mana " + mana.CurrentEnergy);
                game.Play(CommandCardTests.Cell(4));
                Assert.Contains("Not enough energy", messages);
            }
        }

        [Fact]
        public void ThePriestessWinsAnEnemyOverAndStrikesOutOfTheFog()
        {
            using (var game = new SkirmishGame())
            using (var messages = new Messages())
            {
                ConsoleCommandTests.Console(game, "ineedgold");
                var priestess = Train(game, Build(game, Races.MagicHallow, HallowBuildSlot, Site), Races.Priestess, 2, Rally);
                var mana = priestess.GetComponent<Energized>();
                var point = new Vector2(24, 27);
                var enemies = Enemies(game, point, 2);
                var skeleton = Place(game, Races.Skeleton, Ai(), point + new Vector2(-2, 0));
                skeleton.GetComponent<Attacker>().Hold = true;
                LookAt(game, point);
                Select(game, priestess);

                // Seduction (slot 4) on a skeleton, of no race: refused, no mana spent.
                Cast(game, 4, skeleton.transform.position);
                Assert.Contains("Invalid target", messages);
                game.Play("key Escape");
                game.Frames(60);
                Assert.Equal(mana.MaxEnergy, mana.CurrentEnergy);

                // On an enemy soldier: it is hers, for 75 mana.
                var won = enemies[0];
                Cast(game, 4, won.transform.position);
                game.Frames(240);
                Assert.Same(game.Human, won.GetComponent<Loyal>().Player);
                Assert.InRange(mana.MaxEnergy - mana.CurrentEnergy, 72, 75);

                // Shadow Strike (slot 5) into the fog: refused with its message.
                Cast(game, 5, new Vector2(50, 40));
                Assert.Contains("Invalid location", messages);
                game.Play("key Escape");

                // Beside the other enemy: she is there at once and strikes it, for 40 mana.
                var hp = Hp(enemies[1]);
                var before = mana.CurrentEnergy;
                var target = (Vector2)enemies[1].transform.position + new Vector2(1, 0);
                Cast(game, 5, target);
                game.Frames(120);
                Assert.True(Vector2.Distance(priestess.transform.position, target) < 1.5f, "she stands at " + priestess.transform.position);
                Assert.True(Hp(enemies[1]) < hp, "the strike missed");
                Assert.InRange(before - mana.CurrentEnergy, 38, 40);
            }
        }

        /// <summary>A worker builds a Farm, then a Barracks (which needs the Farm) at the site; returns the Barracks.</summary>
        internal static Entity Barracks(SkirmishGame game)
        {
            Build(game, Races.Farm, FarmBuildSlot, new Vector2(8, 21));
            return Build(game, Races.Barracks, BarracksBuildSlot, Site);
        }

        /// <summary>
        /// The AI builds a Magic Hallow and trains casters; when the player's soldiers come at its first one and one
        /// of them falls, the caster casts on its own (its Micro trigger picks the spell and the target), paying mana.
        /// </summary>
        [Fact]
        public void TheAisCasterCastsOnItsOwnInAFight()
        {
            using (var game = new SkirmishGame())
            {
                var ai = Ai();
                Entity caster = null;
                for (var i = 0; i < 9000 && caster == null; i += 60)
                {
                    game.Frames(60);
                    caster = game.Owned(ai).FirstOrDefault(e => e.GetComponent<Energized>() != null);
                }

                Assert.True(caster != null, "the AI trained no caster\n" + game.Log);
                game.Frames(120);
                var energy = caster.GetComponent<Energized>();
                var soldiers = Enumerable.Range(0, 4).Select(i => Place(game, Races.Soldier, game.Human, (Vector2)caster.transform.position + new Vector2(-4 + i, -3))).ToList();
                soldiers[0].ChangeHp(-100000);
                for (var i = 0; i < 1800 && energy.CurrentEnergy == energy.MaxEnergy; i += 10)
                {
                    game.Frames(10);
                }

                Assert.True(energy.CurrentEnergy < energy.MaxEnergy, $"the AI's {caster.ID} cast nothing");
            }
        }

        /// <summary>Arms the spell at the slot and clicks the point.</summary>
        internal static void Cast(SkirmishGame game, int slot, Vector2 at)
        {
            game.Play(CommandCardTests.Cell(slot), "click world " + Fmt(at));
        }

        internal static int Hp(Entity unit) => unit.GetComponent<Healthy>().CurrentHitpoints;

        internal static int Hp(IEnumerable<Entity> units) => units.Sum(Hp);

        /// <summary>AI soldiers in a row at the point, holding their ground.</summary>
        internal static List<Entity> Enemies(SkirmishGame game, Vector2 at, int count)
        {
            var enemies = new List<Entity>();
            for (var i = 0; i < count; i++)
            {
                var enemy = Place(game, Races.Soldier, Ai(), at + new Vector2(i - (count - 1) / 2f, 0));
                enemy.GetComponent<Attacker>().Hold = true;
                enemies.Add(enemy);
            }

            return enemies;
        }

        /// <summary>
        /// An idle worker builds the product from its build page at the site (in sight: the shadow does not follow the
        /// pointer into the fog); returns the finished building. Its build time is a second meanwhile, to keep the test
        /// short.
        /// </summary>
        internal static Entity Build(SkirmishGame game, BuildingProduct product, int slot, Vector2 site)
        {
            var buildTime = product.BuildTime;
            product.BuildTime = 1;
            try
            {
                var worker = game.Owned(game.Human).Where(e => e.GetComponent<Worker>() != null && Task(e) == null)
                    .OrderBy(e => Vector2.Distance(e.transform.position, new Vector2(12, 18))).First();
                LookAt(game, worker.transform.position);
                Select(game, worker);
                LookAt(game, site);
                game.Play("key B", CommandCardTests.Cell(slot), "mouse world " + Fmt(site), "click world " + Fmt(site));
                var building = CommandCardTests.WaitFor(game, 900, () => game.Owned(game.Human).FirstOrDefault(e => e.ID == product.ID && !(e is BuildingConstruction)));
                Assert.True(building != null, "no " + product.ID + "\n" + game.Log);
                return building;
            }
            finally
            {
                product.BuildTime = buildTime;
            }
        }

        /// <summary>
        /// Selects the building, sets its rally point (Y) and trains the unit at the slot of its card (in a second);
        /// returns the unit once it stands at the rally point.
        /// </summary>
        internal static Entity Train(SkirmishGame game, Entity building, UnitProduct product, int slot, Vector2 rally)
        {
            LookAt(game, building.transform.position);
            // A click on the building already selected alone would take it out of the selection.
            if (!SelectionManager.Default.CurrentSelection.GetSelected().SequenceEqual(new[] { building.GetComponent<Selectable>() }))
            {
                Select(game, building);
            }

            game.Play("key Y", "click world " + Fmt(rally));
            var buildTime = product.BuildTime;
            product.BuildTime = 1;
            try
            {
                var before = new HashSet<Entity>(game.Owned(game.Human));
                game.Play(CommandCardTests.Cell(slot));
                var unit = CommandCardTests.WaitFor(game, 600, () => game.Owned(game.Human).FirstOrDefault(e => !before.Contains(e) && e.ID == product.ID));
                Assert.True(unit != null, "no " + product.ID + "\n" + game.Log);
                for (var i = 0; i < 600 && Vector2.Distance(unit.transform.position, rally) > 1.5f; i += 10)
                {
                    game.Frames(10);
                }

                return unit;
            }
            finally
            {
                product.BuildTime = buildTime;
            }
        }

        /// <summary>The messages the game shows (MessageContainer.ShowMessageNotification) while it lives.</summary>
        internal sealed class Messages : List<string>, IDisposable
        {
            private readonly UnityAction<Notification> _observer;

            public Messages()
            {
                _observer = n => Add((n.UserInfo as UI.BottomPanel.MessagesPanel.UIMessage)?.Text);
                NotificationCenter.Default.AddObserver(_observer, "MessageContainer.ShowMessageNotification");
            }

            public void Dispose() => NotificationCenter.Default.RemoveObserver(_observer, "MessageContainer.ShowMessageNotification");
        }
    }
}
