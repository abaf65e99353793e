// Stand-in for the Unity engine: which fields the engine serializes, and copying them as its serializer does (used by Instantiate and JsonUtility).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class FieldSerializer
    {
        private const int MaxDepth = 10;

        /// <summary>Public fields not marked [NonSerialized], and [SerializeField] ones, of a type the engine can serialize.</summary>
        public static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral) return false;
            if (field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            var marked = field.IsPublic || field.IsDefined(typeof(SerializeField), false) || field.IsDefined(typeof(SerializeReference), false);
            return marked && IsSerializableType(field.FieldType);
        }

        public static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(type.GetGenericArguments()[0]);
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return true;
            if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition) return false;
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            return type.IsSerializable && type.Assembly != typeof(object).Assembly;
        }

        private static bool IsSerializableElement(Type type) =>
            !type.IsArray && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(type);

        /// <summary>The serialized fields of a type, base class fields first.</summary>
        public static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var current = type; current != null && current != typeof(object) && current != typeof(Object) && current != typeof(Component)
                 && current != typeof(Behaviour) && current != typeof(MonoBehaviour) && current != typeof(ScriptableObject) && current != typeof(ValueType); current = current.BaseType)
            {
                chain.Insert(0, current);
            }

            var fields = new List<FieldInfo>();
            foreach (var level in chain)
            {
                foreach (var field in level.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializedField(field)) fields.Add(field);
                }
            }

            return fields;
        }

        /// <summary>A copy of a serialized value: Object references kept (or remapped), everything else copied deeply.</summary>
        public static object CloneSerialized(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    // The serializer keeps no null for a plain serializable class: the copy gets a new instance.
                    return IsPlainClass(declared) ? CreateInstance(declared) : null;
                case Object unityObject:
                    return map != null && map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
                case string _:
                    return value;
            }

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (depth > MaxDepth) return null;
            if (value is Array array)
            {
                var elementType = type.GetElementType();
                var copy = Array.CreateInstance(elementType, array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(CloneSerialized(array.GetValue(i), elementType, map, depth + 1), i);
                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) copy.Add(CloneSerialized(item, elementType, map, depth + 1));
                return copy;
            }

            if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return value;
            var target = type.IsValueType ? value : CreateInstance(type);
            if (type.IsValueType)
            {
                // A boxed struct read from a field is already a copy: only its nested references need copying.
                foreach (var field in SerializedFields(type)) field.SetValue(target, CloneSerialized(field.GetValue(value), field.FieldType, map, depth + 1));
                return target;
            }

            foreach (var field in SerializedFields(type)) field.SetValue(target, CloneSerialized(field.GetValue(value), field.FieldType, map, depth + 1));
            return target;
        }

        /// <summary>
        /// As the engine's serializer leaves them on a new component or asset: no serialized field of a
        /// script type holds null for a string, a plain serializable class, a list or an array (nor any field of such a
        /// class it makes, down to the serializer's depth).
        /// </summary>
        public static void FillNullSerialized(object target, int depth = 0)
        {
            if (target.GetType().Assembly == typeof(Object).Assembly || depth > MaxDepth) return;
            foreach (var field in SerializedFields(target.GetType()))
            {
                if (field.GetValue(target) != null) continue;
                var type = field.FieldType;
                if (type == typeof(string)) field.SetValue(target, "");
                else if (type.IsArray) field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(target, Activator.CreateInstance(type));
                else if (IsPlainClass(type))
                {
                    var instance = CreateInstance(type);
                    FillNullSerialized(instance, depth + 1);
                    field.SetValue(target, instance);
                }
            }
        }

        private static bool IsPlainClass(Type type) =>
            type != null && type.IsClass && type != typeof(string) && !type.IsArray && !typeof(Object).IsAssignableFrom(type)
            && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(type);

        public static object CreateInstance(Type type)
        {
            var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
