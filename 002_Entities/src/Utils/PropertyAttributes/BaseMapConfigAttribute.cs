/*
 * Marker property attribute with no data, for Unity inspector drawers to recognise.
 */
using UnityEngine;

namespace Utils.PropertyAttributes {
    public class BaseMapConfigAttribute : PropertyAttribute {
    }
}
