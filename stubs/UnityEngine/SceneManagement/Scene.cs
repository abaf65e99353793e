// Stand-in for the Unity engine: scenes, which the host registers by name with a builder that creates their GameObjects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>The stand-in's record of a scene: its root GameObjects and whether it is loaded.</summary>
    internal sealed class SceneData
    {
        private static int _lastHandle;
        private static SceneData _assets;
        private static SceneData _dontDestroyOnLoad;

        // Loaded scenes, in load order (the DontDestroyOnLoad scene is kept apart).
        internal static readonly List<SceneData> LoadedScenes = new List<SceneData>();

        public readonly int Handle;
        public readonly List<GameObject> Roots = new List<GameObject>();

        // Objects made DontDestroyOnLoad while this scene was built: they are awoken with it.
        public readonly List<GameObject> MovedOutWhileBuilding = new List<GameObject>();
        public string Name;
        public string Path;
        public int BuildIndex;
        public bool IsLoaded;
        public bool IsAssetScene;
        public bool IsBuilding;

        public SceneData(string name, string path, int buildIndex)
        {
            Handle = ++_lastHandle;
            Name = name;
            Path = path;
            BuildIndex = buildIndex;
        }

        /// <summary>Where prefabs made by the host live: no scene, no lifecycle.</summary>
        public static SceneData Assets => _assets ?? (_assets = new SceneData("", "", -1) { IsAssetScene = true });

        public static SceneData DontDestroyOnLoad =>
            _dontDestroyOnLoad ?? (_dontDestroyOnLoad = new SceneData("DontDestroyOnLoad", "", -1) { IsLoaded = true });

        /// <summary>Every loaded scene, the DontDestroyOnLoad one last.</summary>
        public static IEnumerable<SceneData> Loaded
        {
            get
            {
                foreach (var scene in LoadedScenes.ToArray()) yield return scene;
                if (_dontDestroyOnLoad != null) yield return _dontDestroyOnLoad;
            }
        }

        public static SceneData ByHandle(int handle)
        {
            foreach (var scene in Loaded)
            {
                if (scene.Handle == handle) return scene;
            }

            return null;
        }

        internal static void ForgetDontDestroyOnLoad()
        {
            _dontDestroyOnLoad = null;
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        private SceneData Data => _handle == 0 ? null : SceneData.ByHandle(_handle);

        public int handle => _handle;
        public string name => Data?.Name;
        public string path => Data?.Path ?? "";
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data?.IsLoaded ?? false;
        /// <summary>
        /// Always false in this stub, unlike the Unity Editor, where a scene reports true once it
        /// has unsaved changes.
        /// </summary>
        public bool isDirty => false;
        public int rootCount => Data?.Roots.Count ?? 0;

        public bool IsValid() => Data != null;

        /// <summary>
        /// Unity throws an ArgumentException when the scene is not loaded; this stub returns an
        /// empty array when no loaded scene has this handle, and returns the roots without checking
        /// IsLoaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Data?.Roots.ToArray() ?? new GameObject[0];

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            var data = Data;
            if (data != null) rootGameObjects.AddRange(data.Roots);
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs._handle == rhs._handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs._handle != rhs._handle;
        public bool Equals(Scene other) => _handle == other._handle;
        public override bool Equals(object other) => other is Scene scene && Equals(scene);
        public override int GetHashCode() => _handle;
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.PathOf(buildIndex);

        public static int GetBuildIndexByScenePath(string scenePath) => SceneManager.IndexOfPath(scenePath);
    }
}
