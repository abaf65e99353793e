/*
 * Holds an ordered list of waypoints, as built by WaypointGraph.GetPath, together with their
 * positions as 2D points; the points are built on first read.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class WaypointPath
{
    protected float m_Length;
    protected List<Waypoint> m_Nodes = new List<Waypoint>();
    private List<Vector2> _points = new List<Vector2>();

    public virtual List<Waypoint> nodes => m_Nodes;

    public List<Vector2> Points
    {
        get
        {
            // The points are built once, when first read with nodes present, and dropping z; nodes
            // added after that are not reflected, while an empty path rebuilds on every read.
            if (_points.Count == 0)
            {
                foreach (var node in nodes)
                {
                    _points.Add(node.transform.position);
                }
            }

            return _points;
        }
    }

    public virtual float Length => m_Length;
}
