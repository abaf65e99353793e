// Stand-in for Easy Save 2: ES2TypeManager, finds the ES2Type for a type or for a written type hash.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Knows the built-in types, every non-generic ES2Type subclass with a parameterless constructor in the
/// loaded assemblies (found by reflection; these replace built-ins for the same type), and makes the
/// ES2Types of enums, arrays, lists, dictionaries and the game's IStorable classes (ES2Storable&lt;T&gt;)
/// when first asked for them.
/// </summary>
public static class ES2TypeManager
{
    private static readonly object Lock = new object();
    private static readonly Dictionary<Type, ES2Type> Types = new Dictionary<Type, ES2Type>();
    private static readonly Dictionary<int, ES2Type> TypesByHash = new Dictionary<int, ES2Type>();
    private static readonly HashSet<Assembly> ScannedAssemblies = new HashSet<Assembly>();
    private static Type _storableDefinition;
    private static bool _builtInsAdded;

    public static ES2Type GetES2Type(Type type)
    {
        if (type == null)
        {
            return null;
        }

        lock (Lock)
        {
            AddBuiltIns();
            if (Types.TryGetValue(type, out var es2Type))
            {
                return es2Type;
            }

            ScanNewAssemblies();
            if (Types.TryGetValue(type, out es2Type))
            {
                return es2Type;
            }

            es2Type = CreateType(type);
            if (es2Type != null)
            {
                Add(es2Type);
            }

            return es2Type;
        }
    }

    public static ES2Type GetES2Type(int hash)
    {
        lock (Lock)
        {
            AddBuiltIns();
            if (!TypesByHash.TryGetValue(hash, out var es2Type))
            {
                ScanNewAssemblies();
                TypesByHash.TryGetValue(hash, out es2Type);
            }

            return es2Type;
        }
    }

    /// <summary>
    /// Registers an ES2Type, replacing any other for the same type.
    /// </summary>
    public static void AddES2Type(ES2Type es2Type)
    {
        lock (Lock)
        {
            AddBuiltIns();
            Add(es2Type);
        }
    }

    /// <summary>
    /// FNV-1a over the type's full name: the same in every run.
    /// </summary>
    public static int GetHash(Type type)
    {
        var name = type == null ? string.Empty : (type.FullName ?? type.Name);
        unchecked
        {
            uint hash = 2166136261;
            foreach (var c in name)
            {
                hash = (hash ^ c) * 16777619;
            }

            return (int)hash;
        }
    }

    private static void Add(ES2Type es2Type)
    {
        Types[es2Type.type] = es2Type;
        TypesByHash[es2Type.hash] = es2Type;
    }

    private static void AddBuiltIns()
    {
        if (_builtInsAdded)
        {
            return;
        }

        _builtInsAdded = true;
        ScannedAssemblies.Add(typeof(ES2TypeManager).Assembly);
        foreach (var es2Type in ES2BuiltInTypes.Create())
        {
            Add(es2Type);
        }
    }

    private static void ScanNewAssemblies()
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (!ScannedAssemblies.Add(assembly) || assembly.IsDynamic)
            {
                continue;
            }

            foreach (var type in GetTypes(assembly))
            {
                if (!typeof(ES2Type).IsAssignableFrom(type) || type == typeof(ES2Type))
                {
                    continue;
                }

                if (type.IsGenericTypeDefinition)
                {
                    if (type.Name == "ES2Storable`1")
                    {
                        _storableDefinition = type;
                    }

                    continue;
                }

                if (type.IsAbstract || type.ContainsGenericParameters || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }

                try
                {
                    Add((ES2Type)Activator.CreateInstance(type));
                }
                catch (Exception)
                {
                    // A type that cannot be made is left out, as if it were not there.
                }
            }
        }
    }

    private static IEnumerable<Type> GetTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null);
        }
    }

    private static ES2Type CreateType(Type type)
    {
        Type generic = null;
        if (type.IsEnum)
        {
            return new ES2EnumType(type);
        }

        if (type.IsArray && type.GetArrayRank() == 1)
        {
            generic = typeof(ES2ArrayType<>).MakeGenericType(type.GetElementType());
        }
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            generic = typeof(ES2ListType<>).MakeGenericType(type.GetGenericArguments());
        }
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            generic = typeof(ES2DictionaryType<,>).MakeGenericType(type.GetGenericArguments());
        }
        else if (_storableDefinition != null && !type.IsValueType && IsStorable(type))
        {
            generic = _storableDefinition.MakeGenericType(type);
        }

        return generic == null ? null : (ES2Type)Activator.CreateInstance(generic);
    }

    /// <summary>
    /// The game marks its saved classes with an interface named IStorable.
    /// </summary>
    private static bool IsStorable(Type type)
    {
        return (type.IsInterface && type.Name == "IStorable") || type.GetInterfaces().Any(i => i.Name == "IStorable");
    }
}
