// Stand-in for the A* Pathfinding plug-in: graph nodes (GraphNode, GridNodeBase, GridNode).
using System;

namespace Pathfinding
{
    /// <summary>
    /// A node of a graph: its world position in Int3 units, walkability, connected area, tag and
    /// penalty, and the project's clearance radius.
    /// </summary>
    public abstract class GraphNode
    {
        private static int _nextNodeIndex;

        /// <summary>World position, 1000 steps per unit.</summary>
        public Int3 position;

        /// <summary>Clearance around the node, in world units; the project's grid graph measures it.</summary>
        public float Radius;

        internal readonly NavGraph graph;

        protected GraphNode(NavGraph graph)
        {
            this.graph = graph;
            NodeIndex = ++_nextNodeIndex;
        }

        public int NodeIndex { get; }

        public uint GraphIndex => graph != null ? graph.graphIndex : 0;

        public bool Walkable { get; set; }

        /// <summary>Connected component: walkable nodes that reach each other share it (from 1); unwalkable nodes have 0.</summary>
        public uint Area { get; set; }

        /// <summary>Tag from 0 to 31, filtered by NNConstraint.tags and Path.enabledTags.</summary>
        public uint Tag { get; set; }

        public uint Penalty { get; set; }

        public abstract void GetConnections(Action<GraphNode> action);

        public bool ContainsConnection(GraphNode node)
        {
            var found = false;
            GetConnections(other => found |= other == node);
            return found;
        }
    }

    /// <summary>
    /// A node of a grid graph, addressed by its cell.
    /// </summary>
    public abstract class GridNodeBase : GraphNode
    {
        protected GridNodeBase(NavGraph graph, int indexInGrid) : base(graph)
        {
            NodeInGridIndex = indexInGrid;
        }

        /// <summary>z * width + x.</summary>
        public int NodeInGridIndex { get; }

        public int XCoordinateInGrid => NodeInGridIndex % ((GridGraph) graph).width;

        public int ZCoordinateInGrid => NodeInGridIndex / ((GridGraph) graph).width;

        /// <summary>Walkability before erosion; the project keeps it equal to Walkable.</summary>
        public bool WalkableErosion { get; set; }

        /// <summary>
        /// The neighbour in direction 0 to 7 (see GridGraph.neighbourXOffsets), or null when there
        /// is no connection that way.
        /// </summary>
        public abstract GridNodeBase GetNeighbourAlongDirection(int direction);

        public abstract bool HasConnectionInDirection(int direction);
    }

    public class GridNode : GridNodeBase
    {
        // One bit per direction 0..7.
        private int _connections;

        public GridNode(GridGraph graph, int indexInGrid) : base(graph, indexInGrid)
        {
        }

        public override bool HasConnectionInDirection(int direction)
        {
            return (_connections >> direction & 1) != 0;
        }

        public void SetConnectionInternal(int direction, bool value)
        {
            _connections = value ? _connections | 1 << direction : _connections & ~(1 << direction);
        }

        public void ResetConnectionsInternal()
        {
            _connections = 0;
        }

        public override GridNodeBase GetNeighbourAlongDirection(int direction)
        {
            if (!HasConnectionInDirection(direction)) return null;
            var grid = (GridGraph) graph;
            return grid.nodes[NodeInGridIndex + grid.neighbourOffsets[direction]];
        }

        public override void GetConnections(Action<GraphNode> action)
        {
            for (var i = 0; i < 8; i++)
            {
                var other = GetNeighbourAlongDirection(i);
                if (other != null) action(other);
            }
        }
    }
}
