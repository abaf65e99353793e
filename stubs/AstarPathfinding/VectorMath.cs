// Stand-in for the A* Pathfinding plug-in: the vector helpers the scripts use.
using UnityEngine;

namespace Pathfinding
{
    public static class VectorMath
    {
        /// <summary>
        /// True when p lies right of the line a→b, or on it, looking down on the XZ plane.
        /// </summary>
        public static bool RightOrColinearXZ(Vector3 a, Vector3 b, Vector3 p)
        {
            return (b.x - a.x) * (p.z - a.z) - (p.x - a.x) * (b.z - a.z) <= 0;
        }

        public static bool RightXZ(Vector3 a, Vector3 b, Vector3 p)
        {
            return (b.x - a.x) * (p.z - a.z) - (p.x - a.x) * (b.z - a.z) < -float.Epsilon;
        }

        /// <summary>
        /// The crossing of the segments start1-end1 and start2-end2 on the XZ plane, as a point on the
        /// first segment. intersects is false, and start1 is returned, when they do not cross.
        /// </summary>
        public static Vector3 SegmentIntersectionPointXZ(Vector3 start1, Vector3 end1, Vector3 start2, Vector3 end2,
            out bool intersects)
        {
            var d1 = end1 - start1;
            var d2 = end2 - start2;
            var den = d1.x * d2.z - d1.z * d2.x;
            if (den == 0)
            {
                intersects = false;
                return start1;
            }

            var u = (d2.x * (start1.z - start2.z) - d2.z * (start1.x - start2.x)) / den;
            var v = (d1.x * (start1.z - start2.z) - d1.z * (start1.x - start2.x)) / den;
            if (u < 0 || u > 1 || v < 0 || v > 1)
            {
                intersects = false;
                return start1;
            }

            intersects = true;
            return start1 + d1 * u;
        }

        /// <summary>
        /// The crossing of the infinite lines through start1-end1 and start2-end2.
        /// </summary>
        public static Vector2 LineIntersectionPoint(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2,
            out bool intersects)
        {
            var d1 = end1 - start1;
            var d2 = end2 - start2;
            var den = d1.x * d2.y - d1.y * d2.x;
            if (den == 0)
            {
                intersects = false;
                return start1;
            }

            var u = (d2.x * (start1.y - start2.y) - d2.y * (start1.x - start2.x)) / den;
            intersects = true;
            return start1 + d1 * u;
        }

        public static Vector2 LineIntersectionPoint(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2)
        {
            bool intersects;
            return LineIntersectionPoint(start1, end1, start2, end2, out intersects);
        }
    }
}
