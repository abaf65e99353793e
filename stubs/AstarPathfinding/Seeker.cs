// Stand-in for the A* Pathfinding plug-in: the Seeker component and path modifiers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Requests paths for its GameObject. When a path returns (in AstarPath's next Update) and has no
    /// error, startEndModifier runs, then the enabled MonoModifiers on the GameObject by Order; then
    /// the callback gets the path, errors included. A new request replaces a pending one, whose
    /// callback then never runs.
    /// </summary>
    public class Seeker : MonoBehaviour
    {
        public StartEndModifier startEndModifier = new StartEndModifier();

        /// <summary>Called for paths started without their own callback.</summary>
        public OnPathDelegate pathCallback;

        /// <summary>Given to paths started from points (StartPath(start, end, ...)).</summary>
        public ITraversalProvider traversalProvider;

        public int graphMask = -1;

        private Path _path;
        private OnPathDelegate _callback;

        public Path GetCurrentPath()
        {
            return _path;
        }

        public bool IsDone()
        {
            return _path == null || _path.IsDone();
        }

        public Path StartPath(Vector3 start, Vector3 end)
        {
            return StartPath(start, end, null);
        }

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            var path = ABPath.Construct(start, end);
            path.traversalProvider = traversalProvider;
            path.nnConstraint.graphMask = graphMask;
            return StartPath(path, callback);
        }

        public Path StartPath(Path p, OnPathDelegate callback = null)
        {
            if (_path != null && !_path.IsDone()) _path.FailWithError("Canceled by a newer request of the Seeker");
            _path = p;
            _callback = callback ?? pathCallback;
            p.callback += OnPathComplete;
            AstarPath.StartPath(p);
            return p;
        }

        /// <summary>The pending path's callback will not run.</summary>
        public void CancelCurrentPathRequest(bool pool = true)
        {
            if (_path != null && !_path.IsDone()) _path.FailWithError("Canceled by script (Seeker.CancelCurrentPathRequest)");
            _path = null;
            _callback = null;
        }

        /// <summary>Runs startEndModifier, then the enabled modifiers on this GameObject by Order.</summary>
        public void RunModifiers(Path p)
        {
            startEndModifier.Apply(p);
            foreach (var modifier in GetComponents<MonoModifier>().Where(m => m.enabled).OrderBy(m => m.Order))
            {
                modifier.Apply(p);
            }
        }

        private void OnPathComplete(Path p)
        {
            if (p != _path || this == null) return;
            if (!p.error && p.vectorPath.Count > 0) RunModifiers(p);
            var callback = _callback;
            _callback = null;
            callback?.Invoke(p);
        }
    }

    /// <summary>
    /// A component that changes a path after it is calculated; the Seeker on the same GameObject
    /// applies the enabled ones, lowest Order first.
    /// </summary>
    public abstract class MonoModifier : MonoBehaviour
    {
        public abstract int Order { get; }

        public abstract void Apply(Path path);
    }

    /// <summary>
    /// Sets the first and last points of the path, which are node centres after the search.
    /// </summary>
    [Serializable]
    public class StartEndModifier
    {
        public enum Exactness
        {
            /// <summary>The node's centre.</summary>
            SnapToNode,
            /// <summary>The point that was asked for.</summary>
            Original,
            /// <summary>The asked-for point moved onto the node (for grids, as ClosestOnNode).</summary>
            Interpolate,
            /// <summary>The asked-for point moved onto the node.</summary>
            ClosestOnNode,
            /// <summary>As ClosestOnNode.</summary>
            NodeConnection
        }

        public Exactness exactStartPoint = Exactness.ClosestOnNode;
        public Exactness exactEndPoint = Exactness.ClosestOnNode;

        /// <summary>Add the points instead of replacing the first and last.</summary>
        public bool addPoints;

        public int Order => 0;

        public void Apply(Path p)
        {
            var path = p as ABPath;
            if (path == null || path.vectorPath.Count == 0) return;
            if (path.vectorPath.Count == 1 && !addPoints) path.vectorPath.Add(path.vectorPath[0]);
            var start = Point(exactStartPoint, path.vectorPath[0], path.originalStartPoint, path.startPoint);
            // A partial path ends short of the asked-for point, so Original falls back to the node.
            var end = Point(exactEndPoint, path.vectorPath[path.vectorPath.Count - 1],
                path.CompleteState == PathCompleteState.Partial ? path.endPoint : path.originalEndPoint, path.endPoint);
            if (addPoints)
            {
                if (exactStartPoint != Exactness.SnapToNode) path.vectorPath.Insert(0, start);
                if (exactEndPoint != Exactness.SnapToNode) path.vectorPath.Add(end);
            }
            else
            {
                path.vectorPath[0] = start;
                path.vectorPath[path.vectorPath.Count - 1] = end;
            }
        }

        private static Vector3 Point(Exactness exactness, Vector3 node, Vector3 original, Vector3 onNode)
        {
            switch (exactness)
            {
                case Exactness.SnapToNode:
                    return node;
                case Exactness.Original:
                    return original;
                default:
                    return onNode;
            }
        }
    }

    /// <summary>
    /// Rounds the corners of a path: splits it into short segments, then pulls each inner point
    /// toward the middle of its neighbours, a few times. The ends stay put.
    /// </summary>
    public class SimpleSmoothModifier : MonoModifier
    {
        public bool uniformLength = true;
        public float maxSegmentLength = 2f;
        public int subdivisions = 2;
        public int iterations = 2;
        public float strength = 0.5f;

        public override int Order => 50;

        public override void Apply(Path p)
        {
            var points = p.vectorPath;
            if (points == null || points.Count <= 2) return;
            var result = new List<Vector3> { points[0] };
            for (var i = 1; i < points.Count; i++)
            {
                var a = points[i - 1];
                var b = points[i];
                var pieces = uniformLength
                    ? Math.Max(1, (int) Math.Ceiling(Vector3.Distance(a, b) / Math.Max(0.01f, maxSegmentLength)))
                    : 1 << Math.Max(0, subdivisions);
                for (var j = 1; j <= pieces; j++) result.Add(Vector3.Lerp(a, b, (float) j / pieces));
            }

            for (var iteration = 0; iteration < iterations; iteration++)
            {
                var previous = result[0];
                for (var i = 1; i < result.Count - 1; i++)
                {
                    var current = result[i];
                    result[i] = Vector3.Lerp(current, (previous + result[i + 1]) * 0.5f, strength);
                    previous = current;
                }
            }

            points.Clear();
            points.AddRange(result);
        }
    }
}
