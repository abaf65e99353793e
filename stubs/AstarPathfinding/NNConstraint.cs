// Stand-in for the A* Pathfinding plug-in: nearest-node constraints and traversal providers.
namespace Pathfinding
{
    /// <summary>
    /// Decides which nodes a nearest-node query may return.
    /// </summary>
    public class NNConstraint
    {
        /// <summary>Bit i set: graph i may be searched.</summary>
        public int graphMask = -1;

        public bool constrainArea;
        public int area = -1;

        public bool constrainWalkability = true;
        public bool walkable = true;

        public bool constrainTags = true;
        public int tags = -1;

        /// <summary>Only nodes within AstarPath.maxNearestNodeDistance are returned.</summary>
        public bool constrainDistance = true;

        /// <summary>Kept for callers; grid distances are always measured in the graph's plane.</summary>
        public bool distanceXZ;

        public virtual bool SuitableGraph(int graphIndex, NavGraph graph)
        {
            return graphIndex < 0 || graphIndex > 31 || (graphMask >> graphIndex & 1) != 0;
        }

        public virtual bool Suitable(GraphNode node)
        {
            if (constrainWalkability && node.Walkable != walkable) return false;
            if (constrainArea && area >= 0 && node.Area != area) return false;
            if (constrainTags && (tags >> (int) node.Tag & 1) == 0) return false;
            return true;
        }

        /// <summary>Walkable nodes only (a new instance each time).</summary>
        public static NNConstraint Default => new NNConstraint();

        /// <summary>Any node (a new instance each time).</summary>
        public static NNConstraint None => new NNConstraint
        {
            constrainWalkability = false,
            constrainArea = false,
            constrainTags = false,
            constrainDistance = false,
            graphMask = -1,
        };

        public static NNConstraint Walkable => new NNConstraint();
    }

    /// <summary>
    /// The constraint of a path: once the start node is known, the end node must lie in its area
    /// (when constrainArea is on, as it is by default).
    /// </summary>
    public class PathNNConstraint : NNConstraint
    {
        public PathNNConstraint()
        {
            constrainArea = true;
        }

        public static new PathNNConstraint Default => new PathNNConstraint();

        public virtual void SetStart(GraphNode node)
        {
            if (node != null)
            {
                area = (int) node.Area;
            }
            else
            {
                constrainArea = false;
            }
        }
    }

    /// <summary>
    /// Lets a path refuse nodes and add a cost for entering them.
    /// </summary>
    public interface ITraversalProvider
    {
        bool CanTraverse(Path path, GraphNode node);
        uint GetTraversalCost(Path path, GraphNode node);
    }

    /// <summary>
    /// What a path does without a provider: walkable nodes with an enabled tag; cost is the node
    /// penalty plus the tag penalty.
    /// </summary>
    public static class DefaultITraversalProvider
    {
        public static bool CanTraverse(Path path, GraphNode node)
        {
            return node.Walkable && (path.enabledTags >> (int) node.Tag & 1) != 0;
        }

        public static uint GetTraversalCost(Path path, GraphNode node)
        {
            return path.GetTagPenalty((int) node.Tag) + node.Penalty;
        }
    }
}
