/*
 * Grid graph that marks nodes walkable by ground type, gives each node a clearance radius, and
 * casts lines across the grid node by node. RecalculateCell first rejects nodes whose map ground
 * does not match the type set through SetWalkableOn. It then measures the distance to nearby
 * ground blockers and runs the graph's height and collision checks under a lock. The Linecast
 * overloads all forward to the five-argument one, which moves both ends into graph space, clips
 * them to the grid, and steps through neighbouring nodes until it reaches the end node or finds a
 * missing connection.
 */
using System.Collections.Generic;
using System.Linq;
using Placeables;
using UnityEngine;
using Utils;

namespace Pathfinding {
    public class ZallaraGridGraph : GridGraph, IRaycastableGraph {
        private MutableContexts.WalkableOn _walkableOn;
        /// <summary>
        /// Shared result buffer for OverlapCircleNonAlloc; at most 30 colliders are read per node.
        /// </summary>
        private readonly Collider2D[] _collisions = new Collider2D[30];
        /// <summary>
        /// Guards _collisions and the collision checks, which every RecalculateCell call shares.
        /// </summary>
        private readonly object _localLock = new object();

        public void SetWalkableOn(MutableContexts.WalkableOn walkableOn) {
            this._walkableOn = walkableOn;
        }

        public override void RecalculateCell(int x, int z, bool resetPenalties = true, bool resetTags = true) {
            // Nodes are stored row by row: x 3 and z 2 in a grid of width 10 give index 23.
            GridNode node = nodes[z * width + x];
            node.position = GraphPointToWorld(x, z, 0);
            // Map rows are counted from the opposite side: with nodeSize 1 and Rows 100, graph row
            // 0 reads map row 99.
            if (Maps.Map.Default != null
                && Maps.Map.Default.GroundMutableMap != null
                && Maps.Map.Default.GroundMutableMap.GetWalkableOn(
                    Maps.Map.Default.GetNode((int) (x * nodeSize), (int) (Maps.Map.Default.Rows - nodeSize - z * nodeSize))
                ) != _walkableOn) {
                // Wrong ground type: the node is unwalkable and the collision checks are skipped.
                node.Walkable = false;
                node.WalkableErosion = false;
                return;
            }

            var walkable = false;
            RaycastHit res;
            lock (_localLock) {
                var vector3 = collision.CheckHeight((Vector3) node.position, out res, out walkable);
                // «Максимальный» радиус, если рядом нет объектов, мешающих области
                node.Radius = 1f;
                // Radius starts at 1 and shrinks when a nearby ground blocker is hit closer than
                // the current value.
                var count = Physics2D.OverlapCircleNonAlloc(vector3, 1.5f, _collisions, Mask.GroundBlock.GetMask());
                for (var i = 0; i < count; i++) {
                    // Casts toward each blocker's transform position, up to 2 units.
                    var raycastHit2D = Physics2D.Raycast(vector3, _collisions[i].transform.position - vector3, 2,
                        Mask.GroundBlock.GetMask());
                    if (raycastHit2D.collider != null) {
                        // A hit 0.7 away makes the radius 0.8, because 0.1 is added.
                        var radius = Vector2.Distance(raycastHit2D.point, vector3);
                        if (radius < node.Radius) {
                            node.Radius = radius + .1f;
                        }
                    }
                }

                // The height check can move the node, so the position is written back before the
                // collision check uses it.
                node.position = (Int3) vector3;
                node.Walkable = walkable && collision.Check((Vector3) node.position);
                node.WalkableErosion = node.Walkable;
            }
        }


        public bool Linecast(Vector3 from, Vector3 to) {
            GraphHitInfo hit;
            return this.Linecast(from, to, null, out hit);
        }

        public bool Linecast(Vector3 from, Vector3 to, GraphNode hint) {
            GraphHitInfo hit;
            return this.Linecast(from, to, hint, out hit);
        }

        public bool Linecast(Vector3 from, Vector3 to, GraphNode hint, out GraphHitInfo hit) {
            return this.Linecast(from, to, hint, out hit, null);
        }

