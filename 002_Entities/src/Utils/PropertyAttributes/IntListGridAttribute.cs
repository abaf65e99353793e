/*
 * Property attribute holding one property name, set by its constructor and read-only afterwards.
 */
using UnityEngine;

namespace Utils.PropertyAttributes {
    public class IntListGridAttribute : PropertyAttribute {
        public string ColumnsPropertyName { get; private set; }
        public IntListGridAttribute(string columnsPropertyName) {
            ColumnsPropertyName = columnsPropertyName;
        }
    }

}
