/*
 * Stores a type by its full name and resolves it with Type.GetType on every read of Type, which
 * yields null when the name cannot be resolved.
 */
using System;

namespace Serialization
{
    public class TypeSave : IStorable
    {
        [Store]
        private readonly string _stringType;

        public TypeSave()
        {
        }

        public TypeSave(Type type)
        {
            _stringType = type.FullName;
        }

        public Type Type
        {
            get
            {
                return Type.GetType(this._stringType);
            }
        }

        public void OnDeserialized()
        {
        }
    }
}