        /// <summary>
        /// The z component of the 2D cross product, whose sign tells which side of a the vector b
        /// lies on: (1, 0) and (0, 1) give 1.
        /// </summary>
        static protected float CrossMagnitude(Vector2 a, Vector2 b) {
            return a.x * b.y - b.x * a.y;
        }

        /// <summary>
        /// Clips segment a-b to the rectangle from 0 to width on X and 0 to depth on Z. If both
        /// ends are inside, the segment is returned unchanged. Otherwise the edges are tested in
        /// order c00, c01, c11, c10; where the segment crosses an edge, a moves to the crossing
        /// point when it is not right of or on that edge, and b moves in the other case. If no edge
        /// is crossed, the method returns false with zeroed outputs.
        /// </summary>
        protected bool ClipLineSegmentToBounds(Vector3 a, Vector3 b, out Vector3 outA, out Vector3 outB) {
            if (a.x < 0 || a.z < 0 || a.x > this.width || a.z > this.depth ||
                b.x < 0 || b.z < 0 || b.x > this.width || b.z > this.depth) {
                var c00 = new Vector3(0, 0, 0);
                var c01 = new Vector3(0, 0, this.depth);
                var c11 = new Vector3(this.width, 0, this.depth);
                var c10 = new Vector3(this.width, 0, 0);

                var numIntersections = 0;
                bool intersects;
                var intersection = VectorMath.SegmentIntersectionPointXZ(a, b, c00, c01, out intersects);
                if (intersects) {
                    numIntersections++;

                    if (!VectorMath.RightOrColinearXZ(c00, c01, a)) {
                        a = intersection;
                    } else {
                        b = intersection;
                    }
                }

                intersection = VectorMath.SegmentIntersectionPointXZ(a, b, c01, c11, out intersects);
                if (intersects) {
                    numIntersections++;
                    if (!VectorMath.RightOrColinearXZ(c01, c11, a)) {
                        a = intersection;
                    } else {
                        b = intersection;
                    }
                }

                intersection = VectorMath.SegmentIntersectionPointXZ(a, b, c11, c10, out intersects);
                if (intersects) {
                    numIntersections++;
                    if (!VectorMath.RightOrColinearXZ(c11, c10, a)) {
                        a = intersection;
                    } else {
                        b = intersection;
                    }
                }

                intersection = VectorMath.SegmentIntersectionPointXZ(a, b, c10, c00, out intersects);
                if (intersects) {
                    numIntersections++;
                    if (!VectorMath.RightOrColinearXZ(c10, c00, a)) {
                        a = intersection;
                    } else {
                        b = intersection;
                    }
                }

                if (numIntersections == 0) {
                    outA = Vector3.zero;
                    outB = Vector3.zero;
                    return false;
                }
            }

            outA = a;
            outB = b;
            return true;
        }

