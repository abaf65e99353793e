// Stand-in for the Unity engine: the world-space shape of a 2D collider, and the geometry the 2D queries need.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A collider's shape in world space, taken from its transform when the physics world syncs:
    /// either a circle or a closed polygon (boxes are four-point polygons; polygons may be concave).
    /// </summary>
    internal sealed class Shape2D
    {
        /// <summary>
        /// Shape2D holds only a circle or a single closed polygon. Unity 2D physics also has
        /// capsule and edge shapes, and an edge is an open line, so neither has a form here.
        /// </summary>
        public bool IsCircle;
        public float Cx;
        public float Cy;
        public float Radius;
        public Vector2[] Points = new Vector2[4];
        public int Count;
        public float Z;
        public float MinX;
        public float MinY;
        public float MaxX;
        public float MaxY;

        public void SetCircle(float cx, float cy, float radius, float z)
        {
            IsCircle = true;
            Cx = cx;
            Cy = cy;
            Radius = radius;
            Count = 0;
            Z = z;
            MinX = cx - radius;
            MaxX = cx + radius;
            MinY = cy - radius;
            MaxY = cy + radius;
        }

        /// <summary>Starts a polygon of count points; fill Points[0..count) and call FinishPolygon.</summary>
        public void BeginPolygon(int count, float z)
        {
            IsCircle = false;
            if (Points.Length < count) Points = new Vector2[count];
            Count = count;
            Z = z;
        }

        public void FinishPolygon()
        {
            if (Count == 0)
            {
                MinX = MinY = MaxX = MaxY = 0f;
                Cx = Cy = 0f;
                return;
            }
            MinX = MaxX = Points[0].x;
            MinY = MaxY = Points[0].y;
            for (var i = 0; i < Count; i++)
            {
                var p = Points[i];
                if (p.x < MinX) MinX = p.x;
                if (p.x > MaxX) MaxX = p.x;
                if (p.y < MinY) MinY = p.y;
                if (p.y > MaxY) MaxY = p.y;
            }
            Cx = (MinX + MaxX) * 0.5f;
            Cy = (MinY + MaxY) * 0.5f;
        }

        public bool AabbOverlaps(float minX, float minY, float maxX, float maxY)
        {
            return MinX <= maxX && MaxX >= minX && MinY <= maxY && MaxY >= minY;
        }

        public bool ContainsPoint(float px, float py)
        {
            if (px < MinX || px > MaxX || py < MinY || py > MaxY) return false;
            if (IsCircle)
            {
                var dx = px - Cx;
                var dy = py - Cy;
                return dx * dx + dy * dy <= Radius * Radius;
            }
            return Geometry2D.PolygonContains(Points, Count, px, py);
        }

        public bool OverlapsCircle(float cx, float cy, float r)
        {
            if (cx + r < MinX || cx - r > MaxX || cy + r < MinY || cy - r > MaxY) return false;
            if (IsCircle)
            {
                var dx = cx - Cx;
                var dy = cy - Cy;
                var rr = r + Radius;
                return dx * dx + dy * dy <= rr * rr;
            }
            return Geometry2D.PolygonOverlapsCircle(Points, Count, cx, cy, r);
        }

        /// <summary>Overlap with the capsule around segment a-b of radius r.</summary>
        public bool OverlapsCapsule(Vector2 a, Vector2 b, float r)
        {
            if (Math.Max(a.x, b.x) + r < MinX || Math.Min(a.x, b.x) - r > MaxX
                || Math.Max(a.y, b.y) + r < MinY || Math.Min(a.y, b.y) - r > MaxY)
            {
                return false;
            }
            if (IsCircle)
            {
                var q = Geometry2D.ClosestOnSegment(a, b, Cx, Cy);
                var dx = q.x - Cx;
                var dy = q.y - Cy;
                var rr = r + Radius;
                return dx * dx + dy * dy <= rr * rr;
            }
            if (Count == 0) return false;
            if (Geometry2D.PolygonContains(Points, Count, a.x, a.y)) return true;
            for (int i = 0, j = Count - 1; i < Count; j = i++)
            {
                if (Geometry2D.SegmentsDistanceSq(a, b, Points[j], Points[i]) <= r * r) return true;
            }
            return false;
        }

        public bool OverlapsPolygon(Vector2[] points, int count)
        {
            if (IsCircle) return Geometry2D.PolygonOverlapsCircle(points, count, Cx, Cy, Radius);
            return Geometry2D.PolygonsOverlap(Points, Count, points, count);
        }

        public bool Overlaps(Shape2D other)
        {
            if (!AabbOverlaps(other.MinX, other.MinY, other.MaxX, other.MaxY)) return false;
            if (other.IsCircle) return OverlapsCircle(other.Cx, other.Cy, other.Radius);
            return OverlapsPolygon(other.Points, other.Count);
        }

        /// <summary>The point of the shape's outline nearest to (px, py).</summary>
        public Vector2 ClosestOutlinePoint(float px, float py)
        {
            if (IsCircle)
            {
                var dx = px - Cx;
                var dy = py - Cy;
                var len = (float)Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-7f) return new Vector2(Cx + Radius, Cy);
                return new Vector2(Cx + dx / len * Radius, Cy + dy / len * Radius);
            }
            var best = new Vector2(px, py);
            var bestDist = float.PositiveInfinity;
            for (int i = 0, j = Count - 1; i < Count; j = i++)
            {
                var q = Geometry2D.ClosestOnSegment(Points[j], Points[i], px, py);
                var dx = q.x - px;
                var dy = q.y - py;
                var d = dx * dx + dy * dy;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = q;
                }
            }
            return best;
        }

        /// <summary>
        /// Sweeps a circle of the given radius (0 for a ray) from (ox, oy) along the unit direction
        /// (dx, dy) up to maxDistance. Returns false when the shape is not reached. A start already
        /// inside the shape gives distance 0 unless startInside is false, then the shape is skipped.
        /// </summary>
        public bool Cast(float ox, float oy, float dx, float dy, float radius, float maxDistance, bool startInside,
            out float distance, out Vector2 point, out Vector2 normal)
        {
            distance = 0f;
            point = default;
            normal = default;
            var overlapping = radius > 0f ? OverlapsCircle(ox, oy, radius) : ContainsPoint(ox, oy);
            if (overlapping)
            {
                if (!startInside) return false;
                normal = new Vector2(-dx, -dy);
                point = radius > 0f ? ClosestOutlinePoint(ox, oy) : new Vector2(ox, oy);
                return true;
            }
            if (dx == 0f && dy == 0f) return false;

            var best = float.PositiveInfinity;
            var bestNormal = default(Vector2);
            if (IsCircle)
            {
                if (Geometry2D.RayCircle(ox, oy, dx, dy, Cx, Cy, Radius + radius, out var t))
                {
                    best = t;
                }
            }
            else
            {
                for (int i = 0, j = Count - 1; i < Count; j = i++)
                {
                    var a = Points[j];
                    var b = Points[i];
                    var ex = b.x - a.x;
                    var ey = b.y - a.y;
                    var elen = (float)Math.Sqrt(ex * ex + ey * ey);
                    if (elen < 1e-9f)
                    {
                        if (radius > 0f && Geometry2D.RayCircle(ox, oy, dx, dy, a.x, a.y, radius, out var tp) && tp < best)
                        {
                            best = tp;
                        }
                        continue;
                    }
                    // The edge's normal that faces the ray.
                    var nx = ey / elen;
                    var ny = -ex / elen;
                    if (nx * dx + ny * dy > 0f)
                    {
                        nx = -nx;
                        ny = -ny;
                    }
                    if (Geometry2D.RaySegment(ox, oy, dx, dy, a.x + nx * radius, a.y + ny * radius,
                            b.x + nx * radius, b.y + ny * radius, out var ts) && ts < best)
                    {
                        best = ts;
                        bestNormal = new Vector2(nx, ny);
                    }
                    if (radius > 0f && Geometry2D.RayCircle(ox, oy, dx, dy, a.x, a.y, radius, out var tc) && tc < best)
                    {
                        best = tc;
                        bestNormal = default;
                    }
                }
            }
            if (best > maxDistance || float.IsPositiveInfinity(best)) return false;

            distance = best;
            var cx = ox + dx * best;
            var cy = oy + dy * best;
            if (radius > 0f)
            {
                point = ClosestOutlinePoint(cx, cy);
                var nx = cx - point.x;
                var ny = cy - point.y;
                var len = (float)Math.Sqrt(nx * nx + ny * ny);
                normal = len > 1e-7f ? new Vector2(nx / len, ny / len) : new Vector2(-dx, -dy);
            }
            else
            {
                point = new Vector2(cx, cy);
                if (IsCircle)
                {
                    normal = new Vector2((cx - Cx) / Radius, (cy - Cy) / Radius);
                }
                else
                {
                    normal = bestNormal;
                }
            }
            return true;
        }
    }

    internal static class Geometry2D
    {
        /// <summary>Even-odd test, so concave outlines work too.</summary>
        public static bool PolygonContains(Vector2[] pts, int count, float px, float py)
        {
            // Unity splits a concave PolygonCollider2D path into convex pieces. This stub instead
            // tests the whole outline at once with the even-odd rule.
            var inside = false;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                var a = pts[i];
                var b = pts[j];
                if ((a.y > py) != (b.y > py))
                {
                    var x = a.x + (py - a.y) * (b.x - a.x) / (b.y - a.y);
                    if (px < x) inside = !inside;
                }
            }
            return inside;
        }

        public static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, float px, float py)
        {
            var ex = b.x - a.x;
            var ey = b.y - a.y;
            var lenSq = ex * ex + ey * ey;
            if (lenSq < 1e-12f) return a;
            var t = ((px - a.x) * ex + (py - a.y) * ey) / lenSq;
            if (t < 0f) t = 0f;
            else if (t > 1f) t = 1f;
            return new Vector2(a.x + ex * t, a.y + ey * t);
        }

        public static bool PolygonOverlapsCircle(Vector2[] pts, int count, float cx, float cy, float r)
        {
            if (count == 0) return false;
            if (PolygonContains(pts, count, cx, cy)) return true;
            var rr = r * r;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                var q = ClosestOnSegment(pts[j], pts[i], cx, cy);
                var dx = q.x - cx;
                var dy = q.y - cy;
                if (dx * dx + dy * dy <= rr) return true;
            }
            return false;
        }

        public static bool PolygonsOverlap(Vector2[] a, int na, Vector2[] b, int nb)
        {
            if (na == 0 || nb == 0) return false;
            for (int i = 0, j = na - 1; i < na; j = i++)
            {
                for (int k = 0, l = nb - 1; k < nb; l = k++)
                {
                    if (SegmentsIntersect(a[j], a[i], b[l], b[k])) return true;
                }
            }
            return PolygonContains(b, nb, a[0].x, a[0].y) || PolygonContains(a, na, b[0].x, b[0].y);
        }

        private static float Cross(float ax, float ay, float bx, float by) => ax * by - ay * bx;

        public static bool SegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            var d1 = Cross(q2.x - q1.x, q2.y - q1.y, p1.x - q1.x, p1.y - q1.y);
            var d2 = Cross(q2.x - q1.x, q2.y - q1.y, p2.x - q1.x, p2.y - q1.y);
            var d3 = Cross(p2.x - p1.x, p2.y - p1.y, q1.x - p1.x, q1.y - p1.y);
            var d4 = Cross(p2.x - p1.x, p2.y - p1.y, q2.x - p1.x, q2.y - p1.y);
            if (((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f)))
            {
                return true;
            }
            return (d1 == 0f && OnSegment(q1, q2, p1)) || (d2 == 0f && OnSegment(q1, q2, p2))
                || (d3 == 0f && OnSegment(p1, p2, q1)) || (d4 == 0f && OnSegment(p1, p2, q2));
        }

        public static float SegmentsDistanceSq(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            if (SegmentsIntersect(p1, p2, q1, q2)) return 0f;
            var best = DistanceSq(ClosestOnSegment(q1, q2, p1.x, p1.y), p1);
            best = Math.Min(best, DistanceSq(ClosestOnSegment(q1, q2, p2.x, p2.y), p2));
            best = Math.Min(best, DistanceSq(ClosestOnSegment(p1, p2, q1.x, q1.y), q1));
            return Math.Min(best, DistanceSq(ClosestOnSegment(p1, p2, q2.x, q2.y), q2));
        }

        private static float DistanceSq(Vector2 a, Vector2 b)
        {
            var dx = a.x - b.x;
            var dy = a.y - b.y;
            return dx * dx + dy * dy;
        }

        private static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            return p.x >= Math.Min(a.x, b.x) && p.x <= Math.Max(a.x, b.x)
                && p.y >= Math.Min(a.y, b.y) && p.y <= Math.Max(a.y, b.y);
        }

        /// <summary>Smallest t >= 0 where the ray (unit direction) meets the circle's outline.</summary>
        public static bool RayCircle(float ox, float oy, float dx, float dy, float cx, float cy, float r, out float t)
        {
            t = 0f;
            var mx = ox - cx;
            var my = oy - cy;
            var b = mx * dx + my * dy;
            var c = mx * mx + my * my - r * r;
            if (c > 0f && b > 0f) return false;
            var disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) t = 0f;
            return true;
        }

        /// <summary>Distance t >= 0 along the ray (unit direction) to the segment a-b.</summary>
        public static bool RaySegment(float ox, float oy, float dx, float dy, float ax, float ay, float bx, float by, out float t)
        {
            t = 0f;
            var ex = bx - ax;
            var ey = by - ay;
            var denom = Cross(dx, dy, ex, ey);
            if (Math.Abs(denom) < 1e-12f) return false;
            var wx = ax - ox;
            var wy = ay - oy;
            var tr = Cross(wx, wy, ex, ey) / denom;
            var s = Cross(wx, wy, dx, dy) / denom;
            if (tr < 0f || s < 0f || s > 1f) return false;
            t = tr;
            return true;
        }
    }
}
