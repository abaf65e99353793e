// Stand-in for the Unity engine: finds and calls script methods by name, as the engine does for messages and callbacks.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string, Type), MethodInfo> Cache = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>The method a message with this name and argument reaches: one taking the argument, else one taking nothing.</summary>
        public static MethodInfo Find(Type type, string methodName, object value)
        {
            var argumentType = value?.GetType();
            var key = (type, methodName, argumentType);
            lock (Cache)
            {
                if (Cache.TryGetValue(key, out var cached)) return cached;
                var found = Search(type, methodName, argumentType);
                Cache[key] = found;
                return found;
            }
        }

        private static MethodInfo Search(Type type, string methodName, Type argumentType)
        {
            MethodInfo withoutParameters = null;
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (var method in current.GetMethods(Flags))
                {
                    if (method.Name != methodName || method.IsGenericMethodDefinition) continue;
                    var parameters = method.GetParameters();
                    if (parameters.Length == 1)
                    {
                        var parameterType = parameters[0].ParameterType;
                        if (argumentType == null ? !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null : parameterType.IsAssignableFrom(argumentType))
                        {
                            return method;
                        }
                    }
                    else if (parameters.Length == 0 && withoutParameters == null)
                    {
                        withoutParameters = method;
                    }
                }

                if (withoutParameters != null && argumentType == null) return withoutParameters;
            }

            return withoutParameters;
        }

        /// <summary>Calls the method; an exception thrown by the script is logged and swallowed, as the engine does.</summary>
        public static object Invoke(object target, MethodInfo method, object value)
        {
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }

            return null;
        }

        /// <summary>Calls a parameterless callback (Awake, Update...) if the object's type declares one; returns what it returned.</summary>
        public static object CallLifecycle(object target, string methodName)
        {
            var method = FindLifecycle(target.GetType(), methodName);
            // Unity runs a Start that returns IEnumerator as a coroutine. Here nothing is started:
            // the returned value is only handed back to the caller.
            return method == null ? null : Invoke(target, method, null);
        }

        private static readonly Dictionary<(Type, string), MethodInfo> LifecycleCache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo FindLifecycle(Type type, string methodName)
        {
            lock (LifecycleCache)
            {
                if (LifecycleCache.TryGetValue((type, methodName), out var cached)) return cached;
                MethodInfo found = null;
                for (var current = type; current != null && current != typeof(object) && found == null; current = current.BaseType)
                {
                    foreach (var method in current.GetMethods(Flags))
                    {
                        if (method.Name == methodName && method.GetParameters().Length == 0 && !method.IsGenericMethodDefinition && !method.IsAbstract)
                        {
                            found = method;
                            break;
                        }
                    }
                }

                LifecycleCache[(type, methodName)] = found;
                return found;
            }
        }
    }
}
