// Stand-in for the Unity engine: the frame loop a host program drives, one Step() per frame, with the engine's order of callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Drives frames for a host program through static lists shared with components and
    /// GameObjects, which call in through the internal methods when they wake, change enabled or
    /// active state, start coroutines, schedule invokes or get destroyed. Each Step advances Time
    /// and runs pending scene operations. It runs Start for components that are enabled but not yet
    /// started, then as many fixed steps as the elapsed time allows. Then come Update, coroutines,
    /// due invokes, LateUpdate, OnGUI, queued destroys, end-of-frame coroutines and a one-time
    /// OnApplicationQuit. Components are called in execution order, ties keeping the order in which
    /// they awoke. Calling Step from inside a frame throws.
    /// </summary>
    public static class PlayerLoop
    {
        /// <summary>The frame duration Step() uses when none is given.</summary>
        public static float DefaultFrameTime = 1f / 60f;

        private static readonly List<Component> Awoken = new List<Component>();
        private static readonly List<Component> PendingStart = new List<Component>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> TimedDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();
        private static bool _awokenNeedsSort;
        private static bool _inStep;
        private static bool _quitHandled;
        private static MethodInfo _simulate;
        private static bool _simulateLooked;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Due;
            public float Rate;
            public bool Done;
        }

        /// <summary>Host helper: the script execution order of a type (lower runs first; the engine's project setting). [DefaultExecutionOrder] also sets it.</summary>
        public static void SetExecutionOrder(Type type, int order)
        {
            ExecutionOrder[type] = order;
            _awokenNeedsSort = true;
        }

        internal static int GetExecutionOrder(Type type)
        {
            if (ExecutionOrder.TryGetValue(type, out var order)) return order;
            var attribute = type.GetCustomAttribute<DefaultExecutionOrder>(true);
            order = attribute?.order ?? 0;
            ExecutionOrder[type] = order;
            return order;
        }

        /// <summary>Host helper: seeds UnityEngine.Random so that a run can be repeated.</summary>
        public static void Seed(int seed)
        {
            Random.InitState(seed);
        }

        /// <summary>Runs one frame of DefaultFrameTime seconds.</summary>
        public static void Step() => Step(DefaultFrameTime);

        /// <summary>Runs one frame lasting deltaTime unscaled seconds: loads, Start, FixedUpdate steps, Update, coroutines, invokes, LateUpdate, OnGUI, destroys, end of frame.</summary>
        public static void Step(float deltaTime)
        {
            if (_inStep) throw new InvalidOperationException("PlayerLoop.Step called from inside a frame.");
            _inStep = true;
            try
            {
                Time.BeginFrame(deltaTime);
                SceneManager.ProcessPendingOperations();
                RunStarts();
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.BeginFixedStep();
                    try
                    {
                        RunStarts();
                        CallOnAll("FixedUpdate");
                        // Only Physics2D is stepped, and only if that type is found in this
                        // assembly; Unity also steps 3D physics in each fixed step.
                        SimulatePhysics();
                        ResumeCoroutines(Phase.Fixed);
                    }
                    finally
                    {
                        Time.EndFixedStep();
                    }
                }

                RunStarts();
                CallOnAll("Update");
                ResumeCoroutines(Phase.Update);
                RunInvokes();
                CallOnAll("LateUpdate");
                // OnGUI is called once per frame here; Unity calls it once for each GUI event, so
                // at least for layout and repaint in a frame.
                CallOnAll("OnGUI");
                ProcessDestroys();
                ResumeCoroutines(Phase.EndOfFrame);
                if (Application.IsQuitRequested && !_quitHandled)
                {
                    _quitHandled = true;
                    CallOnAll("OnApplicationQuit", false);
                }
            }
            finally
            {
                Input.EndFrame();
                _inStep = false;
            }
        }

        /// <summary>Host helper: runs frames until the given unscaled time has passed.</summary>
        public static void Run(float seconds, float frameTime)
        {
            for (var elapsed = 0f; elapsed < seconds; elapsed += frameTime) Step(frameTime);
        }

        /// <summary>Host helper: destroys every object of every scene, forgets scheduled work and resets Time and Input (for a fresh run). Assets (ScriptableObjects) stay, as they outlive scenes.</summary>
        public static void Reset()
        {
            foreach (var gameObject in GameObject.AllInLoadedScenes().Where(g => (object)g.transform.parent == null)) DestroyNow(gameObject);
            Awoken.Clear();
            PendingStart.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            DestroyQueue.Clear();
            TimedDestroys.Clear();
            SceneManager.ResetAll();
            Time.ResetAll();
            Input.ResetAll();
            Application.ResetQuit();
            _quitHandled = false;
        }

        private static void SimulatePhysics()
        {
            if (!_simulateLooked)
            {
                _simulateLooked = true;
                _simulate = typeof(PlayerLoop).Assembly.GetType("UnityEngine.Physics2D")?.GetMethod("Simulate", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(float) }, null);
            }

            if (_simulate == null) return;
            try
            {
                _simulate.Invoke(null, new object[] { Time.fixedDeltaTime });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // ---- Lifecycle ----

        /// <summary>Awake (once) then OnEnable, for a component on an active GameObject, as the engine does.</summary>
        internal static void AwakeAndEnable(Component component)
        {
            var owner = component.gameObject;
            if (component.IsDestroyed || (object)owner == null || !owner.LifecycleAllowed || !owner.activeInHierarchy) return;
            if (!component.Awoken)
            {
                component.Awoken = true;
                Awoken.Add(component);
                if (GetExecutionOrder(component.GetType()) != 0) _awokenNeedsSort = true;
                PendingStart.Add(component);
                Messages.CallLifecycle(component, "Awake");
            }

            if (!component.IsDestroyed && component.IsEnabledForLifecycle && !component.EnabledCalled && owner.activeInHierarchy)
            {
                component.EnabledCalled = true;
                Messages.CallLifecycle(component, "OnEnable");
            }
        }

        private static void Disable(Component component)
        {
            if (!component.EnabledCalled) return;
            component.EnabledCalled = false;
            Messages.CallLifecycle(component, "OnDisable");
        }

        internal static void OnBehaviourEnabledChanged(Behaviour behaviour)
        {
            var owner = behaviour.gameObject;
            if (behaviour.IsDestroyed || (object)owner == null || !owner.LifecycleAllowed || !owner.activeInHierarchy) return;
            if (behaviour.enabled) AwakeAndEnable(behaviour);
            else Disable(behaviour);
        }

        /// <summary>Awake/OnEnable or OnDisable through a hierarchy whose active state changed; deactivation stops its coroutines.</summary>
        internal static void OnHierarchyActiveChanged(GameObject root, bool isActive)
        {
            if (!root.LifecycleAllowed) return;
            var objects = new List<GameObject>();
            CollectWithState(root, isActive, objects);
            if (isActive)
            {
                foreach (var component in SortByOrder(objects.SelectMany(g => g.ComponentList.ToArray()))) AwakeAndEnable(component);
            }
            else
            {
                foreach (var gameObject in objects)
                {
                    foreach (var component in gameObject.ComponentList.ToArray())
                    {
                        Disable(component);
                        if (component is MonoBehaviour behaviour) StopCoroutines(behaviour, c => true);
                    }
                }
            }
        }

        // The GameObjects of the hierarchy whose activeInHierarchy equals the state (an inactive child keeps its subtree out).
        private static void CollectWithState(GameObject gameObject, bool isActive, List<GameObject> result)
        {
            if (gameObject.IsDestroyed || gameObject.activeInHierarchy != isActive) return;
            result.Add(gameObject);
            foreach (var child in gameObject.transform.ChildList.ToArray()) CollectWithState(child.gameObject, isActive, result);
        }

        private static IEnumerable<Component> SortByOrder(IEnumerable<Component> components) =>
            components.Select((c, i) => (c, i)).OrderBy(p => GetExecutionOrder(p.c.GetType())).ThenBy(p => p.i).Select(p => p.c).ToList();

        /// <summary>Runs Awake and OnEnable for the active objects of a scene just built.</summary>
        internal static void AwakeScene(SceneData scene)
        {
            var objects = new List<GameObject>();
            foreach (var root in scene.Roots.ToArray()) CollectWithState(root, true, objects);
            foreach (var moved in scene.MovedOutWhileBuilding) CollectWithState(moved, true, objects);
            scene.MovedOutWhileBuilding.Clear();
            foreach (var component in SortByOrder(objects.SelectMany(g => g.ComponentList.ToArray()))) AwakeAndEnable(component);
        }

        private static void RunStarts()
        {
            var startedAny = true;
            while (startedAny && PendingStart.Count > 0)
            {
                startedAny = false;
                foreach (var component in SortByOrder(PendingStart.ToArray()))
                {
                    if (component.IsDestroyed)
                    {
                        PendingStart.Remove(component);
                        continue;
                    }

                    if (!component.EnabledCalled || component.Started) continue;
                    PendingStart.Remove(component);
                    component.Started = true;
                    startedAny = true;
                    var result = Messages.CallLifecycle(component, "Start");
                    if (result is IEnumerator routine && component is MonoBehaviour behaviour && !behaviour.IsDestroyed && behaviour.gameObject.activeInHierarchy)
                    {
                        StartCoroutine(behaviour, routine, "Start");
                    }
                }
            }
        }

        private static Component[] LiveAwoken()
        {
            Awoken.RemoveAll(c => c.IsDestroyed);
            if (_awokenNeedsSort)
            {
                _awokenNeedsSort = false;
                var sorted = SortByOrder(Awoken).ToList();
                Awoken.Clear();
                Awoken.AddRange(sorted);
            }

            return Awoken.ToArray();
        }

        private static void CallOnAll(string methodName, bool onlyStarted = true)
        {
            foreach (var component in LiveAwoken())
            {
                if (component.IsDestroyed || !component.EnabledCalled || (onlyStarted && !component.Started)) continue;
                var method = Messages.FindLifecycle(component.GetType(), methodName);
                if (method != null) Messages.Invoke(component, method, null);
            }
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                TimedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
                return;
            }

            if (obj.IsDestroyPending) return;
            obj.IsDestroyPending = true;
            DestroyQueue.Add(obj);
        }

        private static void ProcessDestroys()
        {
            for (var i = 0; i < TimedDestroys.Count; i++)
            {
                if (TimedDestroys[i].Value > Time.time) continue;
                ScheduleDestroy(TimedDestroys[i].Key, 0f);
                TimedDestroys.RemoveAt(i--);
            }

            FlushDestroys();
        }

        /// <summary>Destroys what Destroy queued. A scene load runs it first: the engine loads a scene at a frame boundary, after the destroys of the frame that asked for it.</summary>
        internal static void FlushDestroys()
        {
            // Destroying may queue more (OnDestroy calling Destroy): run until the queue is empty.
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        /// <summary>Destroys at once: OnDisable and OnDestroy of the components (of the whole hierarchy for a GameObject), then unlinks.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed) return;
            if (obj is GameObject gameObject)
            {
                var objects = new List<GameObject>();
                gameObject.CollectHierarchy(objects);
                var components = objects.SelectMany(g => g.ComponentList.ToArray()).ToList();
                foreach (var component in components) Disable(component);
                foreach (var component in components) EndComponent(component);
                gameObject.transform.Unlink();
                foreach (var each in objects) each.DestroyInternal();
                return;
            }

            if (obj is Component single)
            {
                Disable(single);
                EndComponent(single);
                single.DestroyInternal();
                return;
            }

            obj.DestroyInternal();
        }

        private static void EndComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                StopCoroutines(behaviour, c => true);
                CancelInvokes(behaviour, null);
            }

            if (component.Awoken && !component.IsDestroyed)
            {
                Messages.CallLifecycle(component, "OnDestroy");
            }
        }

        // ---- Coroutines ----

        private enum Phase
        {
            Fixed,
            Update,
            EndOfFrame
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine(owner, routine, methodName);
            Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if ((object)coroutine.Owner == owner && !coroutine.Finished && match(coroutine)) coroutine.Finished = true;
            }

            Coroutines.RemoveAll(c => c.Finished);
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.Finished)
            {
                var owner = coroutine.Owner;
                if (owner.IsDestroyed || !owner.gameObject.activeInHierarchy)
                {
                    coroutine.Finished = true;
                    return;
                }

                var top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    coroutine.Finished = true;
                    Debug.LogException(e, owner);
                    return;
                }

                if (coroutine.Finished) return;
                if (!moved)
                {
                    coroutine.Stack.Pop();
                    if (coroutine.Stack.Count == 0) coroutine.Finished = true;
                    continue;
                }

                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }

                coroutine.Waiting = current;
                coroutine.YieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait) coroutine.ResumeTime = Time.time + wait.Seconds;
                return;
            }
        }

        private static bool IsReady(Coroutine coroutine, Phase phase)
        {
            var waiting = coroutine.Waiting;
            switch (waiting)
            {
                case WaitForFixedUpdate _:
                    return phase == Phase.Fixed;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
            }

            if (phase != Phase.Update) return false;
            switch (waiting)
            {
                case WaitForSeconds _:
                    return Time.frameCount > coroutine.YieldFrame && Time.time >= coroutine.ResumeTime;
                case Coroutine other:
                    return other.Finished;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return Time.frameCount > coroutine.YieldFrame;
            }
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (!coroutine.Finished && IsReady(coroutine, phase)) Advance(coroutine);
            }

            Coroutines.RemoveAll(c => c.Finished);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            if (Messages.Find(owner.GetType(), methodName, null) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }

            Invokes.Add(new InvokeEntry { Owner = owner, MethodName = methodName, Due = Time.time + Math.Max(0f, time), Rate = repeatRate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (var entry in Invokes)
            {
                if ((object)entry.Owner == owner && (methodName == null || entry.MethodName == methodName)) entry.Done = true;
            }

            Invokes.RemoveAll(e => e.Done);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName) =>
            Invokes.Any(e => !e.Done && (object)e.Owner == owner && (methodName == null || e.MethodName == methodName));

        private static void RunInvokes()
        {
            foreach (var entry in Invokes.ToArray())
            {
                if (entry.Done) continue;
                if (entry.Owner.IsDestroyed)
                {
                    entry.Done = true;
                    continue;
                }

                if (entry.Due > Time.time) continue;
                if (entry.Rate > 0f) entry.Due += entry.Rate;
                else entry.Done = true;
                if (!entry.Owner.gameObject.activeInHierarchy) continue;
                var method = Messages.Find(entry.Owner.GetType(), entry.MethodName, null);
                if (method != null) Messages.Invoke(entry.Owner, method, null);
            }

            Invokes.RemoveAll(e => e.Done);
        }
    }
}