        public bool Linecast(Vector3 from, Vector3 to, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace) {
            hit = new GraphHitInfo();

            hit.origin = from;

            // Converts to graph space, where the grid spans 0 to width on X and 0 to depth on Z.
            var from2D = this.transform.InverseTransform(from);
            var to2D = this.transform.InverseTransform(to);

            // A segment wholly outside the grid reports no hit.
            if (!this.ClipLineSegmentToBounds(from2D, to2D, out from2D, out to2D)) {
                return false;
            }


            // Nearest nodes are looked up without constraints, so unwalkable nodes can be
            // returned.
            var fromNode = this.GetNearest(transform.Transform(from2D), NNConstraint.None).node as GridNodeBase;
            var toNode = this.GetNearest(transform.Transform(to2D), NNConstraint.None).node as GridNodeBase;

            // Starting on an unwalkable node counts as a hit at the clipped start point.
            if (fromNode != null && !fromNode.Walkable) {
                hit.node = fromNode;
                hit.point = transform.Transform(from2D);
                hit.tangentOrigin = hit.point;
                return true;
            }



            // Offset by half a node
            var fromPos = new Vector2(from2D.x - 0.5f, from2D.z - 0.5f);
            // Node centres sit at half-integers in graph space, so subtracting 0.5 puts them on
            // the integer grid coordinates compared below.
            var toPos = new Vector2(to2D.x - 0.5f, to2D.z - 0.5f);

            if (fromNode == null || toNode == null) {
                hit.node = null;
                hit.point = from;
                // This error cannot be ignored
                return true;
            }

            // sign points one cell along each axis the line travels: dir (3, -2) gives sign (1,
            // -1).
            var dir = toPos - fromPos;
            var sign = new Vector2(
                Mathf.Sign(dir.x),
                Mathf.Sign(dir.y)
            );
            // Half the cross product of dir and sign; added to the per-node cross product below,
            // it tests the node corner that lies toward sign.
            var normalDot = CrossMagnitude(dir, sign) * 0.5f;

            int firstDir;
            int secondDir;

            // Picks the two directions the walk may step in. With x and z both non-negative,
            // offsetBits is 0, giving 1 and 2. With x negative and z non-negative it is 1, giving
            // 2 and 3. With z negative and x non-negative it is 3, giving 0 and 1. With both
            // negative it is 2, giving 3 and 0.
            var offsetBits = (dir.y >= 0 ? 0 : 3) ^ (dir.x >= 0 ? 0 : 1);
            firstDir = (offsetBits + 1) & 3;
            secondDir = (offsetBits + 2) & 3;

            var current = fromNode;
            // Each pass moves to one neighbour, so the loop ends on reaching the end node or at
            // the first missing neighbour.
            while (current.NodeInGridIndex != toNode.NodeInGridIndex) {
                if (trace != null) {
                    trace.Add(current);
                }

                var currentProjected = new Vector2(current.XCoordinateInGrid, current.ZCoordinateInGrid);

                // dot(rhs, (currentProjected + sign*0.5) - fromPos)
                // rhs = dir - skew(sign)
                var dot = CrossMagnitude(dir, currentProjected - fromPos);
                // Because the cross product is linear, val equals cross(dir, current + sign * 0.5
                // - fromPos), so the side of the line on which the node's forward corner lies
                // decides which of the two directions to take.
                var val = dot + normalDot;
                var val1 = val < 0 ? secondDir : firstDir;
                var neighbour = current.GetNeighbourAlongDirection(val1);

                // A missing neighbour in that direction ends the walk with a hit on the edge
                // between the current node and that neighbour.
                if (neighbour != null) {
                    current = neighbour as GridNodeBase;
                } else {
                    // The edge lies half a node from the current centre in the step direction and
                    // runs along the other axis.
                    var coordinateChange = new Vector2(neighbourXOffsets[val1], neighbourZOffsets[val1]) * 0.5f;
                    var edgeStart = currentProjected + coordinateChange;
                    Vector2 edgeDir;

                    if (neighbourXOffsets[val1] == 0) {
                        edgeDir = new Vector2(1, 0);
                    } else {
                        edgeDir = new Vector2(0, 1);
                    }

                    var intersectionPoint = VectorMath.LineIntersectionPoint(edgeStart, edgeStart + edgeDir, fromPos,
                        toPos);
                    var intersectionPointProj = this.transform.InverseTransform((Vector3) current.position);
                    // Adds back the half-node offset and takes the height from the current node.
                    var intersectionPoint3D = new Vector3(intersectionPoint.x + .5f, intersectionPointProj.y,
                        intersectionPoint.y + .5f);
                    var edgeStart3D = new Vector3(edgeStart.x + .5f, intersectionPointProj.y, edgeStart.y + .5f);

                    // Hit point, edge start and edge direction are converted back to world space.
                    hit.point = this.transform.Transform(intersectionPoint3D);
                    hit.tangentOrigin = this.transform.Transform(edgeStart3D);
                    hit.tangent = this.transform.TransformVector(new Vector3(edgeDir.x, 0, edgeDir.y));
                    hit.node = current;
                    return true;
                }
            }

            if (trace != null) {
                trace.Add(current);
            }

            // Reaching the end node means the line is clear.
            if (current == toNode) {
                return false;
            }

            hit.point = (Vector3) current.position;
            hit.tangentOrigin = hit.point;
            return true;
        }
    }
}
