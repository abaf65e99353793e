/*
 * Variant of ES2Storable that creates the instance with T's parameterless constructor before
 * reading stored members into it.
 */
using System;
using UnityEngine;

public class ES2StorableTransformProxy<T> : ES2Storable<T>
    where T : class 
{
    public ES2StorableTransformProxy()
    {}

    public override object Read(ES2Reader reader)
    {
        var result = (T)Activator.CreateInstance(type);
        Read(reader, result);
        return result;
    }
}
