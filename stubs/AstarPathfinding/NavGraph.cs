// Stand-in for the A* Pathfinding plug-in: the graph base class, nearest-node results, raycastable graphs
// and the graph-to-world transform.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class NavGraph
    {
        public string name;

        /// <summary>Index of this graph in AstarData.graphs.</summary>
        public uint graphIndex;

        public bool drawGizmos = true;

        public abstract void GetNodes(Action<GraphNode> action);

        /// <summary>
        /// The node nearest to position that the constraint accepts (any node when constraint is
        /// null), with the point on it closest to position.
        /// </summary>
        public abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint = null);

        /// <summary>Scans this graph alone (through AstarPath.active, which then refreshes the areas).</summary>
        public void Scan()
        {
            AstarPath.active.Scan(this);
        }

        /// <summary>Builds the nodes anew.</summary>
        protected internal abstract void ScanInternal();

        /// <summary>Re-evaluates the nodes inside the update's bounds (the bounds as they were when queued).</summary>
        protected internal abstract void UpdateArea(GraphUpdateObject update, Bounds bounds);
    }

    public struct NNInfo
    {
        public GraphNode node;

        /// <summary>The queried point moved onto the node.</summary>
        public Vector3 position;

        public NNInfo(GraphNode node, Vector3 position)
        {
            this.node = node;
            this.position = position;
        }

        public static explicit operator GraphNode(NNInfo info) => info.node;
        public static explicit operator Vector3(NNInfo info) => info.position;
    }

    public struct GraphHitInfo
    {
        public Vector3 origin;
        public Vector3 point;
        public GraphNode node;
        public Vector3 tangentOrigin;
        public Vector3 tangent;

        public float distance => (point - origin).magnitude;
    }

    /// <summary>
    /// A graph that can tell whether a straight line over it is free. Linecast returns true on a hit.
    /// </summary>
    public interface IRaycastableGraph
    {
        bool Linecast(Vector3 start, Vector3 end);
        bool Linecast(Vector3 start, Vector3 end, GraphNode hint);
        bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);
        bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace);
    }

    /// <summary>
    /// Maps graph space to world space: an origin plus three orthogonal axes (rotation and scale).
    /// In a grid graph one graph unit along x or z is one node.
    /// </summary>
    public class GraphTransform
    {
        private readonly Vector3 _origin;
        private readonly Vector3 _axisX;
        private readonly Vector3 _axisY;
        private readonly Vector3 _axisZ;

        public GraphTransform(Vector3 origin, Vector3 axisX, Vector3 axisY, Vector3 axisZ)
        {
            _origin = origin;
            _axisX = axisX;
            _axisY = axisY;
            _axisZ = axisZ;
        }

        public Vector3 Transform(Vector3 point)
        {
            return _origin + TransformVector(point);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return _axisX * vector.x + _axisY * vector.y + _axisZ * vector.z;
        }

        public Vector3 InverseTransform(Vector3 point)
        {
            return InverseTransformVector(point - _origin);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return new Vector3(Project(vector, _axisX), Project(vector, _axisY), Project(vector, _axisZ));
        }

        private static float Project(Vector3 v, Vector3 axis)
        {
            var sqr = axis.x * axis.x + axis.y * axis.y + axis.z * axis.z;
            return sqr == 0 ? 0 : (v.x * axis.x + v.y * axis.y + v.z * axis.z) / sqr;
        }

        /// <summary>
        /// Rotates v by Euler angles in degrees the way the engine does: about z, then x, then y.
        /// </summary>
        public static Vector3 Rotate(Vector3 euler, Vector3 v)
        {
            double x = v.x, y = v.y, z = v.z;
            double a = euler.z * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            (x, y) = (x * c - y * s, x * s + y * c);
            a = euler.x * Math.PI / 180;
            c = Math.Cos(a);
            s = Math.Sin(a);
            (y, z) = (y * c - z * s, y * s + z * c);
            a = euler.y * Math.PI / 180;
            c = Math.Cos(a);
            s = Math.Sin(a);
            (x, z) = (x * c + z * s, -x * s + z * c);
            return new Vector3((float) x, (float) y, (float) z);
        }
    }
}
