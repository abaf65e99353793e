/*
 * Marks a field to be stored; it applies only to fields, at most once per field.
 */
using System;

namespace Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class StoreAttribute : Attribute
    {
    }
}
