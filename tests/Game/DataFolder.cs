using System;
using System.IO;
using System.Reflection;
using Services;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    /// <summary>Tests that share the engine's static state run one at a time.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>Points Application.persistentDataPath at a new empty folder for one test.</summary>
    public sealed class DataFolder : IDisposable
    {
        public DataFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rts-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Application.SetPersistentDataPath(Path);
            ForgetSettingsAndSaves();
        }

        public string Path { get; }

        public void Dispose()
        {
            ForgetSettingsAndSaves();
            Directory.Delete(Path, true);
        }

        /// <summary>
        /// The settings and the saves index are read once a process, from the data folder of the time:
        /// a test with a folder of its own starts them afresh, as a new start of the game would.
        /// </summary>
        public static void ForgetSettingsAndSaves()
        {
            typeof(SettingsManager).GetField("_defaultSettingsManager", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(GameSaveManager).GetField("_default", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
    }
}
