using System.Linq;
using Supplies;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Host.Configs;
using Maps;
using Services;
using UI.BottomPanel.HeroesPanel;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>Job 79: heroes gain experience from kills and level up.</summary>
    [Collection("Engine")]
    public class HeroTests
    {
        [Fact]
        public void KillsShareExperienceAndALevelUpGrantsPoints()
        {
            using (var game = new SkirmishGame())
            {
                var enemy = PlayerManager.Default.GetAllPlayers().Single(p => p != game.Human && p.PlayerName == "Player1");
                var hero = Spawn(game.Human, new Vector2(20, 18));
                // The companion stands within the 12-unit share radius but holds, out of the fights, so the hero makes
                // every kill.
                var companion = Spawn(game.Human, new Vector2(20, 29));
                companion.GetComponent<Attacker>().Hold = true;
                game.Frames(5);
                var experienced = hero.GetComponent<Experienced>();
                var heroic = hero.GetComponent<Heroic>();
                Assert.Equal(1, experienced.CurrentLevel);
                Assert.Equal(300, hero.XpValue);
                Assert.Equal(1, heroic.SkillPoints);

                // Level 1 starts at 600 points. A level-1 hero is worth 300: a third to the killer, the rest split among
                // the killer's units near by.
                Assert.Equal(600, experienced.ExperiencePoints);
                var victim = Weakened(Spawn(enemy, new Vector2(21, 18)));
                game.Frames(150);
                Assert.False(victim.IsAlive, "the hero did not kill its foe\n" + game.Log);
                Assert.Equal(800, experienced.ExperiencePoints);
                Assert.Equal(700, companion.GetComponent<Experienced>().ExperiencePoints);

                // Three more kills pass 1300 points: level 2, with a skill point and five attribute points.
                var attributePoints = heroic.AttributePoints;
                var levelUps = 0;
                UnityEngine.Events.UnityAction<Notification> onLevelUp = n => levelUps += n.Sender == (object)experienced ? 1 : 0;
                NotificationCenter.Default.AddObserver(onLevelUp, Experienced.LevelUpNotification);
                try
                {
                    foreach (var spot in new[] { new Vector2(21, 17), new Vector2(19, 17), new Vector2(19, 18) })
                    {
                        var next = Weakened(Spawn(enemy, spot));
                        game.Frames(150);
                        Assert.False(next.IsAlive);
                    }

                    Assert.Equal(2, experienced.CurrentLevel);
                    Assert.Equal(1, levelUps);
                    Assert.Equal(1, companion.GetComponent<Experienced>().CurrentLevel);
                    Assert.Equal(2, heroic.SkillPoints);
                    Assert.Equal(attributePoints + 5, heroic.AttributePoints);
                    Assert.Equal(600, hero.XpValue);
                }
                finally
                {
                    NotificationCenter.Default.RemoveObserver(onLevelUp, Experienced.LevelUpNotification);
                }
            }
        }

        /// <summary>Job 40: the heroes panel shows the player's hero; F1 and a click on its cell select it, again centres on it.</summary>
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

                var hero = Spawn(game.Human, new Vector2(20, 18));
                game.Frames(2);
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
                // The hero alone selected: F1 again centres the camera on it.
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
        /// Job 81: a hero learns its spell from the skill page (opened while it has skill points), paying a point; a
        /// spell level n needs hero level 2n-1, and a fully learned spell leaves the page.
        /// </summary>
        [Fact]
        public void LearningASkillSpendsAPointAndFollowsTheHeroLevel()
        {
            using (var game = new SkirmishGame())
            {
                var hero = Spawn(game.Human, new Vector2(20, 18));
                game.Frames(2);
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
        /// Job 82: a veteran unit earns ranks from kills (one jump can pass two), each of the first two granting its
        /// bonus on the card, with the rank's badge; rank 3 is the last.
        /// </summary>
        [Fact]
        public void KillsPromoteAVeteranRankByRank()
        {
            using (var game = new SkirmishGame())
            {
                var enemy = PlayerManager.Default.GetAllPlayers().Single(p => p != game.Human && p.PlayerName == "Player1");
                var knight = Races.Veteran.Create(game.Human);
                Map.Default.Place(knight, new Vector2(20, 18), true);
                game.Frames(2);
                var experienced = knight.GetComponent<Experienced>();
                var badge = knight.transform.Find("Veteran").GetComponent<SpriteRenderer>();
                var armor = knight.Armor.GetModifiedValue();
                Assert.Equal(0, experienced.CurrentLevel);
                Assert.Null(badge.sprite);

                // A level-1 hero is worth 300: the knight alone takes it all, past rank 1 (100) to rank 2 (300).
                var victim = Weakened(Spawn(enemy, new Vector2(21, 18)));
                game.Frames(150);
                Assert.False(victim.IsAlive, "the knight did not kill its foe\n" + game.Log);
                Assert.Equal(2, experienced.CurrentLevel);
                Assert.Equal("Rank2", badge.sprite.name);
                Assert.Equal(armor + 2, knight.Armor.GetModifiedValue());
                game.Play("click world " + CommandCardTests.Fmt(knight.transform.position));
                Assert.Equal("Hardened", CommandCardTests.CardAbility(Entities.Components.Veteran.StartingPosition + 1));
                Assert.Equal("Seasoned", CommandCardTests.CardAbility(Entities.Components.Veteran.StartingPosition + 2));

                // Rank 3 (600) is the last: its points stay there, and it has no bonus of its own.
                victim = Weakened(Spawn(enemy, new Vector2(21, 17)));
                game.Frames(150);
                Assert.False(victim.IsAlive);
                Assert.Equal(3, experienced.CurrentLevel);
                Assert.Equal(600, experienced.ExperiencePoints);
                Assert.Equal("Rank3", badge.sprite.name);
                Assert.Equal(armor + 2, knight.Armor.GetModifiedValue());
            }
        }

        /// <summary>
        /// Job 80: a selected own hero with attribute points spends them from the detail panel; a point on an attribute
        /// the hero lacks is not spent; with none left, or for another player's hero, the buttons are gone.
        /// </summary>
        [Fact]
        public void AttributePointsAreSpentFromTheDetailPanel()
        {
            using (var game = new SkirmishGame())
            {
                var hero = Spawn(game.Human, new Vector2(20, 18));
                game.Frames(2);
                var heroic = hero.GetComponent<Heroic>();
                var experienced = hero.GetComponent<Experienced>();
                experienced.AddExperiencePoints(1300 - experienced.ExperiencePoints);
                var points = heroic.AttributePoints;
                Assert.True(points >= 5);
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
                var foe = Spawn(enemy, new Vector2(23, 18));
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

        /// <summary>
        /// Job 72: an altar offers one button per allowed hero (Q for the first). Training pays the hero's price and
        /// holds the button while the hero is queued or alive; a dead hero is revived there with its level kept.
        /// </summary>
        [Fact]
        public void TheAltarTrainsAnAllowedHeroAndRevivesItWithItsLevel()
        {
            Races.Build();
            var buildTime = Races.Hero.BuildTime;
            Races.Hero.BuildTime = 1;
            try
            {
                using (var game = new SkirmishGame())
                {
                    var player = game.Human;
                    var altar = Object.Instantiate(Races.Altar.Prefab);
                    Map.Default.Place(altar.GetComponent<global::Placeable>(), AltarSpot, true);
                    altar.GetComponent<Loyal>().SetPlayer(player);
                    game.Frames(2);
                    game.Play("click world " + CommandCardTests.Fmt(AltarSpot));
                    Assert.Equal(altar.GetComponent<Selectable>(), SelectionManager.Default.CurrentSelection.GetSelected().Single());
                    // No hero allowed yet: no button.
                    Assert.Null(CommandCardTests.CardAbility(0));

                    // The altar's buttons show when it is selected anew (a click on the selected altar would deselect it).
                    player.AddAllowedHero(Races.Hero);
                    CommandCardTests.SelectWorker(game);
                    game.Play("click world " + CommandCardTests.Fmt(AltarSpot));
                    Assert.Equal("ProduceCyran", CommandCardTests.CardAbility(0));
                    var gold = player.GetResourceStat(EResourceType.Gold);
                    var wood = player.GetResourceStat(EResourceType.Wood);
                    game.Play("key Q");
                    Assert.Equal(gold - 325, player.GetResourceStat(EResourceType.Gold));
                    Assert.Equal(wood - 100, player.GetResourceStat(EResourceType.Wood));
                    Assert.Contains(Races.Hero, player.ProducedHeroes);
                    // Queued once: a second Q pays nothing.
                    Assert.False(CommandCardTests.CardButton(0).GetAction().CanUse);
                    game.Play("key Q");
                    Assert.Equal(gold - 325, player.GetResourceStat(EResourceType.Gold));

                    var hero = CommandCardTests.WaitFor(game, 300, () => game.Owned(player).FirstOrDefault(e => e.GetComponent<Heroic>() != null));
                    Assert.NotNull(hero);
                    Assert.Empty(player.ProducedHeroes);
                    Assert.Equal(new[] { Races.Hero }, player.LivingHeroes);
                    // Alive: the altar (still selected) offers it no more.
                    Assert.False(CommandCardTests.CardButton(0).GetAction().CanUse);

                    var experienced = hero.GetComponent<Experienced>();
                    experienced.AddExperiencePoints(1300 - experienced.ExperiencePoints);
                    Assert.Equal(2, experienced.CurrentLevel);
                    hero.Die();
                    Assert.NotNull(CommandCardTests.WaitFor(game, 600, () => player.LivingHeroes.Count == 0 ? player : null));
                    Assert.Equal(new[] { Races.Hero }, player.MaintainedHeroes);

                    // Dead: the altar revives it at its price, back at level 2.
                    CommandCardTests.SelectWorker(game);
                    game.Play("click world " + CommandCardTests.Fmt(AltarSpot));
                    Assert.True(CommandCardTests.CardButton(0).GetAction().CanUse);
                    player.AddResource(EResourceType.Gold, 500, out _);
                    gold = player.GetResourceStat(EResourceType.Gold);
                    game.Play("key Q");
                    Assert.Equal(gold - 325, player.GetResourceStat(EResourceType.Gold));
                    var revived = CommandCardTests.WaitFor(game, 300, () => game.Owned(player).FirstOrDefault(e => e.GetComponent<Heroic>() != null && e.IsAlive));
                    Assert.NotNull(revived);
                    Assert.Equal(2, revived.GetComponent<Experienced>().CurrentLevel);
                }
            }
            finally
            {
                Races.Hero.BuildTime = buildTime;
            }
        }

        /// <summary>
        /// Job 78: a selected hero uses its backpack items by the keys 1–6 (the slot's number): a consumable applies
        /// its effect once a charge and leaves the backpack with its last charge; an empty slot's key does nothing.
        /// </summary>
        [Fact]
        public void BackpackKeysUseAConsumableChargeByCharge()
        {
            using (var game = new SkirmishGame())
            {
                var hero = Spawn(game.Human, new Vector2(20, 18));
                game.Frames(2);
                var backpack = hero.GetComponent<Backpacker>();
                var healthy = hero.GetComponent<Healthy>();
                var draught = Draught();
                backpack.Add(Token().CreateItem());
                backpack.Add(draught.CreateItem());
                healthy.ChangeHitpoints(100, true);
                game.Play("key F1");

                // The draught sits in the second slot, after a token; key 3 is an empty slot's.
                game.Play("key 3");
                Assert.Equal(100, healthy.CurrentHitpoints);
                game.Play("key 2");
                Assert.Equal(150, healthy.CurrentHitpoints);
                Assert.Equal(1, backpack.Items.Single(i => i.ItemConfig == draught).Charges);
                game.Play("key 2");
                Assert.Equal(200, healthy.CurrentHitpoints);
                Assert.DoesNotContain(backpack.Items, i => i.ItemConfig == draught);
                Assert.DoesNotContain(backpack.GetAbilities(), m => m.GetAbility() == (object)draught);
                game.Play("key 2");
                Assert.Equal(200, healthy.CurrentHitpoints);
                Assert.Single(backpack.Items);
            }
        }

        private static Inventory.Configs.ItemConsumableConfig _draught;
        private static Inventory.Configs.ItemConsumableConfig _token;

        /// <summary>A one-charge consumable with no effect.</summary>
        private static Inventory.Configs.ItemConsumableConfig Token()
        {
            if (_token == null)
            {
                _token = ConfigUtil.Asset<Inventory.Configs.ItemConsumableConfig>("Token");
                _token.Set("_iconConfig", Races.Icon("TokenIcon")).Set("_label", "Token");
                _token.Charges = 1;
            }

            return _token;
        }

        /// <summary>A two-charge consumable that heals 50.</summary>
        private static Inventory.Configs.ItemConsumableConfig Draught()
        {
            if (_draught == null)
            {
                _draught = ConfigUtil.Asset<Inventory.Configs.ItemConsumableConfig>("Draught");
                _draught.Set("_iconConfig", Races.Icon("DraughtIcon")).Set("_label", "Draught").Set("_hitPointsAbsolute", 50);
                _draught.Charges = 2;
            }

            return _draught;
        }

        // Mid-screen: a click near the screen's edge would leave the mouse there to scroll the camera away.
        private static readonly Vector2 AltarSpot = new Vector2(22, 15);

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
