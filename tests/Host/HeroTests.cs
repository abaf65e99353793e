using System.Linq;
using Supplies;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Host.Scenes;
using Maps;
using Services;
using UI.BottomPanel.HeroesPanel;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// Heroes as a skirmish player gets them: a worker builds an Altar from its build page, the Altar trains the hero
    /// (job 72), the hero gains experience from kills and levels up (job 79), spends its points (jobs 80, 81).
    /// </summary>
    [Collection("Engine")]
    public class HeroTests
    {
        /// <summary>
        /// The Altar trains the hero for its price; at the creep camp its kills give it experience (a
        /// brigand is worth twice a swordsman's 120, all of it to a hero fighting alone) up to level 2, with a skill
        /// point and five attribute points, one of which the detail panel spends (job 80); when it falls, the Altar
        /// revives it at its price, its level kept.
        /// </summary>
        [Fact]
        public void TheAltarsHeroLevelsUpAtTheCreepCampAndIsRevivedAfterItFalls()
        {
            using (var game = new SkirmishGame())
            {
                var player = game.Human;
                var hero = TrainHero(game);
                // 500 gold and 250 wood less the Altar (150, 50) and the hero (325, 100).
                Assert.Equal(25, player.GetResourceStat(EResourceType.Gold));
                Assert.Equal(100, player.GetResourceStat(EResourceType.Wood));
                Assert.Equal(new[] { Races.Hero }, player.LivingHeroes);
                Assert.Empty(player.ProducedHeroes);
                var experienced = hero.GetComponent<Experienced>();
                var heroic = hero.GetComponent<Heroic>();
                Assert.Equal(1, experienced.CurrentLevel);
                Assert.Equal(600, experienced.ExperiencePoints);
                Assert.Equal(300, hero.XpValue);
                var attributePoints = heroic.AttributePoints;

                var levelUps = 0;
                UnityEngine.Events.UnityAction<Notification> onLevelUp = n => levelUps += n.Sender == (object)experienced ? 1 : 0;
                NotificationCenter.Default.AddObserver(onLevelUp, Experienced.LevelUpNotification);
                try
                {
                    var creep = game.Owned(CombatTests.Creeps()).First();
                    game.Play("key F1");
                    UnitCommandTests.LookAt(game, SkirmishMapScene.Camp);
                    game.Play("rclick world " + CommandCardTests.Fmt(creep.transform.position));
                    Assert.NotNull(CommandCardTests.WaitFor(game, 6000, () => experienced.CurrentLevel == 2 ? hero : null));
                    Assert.Equal(600 + 3 * 240, experienced.ExperiencePoints);
                    Assert.Equal(1, levelUps);
                    Assert.Equal(2, heroic.SkillPoints);
                    Assert.Equal(attributePoints + 5, heroic.AttributePoints);
                    Assert.Equal(600, hero.XpValue);
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onLevelUp, Experienced.LevelUpNotification);
                }

                // A point of the level is spent from the detail panel (the hero is still selected; the panel reads it three
                // times a second).
                game.Frames(25);
                game.Play("ui AddConstitutionButton");
                Assert.Equal(attributePoints + 4, heroic.AttributePoints);

                // It falls (as the camp's respawned creeps would see to, in time).
                var level = experienced.CurrentLevel;
                hero.ChangeHp(-100000);
                Assert.NotNull(CommandCardTests.WaitFor(game, 600, () => player.LivingHeroes.Count == 0 ? player : null));
                Assert.Equal(new[] { Races.Hero }, player.MaintainedHeroes);
                ConsoleCommandTests.Console(game, "ineedgold");
                using (QuickBuilds())
                {
                    UnitCommandTests.LookAt(game, AltarSite);
                    game.Play("click world " + CommandCardTests.Fmt(AltarSite));
                    Assert.True(CommandCardTests.CardButton(0).GetAction().CanUse);
                    var gold = player.GetResourceStat(EResourceType.Gold);
                    game.Play("key Q");
                    Assert.Equal(gold - 325, player.GetResourceStat(EResourceType.Gold));
                    // Queued once: a second Q pays nothing.
                    Assert.False(CommandCardTests.CardButton(0).GetAction().CanUse);
                    game.Play("key Q");
                    Assert.Equal(gold - 325, player.GetResourceStat(EResourceType.Gold));
                    var revived = CommandCardTests.WaitFor(game, 300, () => Hero(game));
                    Assert.NotNull(revived);
                    Assert.Equal(level, revived.GetComponent<Experienced>().CurrentLevel);
                }
            }
        }

        /// <summary>The heroes panel shows the player's hero; F1 and a click on its cell select it, again centres on it.</summary>
        [Fact]
        public void HeroesPanelSelectsTheHeroAndThenCentresOnIt()
        {
            using (var game = new SkirmishGame())
            {
                // No hero yet: every cell is hidden and F1 changes nothing.
                game.Frames(2);
                Assert.Null(global::Host.Commands.FindUi("HeroCell"));
                var worker = CommandCardTests.SelectWorker(game);
                game.Play("key F1");
                Assert.Equal(new[] { worker.GetComponent<Selectable>() }, SelectionManager.Default.CurrentSelection.GetSelected());

                var hero = TrainHero(game);
                var cell = global::Host.Commands.FindUi("HeroCell").GetComponent<HeroesPanelCell>();
                Assert.True(cell.HasHero);
                Assert.Null(global::Host.Commands.FindUi("HeroCell#2"));
                // The unspent skill point shows, in orange.
                Assert.Equal("<color=orange>1</color>", cell.GetComponentInChildren<UnityEngine.UI.Text>().text);

                game.Play("key F1");
                Assert.Equal(new[] { hero.GetComponent<Selectable>() }, SelectionManager.Default.CurrentSelection.GetSelected());
                // F2 has no hero: the selection stays.
                game.Play("key F2");
                Assert.Equal(new[] { hero.GetComponent<Selectable>() }, SelectionManager.Default.CurrentSelection.GetSelected());
                // The hero alone selected (walked out of the map's corner, where the camera cannot centre on it): F1
                // again centres the camera on it.
                game.Play("rclick world 21 20");
                game.Frames(300);
                Assert.NotEqual((Vector2)hero.transform.position, (Vector2)Camera.main.transform.position);
                game.Play("key F1");
                game.Frames(1);
                Assert.Equal((Vector2)hero.transform.position, (Vector2)Camera.main.transform.position);

                // A click on the cell selects the hero as F1 does.
                CommandCardTests.SelectWorker(game);
                game.Play("ui HeroCell");
                Assert.Equal(new[] { hero.GetComponent<Selectable>() }, SelectionManager.Default.CurrentSelection.GetSelected());
            }
        }

        /// <summary>
        /// A hero learns its spell from the skill page (opened while it has skill points), paying a point; a
        /// spell level n needs hero level 2n-1, and a fully learned spell leaves the page.
        /// </summary>
        [Fact]
        public void LearningASkillSpendsAPointAndFollowsTheHeroLevel()
        {
            using (var game = new SkirmishGame())
            {
                var hero = TrainHero(game);
                var heroic = hero.GetComponent<Heroic>();
                var armor = hero.Armor.GetModifiedValue();
                game.Play("key F1");
                Assert.Equal(1, heroic.SkillPoints);
                // The spell is hidden until learned; the Learn Skills switch shows while a point is left.
                Assert.Null(CommandCardTests.CardAbility(SpellSlot));
                Assert.Equal("LearnSkills", CommandCardTests.CardAbility(LearnSkillsSlot));

                game.Play(CommandCardTests.Cell(LearnSkillsSlot));
                Assert.Equal(LevelUp, CommandCardTests.CardAbility(LearnSlot));
                Assert.Null(CommandCardTests.CardAbility(LearnSkillsSlot));
                game.Play(CommandCardTests.Cell(LearnSlot));

                var spell = hero.GetComponent<Heroic>().AbilityMeta.Single(m => m.GetAbility().Identifier == "Toughness");
                Assert.Equal(1, spell.Level);
                Assert.Equal(0, heroic.SkillPoints);
                Assert.Equal(armor + 2, hero.Armor.GetModifiedValue());
                // Back on the main page: the spell shows, the switch is gone with the last point.
                Assert.Equal("Toughness", CommandCardTests.CardAbility(SpellSlot));
                Assert.Null(CommandCardTests.CardAbility(LearnSkillsSlot));

                // Level 2: a point, but the spell's second level needs hero level 3.
                var experienced = hero.GetComponent<Experienced>();
                experienced.AddExperiencePoints(1300 - experienced.ExperiencePoints);
                game.Frames(1);
                Assert.Equal(2, experienced.CurrentLevel);
                game.Play(CommandCardTests.Cell(LearnSkillsSlot));
                Assert.Equal(LevelUp, CommandCardTests.CardAbility(LearnSlot));
                Assert.False(CommandCardTests.CardButton(LearnSlot).GetAction().CanUse);
                game.Play("key Escape");

                experienced.AddExperiencePoints(2000 - experienced.ExperiencePoints);
                game.Frames(1);
                Assert.Equal(3, experienced.CurrentLevel);
                Assert.Equal(2, heroic.SkillPoints);
                game.Play(CommandCardTests.Cell(LearnSkillsSlot));
                Assert.True(CommandCardTests.CardButton(LearnSlot).GetAction().CanUse);
                game.Play(CommandCardTests.Cell(LearnSlot));
                Assert.Equal(2, spell.Level);
                Assert.Equal(1, heroic.SkillPoints);
                Assert.Equal(armor + 4, hero.Armor.GetModifiedValue());

                // Both levels learned: the page no longer offers the spell.
                game.Play(CommandCardTests.Cell(LearnSkillsSlot));
                Assert.Null(CommandCardTests.CardAbility(LearnSlot));
            }
        }

        /// <summary>
        /// A veteran unit, the Knight trained at the Barracks (slot 1), earns ranks from kills (one jump can pass
        /// two), each of the first two granting its bonus on the card, with the rank's badge; rank 3 is the last.
        /// </summary>
        [Fact]
        public void KillsPromoteAVeteranRankByRank()
        {
            using (var game = new SkirmishGame())
            {
                var enemy = PlayerManager.Default.GetAllPlayers().Single(p => p != game.Human && p.PlayerName == "Player1");
                var knight = SpellTests.Train(game, SpellTests.Barracks(game), Races.Veteran, 1, new Vector2(20, 26));
                var experienced = knight.GetComponent<Experienced>();
                var badge = knight.transform.Find("Veteran").GetComponent<SpriteRenderer>();
                var armor = knight.Armor.GetModifiedValue();
                Assert.Equal(0, experienced.CurrentLevel);
                Assert.Null(badge.sprite);

                // A level-1 hero is worth 300: the knight alone takes it all, past rank 1 (100) to rank 2 (300).
                var victim = Weakened(Spawn(enemy, new Vector2(21, 26)));
                game.Frames(150);
                Assert.False(victim.IsAlive, "the knight did not kill its foe\n" + game.Log);
                Assert.Equal(2, experienced.CurrentLevel);
                Assert.Equal("Rank2", badge.sprite.name);
                Assert.Equal(armor + 2, knight.Armor.GetModifiedValue());
                game.Play("click world " + CommandCardTests.Fmt(knight.transform.position));
                Assert.Equal("Hardened", CommandCardTests.CardAbility(Entities.Components.Veteran.StartingPosition + 1));
                Assert.Equal("Seasoned", CommandCardTests.CardAbility(Entities.Components.Veteran.StartingPosition + 2));

                // Rank 3 (600) is the last: its points stay there, and it has no bonus of its own.
                victim = Weakened(Spawn(enemy, new Vector2(21, 25)));
                game.Frames(150);
                Assert.False(victim.IsAlive);
                Assert.Equal(3, experienced.CurrentLevel);
                Assert.Equal(600, experienced.ExperiencePoints);
                Assert.Equal("Rank3", badge.sprite.name);
                Assert.Equal(armor + 2, knight.Armor.GetModifiedValue());
            }
        }

        /// <summary>
        /// A selected own hero with attribute points spends them from the detail panel; a point on an attribute
        /// the hero lacks is not spent; with none left, or for another player's hero, the buttons are gone.
        /// </summary>
        [Fact]
        public void AttributePointsAreSpentFromTheDetailPanel()
        {
            using (var game = new SkirmishGame())
            {
                var hero = TrainHero(game);
                var heroic = hero.GetComponent<Heroic>();
                // Level 2 brings five points.
                var experienced = hero.GetComponent<Experienced>();
                experienced.AddExperiencePoints(1300 - experienced.ExperiencePoints);
                var points = heroic.AttributePoints;
                Assert.Equal(5, points);
                game.Play("key F1");
                game.Frames(1);
                Assert.Equal(points.ToString(), Text("AvailablePoints"));
                Assert.Null(global::Host.Commands.FindUi("RageRow"));

                var healthy = hero.GetComponent<Healthy>();
                var maxHitpoints = healthy.MaxHitpoints;
                var constitution = heroic.Constitution.GetModifiedValue();
                game.Play("ui AddConstitutionButton");
                // The panel reads the hero three times a second.
                game.Frames(25);
                Assert.Equal(constitution + 1, heroic.Constitution.GetModifiedValue());
                Assert.Equal(maxHitpoints + 25, healthy.MaxHitpoints);
                Assert.Equal(points - 1, heroic.AttributePoints);
                Assert.Equal((points - 1).ToString(), Text("AvailablePoints"));
                Assert.StartsWith((constitution + 1).ToString(), Text("Constitution"));

                // Rage is not one of this hero's attributes: its button spends nothing.
                game.Play("ui AddRageButton");
                Assert.Equal(points - 1, heroic.AttributePoints);

                for (var i = 1; i < points; i++)
                {
                    game.Play("ui AddDexterityButton");
                }

                game.Frames(25);
                Assert.Equal(0, heroic.AttributePoints);
                Assert.Null(global::Host.Commands.FindUi("AddDexterityButton"));

                // Another player's hero shows its attributes but offers no buttons.
                var enemy = PlayerManager.Default.GetAllPlayers().Single(p => p != game.Human && p.PlayerName == "Player1");
                // In the hero's sight (both holding, so they do not fight).
                hero.GetComponent<Attacker>().Hold = true;
                var foe = Spawn(enemy, new Vector2(15, 21));
                foe.GetComponent<Attacker>().Hold = true;
                var foeExperienced = foe.GetComponent<Experienced>();
                game.Frames(2);
                foeExperienced.AddExperiencePoints(1300 - foeExperienced.ExperiencePoints);
                game.Play("click world " + CommandCardTests.Fmt(foe.transform.position));
                game.Frames(1);
                Assert.Equal(new[] { foe.GetComponent<Selectable>() }, SelectionManager.Default.CurrentSelection.GetSelected());
                Assert.True(foe.GetComponent<Heroic>().AttributePoints > 0);
                Assert.NotNull(global::Host.Commands.FindUi("Constitution"));
                Assert.Null(global::Host.Commands.FindUi("AddConstitutionButton"));
            }
        }

        // The worker's build page has the Altar at slot 3; a free site in the first view of the base.
        private const int AltarSlot = 3;
        internal static readonly Vector2 AltarSite = new Vector2(18, 17);

        /// <summary>
        /// A hero as a player gets one: a worker builds an Altar from its build page, the Altar's Q trains the hero (the
        /// 500 gold a player starts with pay both).
        /// </summary>
        internal static Entity TrainHero(SkirmishGame game)
        {
            using (QuickBuilds())
            {
                CommandCardTests.SelectWorker(game);
                game.Play("key B", CommandCardTests.Cell(AltarSlot), "mouse world " + CommandCardTests.Fmt(AltarSite),
                    "click world " + CommandCardTests.Fmt(AltarSite));
                Assert.NotNull(CommandCardTests.WaitFor(game, 900, () =>
                    game.Owned(game.Human).FirstOrDefault(e => e.ID == Races.Altar.ID && !(e is Entities.Buildings.BuildingConstruction))));
                game.Play("click world " + CommandCardTests.Fmt(AltarSite));
                Assert.Equal("ProduceCyran", CommandCardTests.CardAbility(0));
                game.Play("key Q");
                var hero = CommandCardTests.WaitFor(game, 300, () => Hero(game));
                Assert.NotNull(hero);
                game.Frames(2);
                return hero;
            }
        }

        /// <summary>The player's living hero, or null.</summary>
        internal static Entity Hero(SkirmishGame game) => game.Owned(game.Human).FirstOrDefault(e => e.GetComponent<Heroic>() != null && e.IsAlive);

        /// <summary>The Altar and the hero built in a second while it lasts, as the other production tests shorten theirs.</summary>
        private static System.IDisposable QuickBuilds()
        {
            Races.Build();
            var times = (Races.Altar.BuildTime, Races.Hero.BuildTime);
            Races.Altar.BuildTime = 1;
            Races.Hero.BuildTime = 1;
            return new Restore(() => (Races.Altar.BuildTime, Races.Hero.BuildTime) = times);
        }

        private sealed class Restore : System.IDisposable
        {
            private readonly System.Action _undo;

            public Restore(System.Action undo) => _undo = undo;

            public void Dispose() => _undo();
        }

        private static string Text(string name) => global::Host.Commands.FindUi(name).GetComponent<UnityEngine.UI.Text>().text;

        private const int LearnSlot = 0;
        private const int LearnSkillsSlot = 7;
        private const int SpellSlot = 8;
        private const string LevelUp = "Abilities.LevelUpAbility";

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
