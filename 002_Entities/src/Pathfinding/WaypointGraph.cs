/*
 * Finds shortest routes over the waypoints listed in m_Nodes using Dijkstra's algorithm, with the
 * straight-line distance between transforms as the edge cost. Default finds a graph in the scene
 * on first use and caches it. GetPath relaxes the edges from start until end is taken from the
 * queue, then follows parent links back to build a WaypointPath ordered from start to end. The
 * returned path stays empty when end cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public class WaypointGraph : MonoBehaviour
    {
        private static WaypointGraph _default;
        [SerializeField]
        protected List<Waypoint> m_Nodes = new List<Waypoint>();

        public static WaypointGraph Default
        {
            get
            {
                if (_default == null)
                {
                    // The scene is searched only while the cache compares equal to null; a
                    // destroyed graph also compares equal to null in Unity, so it is searched
                    // again.
                    _default = FindObjectOfType<WaypointGraph>();
                }

                return _default;
            }
        }

        public virtual List<Waypoint> Nodes => m_Nodes;

        public virtual global::WaypointPath GetPath(Waypoint start, Waypoint end)
        {
            if (start == null || end == null)
            {
                throw new ArgumentNullException();
            }

            var path = new global::WaypointPath();

            // A route from a node to itself is that single node.
            if (start == end)
            {
                path.nodes.Add(start);
                return path;
            }

            var unvisited = new List<Waypoint>();
            var parents = new Dictionary<Waypoint, Waypoint>();
            var distances = new Dictionary<Waypoint, float>();

            // start and every connection reached during the search must be in m_Nodes, because
            // distances is indexed with them and holds only these keys; every node starts at
            // float.MaxValue, meaning not reached yet.
            for (int i = 0; i < m_Nodes.Count; i++)
            {
                var waypoint = m_Nodes[i];
                unvisited.Add(waypoint);
                distances.Add(waypoint, float.MaxValue);
            }

            distances[start] = 0;

            while (unvisited.Count != 0)
            {
                // The whole list is sorted again on every pass so the closest unvisited node is
                // taken next; unreachable nodes keep MaxValue and are taken last.
                unvisited = unvisited.OrderBy(delegate(Waypoint node) { return distances[node]; }).ToList();
                var current = unvisited[0];
                unvisited.Remove(current);

                if (current == end)
                {
                    // end with no parent was never reached from start, so the path is left empty.
                    if (!parents.ContainsKey(current))
                    {
                        break;
                    }

                    // Walks the parent links backwards, inserting each node at the front; start
                    // has no parent entry, so the loop stops there and the line after it adds
                    // start.
                    while (parents.ContainsKey(current))
                    {
                        path.nodes.Insert(0, current);
                        if (parents[current] == current)
                        {
                            break;
                        }
                        current = parents[current];
                    }

                    path.nodes.Insert(0, current);
                    break;
                }

                foreach (var neighbour in current.Connections)
                {
                    // Example: current is at distance 2 and the neighbour is 3 units away, so the
                    // candidate is 5; it replaces the neighbour's distance and parent only if that
                    // distance is larger.
                    var pathLength = distances[current] +
                                     Vector3.Distance(current.transform.position, neighbour.transform.position);

                    if (pathLength < distances[neighbour])
                    {
                        distances[neighbour] = pathLength;
                        parents[neighbour] = current;
                    }
                }
            }

            return path;
        }
    }
}
