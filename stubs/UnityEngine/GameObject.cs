// Stand-in for the Unity engine: UnityEngine.GameObject, a named, tagged, layered holder of components in a hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        // The GameObject a component being constructed belongs to (read by Component's constructor).
        [ThreadStatic] internal static GameObject Constructing;

        internal readonly List<Component> ComponentList = new List<Component>();
        internal SceneData SceneData;
        private bool _activeSelf = true;
        private Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var useRect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            _transform = (Transform)CreateComponent(useRect ? typeof(RectTransform) : typeof(Transform));
            SceneData = SceneManager.SceneForNewObjects;
            SceneData.Roots.Add(this);
            if (components == null) return;
            foreach (var type in components)
            {
                if (type == typeof(Transform) || type == typeof(RectTransform)) continue;
                AddComponent(type);
            }
        }

        // Used by Instantiate: a bare GameObject whose scene and transform are set by the caller.
        internal GameObject(string name, bool useRect, SceneData scene)
        {
            this.name = name;
            _transform = (Transform)CreateComponent(useRect ? typeof(RectTransform) : typeof(Transform));
            SceneData = scene;
            SceneData.Roots.Add(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept here, while Unity refuses layers outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept here; Unity throws when the tag is not defined in the project's tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => _activeSelf;

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        internal void SetActiveSilently(bool value)
        {
            _activeSelf = value;
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf) return false;
                var parent = _transform.parent;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public Scene scene => SceneData.IsAssetScene ? default(Scene) : new Scene(SceneData.Handle);

        /// <summary>True for objects held outside the scenes (prefabs made by the host): no lifecycle runs on them.</summary>
        internal bool IsAsset => SceneData.IsAssetScene;

        internal bool LifecycleAllowed => !IsDestroyed && !SceneData.IsAssetScene && !SceneData.IsBuilding;

        /// <summary>Host helper: a prefab, held outside every scene; Instantiate it to get live copies. Parent its children to it before adding their components.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var previous = SceneManager.OverrideScene;
            SceneManager.OverrideScene = SceneData.Assets;
            try
            {
                return new GameObject(name, components);
            }
            finally
            {
                SceneManager.OverrideScene = previous;
            }
        }

        /// <summary>Host helper: a prefab built by the given action; every GameObject created meanwhile is held outside the scenes too.</summary>
        public static GameObject CreatePrefab(string name, Action<GameObject> build)
        {
            var previous = SceneManager.OverrideScene;
            SceneManager.OverrideScene = SceneData.Assets;
            try
            {
                var prefab = new GameObject(name);
                build?.Invoke(prefab);
                return prefab;
            }
            finally
            {
                SceneManager.OverrideScene = previous;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var wasActive = activeInHierarchy;
            _activeSelf = value;
            var isActive = activeInHierarchy;
            if (wasActive != isActive) PlayerLoop.OnHierarchyActiveChanged(this, isActive);
        }

        internal Component CreateComponent(Type type)
        {
            var previous = Constructing;
            Constructing = this;
            try
            {
                var component = (Component)Activator.CreateInstance(type, true);
                FieldSerializer.FillNullSerialized(component);
                component.BindTo(this);
                ComponentList.Add(component);
                if (component is Transform transform) _transform = transform;
                return component;
            }
            finally
            {
                Constructing = previous;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
                return null;
            }

            if (IsDestroyed) return null;
            if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
            {
                return ReplaceTransformWithRect();
            }

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return _transform;
            }

            if (componentType.GetCustomAttribute<DisallowMultipleComponent>(true) != null && GetComponent(componentType) != null)
            {
                Debug.LogWarning("The component " + componentType.Name + " can't be added because " + name + " already contains the same component.");
                return null;
            }

            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && !required.IsAbstract && GetComponent(required) == null) AddComponent(required);
                }
            }

            var component = CreateComponent(componentType);
            if (activeInHierarchy && LifecycleAllowed) PlayerLoop.AwakeAndEnable(component);
            return component;
        }

        private RectTransform ReplaceTransformWithRect()
        {
            var old = _transform;
            var rect = (RectTransform)CreateComponent(typeof(RectTransform));
            ComponentList.Remove(rect);
            ComponentList[ComponentList.IndexOf(old)] = rect;
            rect.TakeOver(old);
            old.IsDestroyed = true;
            return rect;
        }

        public T GetComponent<T>()
        {
            var found = GetComponent(typeof(T));
            return found == null ? default(T) : (T)(object)found;
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in ComponentList)
            {
                if (!component.IsDestroyed && type.IsInstanceOfType(component)) return component;
            }

            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var component in ComponentList)
            {
                if (!component.IsDestroyed && (component.GetType().Name == type || component.GetType().FullName == type)) return component;
            }

            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var component in ComponentList)
            {
                if (!component.IsDestroyed && component is T typed) results.Add(typed);
            }
        }

        public Component[] GetComponents(Type type)
        {
            var result = new List<Component>();
            GetComponents(type, result);
            return result.ToArray();
        }

        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            foreach (var component in ComponentList)
            {
                if (!component.IsDestroyed && type.IsInstanceOfType(component)) results.Add(component);
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponentInChildren(typeof(T), includeInactive);
            return found == null ? default(T) : (T)(object)found;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        // The object it is called on is always searched; its children only when active (or includeInactive).
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var own = GetComponent(type);
            if (own != null) return own;
            foreach (var child in _transform.ChildList)
            {
                if (!includeInactive && !child.gameObject.activeInHierarchy) continue;
                var found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }

            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var component in CollectInChildren(typeof(T), includeInactive)) results.Add((T)(object)component);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            CollectInChildren(type, includeInactive).ToArray();

        private List<Component> CollectInChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result;
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var component in ComponentList)
            {
                if (!component.IsDestroyed && type.IsInstanceOfType(component)) result.Add(component);
            }

            foreach (var child in _transform.ChildList) child.gameObject.CollectInChildren(type, includeInactive, result);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            var found = GetComponentInParent(typeof(T), includeInactive);
            return found == null ? default(T) : (T)(object)found;
        }

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var current = _transform; (object)current != null; current = current.parent)
            {
                if (!includeInactive && !current.gameObject.activeInHierarchy) continue;
                var found = current.gameObject.GetComponent(type);
                if (found != null) return found;
            }

            return null;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var result = new List<T>();
            for (var current = _transform; (object)current != null; current = current.parent)
            {
                if (!includeInactive && !current.gameObject.activeInHierarchy) continue;
                foreach (var component in current.gameObject.ComponentList)
                {
                    if (!component.IsDestroyed && component is T typed) result.Add(typed);
                }
            }

            return result.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>Calls the named method on every MonoBehaviour of this active GameObject, by reflection.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var received = false;
            for (var current = _transform; (object)current != null; current = current.parent)
            {
                received |= current.gameObject.Deliver(methodName, value);
            }

            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var received = Broadcast(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        private bool Broadcast(string methodName, object parameter)
        {
            var received = Deliver(methodName, parameter);
            foreach (var child in _transform.ChildList.ToArray()) received |= child.gameObject.Broadcast(methodName, parameter);
            return received;
        }

        // Calls the method on each MonoBehaviour that has it; exceptions are logged. True if any had it.
        internal bool Deliver(string methodName, object value)
        {
            if (IsDestroyed || !activeInHierarchy) return false;
            var received = false;
            foreach (var component in ComponentList.ToArray())
            {
                if (component.IsDestroyed || !(component is MonoBehaviour)) continue;
                var method = Messages.Find(component.GetType(), methodName, value);
                if (method == null) continue;
                received = true;
                var result = Messages.Invoke(component, method, value);
                if (result is System.Collections.IEnumerator routine && !component.IsDestroyed && activeInHierarchy)
                {
                    PlayerLoop.StartCoroutine((MonoBehaviour)component, routine, methodName);
                }
            }

            return received;
        }

        /// <summary>The first active GameObject with this name, or with this path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var gameObject in AllInLoadedScenes())
            {
                if (!gameObject.activeInHierarchy || gameObject.name != parts[parts.Length - 1]) continue;
                var current = gameObject.transform;
                var matches = true;
                for (var i = parts.Length - 2; i >= 0 && matches; i--)
                {
                    current = current.parent;
                    matches = (object)current != null && current.name == parts[i];
                }

                if (matches && rooted && (object)current.parent != null) matches = false;
                if (matches) return gameObject;
            }

            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined simply finds nothing here and gives null, unlike Unity, which
        /// throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var gameObject in AllInLoadedScenes())
            {
                if (gameObject.activeInHierarchy && gameObject.tag == tag) return gameObject;
            }

            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var result = new List<GameObject>();
            foreach (var gameObject in AllInLoadedScenes())
            {
                if (gameObject.activeInHierarchy && gameObject.tag == tag) result.Add(gameObject);
            }

            return result.ToArray();
        }

        /// <summary>Host and stand-in helper: every live GameObject of the loaded scenes (active or not), in hierarchy order.</summary>
        public static List<GameObject> AllInLoadedScenes()
        {
            var result = new List<GameObject>();
            foreach (var scene in SceneData.Loaded)
            {
                foreach (var root in scene.Roots) root.CollectHierarchy(result);
            }

            return result;
        }

        internal void CollectHierarchy(List<GameObject> result)
        {
            if (IsDestroyed) return;
            result.Add(this);
            foreach (var child in _transform.ChildList) child.gameObject.CollectHierarchy(result);
        }

        internal void MoveToScene(SceneData scene)
        {
            if (SceneData == scene) return;
            if ((object)_transform.parent == null)
            {
                SceneData.Roots.Remove(this);
                scene.Roots.Add(this);
            }

            SceneData = scene;
            foreach (var child in _transform.ChildList) child.gameObject.MoveToScene(scene);
        }

        internal override void DestroyInternal()
        {
            base.DestroyInternal();
            foreach (var component in ComponentList) component.IsDestroyed = true;
        }
    }
}
