/*
 * Loads a scene asynchronously in single mode through a lazily created shared instance, holding
 * back activation until loading reaches the stage where the engine waits for permission. A
 * coroutine on the caller reports progress and keeps an optional context object across the scene
 * change. It then either activates the scene or hands the operation to a custom action.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Services
{
    public class SceneService
    {
        private static volatile SceneService _defaultSceneService;
        private static readonly object GlobalLock = new object();

        private int _priority;

        private SceneService()
        {
        }

        ~SceneService()
        {
        }

        public static SceneService Default
        {
            get
            {
                if (_defaultSceneService != null)
                {
                    return _defaultSceneService;
                }
                lock (GlobalLock)
                {
                    if (_defaultSceneService == null)
                    {
                        _defaultSceneService = new SceneService();
                    }
                }
                return _defaultSceneService;
            }
        }

        public void LoadScene(MonoBehaviour caller, string sceneName, GameObject contextObject, ISceneLoadProgress loadProgress = null,  Action<AsyncOperation> customAfterLoadAction = null)
        {
            var asyncOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
            // With activation off, progress stops at 0.9, which is the value the wait loop polls
            // for.
            asyncOp.allowSceneActivation = false;
            asyncOp.priority = _priority;
            // The coroutine runs on the caller, which must stay active until the load finishes.
            caller.StartCoroutine(LoadSceneWait(asyncOp, contextObject, loadProgress, customAfterLoadAction));
        }

        private IEnumerator LoadSceneWait(AsyncOperation asyncOp, GameObject contectObject, ISceneLoadProgress loadProgress, Action<AsyncOperation> customAfterLoadAction)
        {
            loadProgress?.OnInit();
            while (asyncOp.progress < 0.9f)
            {
                // Reported progress is at least 0.1. It is polled every 0.1 seconds of real time,
                // so a zero time scale does not stall it.
                loadProgress?.SetProgress(Math.Max(0.1f, asyncOp.progress));
                yield return new WaitForSecondsRealtime(0.1f);
            }
            loadProgress?.OnComplete();
            if (contectObject != null)
            {
                UnityEngine.Object.DontDestroyOnLoad(contectObject);
            }
            if (customAfterLoadAction != null)
            {
                // A custom action takes over activation and must set allowSceneActivation itself
                // for the new scene to open.
                customAfterLoadAction(asyncOp);
            }
            else
            {
                asyncOp.allowSceneActivation = true;
            }
        }
    }
}
