// Stand-in for Easy Save 2: ES2Writer, writes values through their ES2Types into a binary stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public sealed class ES2Writer : IDisposable
{
    /// <summary>The raw writer, for ES2Types that write primitives directly.</summary>
    public BinaryWriter writer;

    public ES2Writer(Stream stream)
    {
        writer = new BinaryWriter(stream, Encoding.UTF8, true);
    }

    /// <summary>
    /// Writes a value with the ES2Type of its runtime type (of T when it is null).
    /// </summary>
    public void Write<T>(T param)
    {
        var valueType = param == null ? typeof(T) : param.GetType();
        Write(param, GetType(valueType));
    }

    public void Write<T>(T param, ES2Type type)
    {
        if (param == null && type.type != typeof(string))
        {
            throw new ArgumentNullException(nameof(param), "Easy Save cannot write a null " + type.type);
        }

        type.Write(param, this);
    }

    public void Write<T>(T[] param)
    {
        writer.Write(param.Length);
        foreach (var item in param)
        {
            Write(item);
        }
    }

    public void Write<T>(T[] param, ES2Type type)
    {
        writer.Write(param.Length);
        foreach (var item in param)
        {
            Write(item, type);
        }
    }

    public void Write<T>(List<T> param)
    {
        writer.Write(param.Count);
        foreach (var item in param)
        {
            Write(item);
        }
    }

    public void Write<TKey, TValue>(Dictionary<TKey, TValue> param)
    {
        writer.Write(param.Count);
        foreach (var pair in param)
        {
            Write(pair.Key);
            Write(pair.Value);
        }
    }

    public void Dispose()
    {
        writer.Flush();
        writer.Dispose();
    }

    private static ES2Type GetType(Type type)
    {
        var es2Type = ES2TypeManager.GetES2Type(type);
        if (es2Type == null)
        {
            throw new NotSupportedException("Easy Save cannot write the type " + type);
        }

        return es2Type;
    }
}
