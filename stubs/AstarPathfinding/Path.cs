// Stand-in for the A* Pathfinding plug-in: path requests (Path, ABPath) and their states.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathState
    {
        Created,
        PathQueue,
        Processing,
        ReturnQueue,
        Returned
    }

    public enum PathCompleteState
    {
        NotCalculated,
        Error,
        Complete,
        Partial
    }

    /// <summary>
    /// A path request and, once calculated, its result: the nodes (path) and their positions
    /// (vectorPath). Paths are queued with AstarPath.StartPath and calculated in AstarPath's next
    /// Update; the callback then runs.
    /// </summary>
    public abstract class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();

        public OnPathDelegate callback;
        public NNConstraint nnConstraint = PathNNConstraint.Default;

        /// <summary>When set, decides which nodes may be entered and what entering costs.</summary>
        public ITraversalProvider traversalProvider;

        /// <summary>Bit i set: nodes with tag i may be entered (without a traversal provider).</summary>
        public int enabledTags = -1;

        /// <summary>Extra cost per tag (without a traversal provider); may be null.</summary>
        public uint[] tagPenalties;

        public string errorLog = "";
        public int searchedNodes;

        private readonly List<object> _claimed = new List<object>();

        public PathCompleteState CompleteState { get; protected set; }
        public PathState PipelineState { get; internal set; }

        public bool error => CompleteState == PathCompleteState.Error;

        public bool IsDone()
        {
            return PipelineState == PathState.Returned;
        }

        public PathState GetState()
        {
            return PipelineState;
        }

        public void FailWithError(string message)
        {
            errorLog += message;
            CompleteState = PathCompleteState.Error;
        }

        public uint GetTagPenalty(int tag)
        {
            return tagPenalties != null && tag >= 0 && tag < tagPenalties.Length ? tagPenalties[tag] : 0;
        }

        public bool CanTraverse(GraphNode node)
        {
            return traversalProvider != null
                ? traversalProvider.CanTraverse(this, node)
                : DefaultITraversalProvider.CanTraverse(this, node);
        }

        public uint GetTraversalCost(GraphNode node)
        {
            return traversalProvider != null
                ? traversalProvider.GetTraversalCost(this, node)
                : DefaultITraversalProvider.GetTraversalCost(this, node);
        }

        public float GetTotalLength()
        {
            var length = 0f;
            for (var i = 1; i < vectorPath.Count; i++) length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return length;
        }

        /// <summary>Paths are not pooled here; claims are only counted.</summary>
        public void Claim(object o)
        {
            _claimed.Add(o);
        }

        public void Release(object o, bool silent = false)
        {
            _claimed.Remove(o);
        }

        /// <summary>Calculates the path now if it is still queued, and runs its callbacks.</summary>
        public void BlockUntilCalculated()
        {
            AstarPath.BlockUntilCalculated(this);
        }

        /// <summary>Runs the search; sets CompleteState, path and vectorPath.</summary>
        internal abstract void Calculate();
    }

    /// <summary>
    /// A path from one point to another.
    /// </summary>
    public class ABPath : Path
    {
        public Vector3 originalStartPoint;
        public Vector3 originalEndPoint;

        /// <summary>The start and end moved onto their nodes.</summary>
        public Vector3 startPoint;
        public Vector3 endPoint;

        public GraphNode startNode;
        public GraphNode endNode;

        /// <summary>When the end cannot be reached, end at the reachable node closest to it (CompleteState Partial).</summary>
        public bool calculatePartial;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath
            {
                originalStartPoint = start,
                originalEndPoint = end,
                startPoint = start,
                endPoint = end,
                callback = callback,
            };
        }

        internal override void Calculate()
        {
            path.Clear();
            vectorPath.Clear();
            var active = AstarPath.active;
            if (active == null)
            {
                FailWithError("No AstarPath object in the scene");
                return;
            }

            var constraint = nnConstraint ?? PathNNConstraint.Default;
            var start = active.GetNearest(originalStartPoint, constraint);
            startNode = start.node;
            if (startNode == null)
            {
                FailWithError("Couldn't find a node close to the start point");
                return;
            }

            startPoint = start.position;
            (constraint as PathNNConstraint)?.SetStart(startNode);
            var end = active.GetNearest(originalEndPoint, constraint);
            endNode = end.node;
            if (endNode == null)
            {
                FailWithError("Couldn't find a node close to the end point");
                return;
            }

            endPoint = end.position;
            if (!startNode.Walkable)
            {
                FailWithError("The node closest to the start point is not walkable");
                return;
            }

            if (!CanTraverse(startNode))
            {
                FailWithError("The node closest to the start point could not be traversed");
                return;
            }

            var graph = startNode.graph as GridGraph;
            if (graph == null || endNode.graph != graph || (!calculatePartial && startNode.Area != endNode.Area))
            {
                FailWithError("There is no valid path to the target");
                return;
            }

            var reached = graph.Search(this, (GridNode) startNode, (GridNode) endNode, calculatePartial, path);
            if (path.Count == 0)
            {
                FailWithError("Searched all reachable nodes, but could not find the target");
                return;
            }

            foreach (var node in path) vectorPath.Add((Vector3) node.position);
            if (!reached)
            {
                endNode = path[path.Count - 1];
                endPoint = (Vector3) endNode.position;
            }

            CompleteState = reached ? PathCompleteState.Complete : PathCompleteState.Partial;
        }
    }
}
