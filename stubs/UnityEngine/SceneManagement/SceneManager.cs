// Stand-in for the Unity engine: UnityEngine.SceneManagement.SceneManager; loads run at the start of the next frame, as in the engine.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private sealed class Registered
        {
            public string Name;
            public string Path;
            public Action Build;
        }

        private sealed class PendingLoad
        {
            public Registered Scene;
            public int BuildIndex;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
            public int RequestFrame;
        }

        private static readonly List<Registered> BuildSettings = new List<Registered>();
        private static readonly List<PendingLoad> Pending = new List<PendingLoad>();
        private static SceneData _active;

        // Set while a scene is built or a prefab made: new GameObjects go there.
        internal static SceneData OverrideScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Host: adds a scene to the build settings (its build index is the order of registration); build creates its GameObjects.</summary>
        public static int RegisterScene(string name, Action build)
        {
            BuildSettings.Add(new Registered { Name = name, Path = "Assets/Scenes/" + name + ".unity", Build = build });
            return BuildSettings.Count - 1;
        }

        public static int sceneCountInBuildSettings => BuildSettings.Count;
        public static int sceneCount => SceneData.LoadedScenes.Count;

        internal static SceneData ActiveData
        {
            get
            {
                if (_active == null)
                {
                    _active = new SceneData("", "", -1) { IsLoaded = true };
                    SceneData.LoadedScenes.Add(_active);
                }

                return _active;
            }
        }

        internal static SceneData SceneForNewObjects => OverrideScene ?? ActiveData;

        internal static SceneData DontDestroyOnLoadScene => SceneData.DontDestroyOnLoad;

        internal static string PathOf(int buildIndex) => buildIndex >= 0 && buildIndex < BuildSettings.Count ? BuildSettings[buildIndex].Path : "";

        internal static int IndexOfPath(string path) => BuildSettings.FindIndex(s => s.Path == path || s.Name == path);

        public static Scene GetActiveScene() => new Scene(ActiveData.Handle);

        public static bool SetActiveScene(Scene scene)
        {
            var data = SceneData.ByHandle(scene.handle);
            if (data == null || !data.IsLoaded || data == SceneData.DontDestroyOnLoad) return false;
            var previous = GetActiveScene();
            _active = data;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(SceneData.LoadedScenes[index].Handle);

        public static Scene GetSceneByName(string name)
        {
            foreach (var scene in SceneData.LoadedScenes)
            {
                if (scene.Name == name || scene.Path == name) return new Scene(scene.Handle);
            }

            return default(Scene);
        }

        /// <summary>
        /// A bare scene name also matches here, because the lookup goes through GetSceneByName; the
        /// engine's GetSceneByPath compares asset paths.
        /// </summary>
        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var scene in SceneData.LoadedScenes)
            {
                if (scene.BuildIndex == buildIndex) return new Scene(scene.Handle);
            }

            return default(Scene);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(Find(sceneName), mode, null);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(FindIndex(sceneBuildIndex), mode, null);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(Find(sceneName), mode, new AsyncOperation());

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(FindIndex(sceneBuildIndex), mode, new AsyncOperation());

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = SceneData.ByHandle(scene.handle);
            if (data == null || data == SceneData.DontDestroyOnLoad || SceneData.LoadedScenes.Count < 2) return null;
            // The scene is unloaded at once and the returned operation is already complete, while
            // the engine spreads an async unload over later frames.
            Unload(data);
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        private static int Find(string sceneName)
        {
            var index = BuildSettings.FindIndex(s => s.Name == sceneName || s.Path == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            }

            return index;
        }

        private static int FindIndex(int buildIndex)
        {
            if (buildIndex >= 0 && buildIndex < BuildSettings.Count) return buildIndex;
            Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
            return -1;
        }

        private static AsyncOperation Request(int buildIndex, LoadSceneMode mode, AsyncOperation operation)
        {
            if (buildIndex < 0) return null;
            Pending.Add(new PendingLoad { Scene = BuildSettings[buildIndex], BuildIndex = buildIndex, Mode = mode, Operation = operation, RequestFrame = Time.frameCount });
            return operation;
        }

        /// <summary>Called at the start of each frame: runs the requested loads in order; an async load waits for allowSceneActivation.</summary>
        internal static void ProcessPendingOperations()
        {
            while (Pending.Count > 0)
            {
                var load = Pending[0];
                if (load.Operation != null)
                {
                    if (load.Operation.progress < 0.9f)
                    {
                        // Progress jumps straight to 0.9 on the first pass here, where the engine
                        // can report smaller steps while the scene loads.
                        load.Operation.progress = 0.9f;
                        if (Time.frameCount <= load.RequestFrame + 1 && !load.Operation.allowSceneActivation) return;
                    }

                    if (!load.Operation.allowSceneActivation) return;
                }

                Pending.RemoveAt(0);
                Load(load);
            }
        }

        private static void Load(PendingLoad load)
        {
            PlayerLoop.FlushDestroys();
            if (load.Mode == LoadSceneMode.Single)
            {
                foreach (var old in SceneData.LoadedScenes.ToArray()) Unload(old);
            }

            var data = new SceneData(load.Scene.Name, load.Scene.Path, load.BuildIndex) { IsLoaded = true, IsBuilding = true };
            SceneData.LoadedScenes.Add(data);
            var previousActive = _active;
            if (load.Mode == LoadSceneMode.Single || _active == null) _active = data;
            var previousOverride = OverrideScene;
            OverrideScene = data;
            try
            {
                load.Scene.Build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                OverrideScene = previousOverride;
                data.IsBuilding = false;
            }

            Time.LevelLoaded();
            PlayerLoop.AwakeScene(data);
            var scene = new Scene(data.Handle);
            try
            {
                if (_active == data && previousActive != data) activeSceneChanged?.Invoke(previousActive == null ? default(Scene) : new Scene(previousActive.Handle), scene);
                sceneLoaded?.Invoke(scene, load.Mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            load.Operation?.Complete();
        }

        private static void Unload(SceneData data)
        {
            foreach (var root in data.Roots.ToArray()) PlayerLoop.DestroyNow(root);
            data.IsLoaded = false;
            SceneData.LoadedScenes.Remove(data);
            if (_active == data) _active = SceneData.LoadedScenes.Count > 0 ? SceneData.LoadedScenes[0] : null;
            try
            {
                sceneUnloaded?.Invoke(new Scene(data.Handle));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ResetAll()
        {
            foreach (var scene in SceneData.LoadedScenes.ToArray()) Unload(scene);
            SceneData.ForgetDontDestroyOnLoad();
            Pending.Clear();
            _active = null;
            OverrideScene = null;
        }
    }
}
