using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Host;
using Host.Configs;
using Services;
using UI.GameMenu.Components;
using UnityEngine;

namespace Tests.Host
{
    /// <summary>
    /// A skirmish on the Host's own map scene, entered as the Skirmish screen enters it (a MenuContext
    /// with the players), with a human in slot 1 and an idle-free AI in slot 2. Input goes through the
    /// Host's commands, as a player gives it.
    /// </summary>
    public sealed class SkirmishGame : IDisposable
    {
        public const int Seed = 1;

        public SkirmishGame(int aiIntelligence = 1)
        {
            PlayerLoop.Reset();
            DataPath = Path.Combine(Path.GetTempPath(), "skirmish-" + Guid.NewGuid().ToString("N"));
            Log = new StringWriter();
            Input = new Commands(Log);
            Tests.Game.DataFolder.ForgetSettingsAndSaves();
            var players = new List<SkirmishPlayer>
            {
                new SkirmishPlayer { Intelligence = 0, ColorName = "Red", Race = Race.Order, Team = 0 },
                new SkirmishPlayer { Intelligence = aiIntelligence, ColorName = "Blue", Race = Race.Order, Team = 1 }
            };
            UnityEngine.Object.DontDestroyOnLoad(MenuContext.Create(GameConfigs.SkirmishMapName, players));
            Program.Start(DataPath, GameConfigs.SkirmishMapName, Log, Seed);
            PlayerLoop.Step();
        }

        public string DataPath { get; }
        public StringWriter Log { get; }
        public Commands Input { get; }

        public Player Human => UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.Active);

        public List<Entity> Owned(Player player) =>
            UnityEngine.Object.FindObjectsOfType<Entity>().Where(e => e.GetComponent<Loyal>()?.Player == player).ToList();

        /// <summary>Runs the commands, one a line, as an input file gives them.</summary>
        public void Play(params string[] lines)
        {
            foreach (var line in lines) Input.Execute(line);
        }

        public void Frames(int count) => Play("wait " + count);

        /// <summary>The screen point of a world point, through the main camera.</summary>
        public static string Screen(Vector2 world)
        {
            var point = Camera.main.WorldToScreenPoint(world);
            return FormattableString.Invariant($"{point.x:0.##} {point.y:0.##}");
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Tests.Game.DataFolder.ForgetSettingsAndSaves();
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
