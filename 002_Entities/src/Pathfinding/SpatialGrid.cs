/*
 * Scene component that builds and exposes the entity and forest spatial grids, sized from the Map
 * on the same object, along with the element types stored in them.
 */
using Entities;
using Entities.Components;
using Placeables;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pathfinding
{
    [RequireComponent(typeof(Maps.Map))]
    public class SpatialGrid : MonoBehaviour {
        static SpatialGrid _default;

        /// <summary>
        /// Keeps values that were serialized under the old field name.
        /// </summary>
        [FormerlySerializedAs("EntitySpatialGrid")]
        public EntitySpatialGrid EMS;
        public ForestSpatialGrid ForestSpatialGrid;        
        
        public static SpatialGrid Default {
            get {
                if (_default == null) {
                    _default = FindObjectOfType<SpatialGrid>();
                }
                return _default;
            }
        }
        
        public void Awake() {
            // Awake replaces the cached instance; before Awake runs, Default falls back to a scene
            // search.
            _default = this;
            // Both grids use 5-unit cells over the map's Columns and Rows.
            EMS = new EntitySpatialGrid(GetComponent<Maps.Map>().Columns, GetComponent<Maps.Map>().Rows, 5);
            ForestSpatialGrid = new ForestSpatialGrid(GetComponent<Maps.Map>().Columns, GetComponent<Maps.Map>().Rows, 5);
            Debug.Log(ForestSpatialGrid);
        }

        public void OnDrawGizmos() {
        }
    }
    
    public class GridEntity : IGridElement {
        public Vector2 Position { get; set; }
        public float Radius;
        public Entity Entity;
        /// <summary>
        /// Bit flags tested against the query mask in EntitySpatialGrid.
        /// </summary>
        public int Layer;
    }
    
    public class GridResourceTree : IGridElement {
        public Vector2 Position { get; set; }
        public Objects.ResourceTree Tree { get; set; }
    }
}
