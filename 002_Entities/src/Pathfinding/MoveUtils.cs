/*
 * Collects the component of type T from each 2D collider that overlaps a circle on the given layer
 * mask, skipping colliders without one.
 */
using System.Collections.Generic;
using Placeables;
using UnityEngine;

namespace Pathfinding
{
    public static class MoveUtils {
        public static List<T> GetSurrounding<T>(Vector2 position, float radius, int mask) {
            var surrounding = new List<T>();
            var collides = Physics2D.OverlapCircleAll(position, radius, mask);
            for (var i = 0; i < collides.Length; i++) {
                if (collides[i].GetComponent(typeof(T)) != null) {
                    surrounding.Add(collides[i].GetComponent<T>());
                }
            }
            return surrounding;
        }

        public static Color debugColor = Color.blue;
    }
}
