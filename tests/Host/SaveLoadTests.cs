/*
 * Tests saving and loading a skirmish through keys and menus, checking files on disk, UI text and
 * the restored world. Saving needs a profile from CampaignSave.CreateNewSave; without one,
 * quicksave writes nothing. SaveFile rebuilds a save's file path from its name, which lets tests
 * check files exist or are deleted. Loading reloads the skirmish scene. Tests then check that
 * resources, units, positions, buildings, ranks, spells, research and match statistics return as
 * they were at save time.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Entities;
using Entities.Components;
using Host.Configs;
using Host.Scenes;
using Maps;
using Modifiers;
using Placeables;
using Serialization;
using Supplies;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Host.InGameUiTests;

namespace Tests.Host
{
    [Collection("Engine")]
    public class SaveLoadTests
    {
        /// <summary>
        /// The fixed quicksave name; SaveFile hashes it to find the F5 file.
        /// </summary>
        private const string QuickSaveName = "Skirmish 01 - Skirmish Quicksave";

        [Fact]
        public void F5SavesTheSkirmishAndF9RestoresIt()
        {
            using (var game = new SkirmishGame())
            {
                // Without a profile, quicksave writes nothing.
                game.Play("key F5");
                // No profile exists yet, so F5 writes no file.
                Assert.False(File.Exists(SaveFile(game, QuickSaveName)));

                CampaignSave.CreateNewSave("Tester");
                var worker = game.Owned(game.Human).First(e => e.GetComponent<Entities.Components.Worker>() != null);
                Vector2 start = worker.transform.position;
                // A distinctive statistic set before saving, so its return after loading proves
                // statistics are saved.
                Services.GameEventsManager.Default.GetMatchStats("Player").ResourcesCollected.Gold = 140;
                game.Play("key F5");
                Assert.True(File.Exists(SaveFile(game, QuickSaveName)), game.Log.ToString());
                Assert.Contains("Your game was saved!", Text("MessageText"));

                // Changes made after the save, which the load must undo.
                game.Human.AddResource(EResourceType.Gold, 700, out _);
                game.Play("click world " + Fmt(start), "rclick world " + Fmt(start + new Vector2(6, 0)));
                game.Frames(300);
                // 500 starting gold plus the 700 added is 1200; the later load must bring 500
                // back.
                Assert.Equal(1200, game.Human.GetResourceStat(EResourceType.Gold));
                var workers = game.Owned(game.Human).Count(e => e.GetComponent<Entities.Components.Worker>() != null);

                // F9 only asks for confirmation; the scene reloads after ConfirmButton.
                game.Play("key F9");
                Assert.Equal("Are you sure you want to quick load?", Text("ConfirmationText"));
                game.Play("ui ConfirmButton");
                // Frames for the scene reload before the restored world is inspected.
                game.Frames(60);
                Assert.Equal(global::Host.Configs.GameConfigs.SkirmishMapName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                Assert.Equal(500, game.Human.GetResourceStat(EResourceType.Gold));
                // The match statistics come back with the players' stats groups.
                Assert.Equal(140, Services.GameEventsManager.Default.GetMatchStats("Player").ResourcesCollected.Gold);
                // The neutral creeps have no row of their own, as before the save.
                Assert.Null(Services.GameEventsManager.Default.GetMatchStats("Yellow"));
                var restored = game.Owned(game.Human).Where(e => e.GetComponent<Entities.Components.Worker>() != null).ToList();
                Assert.Equal(workers, restored.Count);
                // A worker stands within 0.1 of where it was when saved, despite the move after
                // the save.
                Assert.Contains(restored, w => Vector2.Distance(w.transform.position, start) < 0.1f);
                // Loading leaves the game running at normal speed.
                Assert.Equal(1f, Time.timeScale);
            }
        }

        /// <summary>
        /// A save keeps the neutral Shop with its wares, the buildings, a ranked Knight with its rank
        /// bonuses, a caster under a spell and the research; the quickload brings each of them back, with no error.
        /// </summary>
        [Fact]
        public void AQuickloadBringsBackTheShopTheArmyItsRanksAndSpellsAndTheResearch()
        {
            using (var game = new SkirmishGame())
            {
                CampaignSave.CreateNewSave("Tester");
                var human = game.Human;
                // Places two buildings, then gives them to the human through Loyal.SetPlayer.
                foreach (var (product, at) in new[] { (Races.Barracks, new Vector2(16, 22)), (Races.MagicHallow, new Vector2(20, 18)) })
                {
                    var building = Object.Instantiate(product.Prefab);
                    Map.Default.Place(building.GetComponent<Placeable>(), at, true);
                    building.GetComponent<Loyal>().SetPlayer(human);
                }

                // 300 experience points; after loading, the Knight must be back at level 2 with
                // both rank modifiers.
                UnitCommandTests.Place(game, Races.Veteran, human, new Vector2(20, 26)).GetComponent<Experienced>().AddExperiencePoints(300);
                var spell = Races.ModifierConfigs.Single(m => m.name == "BloodToMana");
                // The Mage carries the BloodToMana modifier across the save.
                UnitCommandTests.Place(game, Races.Mage, human, new Vector2(22, 26)).GetComponent<Modifiable>().AddModifier(spell);
                // The console is enabled only for this command; GameConfigs.Build is shared, so
                // finally disables it again.
                GameConfigs.Build.SetConsoleEnabled(true);
                try
                {
                    ConsoleCommandTests.Console(game, "upgradeall");
                }
                finally
                {
                    GameConfigs.Build.SetConsoleEnabled(false);
                }

                game.Frames(10);
                // Saves and loads in one input sequence; the 60 frames after it let the scene
                // reload.
                game.Play("key F5", "key F9", "ui ConfirmButton");
                game.Frames(60);

                var shop = Object.FindObjectsOfType<Entities.Buildings.Neutral.Shop>().Single();
                // Exactly one Shop exists after the load, within a unit of its site.
                Assert.True(Vector2.Distance(SkirmishMapScene.ShopSite, shop.transform.position) < 1f);
                UnitCommandTests.LookAt(game, SkirmishMapScene.ShopSite);
                game.Play("click world " + Fmt(SkirmishMapScene.ShopSite));
                Assert.Equal("ProducePotion", CommandCardTests.CardAbility(0));
                // Sorted IDs, so the order buildings are restored in does not matter.
                Assert.Equal(new[] { "Barracks", "MagicHallow" }, game.Owned(game.Human).Select(e => e.ID).Where(id => id == "Barracks" || id == "MagicHallow").OrderBy(id => id));
                var knight = game.Owned(game.Human).Single(e => e.ID == Races.Veteran.ID);
                Assert.Equal(2, knight.GetComponent<Experienced>().CurrentLevel);
                Assert.True(knight.GetComponent<Modifiable>().HasModifier("Hardened") && knight.GetComponent<Modifiable>().HasModifier("Seasoned"));
                Assert.True(game.Owned(game.Human).Single(e => e.ID == Races.Mage.ID).GetComponent<Modifiable>().HasModifier(spell));
                Assert.True(Races.ArmorUpgrade.IsProduced(game.Human));
                // Any "[error]" line in the log during save or load fails the test.
                Assert.DoesNotContain("[error]", game.Log.ToString());
            }
        }

        [Fact]
        public void ASaveMadeFromTheMenuIsListedAndCanBeDeleted()
        {
            using (var game = new SkirmishGame())
            {
                CampaignSave.CreateNewSave("Tester");
                game.Play("key F10", "ui SaveButton");
                // The save menu prefills a name; the test keeps it and checks its prefix.
                var name = global::Host.Commands.FindUi("SaveNameInput").GetComponent<InputField>().text;
                Assert.StartsWith("Skirmish 01 [SK] ", name);
                game.Play("ui SaveGameButton");
                // Saving closes the save menu and returns to the in-game menu.
                Assert.False(Active("SaveGameMenu"));
                Assert.True(Active("InGameMenu"));
                Assert.Contains("Your game was saved!", Text("MessageText"));
                var file = SaveFile(game, name);
                Assert.True(File.Exists(file));

                game.Play("ui LoadButton");
                Assert.Equal(name, Text("SaveName"));
                // Delete is disabled until a saved game cell is selected.
                Assert.False(global::Host.Commands.FindUi("DeleteGameButton").GetComponent<Button>().interactable);
                // Selecting the cell enables Delete, and deleting removes the file and the listed
                // entry.
                game.Play("ui SavedGameCell", "ui DeleteGameButton");
                Assert.False(File.Exists(file));
                Assert.False(Active("SavedGameCell"));
                Assert.False(Active("SaveName"));
                game.Play("ui CloseButton");
                Assert.False(Active("LoadGameMenu"));
                Assert.True(Active("InGameMenu"));

                // The same name saved in two profiles gives two files, so neither save overwrites the other.
                Services.GameSaveManager.Default.SaveGame(name, "ProfileA");
                Services.GameSaveManager.Default.SaveGame(name, "ProfileB");
                Assert.Equal(2, Directory.GetFiles(game.DataPath, "ZallaraGameSave_*.lgs").Length);
            }
        }

        /// <summary>
        /// SHA-256 of the UTF-8 name as uppercase hex without dashes, since BitConverter writes
        /// "AB-CD" and this becomes "ABCD". This path holds only if saving names files the same
        /// way, which the File.Exists checks rely on.
        /// </summary>
        private static string SaveFile(SkirmishGame game, string name)
        {
            using (var sha = SHA256.Create())
            {
                var hash = System.BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(name))).Replace("-", "");
                return Path.Combine(game.DataPath, "ZallaraGameSave_" + hash + ".lgs");
            }
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator in any locale; (12, 12) becomes "12
        /// 12".
        /// </summary>
        private static string Fmt(Vector2 v) => System.FormattableString.Invariant($"{v.x} {v.y}");
    }
}
