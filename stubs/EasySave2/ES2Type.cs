// Stand-in for Easy Save 2: ES2Type, the base of every type that can be saved; subclasses write and read one value.
using System;
using UnityEngine;

public abstract class ES2Type
{
    /// <summary>The type this ES2Type saves.</summary>
    public Type type;

    /// <summary>A small number a type may give itself; kept for callers, not used by the format.</summary>
    public byte key;

    /// <summary>A stable number from the type's full name, written where the type must be found again on reading.</summary>
    public int hash;

    protected ES2Type(Type type)
    {
        this.type = type;
        hash = ES2TypeManager.GetHash(type);
    }

    public abstract void Write(object data, ES2Writer writer);

    public abstract object Read(ES2Reader reader);

    /// <summary>
    /// Reads into an existing object. Types that support it override this.
    /// </summary>
    public virtual void Read(ES2Reader reader, object obj)
    {
        throw new InvalidOperationException("ES2Type for " + type + " cannot read into an existing object.");
    }

    /// <summary>
    /// A new instance to read into: components get a new GameObject of their own.
    /// </summary>
    protected T GetOrCreate<T>() where T : class
    {
        if (typeof(Component).IsAssignableFrom(typeof(T)))
        {
            var go = new GameObject(typeof(T).Name);
            return go.AddComponent(typeof(T)) as T;
        }

        return (T)Activator.CreateInstance(typeof(T), true);
    }
}
