/*
 * Runs the whole start of a skirmish through Host.Program with the commands in
 * examples/skirmish.txt and checks the scenes loaded, each player's starting figures and that the
 * AI acts. Before the run a sceneLoaded handler and two notification observers are hooked up; the
 * handler snapshots Figures and the existing entities when the map scene loads, while the
 * observers collect gold deposits and unit creations. After the script ends those collected facts
 * are asserted, and the finally block unhooks everything, resets PlayerLoop and removes the
 * temporary data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities;
using Entities.Components;
using Entities.Units;
using Host;
using Host.Configs;
using Services;
using Supplies;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// The README's start run (Host/examples/skirmish.txt) through the Host's own scenes: MainMenu,
    /// the Skirmish screen with one human and one AI, Start, SkirmishLoader, the map, a minute of play.
    /// </summary>
    [Collection("Engine")]
    public class SkirmishStartTests
    {
        // The README's start command uses the same seed.
        private const int Seed = 1;

        /// <summary>
        /// One player's counts, taken at the moment the map scene loads.
        /// </summary>
        private sealed class PlayerFigures
        {
            public string Name;
            public bool Human;
            public int Gold;
            public int Wood;
            public int MainBuildings;
            public int Workers;
        }

        [Fact]
        public void SkirmishStartsWithBasesAndTheAiMinesAndBuilds()
        {
            // A fresh folder name per run keeps data saved by earlier runs out of this one.
            var dataPath = Path.Combine(Path.GetTempPath(), "skirmish-start-" + Guid.NewGuid().ToString("N"));
            var log = new StringWriter();
            var loaded = new List<string>();
            List<PlayerFigures> start = null;
            HashSet<Entity> startEntities = null;
            var deposits = new List<ResourcesDepositedParameters>();
            var created = new List<string>();

            // Runs on every scene load; only the map scene's load records the start state, so
            // start stays null if that scene never loads.
            UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
            {
                loaded.Add(scene.name);
                if (scene.name == GameConfigs.SkirmishMapName)
                {
                    start = Figures();
                    // The entities present at map load, so that entities added later can be told
                    // apart as new.
                    startEntities = new HashSet<Entity>(UnityEngine.Object.FindObjectsOfType<Entity>());
                }
            };
            UnityAction<Notification> onDeposit = n => deposits.Add((ResourcesDepositedParameters)n.UserInfo);
            // Records the owner name of each created unit, or null when it has no Loyal or no
            // player.
            UnityAction<Notification> onUnitCreated = n => created.Add(OwnerName(((Unit)n.UserInfo).GetComponent<Loyal>()));

            // PlayerLoop is reset both before the run and in finally, so the run starts from a
            // reset loop and leaves one behind.
            PlayerLoop.Reset();
            SceneManager.sceneLoaded += onLoaded;
            NotificationCenter.Default.AddObserver(onDeposit, Depository.ResourceDepositedNotification);
            NotificationCenter.Default.AddObserver(onUnitCreated, "UnitProduct.UnitCreatedNotification");
            try
            {
                global::Host.Program.Start(dataPath, "MainMenu", log, Seed);
                var commands = new Commands(log);
                // Lines run in file order, and reading stops at the first line after which the
                // commands report Finished.
                foreach (var line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "examples", "skirmish.txt")))
                {
                    commands.Execute(line);
                    if (commands.Finished) break;
                }

                var output = log.ToString();
                // Only the last 4000 characters go into failure messages; a 10000-character log is
                // cut from position 6000.
                var tail = output.Length > 4000 ? output.Substring(output.Length - 4000) : output;
                Assert.True(loaded.SequenceEqual(new[] { "MainMenu", "SkirmishLoader", GameConfigs.SkirmishMapName }), "scenes: " + string.Join(", ", loaded) + "\n" + tail);

                Assert.NotNull(start);
                Assert.Equal(2, start.Count);
                Assert.Equal(1, start.Count(p => p.Human));
                foreach (var player in start)
                {
                    // Every player that owns entities must start with one main building, five
                    // workers, 500 gold and 250 wood.
                    Assert.True(player.MainBuildings == 1 && player.Workers == 5 && player.Gold == 500 && player.Wood == 250,
                        $"{player.Name}: {player.MainBuildings} main building(s), {player.Workers} workers, {player.Gold} gold, {player.Wood} wood");
                }

                var ai = start.Single(p => !p.Human).Name;
                // Sums the gold deposited for the AI, skipping deposits that carry no player.
                var goldDeposited = deposits.Where(d => d.Player != null && d.Player.PlayerName == ai && d.ResourceType == EResourceType.Gold).Sum(d => d.Amount);
                Assert.True(goldDeposited > 0, "the AI deposited no gold\n" + tail);

                var newEntities = UnityEngine.Object.FindObjectsOfType<Entity>().Count(e => !startEntities.Contains(e) && OwnerName(e.GetComponent<Loyal>()) == ai);
                // Either an AI-owned entity that was not present at map load or a creation
                // notification for the AI passes, so a unit trained and then lost still counts.
                Assert.True(newEntities > 0 || created.Contains(ai), "the AI trained and built nothing\n" + tail);
            }
            finally
            {
                SceneManager.sceneLoaded -= onLoaded;
                NotificationCenter.Default.RemoveObserver(onDeposit);
                NotificationCenter.Default.RemoveObserver(onUnitCreated);
                PlayerLoop.Reset();
                try
                {
                    // An IOException from the delete is swallowed so that it cannot replace the
                    // test's own outcome.
                    Directory.Delete(dataPath, true);
                }
                catch (IOException)
                {
                }
            }
        }

        private static string OwnerName(Loyal loyal) => loyal != null && loyal.Player != null ? loyal.Player.PlayerName : null;

        // Each player's resources, main buildings (its building that deposits gold) and workers, as the map scene starts.
        private static List<PlayerFigures> Figures()
        {
            var entities = UnityEngine.Object.FindObjectsOfType<Entity>();
            // Players owning no entity at map load are dropped, so only the players in play are
            // counted, and Human is read from Active.
            return UnityEngine.Object.FindObjectOfType<PlayerManager>().GetComponentsInChildren<Player>()
                .Where(p => entities.Any(e => OwnerName(e.GetComponent<Loyal>()) == p.PlayerName))
                .Select(p =>
                {
                    // Ownership here is matched by player reference, while the filter above
                    // matches by player name.
                    var owned = entities.Where(e => e.GetComponent<Loyal>()?.Player == p).ToList();
                    return new PlayerFigures
                    {
                        Name = p.PlayerName,
                        Human = p.Active,
                        Gold = p.GetResources().Gold,
                        Wood = p.GetResources().Wood,
                        MainBuildings = owned.Count(e => e is Entities.Buildings.Building && e.GetComponent<Depository>() != null),
                        Workers = owned.Count(e => e.GetComponent<Worker>() != null)
                    };
                })
                .ToList();
        }
    }
}
