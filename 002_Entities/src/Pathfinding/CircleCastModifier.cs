using Entities.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Pathfinding
{
    // This modifier shortens the path by attempting to simplify it by circle-casting collider to position on the path points
    // If successful, recursive casting always from the first path point, the valfirst one is removed
    // Radius of the circle is equal to Collision Soft Distance
    
    [Serializable]
    [RequireComponent(typeof(Seeker))]
    public class CircleCastModifier : MonoModifier
    {
        private Vector3 _startPoint;
        /// <summary>
        /// Sets this modifier's place in the order the Seeker applies its modifiers.
        /// </summary>
        public override int Order { get { return 40; } }

        public override void Apply (Path p) {
            Apply(p, 0, p.vectorPath.Count - 1);
        }
        
        public void Apply(Path p, int startIndex, int count = 0)
        {
            var graph = AstarPath.active.data.graphs[0];
            var lastWaypointInfo = graph.GetNearest(p.vectorPath.Last());
            _startPoint = p.vectorPath[0];

            // A count of 0 or one past the end is clamped to the last index of the path.
            if (count == 0 || count >= p.vectorPath.Count)
            {
                count = p.vectorPath.Count - 1;
            }
            
            Apply(p.vectorPath, startIndex, count);
        }

        public void Apply(List<Vector3> points, int startIndex = 0, int count = 0)
        {
            if (count == 0)
            {
                count = points.Count - 1;
            }
            
            if (points.Count < 2 || startIndex < 0)
            {
                return;
            }

            // When the whole span is clear, the list is cut to the first and the end point, which
            // drops everything after count as well.
            if (ValidateLine(points[startIndex], points[count]))
            {
                // Resolve always the same 09.01.2019 -- STRANGELY NOT UPDATED AND FIXED
                var first = points[0];
                var last = points[count];
                points.Clear();
                points.Add(first);
                points.Add(last);
                
                return;
            }


            
            // From 0 to 0 to 1 to 2 to 3 to 4 -- we clear points, cause we go to the same point from different positions, so the first and second are the same
            for (var k = 0; k < 1; k++)
            {
                // Cos Enumerables are crap!
                var i = startIndex;
                // Removes the middle point of each triple whose ends can see each other, and
                // retries from the same index; count shrinks with each removal.
                while(i < count - 2)
                {
                    // Get next and next next points
                    var point = points[i];
                    var nextPoint = points[i + 2];
                    
                    if (ValidateLine(point, nextPoint))
                    {
                        // We remove element - we can do this because we return new path
                        points.RemoveAt(i+1);
                        count--;
                        continue;
                    }
                    
                    
                    i++;
                }
            }
        }

        public bool ValidateLine(Vector3 from, Vector3 to)
        {
            GraphNode nodeFrom = AstarPath.active.GetNearest(from).node;
            GraphNode nodeTo = AstarPath.active.GetNearest(to).node;

            var nodeFromGraph = AstarData.GetGraph(nodeFrom);
            var nodeToGraph = AstarData.GetGraph(nodeTo);

            // If other end is behind with graph - objects in between doesn't count
            if (nodeFromGraph != nodeToGraph)
            {
                return false;
            }
            // We cast a circle with radius of our collision soft distance
            var hardDistance = GetComponent<Placeables.Base>().CollisionSoftDistance();
            
            // This is the direction in which we check that collision
            var direction = (to - from).normalized;
            
            // Determine which mask to choose first - startPoint is current unit position
            var checkMask = Utils.Mask.GroundBlock.GetMask();
            // Within 4 of the path start every ground layer blocks, and farther out only ground
            // blockers do, so nearby units count only close to the unit.
            if (Vector2.Distance(_startPoint, from) < 4)
            {
                checkMask = Mask.GroundAny.GetMask();
            }
            
            // The cast radius is the soft collision distance plus a 0.15 margin.
            RaycastHit2D circlecast = Physics2D.CircleCast(from, hardDistance + 0.15f , direction, Vector2.Distance(to, from), checkMask);
            
            // We hit something!
            if (circlecast.collider != null)
            {
                return false;
            }
            
            // Now check linecast - not dependent on size of unit we send
            if (nodeFromGraph != null)
            {
                IRaycastableGraph ray = nodeFromGraph as IRaycastableGraph;
                if (ray != null)
                {
                    // After a clear circle cast, the graph linecast must also find no obstruction
                    // for the line to be valid.
                    return !ray.Linecast(from, to, nodeFrom);
                }
            }

            return true;
        }
    }
}
