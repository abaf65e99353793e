// Stand-in for the Unity engine: UnityEngine.Object, the base of everything the engine owns.
// A destroyed Object compares equal to null, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public partial class Object
    {
        private static int _lastInstanceId;

        private int _instanceId;
        private string _name;

        // Set once the object is destroyed: from then on it equals null.
        internal bool IsDestroyed;

        // Set by Destroy until the end of the frame removes the object.
        internal bool IsDestroyPending;

        public Object()
        {
            _instanceId = --_lastInstanceId;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value)
        {
            _name = value;
        }

        internal void RenewInstanceId()
        {
            _instanceId = --_lastInstanceId;
        }

        public int GetInstanceID() => _instanceId;

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            var otherObject = other as Object;
            if ((object)otherObject == null) return false;
            return Same(this, otherObject);
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => (object)o == null || o.IsDestroyed;

        private static bool Same(Object x, Object y)
        {
            var xNull = IsNull(x);
            var yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y) => Same(x, y);
        public static bool operator !=(Object x, Object y) => !Same(x, y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        /// <summary>Destroys the object at the end of the frame (or after t seconds of scaled time).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }

            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, unlike Unity, which refuses
        /// to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }

            PlayerLoop.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyObject(Object obj, float t = 0f)
        {
            Destroy(obj, t);
        }

        // Called when the object is really destroyed; GameObject and Component add their own work.
        internal virtual void DestroyInternal()
        {
            IsDestroyed = true;
        }

        /// <summary>Keeps a root GameObject (and its hierarchy) when another scene is loaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            var gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)gameObject == null) return;
            if ((object)gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }

            var from = gameObject.SceneData;
            gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
            if (from.IsBuilding) from.MovedOutWhileBuilding.Add(gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);

        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var found in EnumerateObjects(type, includeInactive)) return found;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (var found in EnumerateObjects(typeof(T), includeInactive)) result.Add((T)found);
            return result.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        /// <summary>Also the stand-in's way to enumerate every live GameObject or component of the loaded scenes.</summary>
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var found in EnumerateObjects(type, includeInactive)) result.Add(found);
            return result.ToArray();
        }

        /// <summary>Host and stand-in helper: every GameObject or component of the given type in the loaded scenes, in hierarchy order.</summary>
        public static IEnumerable<Object> EnumerateObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (var asset in ScriptableObject.Live.ToArray())
                {
                    if (!asset.IsDestroyed && type.IsInstanceOfType(asset)) yield return asset;
                }

                if (type != typeof(Object)) yield break;
            }

            var wantGameObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (var gameObject in GameObject.AllInLoadedScenes())
            {
                if (!includeInactive && !gameObject.activeInHierarchy) continue;
                if (wantGameObjects) yield return gameObject;
                foreach (var component in gameObject.ComponentList.ToArray())
                {
                    if (!component.IsDestroyed && type.IsInstanceOfType(component)) yield return component;
                }
            }
        }
    }
}
