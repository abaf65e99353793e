/*
 * Holds one node of a hand-built waypoint graph: each waypoint keeps a serialized list of the
 * waypoints it links to. Links are one-way until Mirror adds the reverse link on every neighbour.
 * OnValidate removes duplicate entries, and the gizmos draw the node and its outgoing links.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public class Waypoint : MonoBehaviour
    {
        [SerializeField]
        protected List<Waypoint> m_Connections = new List<Waypoint>();

        public virtual List<Waypoint> Connections => m_Connections;
        public Waypoint this[int index] => m_Connections[index];

        /// <summary>
        /// Adds this waypoint to each neighbour's list where it is missing, so every outgoing link
        /// also exists in reverse; no links are removed.
        /// </summary>
        public void Mirror()
        {
            foreach (var waypoint in m_Connections)
            {
                if (!waypoint.Connections.Contains(this))
                {
                    waypoint.Connections.Add(this);
                }
            }
        }

        private void OnValidate()
        {
            m_Connections = m_Connections.Distinct().ToList();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(gameObject.transform.position, 1.0f);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(gameObject.transform.position, 1.0f);
            foreach (var connection in m_Connections)
            {
                Gizmos.DrawLine(gameObject.transform.position, connection.transform.position);
            }
        }
    }
}
