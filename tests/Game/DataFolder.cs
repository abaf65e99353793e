using System;
using System.IO;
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
        }

        public string Path { get; }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
