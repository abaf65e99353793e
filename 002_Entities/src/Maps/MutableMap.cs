/*
 * Keeps terrain data per grid point in three parallel serialized lists: Nodes values, Decorations
 * and SuppressObjects. Each list has (Columns+1)*(Rows+1) entries, indexed row-major as
 * y*(Columns+1)+x. Each map Node reads the four points from (X,Y) to (X+1,Y+1) through GetMap.
 * EnvironmentConfig.GetData turns those values into tile data, used for buildability, walkability
 * and visuals. UpdateNode uses _warrantsObject to decide whether the node needs an AContextMutable
 * at the config prefab's layer level, creates or deletes it, and then pushes sprites into it. The
 * lists must be sized by InitNodes or Resize before indexing, and every edit that changes values
 * or suppression clears the BuildableOn cache.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Tiles;
using MutableContexts;
using MutableContexts.Tiles;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Maps
{
    [RequireComponent(typeof(Map), typeof(ElevationMap))]
    public class MutableMap : MonoBehaviour
    {
        private MutableContexts.BuildableOn[,] _nodes;

        private Map _mapLazy;

        /// <summary>
        /// Terrain value per grid point. _warrantsObject treats a value of 0 or more as wanting a
        /// tile, and -1 as empty. New points are filled with EnvironmentConfig.Default.
        /// </summary>
        [SerializeField] [HideInInspector] public List<int> Nodes = new List<int>();

        /// <summary>
        /// Decoration flag per grid point; a node asks GetData for decorations only when the flag
        /// at its own (X,Y) point equals 1.
        /// </summary>
        [SerializeField] [HideInInspector] public List<int> Decorations = new List<int>();

        /// <summary>
        /// When set, the point's value reads as -1 in _pointToValue. If two or more corners of a
        /// node are set, that node gets no tile.
        /// </summary>
        [SerializeField] [HideInInspector] public List<bool> SuppressObjects = new List<bool>();

        [SerializeField] public EnvironmentConfig EnvironmentConfig;

        /// <summary>
        /// When true, corner gathering and _warrantsObject also consult the ElevationMap component,
        /// and points whose elevation is 0 are treated as holes.
        /// </summary>
        public bool ElevationMap = false;

        /// <summary>
        /// Cache keyed by corner index; it is cleared whenever this component edits Nodes,
        /// suppression or the map size.
        /// </summary>
        Dictionary<int, MutableContexts.BuildableOn> _buildableOn = new Dictionary<int, MutableContexts.BuildableOn>();

        /// <summary>
        /// Every Has and Get on a node uses this level, so the component only sees and manages
        /// tiles on the layer of its config prefab.
        /// </summary>
        LayerLevel Level => EnvironmentConfig.Prefab.GetComponent<AContextMutable>().Level;

        Map GetMapLazy
        {
            get
            {
                if (_mapLazy == null) _mapLazy = GetComponent<Map>();

                return _mapLazy;
            }
        }

        /// <summary>
        /// Afterwards every point holds EnvironmentConfig.Default, decoration 0 and no suppression,
        /// because InitNodes refills the emptied lists.
        /// </summary>
        public void DeleteMetadata()
        {
            Nodes.Clear();
            Decorations.Clear();
            SuppressObjects.Clear();
            InitNodes();
            if (ElevationMap)
            {
                GetComponent<ElevationMap>().Reset();
            }
        }

        /// <summary>
        /// Example: with 4 columns and 3 rows, each list gets 5*4 = 20 entries. Lists are only
        /// trimmed or padded at their end, so existing entries keep their indices; Resize is what
        /// inserts or removes entries inside each row.
        /// </summary>
        public void InitNodes()
        {
            var count = (GetMapLazy.Columns + 1) * (GetMapLazy.Rows + 1);
            _buildableOn.Clear();
            if (Nodes.Count != count)
            {
                if (Nodes.Count > count) Nodes.RemoveRange(count, Nodes.Count - count);
                if (Nodes.Count < count) Nodes.AddRange(Enumerable.Repeat(EnvironmentConfig.Default, count - Nodes.Count));
            }

            if (Decorations.Count != count)
            {
                if (Decorations.Count > count) Decorations.RemoveRange(count, Decorations.Count - count);
                if (Decorations.Count < count) Decorations.AddRange(Enumerable.Repeat(0, count - Decorations.Count));
            }
            
            if (SuppressObjects.Count != count)
            {
                if (SuppressObjects.Count > count) SuppressObjects.RemoveRange(count, SuppressObjects.Count - count);
                if (SuppressObjects.Count < count) SuppressObjects.AddRange(Enumerable.Repeat(false, count - SuppressObjects.Count));
            }
        }

        /// <summary>
        /// The cache is cleared because BuildableOn is derived from the stored values that are
        /// rewritten here.
        /// </summary>
        public void Remap()
        {
            _buildableOn.Clear();
            for (var index = 0; index < Nodes.Count; index++)
            {
                Nodes[index] = EnvironmentConfig.Remap(Nodes[index]);
            }
        }

        /// <summary>
        /// Sizes are cell counts that get truncated to int. Columns are adjusted before rows,
        /// because the row step measures rows with the new width. Example: going from 2x2 to 3x2
        /// has 3 points per row. Insertions are made at 9, 6 and then 3, and the list grows from 9
        /// to 12 entries.
        /// </summary>
        public void Resize(Vector2 oldSize, Vector2 newSize)
        {
            Debug.LogFormat("Resising mutable map, from size:{0}, to size:{1}", oldSize, newSize);
            _buildableOn.Clear();

            var columnDelta = (int) (newSize.x - oldSize.x);
            var rowsDelta = (int) (newSize.y - oldSize.y);

            if (columnDelta > 0)
            {
                // Rows are walked from the last one backwards. Each insertion at row*(oldX+1)
                // appends to the end of row-1 without moving the insert positions of earlier rows.
                for (var row = (int) oldSize.y + 1; row > 0; row--)
                {
                    Nodes.InsertRange(row * ((int) oldSize.x + 1),
                        Enumerable.Repeat(EnvironmentConfig.Default, columnDelta));
                    Decorations.InsertRange(row * ((int) oldSize.x + 1),
                        Enumerable.Repeat(0, columnDelta));
                    SuppressObjects.InsertRange(row * ((int) oldSize.x + 1),
                        Enumerable.Repeat(false, columnDelta));
                }
            }

            if (columnDelta < 0)
            {
                // Rows are walked forwards. By the time row r is handled, the rows before it
                // already have the new width, so r*(newX+1) is exactly where row r-1's surplus
                // starts.
                for (var row = 1; row <= (int) oldSize.y + 1; row++)
                {
                    Nodes.RemoveRange(row * ((int) newSize.x + 1), -columnDelta);
                    Decorations.RemoveRange(row * ((int) newSize.x + 1), -columnDelta);
                    SuppressObjects.RemoveRange(row * ((int) newSize.x + 1), -columnDelta);
                }
            }

            if (rowsDelta > 0)
            {
                // New rows are appended at the end, i.e. at the high-y side of the grid.
                Nodes.AddRange(Enumerable.Repeat(EnvironmentConfig.Default, rowsDelta * ((int) newSize.x + 1)));
                Decorations.AddRange(Enumerable.Repeat(0, rowsDelta * ((int) newSize.x + 1)));
                SuppressObjects.AddRange(Enumerable.Repeat(false, rowsDelta * ((int) newSize.x + 1)));
            }

            if (rowsDelta < 0)
            {
                Nodes.RemoveRange(Nodes.Count + rowsDelta * ((int) newSize.x + 1), -rowsDelta * ((int) newSize.x + 1));
                Decorations.RemoveRange(Decorations.Count + rowsDelta * ((int) newSize.x + 1),
                    -rowsDelta * ((int) newSize.x + 1));
                SuppressObjects.RemoveRange(SuppressObjects.Count + rowsDelta * ((int) newSize.x + 1),
                    -rowsDelta * ((int) newSize.x + 1));
            }
        }

        /// <summary>
        /// A position outside the grid is ignored. A position is truncated to a point; for example,
        /// (3.7, 2.2) sets point (3, 2).
        /// </summary>
        public void Set(Vector2 position, int value)
        {
            var index = _vectorToIndex(position, GetMapLazy);
            if (index != -1)
            {
                Nodes[index] = value;
                _buildableOn.Clear();
            }
        }


        /// <summary>
        /// The cache is left alone because GetBuildableOn always asks GetData without decorations.
        /// </summary>
        public void Decorate(Vector2 position, int value)
        {
            var index = _vectorToIndex(position, GetMapLazy);
            if (index != -1)
            {
                Decorations[index] = value;
            }
        }

        /// <summary>
        /// The cache is cleared because suppression changes the value that _pointToValue reports
        /// for this point.
        /// </summary>
        public void Suppress(Vector2 position, bool suppress)
        {
            var index = _vectorToIndex(position, GetMapLazy);
            SuppressObjects[index] = suppress;
            _buildableOn.Clear();
        }

        public bool IsSuppress(Vector2 position)
        {
            var index = _vectorToIndex(position, GetMapLazy);
            return SuppressObjects[index];
        }

        /// <summary>
        /// Collects the layer's tiles in map.Nodes order. Nulls are filtered out only if some node
        /// lacks a tile; otherwise the filled array is returned as is.
        /// </summary>
        public AContextMutable[] GetAllAffectingTiles()
        {
            var map = GetMapLazy;
            var affectedTiles = new AContextMutable[map.Nodes.Length];
            var index = 0;
            var any = false;
            Node node;
            var mapNodes = map.Nodes;
            int mapNodesLength0 = mapNodes.GetLength(0), mapNodesLength1 = mapNodes.GetLength(1);
            for (var i = 0; i < mapNodesLength0; i++)
            for (var k = 0; k < mapNodesLength1; k++)
            {
                node = mapNodes[i, k];
                if (node.Has<AContextMutable>(Level))
                {
                    affectedTiles[index] = node.Get<AContextMutable>(Level);
                }
                else
                {
                    any = true;
                }

                index++;
            }

            return any ? affectedTiles.Where(x => x != null).ToArray() : affectedTiles;
        }

        /// <summary>
        /// Diagonal half-step offsets around a grid point. For (3.7, 2.2) they query (2.5,1.5),
        /// (3.5,1.5), (2.5,2.5) and (3.5,2.5).
        /// </summary>
        static readonly List<Vector2> TileOffsetVectors = new List<Vector2>
            {new Vector2(-0.5f, -0.5f), new Vector2(+0.5f, -0.5f), new Vector2(-0.5f, +0.5f), new Vector2(0.5f, 0.5f)};

        public AContextMutable[] GetAffectedTilesAtPosition(Vector2 position)
        {
            var map = GetMapLazy;
            var affectedTiles = new AContextMutable[TileOffsetVectors.Count];
            // The cast truncates toward zero, so the point is taken before the offsets are
            // applied.
            var tilePosition = new Vector2((int) position.x, (int) position.y);
            var index = 0;
            var any = false;
            foreach (var offset in TileOffsetVectors)
            {
                var node = map.GetNode(tilePosition + offset);
                if (node != null && node.Has<AContextMutable>(Level))
                {
                    affectedTiles[index] = node.Get<AContextMutable>(Level);
                }
                else
                {
                    any = true;
                }

                index++;
            }

            return any ? affectedTiles.Where(x => x != null).ToArray() : affectedTiles;
        }

        /// <summary>
        /// Supplies the GameObject, carrying an AContextMutable, that is placed for a node needing
        /// a tile.
        /// </summary>
        public delegate GameObject CreateAContextMutableInstanceDelegate(
            Vector2 position, EnvironmentConfig environmentConfig);

        /// <summary>
        /// Without a delegate, missing tiles are not created, and UpdateNode logs an error for each
        /// node that needed one.
        /// </summary>
        public void UpdateAllNodes(CreateAContextMutableInstanceDelegate createAContextMutableInstanceDelegate = null)
        {
            var map = GetMapLazy;

            Node node;
            var mapNodes = map.Nodes;
            int mapNodesLength0 = mapNodes.GetLength(0), mapNodesLength1 = mapNodes.GetLength(1);
            for (var i = 0; i < mapNodesLength0; i++)
            for (var j = 0; j < mapNodesLength1; j++)
            {
                node = mapNodes[i, j];
                UpdateNode(node, map, createAContextMutableInstanceDelegate);
            }
        }

        /// <summary>
        /// Refreshes the nodes around one grid point after an edit; offsets that fall outside the
        /// map give null nodes, which UpdateNode skips.
        /// </summary>
        public void UpdateNodesAtPosition(Vector2 position,
            CreateAContextMutableInstanceDelegate createAContextMutableInstanceDelegate = null)
        {
            var map = GetMapLazy;
            var tilePosition = new Vector2((int) position.x, (int) position.y);
            foreach (var offset in TileOffsetVectors)
            {
                var node = map.GetNode(tilePosition + offset);
                UpdateNode(node, map, createAContextMutableInstanceDelegate);
            }
        }

        /// <summary>
        /// Out-of-range positions read as 0. Suppression is not applied here, unlike in
        /// _pointToValue.
        /// </summary>
        public int Get(Vector2 position)
        {
            var index = _vectorToIndex(position, GetMapLazy);
            return index == -1 ? 0 : Nodes[index];
        }

        /// <summary>
        /// Example: if GetData returns entries reporting A, A, B, the result is None; with A, A, A
        /// it is A. No data also gives None. The cache index is computed against Map.Default's
        /// dimensions.
        /// </summary>
        public BuildableOn GetBuildableOn(Node node)
        {
            if (node == null) return BuildableOn.None;

            var index = _vectorToIndex(node.Position, Map.Default);
            if (_buildableOn.ContainsKey(index)) return _buildableOn[index];

            var map = GetMap(node);

            var vals = EnvironmentConfig.GetData(map, false);
            BuildableOn? buildableOn = null;

            foreach (var val in vals)
            {
                if (!buildableOn.HasValue) buildableOn = val.BuildableOn;
                if (buildableOn != val.BuildableOn || !buildableOn.HasValue) buildableOn = BuildableOn.None;
            }

            // The result is cached on first lookup, until this component next edits the terrain.
            _buildableOn.Add(index, buildableOn ?? BuildableOn.None);

            return _buildableOn[index];
        }

        /// <summary>
        /// Folds the data the same way as GetBuildableOn, but recomputes on every call instead of
        /// caching.
        /// </summary>
        public WalkableOn GetWalkableOn(Node node)
        {
            if (node == null) return WalkableOn.None;

            var map = GetMap(node);

            var vals = EnvironmentConfig.GetData(map, false);
            WalkableOn? walkableOn = null;

            foreach (var val in vals)
            {
                if (!walkableOn.HasValue) walkableOn = val.WalkableOn;
                if (walkableOn != val.WalkableOn || !walkableOn.HasValue) walkableOn = WalkableOn.None;
            }

            return walkableOn ?? WalkableOn.None;
        }

        /// <summary>
        /// When several entries carry a decoration, the last one wins.
        /// </summary>
        public List<TileData> GetTileSprites(Node node, out Sprite decoration)
        {
            decoration = null;

            if (node == null) return new List<TileData>();
            var map = GetMap(node);
            var vals = EnvironmentConfig.GetData(map, GetDecorate(node) == 1);

            //Clone these! otherwise you'll be modifying permenant data all over the place
            var ret = new List<TileData>();
            foreach (var val in vals)
            {
                ret.Add(new TileData() {Sprite = val.Sprite, Material = val.Material, Weight = val.Weight, Mask = val.Mask});
                if (val.Decoration != null)
                {
                    decoration = val.Decoration;
                }
            }

            return ret;
        }

        /// <summary>
        /// Nodes that do not warrant a tile lose their tile, but only if the tile's name matches
        /// the config prefab's name, so other tiles on the same level survive. Nodes that warrant a
        /// tile get one only when a delegate is passed. The visuals copy just Sprite and Material,
        /// and the last decoration found wins along with its randomize flag.
        /// </summary>
        private void UpdateNode(Node node, Map map, CreateAContextMutableInstanceDelegate createAContextMutableInstanceDelegate)
        {
            if (node == null) return;

            var map2 = GetMap(node);
            if (_warrantsObject(node, map))
            {
                if (!node.Has<AContextMutable>(Level) && createAContextMutableInstanceDelegate != null)
                {
                    var aContextMutable = createAContextMutableInstanceDelegate(node.Position, EnvironmentConfig).GetComponent<AContextMutable>();
                    map.Place(aContextMutable,node);
                }
            }
            else
            {
                if (node.Has<AContextMutable>(Level))
                {
                    var aContextMutable = node.Get<AContextMutable>(Level);
                    if (aContextMutable.name == EnvironmentConfig.Prefab.name)
                    {
                        map.Delete(node.Get<AContextMutable>(Level), true);
                    }
                }

                return;
            }

            var vals = EnvironmentConfig.GetData(map2, GetDecorate(node) == 1);
            // Empty data leaves the existing tile's visuals untouched.
            if (vals.Count == 0) return;

            var visuals = new List<TileData>();
            Sprite decoration = null;
            var randomizeOffset = false;
            foreach (var val in vals)
            {
                visuals.Add(new TileData() {Sprite = val.Sprite, Material = val.Material});
                if (val.Decoration != null)
                {
                    decoration = val.Decoration;
                    randomizeOffset = val.DecorationRandomizeOffset;
                }
            }

            if (!node.Has<AContextMutable>(Level))
            {
                Debug.LogErrorFormat(
                    "MutableMap - There should be a tile for env. config.:{0} at position:{1} but it isn't!",
                    EnvironmentConfig.name, node.Position);
                return;
            }

            var actionToTile = node.Get<AContextMutable>(Level);
            actionToTile.SetData(visuals, decoration, randomizeOffset);
        }

        /// <summary>
        /// Example without elevation: corner values [-1, -1, 3, -1] with no suppression give true,
        /// because one corner holds 0 or more. With two or more suppressed corners the node gets no
        /// tile, whatever the values are.
        /// </summary>
        bool _warrantsObject(Node node, Map map)
        {
            List<int> indexes = new List<int>(4)
            {
                _pointToIndex(node.X + 1, node.Y + 1, map),
                _pointToIndex(node.X + 0, node.Y + 1, map),
                _pointToIndex(node.X + 1, node.Y + 0, map),
                _pointToIndex(node.X + 0, node.Y + 0, map),
            };

            // Out-of-range corners (index -1) are skipped here as well as in the loop.
            if (indexes.Count(i => i >= 0 && SuppressObjects[i]) >= 2)
                return false;

            foreach (var i in indexes)
            {
                if (i < 0) continue;
                // On elevation maps the first corner that is not a hole decides the result through
                // HeightDifference. Hole corners are overwritten to -1, and the cache is cleared
                // if this changes a value.
                if (ElevationMap)
                {
                    // for elevation maps we have to exclude special node - hole

                    if (GetComponent<ElevationMap>().Nodes[i] == 0)
                    {
                        if (Nodes[i] != -1) _buildableOn.Clear();
                        Nodes[i] = -1;
                        continue;
                    }

                    var response = GetComponent<ElevationMap>().HeightDifference(node);
                    return response;
                }

                if (Nodes[i] >= 0) return true;
            }

            return false;
        }

        /// <summary>
        /// Reads only the node's own (X,Y) point, not its other three corners.
        /// </summary>
        int GetDecorate(Node node)
        {
            var index = _pointToIndex(node.X, node.Y, GetMapLazy);
            return Decorations[index];
        }

        /// <summary>
        /// The four values go to GetData in the order (X+1,Y+1), (X,Y+1), (X+1,Y), (X,Y). On
        /// elevation maps a corner at a different elevation from the node is passed as 0.
        /// </summary>
        List<int> GetMap(Node node)
        {
            // This might happen frequently because we are editing the map.
            if (node == null || Nodes == null || Nodes.Count == 0) return new List<int>();

            var map = GetMapLazy;
            if (ElevationMap)
            {
                var elevationMap = GetComponent<ElevationMap>();
                var elevation = elevationMap.GetElevation(node);
                return new List<int>(4)
                {
                    elevation == elevationMap.GetElevation(_pointToIndex(node.X + 1, node.Y + 1, map)) ? _pointToValue(node.X + 1, node.Y + 1, map) : 0,
                    elevation == elevationMap.GetElevation(_pointToIndex(node.X + 0, node.Y + 1, map)) ? _pointToValue(node.X + 0, node.Y + 1, map) : 0,
                    elevation == elevationMap.GetElevation(_pointToIndex(node.X + 1, node.Y + 0, map)) ? _pointToValue(node.X + 1, node.Y + 0, map) : 0,
                    elevation == elevationMap.GetElevation(_pointToIndex(node.X + 0, node.Y + 0, map)) ? _pointToValue(node.X + 0, node.Y + 0, map) : 0,
                };
            }

            return new List<int>(4)
            {
                _pointToValue(node.X + 1, node.Y + 1, map),
                _pointToValue(node.X + 0, node.Y + 1, map),
                _pointToValue(node.X + 1, node.Y + 0, map),
                _pointToValue(node.X + 0, node.Y + 0, map),
            };
        }

        /// <summary>
        /// Draws a small cube at each grid point: green for 0, red for 1 and blue for 2. A value of
        /// -1 is drawn white only when the point is suppressed; other values are not drawn.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            var worldPoint = Vector3.zero;
            for (var column = 0; column <= GetComponent<Map>().Columns; column++)
            {
                for (var row = 0; row <= GetComponent<Map>().Rows; row++)
                {
                    var index = _pointToIndex(column, row, GetMapLazy);

                    switch (Nodes[index])
                    {
                        case -1:
                            if (SuppressObjects == null || SuppressObjects.Count < index || !SuppressObjects[index])
                                continue;
                            Gizmos.color = Color.white;
                            break;
                        case 0:
                            Gizmos.color = Color.green;
                            break;
                        case 1:
                            Gizmos.color = Color.red;
                            break;
                        case 2:
                            Gizmos.color = Color.blue;
                            break;
                        default:
                            continue;
                    }

                    worldPoint.x = column;
                    worldPoint.y = row;
                    Gizmos.DrawCube(worldPoint, Vector3.one * 0.2f);
                }
            }
        }

        int _vectorToIndex(Vector2 position, Map map)
        {
            return _pointToIndex((int) position.x, (int) position.y, map);
        }

        /// <summary>
        /// Out of range gives 0, and suppression gives -1 whatever value is stored.
        /// </summary>
        int _pointToValue(int x, int y, Map map)
        {
            var index = _pointToIndex(x, y, map);
            if (index < 0) return 0;
            if (SuppressObjects[index]) return -1;
            return Nodes[index];
        }

        /// <summary>
        /// Bounds include Columns and Rows because there is one more point than cells. Example:
        /// with Columns 4, point (2,3) gives 3*5+2 = 17. The result is also -1 when the index
        /// passes Nodes.Count, such as before InitNodes has sized the list.
        /// </summary>
        int _pointToIndex(int x, int y, Map map)
        {
            if (x > map.Columns || x < 0) return -1;
            if (y > map.Rows || y < 0) return -1;

            var index = y * (map.Columns + 1) + x;
            if (index < 0 || index >= Nodes.Count) index = -1;

            return index;
        }
    }
}
