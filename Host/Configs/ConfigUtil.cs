/*
 * Reads and writes fields by name through reflection, walking up the base types so that private
 * fields declared in base classes are reached too. Also creates in-memory ScriptableObject
 * instances with a name.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Host.Configs
{
    /// <summary>Sets the serialized fields of configs and components, as the inspector would.</summary>
    public static class ConfigUtil
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Set<T>(this T target, string field, object value)
        {
            var type = target.GetType();
            while (type != null)
            {
                // DeclaredOnly at each level of the walk is what finds private fields of base
                // classes, which GetField on the derived type alone does not return; the most
                // derived declaration wins.
                var info = type.GetField(field, Flags | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    // Returning the target allows chains such as x.Set("_a", 1).Set("_b", 2).
                    return target;
                }

                type = type.BaseType;
            }

            // When no type in the chain declares the field, the call throws instead of doing
            // nothing.
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static object Get(object target, string field)
        {
            var type = target.GetType();
            while (type != null)
            {
                var info = type.GetField(field, Flags | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info.GetValue(target);
                }

                type = type.BaseType;
            }

            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static T Asset<T>(string name) where T : ScriptableObject
        {
            // The instance exists only in memory; only its name is set.
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        public static T New<T>() where T : new() => new T();
    }
}
