/*
 * Serializes class instances by reflection, storing only fields and properties marked with
 * StoreAttribute, including those on base classes, as name/value pairs after the object's runtime
 * type name. FieldWrapper gives fields and properties one get/set/type interface.
 * GetStorableFields builds the sorted member list that both Write and the field-by-field Read rely
 * on. Loading creates the instance first, then matches each stored name to a member and decodes
 * its value with the ES2Type registered for that member's declared type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serialization;
using UnityEngine;

/// <summary>
/// Wraps a FieldInfo or PropertyInfo; for any other MemberInfo the getters return null and SetValue
/// does nothing.
/// </summary>
internal class FieldWrapper
{
    private readonly MemberInfo _info;

    public readonly StoreAttribute StoreAttribute;

    public FieldWrapper(MemberInfo info, StoreAttribute storeAttribute)
    {
        _info = info;
        StoreAttribute = storeAttribute;
    }

    public string Name { get { return _info.Name; } }

    public Type GetFieldType()
    {
        var fi = _info as FieldInfo;
        if (fi != null)
            return fi.FieldType;

        var pi = _info as PropertyInfo;
        if (pi != null)
            return pi.PropertyType;

        return default(Type);
    }

    public object GetValue(object obj)
    {
        var fi = _info as FieldInfo;
        if (fi != null)
            return fi.GetValue(obj);

        var pi = _info as PropertyInfo;
        if (pi != null)
            return pi.GetValue(obj, null);

        return default(object);
    }

    public void SetValue(object obj, object value)
    {
        var fi = _info as FieldInfo;
        if (fi != null)
        {
            fi.SetValue(obj, value);
            return;
        }

        var pi = _info as PropertyInfo;
        if (pi != null)
            pi.SetValue(obj, value, null);
    }
}

public class ES2Storable<T> : ES2Type where T : class
{
    public ES2Storable()
        : base(typeof (T))
    {
    }

    /// <summary>
    /// Stream layout is the type name, the count of non-null members, then a name and value for
    /// each. Example: members b=1, a=null, c="x" give the type name, 2, "b", 1, "c", "x"; a is
    /// skipped and not counted, and the order is alphabetical.
    /// </summary>
    public override void Write(object objectToStore, ES2Writer writer)
    {
        var className = objectToStore.GetType().ToString();
        WriteValue(className, writer);

        var storableProperties = new Dictionary<string, object>();
        foreach (var field in GetStorableFields(objectToStore))
        {
            var data = field.GetValue(objectToStore);
            // A null member is left out, so after loading it keeps whatever value the freshly
            // created instance had.
            if (data == null)
                continue;

            storableProperties.Add(field.Name, data);
        }

        // The count goes first so Read knows how many pairs follow.
        WriteValue(storableProperties.Count, writer);
        foreach (var pair in storableProperties)
        {
            try
            {
                WriteValue(pair.Key, writer);
                WriteValue(pair.Value, writer);
            }
            catch (Exception e)
            {
                    Debug.LogError(string.Format("Unable to write value on object {0}, to property: {1}, error:{2}",
                    objectToStore, pair.Key, e));
            }
        }
    }

    /// <summary>
    /// Expects the stream to be positioned after the type name, which Read(ES2Reader) consumes.
    /// Names with no matching stored member on obj are skipped. Matched values are decoded with the
    /// member's declared type.
    /// </summary>
    public override void Read(ES2Reader reader, object obj)
    {
        var length = reader.Read<int>();

        for (int i = 0; i < length; ++i)
        {
            var fieldName = reader.Read<string>();

            var fieldWrapper = GetStorableField(obj, fieldName);
            if (fieldWrapper == null)
                continue;    

            var fieldType = fieldWrapper.GetFieldType();
            
            fieldWrapper.SetValue(obj, Read(reader, fieldType));
        }
    }

    private bool IsIstorable(FieldWrapper fieldInfo)
    {
        return typeof (IStorable).IsAssignableFrom(fieldInfo.GetFieldType());
    }

    private FieldWrapper GetStorableField(object objectToStore, string name)
    {
        return GetStorableFields(objectToStore).Find(x => x.Name == name);
    }

    /// <summary>
    /// Sorting by name gives Write a fixed order independent of reflection order; the attribute
    /// lookup also inherits.
    /// </summary>
    private List<FieldWrapper> GetStorableFields(object objectToStore)
    {
        var storedFields = new List<FieldWrapper>();
        var allFields = GetAllFieldsAndProperties(objectToStore.GetType());
        foreach (var fld in allFields)
        {
            var storeAttribute =
                fld.GetCustomAttributes(typeof (StoreAttribute),
                    true).FirstOrDefault() as StoreAttribute;

            if (storeAttribute == null)
                continue;

            storedFields.Add(new FieldWrapper(fld, storeAttribute));
        }

        return storedFields.OrderBy(x => x.Name).ToList();
    }

    /// <summary>
    /// Recurses up BaseType until object, because GetFields/GetProperties do not return private
    /// members declared by base classes.
    /// </summary>
    private static IEnumerable<MemberInfo> GetAllFieldsAndProperties(Type t)
    {
        if (t == typeof(object))
            return Enumerable.Empty<MemberInfo>();

        return
            t.GetFields(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Cast
                <MemberInfo>().Concat(
                    t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)).Concat(
                        GetAllFieldsAndProperties(t.BaseType));
    }

    private void WriteValue(object value, ES2Writer writer)
    {
        writer.Write(value);
    }

    /// <summary>
    /// With no ES2Type registered for the declared type, this logs and returns null, which the
    /// caller then assigns to the member.
    /// </summary>
    private object Read(ES2Reader reader, Type fieldType)
    {
        var es2Type = ES2TypeManager.GetES2Type(fieldType);
        if (es2Type == null)
        {
            Debug.LogError("ES2Storable Error - type not supported:" + fieldType);
            return null;
        }

        var objectPropertyValue = es2Type.Read(reader);
        return objectPropertyValue;
    }

    /// <summary>
    /// Creation order: a static CreateTemplateStatic on T wins, then a new GameObject carrying T as
    /// a component for MonoBehaviour types, and otherwise the stored name is resolved with
    /// Type.GetType, so a stored subclass of T comes back as itself.
    /// </summary>
    public override object Read(ES2Reader reader)
    {
        T result;
        // Read in every branch so the stream advances past it, even where the name goes unused.
        string typeName = reader.Read<string>();
        if (type.GetMember("CreateTemplateStatic", MemberTypes.Method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Length > 0)
        {
            result = (T)type.InvokeMember("CreateTemplateStatic", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, null, null);
        }
        else if (typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(type))
        {
            var go = new GameObject() { name = string.Empty + type };
            result = go.AddComponent(type) as T;
        }
        else
        {
            var objectType = System.Type.GetType(typeName);            
            if (objectType == null)
            {
                // An unresolvable type name aborts the load with an exception.
                throw new System.Exception(string.Format("Cannot Read, objectType is null, string type:{0}", typeName));                
            }

            result = (T)Activator.CreateInstance(objectType);
        }

        Read(reader, result);
        return result;
    }
}
