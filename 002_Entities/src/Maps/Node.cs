/*
 * Represents one grid cell that holds at most one GameObject per layer and layer level, for the
 * Air and Ground layers. Set and Remove take the layer and level from the placed component.
 * Placing something at the Tile level also switches the cell's current layer and destroys the
 * previous layer's tile. Has<T> and Get<T> look up a component on the stored object, and the
 * overloads without a layer use the current tile layer. IsBlocked combines the current layer with
 * the object at the Object level.
 */
using System;
using System.Collections.Generic;
using Utils;
using UnityEngine;

namespace Maps
{
    public class Node
    {
        public Vector2 Position { get; set; }

        public int X;

        public int Y;
        
        protected readonly Dictionary<Layer, Dictionary<LayerLevel, GameObject>> Placeables = new Dictionary<Layer, Dictionary<LayerLevel, GameObject>>();

        private Layer _layer;

        /// <summary>
        /// Position is the cell centre and X, Y are the truncated cell indices: (3, 4, 0) gives
        /// Position (3.5, 4.5) with X 3 and Y 4. The int cast truncates toward zero.
        /// </summary>
        public Node(Vector3 position)
        {
            Position = new Vector3(position.x, position.y, 0) + new Vector3(0.5f, 0.5f, 0);
            X = (int)position.x;
            Y = (int)position.y;
            
            // Only these two layers get a slot map. Any other Layer value makes the dictionary
            // indexers in Has and Get throw KeyNotFoundException.
            Placeables.Add(Layer.Air, new Dictionary<LayerLevel, GameObject>());
            Placeables.Add(Layer.Ground, new Dictionary<LayerLevel, GameObject>());
        }

        private Layer GetLayer()
        {
            return _layer;
        }

        private void SetLayer(Layer layer)
        {
            // The old tile object is destroyed but its entry stays in the map. A later Has<T> on
            // that slot sees the destroyed object as null and clears it.
            if (_layer != layer && Has(_layer, LayerLevel.Tile)) {
                UnityEngine.Object.DestroyImmediate(Get(_layer, LayerLevel.Tile));
            }

            _layer = layer;
        }

        public bool Has(Layer layer, LayerLevel level)
        {
            return Placeables[layer].ContainsKey(level);
        }

        public GameObject Get(Layer layer, LayerLevel level)
        {
            return Placeables[layer][level];
        }

        public T Get<T>(LayerLevel level)
        {
            return Get<T>(GetLayer(), level);
        }
        
        public T Get<T>(Layer layer, LayerLevel level)
        {
            // Has<T> also drops stale entries, so Get<T> never hands back a destroyed object's
            // component.
            if (Has<T>(layer, level)) {
                return Get(layer, level).GetComponent<T>();
            }

            throw new Exception(string.Format("There is no component {0}. Check component existence before using it", typeof(T)));
        }

        public bool Has<T>(LayerLevel level)
        {
            return Has<T>(GetLayer(), level);
        }

        public bool Has<T>(Layer layer, LayerLevel level)
        {
            if (!Has(layer, level)) {
                return false;
            }
            
            var placeable = Get(layer, level);
            // Unity's overloaded equality reports destroyed objects as null, which is how stale
            // entries are found and purged here.
            if (placeable == null) {
                Remove(layer, level);
                return false;
            }

            return Get(layer, level).GetComponent<T>() != null;
        }

        public void Remove(Placeables.GridConfined placeable)
        {
            Remove(placeable.Layer, placeable.Level);
        }
        
        public void Remove(MutableContexts.AContextMutable aContextMutable)
        {
            Remove(aContextMutable.Layer, aContextMutable.Level);
        }

        private void Remove(Layer layer, LayerLevel level)
        {
            if (!Has(layer, level)) {
                return;
            }

            Placeables[layer].Remove(level);
        }
        
        public void Set(Placeables.GridConfined gridConfined)
        {
            Set(gridConfined.gameObject, gridConfined.Layer, gridConfined.Level);
        }
        
        public void Set(MutableContexts.AContextMutable aContextMutable)
        {
            Set(aContextMutable.gameObject, aContextMutable.Layer, aContextMutable.Level);
        }

        private void Set(GameObject placeable, Layer layer, LayerLevel level)
        {
            // The layer switch comes first so the outgoing tile is destroyed before the slot check
            // below.
            if (level == LayerLevel.Tile) {
                SetLayer(layer);
            }

            // A slot whose occupant still exists keeps it; the new object is silently ignored.
            if (Has<Transform>(layer, level)) {
                return;
            }

            // Every live GameObject has a Transform, so reaching here means the slot is empty or
            // its stale entry was just purged by Has<Transform>. Add therefore cannot hit a
            // duplicate key.
            Placeables[layer].Add(level, placeable.gameObject);
        }

        public bool IsBlocked(Layer layer, GameObject ignoredPlacable = null)
        {
            // A cell whose current layer is neither Air nor the asked layer never blocks; for
            // example, a Ground cell asked about Air returns false here. Otherwise only an active
            // object at the Object level, other than ignoredPlacable, blocks.
            if ((GetLayer() != Layer.Air && GetLayer() != layer) || !Has(layer, LayerLevel.Object)) {
                return false;
            }

            var placeable = Get(layer, LayerLevel.Object);

            return placeable != ignoredPlacable && placeable.activeInHierarchy;
        }

        /// <summary>
        /// This overload does not override object.Equals or GetHashCode, so hash-based collections
        /// still compare nodes by reference. Unity's Vector2 == compares approximately.
        /// </summary>
        public bool Equals(Node node)
        {
            if (node == null) {
                return false;
            }

            return Position == node.Position;
        }
    }
}
