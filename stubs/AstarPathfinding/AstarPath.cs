// Stand-in for the A* Pathfinding plug-in: the scene object (AstarPath), its graph list (AstarData)
// and graph updates (GraphUpdateObject).
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// The pathfinding object of a scene. Awake makes it AstarPath.active. Graphs are added through
/// data.AddGraph and built with Scan. Path requests and graph updates are queued; Update applies the
/// queued graph updates, then calculates the queued paths and calls their callbacks, so a callback
/// never runs inside StartPath.
/// </summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();

    /// <summary>Nearest-node queries with constrainDistance look no farther than this, in world units.</summary>
    public float maxNearestNodeDistance = 100f;

    /// <summary>Scan the graphs present at Awake.</summary>
    public bool scanOnStartup = true;

    public bool isScanning { get; private set; }

    private readonly List<Path> _pathQueue = new List<Path>();
    private readonly List<KeyValuePair<GraphUpdateObject, Bounds>> _updateQueue =
        new List<KeyValuePair<GraphUpdateObject, Bounds>>();

    public NavGraph[] graphs => data.graphs;

    public bool IsAnyGraphUpdateQueued => _updateQueue.Count > 0;

    private void Awake()
    {
        active = this;
        if (scanOnStartup && data.graphs.Length > 0) Scan();
    }

    private void OnDestroy()
    {
        if (active == this) active = null;
    }

    private void Update()
    {
        FlushGraphUpdates();
        ProcessPaths();
    }

    /// <summary>Builds every graph anew, then the connected areas.</summary>
    public void Scan()
    {
        isScanning = true;
        foreach (var graph in data.graphs) graph?.ScanInternal();
        isScanning = false;
        data.FloodFill();
    }

    public void Scan(NavGraph graph)
    {
        graph.ScanInternal();
        data.FloodFill();
    }

    /// <summary>Queues an update; it is applied by FlushGraphUpdates or in the next Update.</summary>
    public void UpdateGraphs(GraphUpdateObject update)
    {
        // The bounds are copied now, since callers reuse the same object.
        _updateQueue.Add(new KeyValuePair<GraphUpdateObject, Bounds>(update, update.bounds));
    }

    public void UpdateGraphs(Bounds bounds)
    {
        UpdateGraphs(new GraphUpdateObject(bounds));
    }

    /// <summary>Applies the queued graph updates now, then refreshes the connected areas.</summary>
    public void FlushGraphUpdates()
    {
        if (_updateQueue.Count == 0) return;
        var updates = _updateQueue.ToArray();
        _updateQueue.Clear();
        foreach (var update in updates)
        {
            for (var i = 0; i < data.graphs.Length; i++)
            {
                var graph = data.graphs[i];
                if (graph != null && (update.Key.graphMask >> i & 1) != 0) graph.UpdateArea(update.Key, update.Value);
            }
        }

        data.FloodFill();
    }

    public NNInfo GetNearest(Vector3 position)
    {
        return GetNearest(position, NNConstraint.None);
    }

    /// <summary>The nearest suitable node over all graphs the constraint allows.</summary>
    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        var best = new NNInfo(null, position);
        var bestSqr = float.PositiveInfinity;
        for (var i = 0; i < data.graphs.Length; i++)
        {
            var graph = data.graphs[i];
            if (graph == null || (constraint != null && !constraint.SuitableGraph(i, graph))) continue;
            var info = graph.GetNearest(position, constraint);
            if (info.node == null) continue;
            var sqr = (info.position - position).sqrMagnitude;
            if (sqr < bestSqr)
            {
                bestSqr = sqr;
                best = info;
            }
        }

        return best;
    }

    /// <summary>Queues a path; it is calculated in the next Update of AstarPath.active.</summary>
    public static void StartPath(Path path, bool pushToFront = false)
    {
        if (active == null)
        {
            Debug.LogError("There is no AstarPath object in the scene or it has not been initialized yet");
            return;
        }

        path.PipelineState = PathState.PathQueue;
        if (pushToFront) active._pathQueue.Insert(0, path);
        else active._pathQueue.Add(path);
    }

    /// <summary>Calculates a queued path now and calls its callbacks.</summary>
    public static void BlockUntilCalculated(Path path)
    {
        if (active == null || !active._pathQueue.Remove(path)) return;
        active.FlushGraphUpdates();
        active.CalculateAndReturn(path);
    }

    private void ProcessPaths()
    {
        // Paths started by callbacks wait for the next Update.
        var paths = _pathQueue.ToArray();
        _pathQueue.Clear();
        foreach (var path in paths) CalculateAndReturn(path);
    }

    private void CalculateAndReturn(Path path)
    {
        path.PipelineState = PathState.Processing;
        if (path.CompleteState == PathCompleteState.NotCalculated) path.Calculate();
        path.PipelineState = PathState.Returned;
        try
        {
            path.callback?.Invoke(path);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}

namespace Pathfinding
{
    /// <summary>
    /// The graphs of the scene. A removed graph leaves an empty (null) slot, which the next
    /// AddGraph takes.
    /// </summary>
    [Serializable]
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        /// <summary>The first grid graph.</summary>
        public GridGraph gridGraph => (GridGraph) FindGraphOfType(typeof(GridGraph));

        public NavGraph AddGraph(Type type)
        {
            if (!typeof(NavGraph).IsAssignableFrom(type)) throw new ArgumentException(type + " is not a graph type");
            var graph = (NavGraph) Activator.CreateInstance(type);
            var slot = Array.IndexOf(graphs, null);
            if (slot < 0)
            {
                slot = graphs.Length;
                Array.Resize(ref graphs, slot + 1);
            }

            graph.graphIndex = (uint) slot;
            graphs[slot] = graph;
            return graph;
        }

        public T AddGraph<T>() where T : NavGraph
        {
            return (T) AddGraph(typeof(T));
        }

        public bool RemoveGraph(NavGraph graph)
        {
            var slot = graph == null ? -1 : Array.IndexOf(graphs, graph);
            if (slot < 0) return false;
            graphs[slot] = null;
            return true;
        }

        public NavGraph FindGraphOfType(Type type)
        {
            foreach (var graph in graphs)
            {
                if (graph != null && type.IsInstanceOfType(graph)) return graph;
            }

            return null;
        }

        public int GetGraphIndex(NavGraph graph)
        {
            return Array.IndexOf(graphs, graph);
        }

        public static NavGraph GetGraph(GraphNode node)
        {
            return node?.graph;
        }

        /// <summary>
        /// Gives every set of walkable nodes that reach each other their own Area (from 1);
        /// unwalkable nodes get 0.
        /// </summary>
        public void FloodFill()
        {
            foreach (var graph in graphs) graph?.GetNodes(node => node.Area = 0);
            uint area = 0;
            var stack = new Stack<GraphNode>();
            Action<GraphNode> visit = null;
            visit = other =>
            {
                if (other.Area != 0 || !other.Walkable) return;
                other.Area = area;
                stack.Push(other);
            };
            foreach (var graph in graphs)
            {
                graph?.GetNodes(node =>
                {
                    if (node.Area != 0 || !node.Walkable) return;
                    area++;
                    visit(node);
                    while (stack.Count > 0) stack.Pop().GetConnections(visit);
                });
            }
        }
    }

    /// <summary>
    /// A change to the graphs within bounds: re-read walkability from physics (updatePhysics),
    /// and/or set walkability, add penalty or set a tag on the nodes inside.
    /// </summary>
    public class GraphUpdateObject
    {
        public Bounds bounds;
        public bool requiresFloodFill = true;
        public bool updatePhysics = true;
        public bool resetPenaltyOnPhysics = true;
        public bool modifyWalkability;
        public bool setWalkability;
        public int addPenalty;
        public bool modifyTag;
        public int setTag;

        /// <summary>Bit i set: graph i is updated.</summary>
        public int graphMask = -1;

        public GraphUpdateObject()
        {
        }

        public GraphUpdateObject(Bounds b)
        {
            bounds = b;
        }

        public virtual void Apply(GraphNode node)
        {
            node.Penalty = (uint) (node.Penalty + addPenalty);
            if (modifyWalkability) node.Walkable = setWalkability;
            if (modifyTag) node.Tag = (uint) setTag;
        }
    }
}
