// Stand-in for the Unity engine: Object.Instantiate. A GameObject is cloned with its children and components; fields are
// copied as the engine's serializer copies them, and references into the cloned hierarchy point to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>
        /// Clones an object the way the engine's Object.Instantiate does. For a GameObject or
        /// Component, the object is copied with its children and its components, and the
        /// components' fields are copied afterwards. References that point into the copied
        /// hierarchy are remapped to the clones. Engine callbacks run only once the whole copy is
        /// built. Any other object is copied as an asset of the same type.
        /// </summary>
        public static Object Instantiate(Object original) => Instantiate(original, (Transform)null, true);

        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            CheckOriginal(original);
            if (!(original is GameObject) && !(original is Component)) return CloneAsset(original);
            var root = RootOf(original);
            var clone = CloneHierarchy(root, parent, out var map);
            if (instantiateInWorldSpace)
            {
                clone.transform.position = root.transform.position;
                clone.transform.rotation = root.transform.rotation;
            }

            return Finish(clone, map, original);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            CheckOriginal(original);
            if (!(original is GameObject) && !(original is Component)) return CloneAsset(original);
            var clone = CloneHierarchy(RootOf(original), parent, out var map);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return Finish(clone, map, original);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        private static void CheckOriginal(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        }

        private static GameObject RootOf(Object original) => original as GameObject ?? ((Component)original).gameObject;

        private static Object Finish(GameObject clone, Dictionary<Object, Object> map, Object original)
        {
            if (clone.activeInHierarchy && clone.LifecycleAllowed) PlayerLoop.OnHierarchyActiveChanged(clone, true);
            return original is GameObject ? clone : map[original];
        }

        // Clones the hierarchy under parent (or into the scene for new objects), without any callbacks yet.
        private static GameObject CloneHierarchy(GameObject root, Transform parent, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            var scene = (object)parent != null ? parent.gameObject.SceneData : SceneManager.SceneForNewObjects;
            var clone = CloneObjects(root, scene, map);
            clone.name = root.name + "(Clone)";
            if ((object)parent != null) clone.transform.AttachUnder(parent);
            foreach (var pair in map)
            {
                if (pair.Key is Component component && !(pair.Key is Transform)) CopyFields(component, pair.Value, map);
                if (pair.Key is Behaviour behaviour) ((Behaviour)pair.Value).SetEnabledSilently(behaviour.enabled);
            }

            return clone;
        }

        private static GameObject CloneObjects(GameObject source, SceneData scene, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform, scene);
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.isStatic = source.isStatic;
            clone.hideFlags = source.hideFlags;
            clone.SetActiveSilently(source.activeSelf);
            clone.transform.CopyLocalValues(source.transform);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.ComponentList)
            {
                if (component is Transform || component.IsDestroyed) continue;
                map[component] = clone.CreateComponent(component.GetType());
            }

            foreach (var child in source.transform.ChildList)
            {
                if (child.IsDestroyed) continue;
                var childClone = CloneObjects(child.gameObject, scene, map);
                childClone.transform.AttachUnder(clone.transform);
            }

            return clone;
        }

        // Assets (ScriptableObjects, materials, textures...): a copy of the same type with its fields copied.
        private static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            Object clone;
            if (original is ScriptableObject)
            {
                clone = (Object)Activator.CreateInstance(type, true);
            }
            else
            {
                clone = (Object)RuntimeHelpers.GetUninitializedObject(type);
                clone.RenewInstanceId();
            }

            var map = new Dictionary<Object, Object>(ReferenceComparer.Instance) { [original] = clone };
            CopyFields(original, clone, map);
            clone.IsDestroyed = false;
            clone.IsDestroyPending = false;
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject asset) ScriptableObject.Register(asset);
            return clone;
        }

        private static readonly Dictionary<Type, List<(FieldInfo Field, bool Serialized)>> FieldCache = new Dictionary<Type, List<(FieldInfo, bool)>>();

        // The fields the engine copies: every field of the engine's own types but its [NonSerialized] runtime state, the serialized ones of scripts.
        private static List<(FieldInfo Field, bool Serialized)> CopiedFields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var cached)) return cached;
                var fields = new List<(FieldInfo, bool)>();
                for (var current = type; current != null && current != typeof(Object) && current != typeof(Component) && current != typeof(Behaviour)
                     && current != typeof(MonoBehaviour) && current != typeof(ScriptableObject); current = current.BaseType)
                {
                    var engineType = current.Assembly == typeof(Object).Assembly;
                    foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly && !engineType) continue;
                        if (engineType && field.IsNotSerialized) continue;
                        if (engineType) fields.Add((field, false));
                        else if (FieldSerializer.IsSerializedField(field)) fields.Add((field, true));
                    }
                }

                FieldCache[type] = fields;
                return fields;
            }
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var (field, serialized) in CopiedFields(source.GetType()))
            {
                var value = field.GetValue(source);
                field.SetValue(target, serialized ? FieldSerializer.CloneSerialized(value, field.FieldType, map, 0) : CloneEngineValue(value, map));
            }
        }

        // Engine-side state: references to cloned objects are remapped, lists and arrays are copied, the rest is shared.
        private static object CloneEngineValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < arrayCopy.Length; i++)
                    {
                        if (arrayCopy.GetValue(i) is Object element && map.TryGetValue(element, out var mappedElement)) arrayCopy.SetValue(mappedElement, i);
                    }

                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(item is Object element && map.TryGetValue(element, out var mappedItem) ? mappedItem : item);
                    return listCopy;
                default:
                    var type = value.GetType();
                    return type.IsClass && type.IsSerializable && type.Assembly != typeof(object).Assembly ? FieldSerializer.CloneSerialized(value, type, map, 0) : value;
            }
        }

        internal sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(Object x, Object y) => ReferenceEquals(x, y);
            public int GetHashCode(Object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
