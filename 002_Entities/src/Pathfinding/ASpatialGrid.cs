/*
 * Buckets grid elements by integer cell coordinates so that nearby elements can be found without
 * scanning all of them. The constructor creates every cell and then gives each cell a list of its
 * surrounding cells. Set stores an element under an id in the cell that contains its position, and
 * records that cell in References so a later Set or Remove can find and clear the old entry.
 * Derived grids run their queries through GetBounds, which returns the shared BoundCells list, so
 * each result must be used before the next GetBounds call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class ASpatialGrid<T> where T : IGridElement {
        /// <summary>
        /// Side length of one cell in world units; a world position p falls in cell floor(p /
        /// GridSize).
        /// </summary>
        protected int GridSize;

        protected int Columns;
        protected int Rows;

        /// <summary>
        /// Scratch list for derived queries that only need a count.
        /// </summary>
        protected List<EntityCollision> CollisionsCount = new List<EntityCollision>();
        /// <summary>
        /// GetBounds clears and refills this list on every call and returns it.
        /// </summary>
        protected List<SpatialGridCell<T>> BoundCells = new List<SpatialGridCell<T>>(24);

        public Dictionary<Int2, SpatialGridCell<T>> GridCells = new Dictionary<Int2, SpatialGridCell<T>>();

        // Позволяет обнаруживать предыдущую запись объекта
        public Dictionary<int, Int2> References = new Dictionary<int, Int2>();

        public ASpatialGrid(int columns, int rows, int gridSize = 3) {
            Columns = columns;
            Rows = rows;
            GridSize = gridSize;
            CreateCells();
            LinkNeighboringCells();
        }

        protected void CreateCells() {
            GridCells.Clear();
            // Cells run from 0 to Columns / GridSize inclusive, using integer division: Columns 12
            // and GridSize 5 give 12 / 5 = 2, so x takes 0, 1 and 2, covering world x from 0 up to
            // 15.
            for (var x = 0; x <= Mathf.CeilToInt(Columns / GridSize); x++) {
                for (var y = 0; y <= Mathf.CeilToInt(Rows / GridSize); y++) {
                    var cell = new SpatialGridCell<T>();
                    cell.XY = new Int2(x, y);
                    GridCells.Add(new Int2(x, y), cell);
                }
            }
        }

        /// <summary>
        /// Returns the world position of the cell's lower-left corner: cell (2, 3) with GridSize 5
        /// gives (10, 15).
        /// </summary>
        protected Vector2 SpatialToWorld(Int2 xy) {
            return new Vector2(xy.x, xy.y) * GridSize;
        }
        


        public void Set(int id, T element) {
            var gridPosition = WorldToSpatial(element.Position);
            var gridCell = GetGridCell(gridPosition);
            // Out of range: nothing changes, so an element that was set earlier keeps its old cell
            // entry and its reference.
            if (gridCell == null) {
                Debug.LogWarning("Item is outside of spatial cells! Nah! Cant happen!");
                return;
            }
            // The element is written into the new cell before the old entry is removed; when the
            // cell is unchanged, SetPosition overwrites the entry and References stays as it is.
            gridCell.SetPosition(id, element);
            lock (References)
                if (!References.ContainsKey(id)) {
                    References.Add(id, gridPosition);
                } else {
                    // Moved to another cell: clear the entry in the previous cell and point the
                    // reference at the new one.
                    if (References[id] != gridPosition) {
                        var refCell = GetGridCell(References[id]);
                        refCell.RemovePosition(id);
                        References[id] = gridPosition;
                    }
                }
        }

        protected Int2 WorldToSpatial(Vector2 worldVector) {
            // Flooring keeps negative positions negative: with GridSize 5, (12.3, -0.2) becomes
            // (2.46, -0.04) and then cell (2, -1), for which GetGridCell returns null.
            worldVector /= GridSize;
            return new Int2(Mathf.FloorToInt(worldVector.x), Mathf.FloorToInt(worldVector.y));
        }


        protected void LinkNeighboringCells() {
            foreach (var cell in GridCells) {
                // AddRange copies the cells out of the shared BoundCells list, so each cell keeps
                // its own neighbour list; the list includes the cell itself and has 9 entries
                // inside the grid and 4 at a corner.
                cell.Value.SurroundingGridItems.AddRange(GetBounds(cell.Value.XY, 1));
            }
        }

        /// <summary>
        /// Получает цепочку всех, возможно затрагивается грида. 
        /// </summary>
        /// <param name="radius"> Верхняя граница цепочки отвечающих позичии объекта гридов. </param>
        protected List<SpatialGridCell<T>> GetBounds(Int2 center, int radius) {
            // Scans a square of (2 * radius + 1) cells per side around center and skips
            // coordinates that have no cell; radius 2 checks 25 keys.
            BoundCells.Clear();
            for (var x = center.x - radius; x <= center.x + radius; x++)
            for (var y = center.y - radius; y <= center.y + radius; y++) {
                var currentCenter = new Int2(x, y);
                var currentCell = GetGridCell(currentCenter);
                if (currentCell != null) BoundCells.Add(currentCell);
            }

            return BoundCells;
        }

        /// <summary>
        /// Возвращает ближайший подходящий грид по координатам позиции в гриде.
        /// Если не найден - пустой. 
        /// </summary>
        protected SpatialGridCell<T> GetGridCell(Int2 xy) {
            // Null for any key outside the created range.
            return GridCells.ContainsKey(xy) ? GridCells[xy] : null;
        }

        public void Remove(int id) {
            // Unknown ids are ignored, so a second Remove for the same id does nothing.
            lock (References)
                if (References.ContainsKey(id)) {
                    var worldCell = GetGridCell(References[id]);
                    worldCell.RemovePosition(id);
                    References.Remove(id);
                }
        }
    }
}
