// Stand-in for Easy Save 2: ES2Reader, reads back what ES2Writer wrote, through the same ES2Types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public sealed class ES2Reader : IDisposable
{
    /// <summary>The raw reader, for ES2Types that read primitives directly.</summary>
    public BinaryReader reader;

    public ES2Reader(Stream stream)
    {
        reader = new BinaryReader(stream, Encoding.UTF8, true);
    }

    public T Read<T>()
    {
        return Read<T>(GetType(typeof(T)));
    }

    public T Read<T>(ES2Type type)
    {
        return (T)type.Read(this);
    }

    public T[] ReadArray<T>()
    {
        return ReadArray<T>(GetType(typeof(T)));
    }

    public T[] ReadArray<T>(ES2Type type)
    {
        var result = new T[reader.ReadInt32()];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = Read<T>(type);
        }

        return result;
    }

    public List<T> ReadList<T>()
    {
        return ReadList<T>(new List<T>());
    }

    /// <summary>
    /// Fills the given list, replacing what it held.
    /// </summary>
    public List<T> ReadList<T>(List<T> list)
    {
        var type = GetType(typeof(T));
        var count = reader.ReadInt32();
        list.Clear();
        for (int i = 0; i < count; i++)
        {
            list.Add(Read<T>(type));
        }

        return list;
    }

    public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
    {
        var keyType = GetType(typeof(TKey));
        var valueType = GetType(typeof(TValue));
        var count = reader.ReadInt32();
        var result = new Dictionary<TKey, TValue>(count);
        for (int i = 0; i < count; i++)
        {
            var key = Read<TKey>(keyType);
            result[key] = Read<TValue>(valueType);
        }

        return result;
    }

    public void Dispose()
    {
        reader.Dispose();
    }

    private static ES2Type GetType(Type type)
    {
        var es2Type = ES2TypeManager.GetES2Type(type);
        if (es2Type == null)
        {
            throw new NotSupportedException("Easy Save cannot read the type " + type);
        }

        return es2Type;
    }
}
