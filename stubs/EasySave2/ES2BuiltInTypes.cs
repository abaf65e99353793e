// Stand-in for Easy Save 2: the built-in ES2Types (primitives, strings, dates, enums, collections, engine structs).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public sealed class ES2_float : ES2Type
{
    public ES2_float() : base(typeof(float))
    {
    }

    public override void Write(object data, ES2Writer writer)
    {
        writer.writer.Write((float)data);
    }

    public override object Read(ES2Reader reader)
    {
        return reader.reader.ReadSingle();
    }
}

/// <summary>
/// A value written and read by a pair of functions over the raw stream.
/// </summary>
internal sealed class ES2ValueType<T> : ES2Type
{
    private readonly Action<BinaryWriter, T> _write;
    private readonly Func<BinaryReader, T> _read;

    public ES2ValueType(Action<BinaryWriter, T> write, Func<BinaryReader, T> read) : base(typeof(T))
    {
        _write = write;
        _read = read;
    }

    public override void Write(object data, ES2Writer writer)
    {
        _write(writer.writer, (T)data);
    }

    public override object Read(ES2Reader reader)
    {
        return _read(reader.reader);
    }
}

/// <summary>
/// Strings are written with a flag so that null reads back as null.
/// </summary>
internal sealed class ES2StringType : ES2Type
{
    public ES2StringType() : base(typeof(string))
    {
    }

    public override void Write(object data, ES2Writer writer)
    {
        writer.writer.Write(data != null);
        if (data != null)
        {
            writer.writer.Write((string)data);
        }
    }

    public override object Read(ES2Reader reader)
    {
        return reader.reader.ReadBoolean() ? reader.reader.ReadString() : null;
    }
}

/// <summary>
/// An enum is written as its underlying integer.
/// </summary>
internal sealed class ES2EnumType : ES2Type
{
    private readonly Type _underlying;

    public ES2EnumType(Type enumType) : base(enumType)
    {
        _underlying = Enum.GetUnderlyingType(enumType);
    }

    public override void Write(object data, ES2Writer writer)
    {
        ES2TypeManager.GetES2Type(_underlying).Write(Convert.ChangeType(data, _underlying), writer);
    }

    public override object Read(ES2Reader reader)
    {
        return Enum.ToObject(type, ES2TypeManager.GetES2Type(_underlying).Read(reader));
    }
}

internal sealed class ES2ArrayType<T> : ES2Type
{
    public ES2ArrayType() : base(typeof(T[]))
    {
    }

    public override void Write(object data, ES2Writer writer)
    {
        writer.Write((T[])data);
    }

    public override object Read(ES2Reader reader)
    {
        return reader.ReadArray<T>();
    }
}

internal sealed class ES2ListType<T> : ES2Type
{
    public ES2ListType() : base(typeof(List<T>))
    {
    }

    public override void Write(object data, ES2Writer writer)
    {
        writer.Write((List<T>)data);
    }

    public override object Read(ES2Reader reader)
    {
        return reader.ReadList<T>();
    }

    public override void Read(ES2Reader reader, object obj)
    {
        reader.ReadList((List<T>)obj);
    }
}

internal sealed class ES2DictionaryType<TKey, TValue> : ES2Type
{
    public ES2DictionaryType() : base(typeof(Dictionary<TKey, TValue>))
    {
    }

    public override void Write(object data, ES2Writer writer)
    {
        writer.Write((Dictionary<TKey, TValue>)data);
    }

    public override object Read(ES2Reader reader)
    {
        return reader.ReadDictionary<TKey, TValue>();
    }
}

internal static class ES2BuiltInTypes
{
    public static IEnumerable<ES2Type> Create()
    {
        yield return new ES2_float();
        yield return new ES2StringType();
        yield return new ES2ValueType<bool>((w, v) => w.Write(v), r => r.ReadBoolean());
        yield return new ES2ValueType<byte>((w, v) => w.Write(v), r => r.ReadByte());
        yield return new ES2ValueType<sbyte>((w, v) => w.Write(v), r => r.ReadSByte());
        yield return new ES2ValueType<char>((w, v) => w.Write((ushort)v), r => (char)r.ReadUInt16());
        yield return new ES2ValueType<short>((w, v) => w.Write(v), r => r.ReadInt16());
        yield return new ES2ValueType<ushort>((w, v) => w.Write(v), r => r.ReadUInt16());
        yield return new ES2ValueType<int>((w, v) => w.Write(v), r => r.ReadInt32());
        yield return new ES2ValueType<uint>((w, v) => w.Write(v), r => r.ReadUInt32());
        yield return new ES2ValueType<long>((w, v) => w.Write(v), r => r.ReadInt64());
        yield return new ES2ValueType<ulong>((w, v) => w.Write(v), r => r.ReadUInt64());
        yield return new ES2ValueType<double>((w, v) => w.Write(v), r => r.ReadDouble());
        yield return new ES2ValueType<decimal>((w, v) => w.Write(v), r => r.ReadDecimal());
        yield return new ES2ValueType<DateTime>((w, v) => w.Write(v.ToBinary()), r => DateTime.FromBinary(r.ReadInt64()));
        yield return new ES2ValueType<TimeSpan>((w, v) => w.Write(v.Ticks), r => new TimeSpan(r.ReadInt64()));
        yield return new ES2ValueType<Guid>((w, v) => w.Write(v.ToByteArray()), r => new Guid(r.ReadBytes(16)));
        yield return new ES2ValueType<Vector2>((w, v) => { w.Write(v.x); w.Write(v.y); },
            r => new Vector2(r.ReadSingle(), r.ReadSingle()));
        yield return new ES2ValueType<Vector3>((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.z); },
            r => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
        yield return new ES2ValueType<Vector4>((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.z); w.Write(v.w); },
            r => new Vector4(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
        yield return new ES2ValueType<Quaternion>((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.z); w.Write(v.w); },
            r => new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
        yield return new ES2ValueType<Color>((w, v) => { w.Write(v.r); w.Write(v.g); w.Write(v.b); w.Write(v.a); },
            r => new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
        yield return new ES2ValueType<Rect>((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.width); w.Write(v.height); },
            r => new Rect(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
    }
}
