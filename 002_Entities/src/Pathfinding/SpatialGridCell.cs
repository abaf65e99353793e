/*
 * One cell of a spatial grid: the elements stored in it by id, plus the neighbouring cells filled
 * in when the grid is built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
    public class SpatialGridCell<T> {
        public Int2 XY;
        /// <summary>
        /// The grid queries also lock on this dictionary, so reads and writes on one cell do not
        /// overlap.
        /// </summary>
        public Dictionary<int, T> Positions = new Dictionary<int, T>();

        public List<SpatialGridCell<T>> SurroundingGridItems = new List<SpatialGridCell<T>>();

        /// <summary>
        /// An existing id is overwritten; a new id is added.
        /// </summary>
        public void SetPosition(int id, T entity) {
            lock (Positions) {
                if (Positions.ContainsKey(id))
                    Positions[id] = entity;
                else
                    Positions.Add(id, entity);
            }
        }

        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        public void RemovePosition(int id) {
            lock (Positions) {
                Positions.Remove(id);
            }
        }
    }
}
