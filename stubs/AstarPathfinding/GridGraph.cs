// Stand-in for the A* Pathfinding plug-in: the grid graph (scan, connections, nearest node, linecast,
// graph updates and the A* search over it) and its collision settings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public enum NumNeighbours
    {
        Four,
        Eight,
        Six
    }

    public enum ColliderType
    {
        Sphere,
        Capsule,
        Ray
    }

    /// <summary>
    /// How a grid graph decides walkability while scanning. The world is 2D, so obstacles are 2D
    /// colliders on the mask: Ray tests the node centre (OverlapPoint), Sphere and Capsule test a
    /// circle of diameter * nodeSize (OverlapCircle). There is no ground to find, so the height check
    /// keeps the position and reports it walkable.
    /// </summary>
    [Serializable]
    public class GraphCollision
    {
        public ColliderType type = ColliderType.Capsule;
        public float diameter = 1f;
        public float height = 2f;
        public float collisionOffset;
        public LayerMask mask;
        public LayerMask heightMask = -1;
        public bool collisionCheck = true;
        public bool heightCheck = true;
        public bool unwalkableWhenNoGround = true;
        public bool use2D;

        private float _radius = 0.5f;

        public void Initialize(GraphTransform transform, float scale)
        {
            _radius = diameter * 0.5f * scale;
        }

        public Vector3 CheckHeight(Vector3 position)
        {
            RaycastHit hit;
            bool walkable;
            return CheckHeight(position, out hit, out walkable);
        }

        public Vector3 CheckHeight(Vector3 position, out RaycastHit hit, out bool walkable)
        {
            hit = default;
            walkable = true;
            return position;
        }

        /// <summary>True when no collider on the mask blocks the position.</summary>
        public bool Check(Vector3 position)
        {
            if (!collisionCheck) return true;
            if (type == ColliderType.Ray) return Physics2D.OverlapPoint(position, mask) == null;
            return Physics2D.OverlapCircle(position, _radius, mask) == null;
        }
    }

    /// <summary>
    /// A rectangular grid of width x depth nodes of nodeSize, centred on center and turned by
    /// rotation (Euler degrees). Graph space: x and z count nodes, y is height. With rotation
    /// (90, 0, 0) the grid lies in the world XY plane; graph +z then runs along world -y.
    /// </summary>
    public class GridGraph : NavGraph, IRaycastableGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1f;

        /// <summary>World size; width and depth are derived from it and nodeSize on every scan.</summary>
        public Vector2 unclampedSize = new Vector2(10, 10);

        public Vector3 center;
        public Vector3 rotation;
        public NumNeighbours neighbours = NumNeighbours.Eight;

        /// <summary>A diagonal is allowed when one of its two sides is open (false: both).</summary>
        public bool cutCorners = true;

        public uint initialPenalty;
        public GraphCollision collision = new GraphCollision();

        public bool showMeshOutline = true;
        public bool showMeshSurface = true;
        public bool showNodeConnections;

        public GridNode[] nodes;
        public GraphTransform transform;

        /// <summary>Directions 0..7: -z, +x, +z, -x, then the diagonals (+x-z, +x+z, -x+z, -x-z).</summary>
        public readonly int[] neighbourXOffsets = { 0, 1, 0, -1, 1, 1, -1, -1 };
        public readonly int[] neighbourZOffsets = { -1, 0, 1, 0, -1, 1, 1, -1 };
        public readonly int[] neighbourOffsets = new int[8];
        public readonly uint[] neighbourCosts = new uint[8];

        // A* scratch: per node a stamp (search id: open, id + 1: closed), cost so far and parent.
        private int[] _stamp;
        private ulong[] _cost;
        private int[] _parent;
        private int _searchId;
        private readonly PriorityQueue<int, ulong> _open = new PriorityQueue<int, ulong>();

        public GridGraph()
        {
            UpdateTransform();
        }

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            unclampedSize = new Vector2(width * nodeSize, depth * nodeSize);
            this.nodeSize = nodeSize;
            UpdateTransform();
        }

        /// <summary>Derives width and depth from unclampedSize and nodeSize, and the transform from them.</summary>
        public void UpdateTransform()
        {
            width = Math.Max(1, (int) Math.Floor(unclampedSize.x / nodeSize + 0.0001f));
            depth = Math.Max(1, (int) Math.Floor(unclampedSize.y / nodeSize + 0.0001f));
            var half = GraphTransform.Rotate(rotation, new Vector3(width * nodeSize * 0.5f, 0, depth * nodeSize * 0.5f));
            transform = new GraphTransform(center - half,
                GraphTransform.Rotate(rotation, new Vector3(nodeSize, 0, 0)),
                GraphTransform.Rotate(rotation, new Vector3(0, 1, 0)),
                GraphTransform.Rotate(rotation, new Vector3(0, 0, nodeSize)));

            var straight = (uint) Math.Round(nodeSize * Int3.Precision);
            var diagonal = (uint) Math.Round(nodeSize * Int3.Precision * Math.Sqrt(2));
            for (var i = 0; i < 8; i++)
            {
                neighbourOffsets[i] = neighbourZOffsets[i] * width + neighbourXOffsets[i];
                neighbourCosts[i] = i < 4 ? straight : diagonal;
            }
        }

        /// <summary>World position of the centre of cell (x, z) at the given height.</summary>
        public Int3 GraphPointToWorld(int x, int z, float height)
        {
            return (Int3) transform.Transform(new Vector3(x + 0.5f, height, z + 0.5f));
        }

        public override void GetNodes(Action<GraphNode> action)
        {
            if (nodes == null) return;
            foreach (var node in nodes) action(node);
        }

        protected internal override void ScanInternal()
        {
            UpdateTransform();
            collision.Initialize(transform, nodeSize);
            nodes = new GridNode[width * depth];
            for (var i = 0; i < nodes.Length; i++) nodes[i] = new GridNode(this, i);
            for (var z = 0; z < depth; z++)
            for (var x = 0; x < width; x++)
                RecalculateCell(x, z);
            for (var z = 0; z < depth; z++)
            for (var x = 0; x < width; x++)
                CalculateConnections(x, z);
        }

        /// <summary>
        /// Sets the node's position and walkability from the collision settings. Radius is set to 1,
        /// the clearance the project treats as unlimited.
        /// </summary>
        public virtual void RecalculateCell(int x, int z, bool resetPenalties = true, bool resetTags = true)
        {
            var node = nodes[z * width + x];
            node.position = GraphPointToWorld(x, z, 0);
            RaycastHit hit;
            bool walkable;
            var position = collision.CheckHeight((Vector3) node.position, out hit, out walkable);
            node.position = (Int3) position;
            if (resetPenalties) node.Penalty = initialPenalty;
            if (resetTags) node.Tag = 0;
            node.Walkable = walkable && collision.Check(position);
            node.WalkableErosion = node.Walkable;
            node.Radius = 1f;
        }

        /// <summary>Connects a walkable node to its walkable neighbours, as the neighbours setting allows.</summary>
        public virtual void CalculateConnections(int x, int z)
        {
            var node = nodes[z * width + x];
            node.ResetConnectionsInternal();
            if (!node.Walkable) return;
            for (var d = 0; d < 4; d++)
            {
                node.SetConnectionInternal(d, IsWalkableCell(x + neighbourXOffsets[d], z + neighbourZOffsets[d]));
            }

            if (neighbours == NumNeighbours.Four) return;
            for (var d = 4; d < 8; d++)
            {
                if (!IsWalkableCell(x + neighbourXOffsets[d], z + neighbourZOffsets[d])) continue;
                if (neighbours == NumNeighbours.Six)
                {
                    node.SetConnectionInternal(d, d == 5 || d == 7);
                    continue;
                }

                var sideA = node.HasConnectionInDirection(d - 4);
                var sideB = node.HasConnectionInDirection((d - 3) & 3);
                node.SetConnectionInternal(d, cutCorners ? sideA || sideB : sideA && sideB);
            }
        }

        private bool IsWalkableCell(int x, int z)
        {
            return x >= 0 && z >= 0 && x < width && z < depth && nodes[z * width + x].Walkable;
        }

        public GridNodeBase GetNode(int x, int z)
        {
            if (nodes == null || x < 0 || z < 0 || x >= width || z >= depth) return null;
            return nodes[z * width + x];
        }

        public override NNInfo GetNearest(Vector3 position, NNConstraint constraint = null)
        {
            if (nodes == null || nodes.Length == 0) return new NNInfo(null, position);
            var local = transform.InverseTransform(position);
            var cx = Mathf.Clamp((int) Math.Floor(local.x), 0, width - 1);
            var cz = Mathf.Clamp((int) Math.Floor(local.z), 0, depth - 1);
            var node = nodes[cz * width + cx];
            if (constraint == null || constraint.Suitable(node)) return new NNInfo(node, ClampOnCell(local, cx, cz));

            // Rings of cells around the start cell, nearest first, until no closer cell can follow.
            var maxDistance = constraint.constrainDistance && AstarPath.active != null
                ? AstarPath.active.maxNearestNodeDistance / nodeSize
                : float.PositiveInfinity;
            var bestSqr = maxDistance * maxDistance;
            var best = -1;
            var maxRing = Math.Max(width, depth);
            for (var r = 1; r <= maxRing; r++)
            {
                if ((r - 0.5f) * (r - 0.5f) > bestSqr) break;
                for (var i = -r; i <= r; i++)
                {
                    Consider(cx + i, cz - r);
                    Consider(cx + i, cz + r);
                    if (i != -r && i != r)
                    {
                        Consider(cx - r, cz + i);
                        Consider(cx + r, cz + i);
                    }
                }
            }

            if (best < 0) return new NNInfo(null, position);
            return new NNInfo(nodes[best], ClampOnCell(local, best % width, best / width));

            void Consider(int x, int z)
            {
                if (x < 0 || z < 0 || x >= width || z >= depth) return;
                var dx = x + 0.5f - local.x;
                var dz = z + 0.5f - local.z;
                var sqr = dx * dx + dz * dz;
                if (sqr >= bestSqr) return;
                var index = z * width + x;
                if (!constraint.Suitable(nodes[index])) return;
                bestSqr = sqr;
                best = index;
            }
        }

        private Vector3 ClampOnCell(Vector3 local, int x, int z)
        {
            return transform.Transform(new Vector3(Mathf.Clamp(local.x, x, x + 1), 0, Mathf.Clamp(local.z, z, z + 1)));
        }

        public bool Linecast(Vector3 from, Vector3 to)
        {
            GraphHitInfo hit;
            return Linecast(from, to, null, out hit, null);
        }

        public bool Linecast(Vector3 from, Vector3 to, GraphNode hint)
        {
            GraphHitInfo hit;
            return Linecast(from, to, hint, out hit, null);
        }

        public bool Linecast(Vector3 from, Vector3 to, GraphNode hint, out GraphHitInfo hit)
        {
            return Linecast(from, to, hint, out hit, null);
        }

        /// <summary>
        /// Walks the segment in quarter-node steps; a hit is an unwalkable start or a step between
        /// cells that are not connected. Parts outside the grid are not checked.
        /// </summary>
        public bool Linecast(Vector3 from, Vector3 to, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace)
        {
            hit = new GraphHitInfo { origin = from, point = from };
            var a = transform.InverseTransform(from);
            var b = transform.InverseTransform(to);
            var current = GetNearest(from, NNConstraint.None).node as GridNodeBase;
            if (current == null) return false;
            if (!current.Walkable)
            {
                hit.node = current;
                hit.tangentOrigin = from;
                return true;
            }

            trace?.Add(current);
            var steps = Math.Max(1, (int) Math.Ceiling(Math.Max(Math.Abs(b.x - a.x), Math.Abs(b.z - a.z)) * 4));
            for (var i = 1; i <= steps; i++)
            {
                var p = Vector3.Lerp(a, b, (float) i / steps);
                var x = (int) Math.Floor(p.x);
                var z = (int) Math.Floor(p.z);
                if (x < 0 || z < 0 || x >= width || z >= depth) break;
                var dx = x - current.XCoordinateInGrid;
                var dz = z - current.ZCoordinateInGrid;
                if (dx == 0 && dz == 0) continue;
                var next = StepTo(current, dx, dz);
                if (next == null)
                {
                    hit.node = current;
                    hit.point = transform.Transform(Vector3.Lerp(a, b, (float) (i - 1) / steps));
                    hit.tangentOrigin = hit.point;
                    return true;
                }

                current = next;
                trace?.Add(current);
            }

            return false;
        }

        // The connected neighbour at offset (dx, dz), each -1..1; a diagonal may also go round a side.
        private GridNodeBase StepTo(GridNodeBase node, int dx, int dz)
        {
            for (var d = 0; d < 8; d++)
            {
                if (neighbourXOffsets[d] != dx || neighbourZOffsets[d] != dz) continue;
                var next = node.GetNeighbourAlongDirection(d);
                if (next != null || d < 4) return next;
                var side = node.GetNeighbourAlongDirection(d - 4);
                next = side?.GetNeighbourAlongDirection((d - 3) & 3);
                if (next != null) return next;
                side = node.GetNeighbourAlongDirection((d - 3) & 3);
                return side?.GetNeighbourAlongDirection(d - 4);
            }

            return null;
        }

        protected internal override void UpdateArea(GraphUpdateObject update, Bounds bounds)
        {
            if (nodes == null) return;
            // Cells whose centre lies inside the bounds, measured in the graph plane.
            float minX = float.PositiveInfinity, minZ = float.PositiveInfinity;
            float maxX = float.NegativeInfinity, maxZ = float.NegativeInfinity;
            for (var i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? bounds.min.x : bounds.max.x,
                    (i & 2) == 0 ? bounds.min.y : bounds.max.y, (i & 4) == 0 ? bounds.min.z : bounds.max.z);
                var local = transform.InverseTransform(corner);
                minX = Math.Min(minX, local.x);
                maxX = Math.Max(maxX, local.x);
                minZ = Math.Min(minZ, local.z);
                maxZ = Math.Max(maxZ, local.z);
            }

            var x0 = (int) Math.Ceiling(minX - 0.5f);
            var x1 = (int) Math.Floor(maxX - 0.5f);
            var z0 = (int) Math.Ceiling(minZ - 0.5f);
            var z1 = (int) Math.Floor(maxZ - 0.5f);

            // Physics is re-read a margin wider, so a small collider between node centres still counts.
            var margin = collision.collisionCheck ? 1 + (int) Math.Ceiling(collision.diameter * 0.5f) : 1;
            if (update.updatePhysics)
            {
                collision.Initialize(transform, nodeSize);
                for (var z = Math.Max(0, z0 - margin); z <= Math.Min(depth - 1, z1 + margin); z++)
                for (var x = Math.Max(0, x0 - margin); x <= Math.Min(width - 1, x1 + margin); x++)
                    RecalculateCell(x, z, update.resetPenaltyOnPhysics, false);
            }

            for (var z = Math.Max(0, z0); z <= Math.Min(depth - 1, z1); z++)
            for (var x = Math.Max(0, x0); x <= Math.Min(width - 1, x1); x++)
                update.Apply(nodes[z * width + x]);

            for (var z = Math.Max(0, z0 - margin - 1); z <= Math.Min(depth - 1, z1 + margin + 1); z++)
            for (var x = Math.Max(0, x0 - margin - 1); x <= Math.Min(width - 1, x1 + margin + 1); x++)
                CalculateConnections(x, z);
        }

        /// <summary>
        /// A* from start toward target with an octile heuristic, over connections the path may
        /// traverse. Fills result with the nodes from start to the reached node and returns true when
        /// target was reached; otherwise, if partial, ends at the searched node closest to target.
        /// </summary>
        internal bool Search(Path path, GridNode start, GridNode target, bool partial, List<GraphNode> result)
        {
            var count = nodes.Length;
            if (_stamp == null || _stamp.Length != count)
            {
                _stamp = new int[count];
                _cost = new ulong[count];
                _parent = new int[count];
                _searchId = 0;
            }

            if (_searchId > int.MaxValue - 4)
            {
                Array.Clear(_stamp, 0, count);
                _searchId = 0;
            }

            _searchId += 2;
            var open = _searchId;
            var closed = _searchId + 1;
            var tx = target.XCoordinateInGrid;
            var tz = target.ZCoordinateInGrid;
            var directions = neighbours == NumNeighbours.Four ? 4 : 8;

            _open.Clear();
            var startIndex = start.NodeInGridIndex;
            _stamp[startIndex] = open;
            _cost[startIndex] = 0;
            _parent[startIndex] = -1;
            _open.Enqueue(startIndex, Key(0, Heuristic(startIndex)));
            var best = startIndex;
            var bestH = Heuristic(startIndex);
            var found = false;
            var searched = 0;

            while (_open.TryDequeue(out var index, out _))
            {
                if (_stamp[index] == closed) continue;
                _stamp[index] = closed;
                searched++;
                if (index == target.NodeInGridIndex)
                {
                    found = true;
                    break;
                }

                var h = Heuristic(index);
                if (h < bestH)
                {
                    best = index;
                    bestH = h;
                }

                var node = nodes[index];
                for (var d = 0; d < directions; d++)
                {
                    if (!node.HasConnectionInDirection(d)) continue;
                    var other = index + neighbourOffsets[d];
                    if (_stamp[other] == closed) continue;
                    var otherNode = nodes[other];
                    if (!path.CanTraverse(otherNode)) continue;
                    var cost = _cost[index] + neighbourCosts[d] + path.GetTraversalCost(otherNode);
                    if (_stamp[other] == open && cost >= _cost[other]) continue;
                    _stamp[other] = open;
                    _cost[other] = cost;
                    _parent[other] = index;
                    _open.Enqueue(other, Key(cost, Heuristic(other)));
                }
            }

            path.searchedNodes = searched;
            var end = found ? target.NodeInGridIndex : partial ? best : -1;
            if (end < 0) return false;
            for (var i = end; i >= 0; i = _parent[i]) result.Add(nodes[i]);
            result.Reverse();
            return found;

            ulong Heuristic(int i)
            {
                var dx = (uint) Math.Abs(i % width - tx);
                var dz = (uint) Math.Abs(i / width - tz);
                if (directions == 4) return (ulong) (dx + dz) * neighbourCosts[0];
                var low = Math.Min(dx, dz);
                return (ulong) (Math.Max(dx, dz) - low) * neighbourCosts[0] + (ulong) low * neighbourCosts[4];
            }

            // Lowest f first; among equal f the node nearer to the target.
            static ulong Key(ulong g, ulong h)
            {
                return ((g + h) << 24) | Math.Min(h, 0xFFFFFFUL);
            }
        }
    }
}
