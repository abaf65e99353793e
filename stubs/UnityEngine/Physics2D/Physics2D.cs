// Stand-in for the Unity engine: UnityEngine.Physics2D, the 2D queries and the physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CapsuleDirection2D
    {
        Vertical = 0,
        Horizontal = 1
    }

    /// <summary>
    /// 2D queries over the registered colliders' world shapes, and the step that moves bodies and
    /// reports trigger and collision contacts. Shapes are taken from the transforms when the world
    /// syncs: at each step, at the first query of a frame, and for colliders created or changed since.
    /// </summary>
    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;
        /// <summary>When true every query first re-reads all transforms (slower, always current).</summary>
        public static bool autoSyncTransforms { get; set; }
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        private const float CellSize = 4f;
        private const int MaxCellsPerCollider = 256;

        private static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        private static readonly List<Collider2D> s_dirty = new List<Collider2D>();
        private static readonly HashSet<Collider2D> s_dirtySet = new HashSet<Collider2D>(ReferenceEqualityComparer.Instance);
        private static readonly List<Rigidbody2D> s_bodies = new List<Rigidbody2D>();
        private static readonly Dictionary<long, List<Collider2D>> s_cells = new Dictionary<long, List<Collider2D>>();
        private static readonly List<Collider2D> s_big = new List<Collider2D>();
        private static bool s_needFullSync = true;
        private static int s_syncedFrame = int.MinValue;
        private static int s_stamp;
        private static float s_worldMinX, s_worldMinY, s_worldMaxX, s_worldMaxY;

        private static readonly List<Collider2D> s_candidates = new List<Collider2D>();
        private static readonly List<Collider2D> s_found = new List<Collider2D>();
        private static readonly List<RaycastHit2D> s_hits = new List<RaycastHit2D>();
        private static readonly Vector2[] s_box = new Vector2[4];

        private static readonly Comparison<Collider2D> s_byDepth = (a, b) =>
        {
            var c = a.Shape.Z.CompareTo(b.Shape.Z);
            return c != 0 ? c : a.Serial.CompareTo(b.Serial);
        };

        private static readonly Comparison<RaycastHit2D> s_byDistance = (a, b) =>
        {
            var c = a.distance.CompareTo(b.distance);
            return c != 0 ? c : a.collider.Serial.CompareTo(b.collider.Serial);
        };

        // ---- registry ----

        internal static void Register(Collider2D collider)
        {
            s_colliders.Add(collider);
            MarkDirty(collider);
        }

        internal static void RegisterBody(Rigidbody2D body)
        {
            s_bodies.Add(body);
        }

        internal static void MarkDirty(Collider2D collider)
        {
            if (s_dirtySet.Add(collider)) s_dirty.Add(collider);
        }

        /// <summary>Re-reads one collider's shape from its transform now.</summary>
        internal static void RefreshShape(Collider2D collider)
        {
            if (!HasGameObject(collider)) return;
            collider.BuildShape();
            collider.ShapeBuilt = true;
            if (collider.InHash)
            {
                RemoveFromHash(collider);
                AddToHash(collider);
            }
        }

        /// <summary>Host helper: forgets every collider, body and contact (for a fresh world).</summary>
        internal static void ResetAll()
        {
            s_colliders.Clear();
            s_dirty.Clear();
            s_dirtySet.Clear();
            s_bodies.Clear();
            s_cells.Clear();
            s_big.Clear();
            s_contacts.Clear();
            s_nextContacts.Clear();
            s_needFullSync = true;
            queriesHitTriggers = true;
            queriesStartInColliders = true;
            autoSyncTransforms = false;
            gravity = new Vector2(0f, -9.81f);
        }

        /// <summary>Reads every collider's transform again, so queries see the current positions.</summary>
        public static void SyncTransforms()
        {
            FullSync();
        }

        private static bool HasGameObject(Collider2D c)
        {
            if (c == null) return false;
            return c.gameObject != null;
        }

        private static void EnsureSynced()
        {
            // A new frame forces a full sync in this stub, so moved transforms reach queries at
            // the first query of each frame. Unity, with autoSyncTransforms off, picks them up
            // only at the next simulation step or a SyncTransforms call.
            if (autoSyncTransforms || s_needFullSync || Time.frameCount != s_syncedFrame)
            {
                FullSync();
                return;
            }
            if (s_dirty.Count == 0) return;
            for (var i = 0; i < s_dirty.Count; i++)
            {
                var c = s_dirty[i];
                if (c.InHash) RemoveFromHash(c);
                if (!HasGameObject(c)) continue;
                c.BuildShape();
                c.ShapeBuilt = true;
                c.Body = FindBody(c);
                AddToHash(c);
                GrowWorld(c.Shape);
            }
            s_dirty.Clear();
            s_dirtySet.Clear();
        }

        private static void FullSync()
        {
            foreach (var list in s_cells.Values) list.Clear();
            s_big.Clear();
            s_worldMinX = s_worldMinY = float.PositiveInfinity;
            s_worldMaxX = s_worldMaxY = float.NegativeInfinity;
            var kept = 0;
            for (var i = 0; i < s_colliders.Count; i++)
            {
                var c = s_colliders[i];
                c.InHash = false;
                if (c == null) continue;
                s_colliders[kept++] = c;
                if (c.gameObject == null) continue;
                c.BuildShape();
                c.ShapeBuilt = true;
                c.Body = FindBody(c);
                AddToHash(c);
                GrowWorld(c.Shape);
            }
            s_colliders.RemoveRange(kept, s_colliders.Count - kept);
            s_dirty.Clear();
            s_dirtySet.Clear();
            s_needFullSync = false;
            s_syncedFrame = Time.frameCount;
        }

        private static Rigidbody2D FindBody(Collider2D c)
        {
            var body = c.GetComponentInParent<Rigidbody2D>();
            return body != null ? body : null;
        }

        private static void GrowWorld(Shape2D s)
        {
            if (s.MinX < s_worldMinX) s_worldMinX = s.MinX;
            if (s.MinY < s_worldMinY) s_worldMinY = s.MinY;
            if (s.MaxX > s_worldMaxX) s_worldMaxX = s.MaxX;
            if (s.MaxY > s_worldMaxY) s_worldMaxY = s.MaxY;
        }

        // ---- spatial hash ----

        private static int Cell(float v)
        {
            var f = Math.Floor(v / CellSize);
            if (f < -1e8) return -100000000;
            if (f > 1e8) return 100000000;
            return (int)f;
        }

        private static long Key(int x, int y) => ((long)x << 32) ^ (uint)y;

        private static bool IsFinite(float v) => !float.IsNaN(v) && !float.IsInfinity(v);

        private static void AddToHash(Collider2D c)
        {
            var s = c.Shape;
            c.InHash = true;
            if (!IsFinite(s.MinX) || !IsFinite(s.MinY) || !IsFinite(s.MaxX) || !IsFinite(s.MaxY))
            {
                c.InBigList = true;
                s_big.Add(c);
                return;
            }
            int x0 = Cell(s.MinX), y0 = Cell(s.MinY), x1 = Cell(s.MaxX), y1 = Cell(s.MaxY);
            if ((long)(x1 - x0 + 1) * (y1 - y0 + 1) > MaxCellsPerCollider)
            {
                c.InBigList = true;
                s_big.Add(c);
                return;
            }
            c.InBigList = false;
            c.CellX0 = x0;
            c.CellY0 = y0;
            c.CellX1 = x1;
            c.CellY1 = y1;
            for (var x = x0; x <= x1; x++)
            {
                for (var y = y0; y <= y1; y++)
                {
                    var key = Key(x, y);
                    if (!s_cells.TryGetValue(key, out var list))
                    {
                        list = new List<Collider2D>();
                        s_cells.Add(key, list);
                    }
                    list.Add(c);
                }
            }
        }

        private static void RemoveFromHash(Collider2D c)
        {
            c.InHash = false;
            if (c.InBigList)
            {
                RemoveReference(s_big, c);
                return;
            }
            for (var x = c.CellX0; x <= c.CellX1; x++)
            {
                for (var y = c.CellY0; y <= c.CellY1; y++)
                {
                    if (s_cells.TryGetValue(Key(x, y), out var list)) RemoveReference(list, c);
                }
            }
        }

        private static void RemoveReference(List<Collider2D> list, Collider2D c)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], c))
                {
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>Colliders in the hash whose bounds meet the box (each once).</summary>
        private static void Gather(float minX, float minY, float maxX, float maxY, List<Collider2D> into)
        {
            into.Clear();
            var stamp = ++s_stamp;
            var cellCount = IsFinite(minX) && IsFinite(minY) && IsFinite(maxX) && IsFinite(maxY)
                ? ((long)Cell(maxX) - Cell(minX) + 1) * ((long)Cell(maxY) - Cell(minY) + 1)
                : long.MaxValue;
            if (cellCount > s_colliders.Count + 16)
            {
                for (var i = 0; i < s_colliders.Count; i++)
                {
                    var c = s_colliders[i];
                    if (c.InHash && c.Shape.AabbOverlaps(minX, minY, maxX, maxY)) into.Add(c);
                }
                return;
            }
            int x0 = Cell(minX), y0 = Cell(minY), x1 = Cell(maxX), y1 = Cell(maxY);
            for (var x = x0; x <= x1; x++)
            {
                for (var y = y0; y <= y1; y++)
                {
                    if (!s_cells.TryGetValue(Key(x, y), out var list)) continue;
                    for (var i = 0; i < list.Count; i++)
                    {
                        var c = list[i];
                        if (c.QueryStamp == stamp) continue;
                        c.QueryStamp = stamp;
                        if (c.Shape.AabbOverlaps(minX, minY, maxX, maxY)) into.Add(c);
                    }
                }
            }
            for (var i = 0; i < s_big.Count; i++)
            {
                var c = s_big[i];
                if (c.Shape.AabbOverlaps(minX, minY, maxX, maxY)) into.Add(c);
            }
        }

        /// <summary>Whether a query with this mask and depth range sees the collider now (prefabs, held outside the scenes, are never seen).</summary>
        private static bool Accepts(Collider2D c, int layerMask, float minDepth, float maxDepth)
        {
            if (!queriesHitTriggers && c.isTrigger) return false;
            var z = c.Shape.Z;
            if (z < minDepth || z > maxDepth) return false;
            if (c == null || !c.enabled) return false;
            var go = c.gameObject;
            if (go == null || go.IsAsset || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) return false;
            var body = c.Body;
            return body == null || body.simulated;
        }

        // ---- overlap queries ----

        private static void FindInBox(float minX, float minY, float maxX, float maxY, int layerMask, float minDepth, float maxDepth)
        {
            EnsureSynced();
            Gather(minX, minY, maxX, maxY, s_candidates);
            s_found.Clear();
            for (var i = 0; i < s_candidates.Count; i++)
            {
                var c = s_candidates[i];
                if (Accepts(c, layerMask, minDepth, maxDepth)) s_found.Add(c);
            }
        }

        private static void FindPoint(Vector2 point, int layerMask, float minDepth, float maxDepth)
        {
            FindInBox(point.x, point.y, point.x, point.y, layerMask, minDepth, maxDepth);
            var kept = 0;
            for (var i = 0; i < s_found.Count; i++)
            {
                if (s_found[i].Shape.ContainsPoint(point.x, point.y)) s_found[kept++] = s_found[i];
            }
            KeepFound(kept);
        }

        private static void FindCircle(Vector2 point, float radius, int layerMask, float minDepth, float maxDepth)
        {
            FindInBox(point.x - radius, point.y - radius, point.x + radius, point.y + radius, layerMask, minDepth, maxDepth);
            var kept = 0;
            for (var i = 0; i < s_found.Count; i++)
            {
                if (s_found[i].Shape.OverlapsCircle(point.x, point.y, radius)) s_found[kept++] = s_found[i];
            }
            KeepFound(kept);
        }

        private static void FindBox(Vector2 point, Vector2 size, float angle, int layerMask, float minDepth, float maxDepth)
        {
            var rad = angle * (float)(Math.PI / 180.0);
            var cos = (float)Math.Cos(rad);
            var sin = (float)Math.Sin(rad);
            var hx = Math.Abs(size.x) * 0.5f;
            var hy = Math.Abs(size.y) * 0.5f;
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            for (var i = 0; i < 4; i++)
            {
                var lx = i == 0 || i == 3 ? -hx : hx;
                var ly = i < 2 ? -hy : hy;
                var p = new Vector2(point.x + lx * cos - ly * sin, point.y + lx * sin + ly * cos);
                s_box[i] = p;
                minX = Math.Min(minX, p.x);
                minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x);
                maxY = Math.Max(maxY, p.y);
            }
            FindInBox(minX, minY, maxX, maxY, layerMask, minDepth, maxDepth);
            var kept = 0;
            for (var i = 0; i < s_found.Count; i++)
            {
                if (s_found[i].Shape.OverlapsPolygon(s_box, 4)) s_found[kept++] = s_found[i];
            }
            KeepFound(kept);
        }

        /// <summary>Keeps the first count found colliders, ordered by z as the engine returns them.</summary>
        private static void KeepFound(int count)
        {
            s_found.RemoveRange(count, s_found.Count - count);
            if (count > 1) s_found.Sort(s_byDepth);
        }

        private static Collider2D FirstFound() => s_found.Count > 0 ? s_found[0] : null;

        private static int CopyFound(Collider2D[] results)
        {
            var n = Math.Min(results.Length, s_found.Count);
            for (var i = 0; i < n; i++) results[i] = s_found[i];
            return n;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindPoint(point, layerMask, minDepth, maxDepth);
            return FirstFound();
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindPoint(point, layerMask, minDepth, maxDepth);
            return s_found.ToArray();
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindPoint(point, layerMask, minDepth, maxDepth);
            return CopyFound(results);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindCircle(point, radius, layerMask, minDepth, maxDepth);
            return FirstFound();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindCircle(point, radius, layerMask, minDepth, maxDepth);
            return s_found.ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindCircle(point, radius, layerMask, minDepth, maxDepth);
            return CopyFound(results);
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindBox(point, size, angle, layerMask, minDepth, maxDepth);
            return FirstFound();
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindBox(point, size, angle, layerMask, minDepth, maxDepth);
            return s_found.ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindBox(point, size, angle, layerMask, minDepth, maxDepth);
            return CopyFound(results);
        }

        /// <summary>The axis-aligned rectangle with corners pointA and pointB.</summary>
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindBox((pointA + pointB) * 0.5f, pointB - pointA, 0f, layerMask, minDepth, maxDepth);
            return FirstFound();
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindBox((pointA + pointB) * 0.5f, pointB - pointA, 0f, layerMask, minDepth, maxDepth);
            return s_found.ToArray();
        }

        /// <summary>
        /// A capsule of the given size: along its direction the ends are half-circles of the other side's
        /// width; when the direction's side is the shorter one it is a circle. Angle turns it (degrees).
        /// </summary>
        private static void FindCapsule(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle,
            int layerMask, float minDepth, float maxDepth)
        {
            var along = Math.Abs(direction == CapsuleDirection2D.Vertical ? size.y : size.x);
            var across = Math.Abs(direction == CapsuleDirection2D.Vertical ? size.x : size.y);
            var radius = across * 0.5f;
            var half = Math.Max(0f, (along - across) * 0.5f);
            var rad = angle * (float)(Math.PI / 180.0);
            float ax = direction == CapsuleDirection2D.Vertical ? 0f : 1f;
            float ay = direction == CapsuleDirection2D.Vertical ? 1f : 0f;
            var cos = (float)Math.Cos(rad);
            var sin = (float)Math.Sin(rad);
            var ux = (ax * cos - ay * sin) * half;
            var uy = (ax * sin + ay * cos) * half;
            var a = new Vector2(point.x - ux, point.y - uy);
            var b = new Vector2(point.x + ux, point.y + uy);
            FindInBox(Math.Min(a.x, b.x) - radius, Math.Min(a.y, b.y) - radius, Math.Max(a.x, b.x) + radius,
                Math.Max(a.y, b.y) + radius, layerMask, minDepth, maxDepth);
            var kept = 0;
            for (var i = 0; i < s_found.Count; i++)
            {
                if (s_found[i].Shape.OverlapsCapsule(a, b, radius)) s_found[kept++] = s_found[i];
            }
            KeepFound(kept);
        }

        public static Collider2D OverlapCapsule(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindCapsule(point, size, direction, angle, layerMask, minDepth, maxDepth);
            return FirstFound();
        }

        public static Collider2D[] OverlapCapsuleAll(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            FindCapsule(point, size, direction, angle, layerMask, minDepth, maxDepth);
            return s_found.ToArray();
        }

        public static int OverlapCapsuleNonAlloc(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle,
            Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity,
            float maxDepth = float.PositiveInfinity)
        {
            FindCapsule(point, size, direction, angle, layerMask, minDepth, maxDepth);
            return CopyFound(results);
        }

        // ---- casts ----

        /// <summary>Fills s_hits with the hits of a ray (radius 0) or circle sweep, nearest first.</summary>
        private static void Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask,
            float minDepth, float maxDepth)
        {
            EnsureSynced();
            s_hits.Clear();
            if (radius < 0f) radius = 0f;
            if (float.IsNaN(distance) || distance < 0f) distance = 0f;
            var len = direction.magnitude;
            float dx = 0f, dy = 0f;
            if (len > 1e-12f)
            {
                dx = direction.x / len;
                dy = direction.y / len;
            }
            else
            {
                distance = 0f;
            }
            if (s_colliders.Count == 0 || s_worldMinX > s_worldMaxX) return;

            // An endless ray only needs to reach past the farthest collider.
            var reach = distance;
            if (float.IsPositiveInfinity(reach))
            {
                var fx = Math.Max(Math.Abs(s_worldMinX - origin.x), Math.Abs(s_worldMaxX - origin.x));
                var fy = Math.Max(Math.Abs(s_worldMinY - origin.y), Math.Abs(s_worldMaxY - origin.y));
                reach = (float)Math.Sqrt(fx * fx + fy * fy) + radius + 1f;
            }
            var ex = origin.x + dx * reach;
            var ey = origin.y + dy * reach;
            Gather(Math.Min(origin.x, ex) - radius, Math.Min(origin.y, ey) - radius,
                Math.Max(origin.x, ex) + radius, Math.Max(origin.y, ey) + radius, s_candidates);
            var startInside = queriesStartInColliders;
            for (var i = 0; i < s_candidates.Count; i++)
            {
                var c = s_candidates[i];
                if (!Accepts(c, layerMask, minDepth, maxDepth)) continue;
                if (!c.Shape.Cast(origin.x, origin.y, dx, dy, radius, reach, startInside, out var t, out var point, out var normal))
                {
                    continue;
                }
                var hit = new RaycastHit2D
                {
                    collider = c,
                    point = point,
                    normal = normal,
                    centroid = new Vector2(origin.x + dx * t, origin.y + dy * t),
                    distance = t,
                    fraction = distance > 0f && !float.IsPositiveInfinity(distance) ? t / distance : 0f
                };
                s_hits.Add(hit);
            }
            s_hits.Sort(s_byDistance);
        }

        private static RaycastHit2D FirstHit() => s_hits.Count > 0 ? s_hits[0] : default;

        private static int CopyHits(RaycastHit2D[] results)
        {
            var n = Math.Min(results.Length, s_hits.Count);
            for (var i = 0; i < n; i++) results[i] = s_hits[i];
            return n;
        }

        /// <summary>The nearest hit along the ray; a zero direction finds what contains the origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, 0f, direction, distance, layerMask, minDepth, maxDepth);
            return FirstHit();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, 0f, direction, distance, layerMask, minDepth, maxDepth);
            return s_hits.ToArray();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, 0f, direction, distance, layerMask, minDepth, maxDepth);
            return CopyHits(results);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var delta = end - start;
            Cast(start, 0f, delta, delta.magnitude, layerMask, minDepth, maxDepth);
            return FirstHit();
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth);
            return FirstHit();
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth);
            return s_hits.ToArray();
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth);
            return CopyHits(results);
        }

        /// <summary>
        /// A 3D ray (e.g. from the camera) against the 2D shapes: each collider is met in the plane of its
        /// transform's z, nearest first.
        /// </summary>
        private static void RayIntersect(Ray ray, float distance, int layerMask)
        {
            EnsureSynced();
            s_hits.Clear();
            var o = ray.origin;
            var d = ray.direction;
            if (Math.Abs(d.z) < 1e-9f) return;
            for (var i = 0; i < s_colliders.Count; i++)
            {
                var c = s_colliders[i];
                if (!c.InHash) continue;
                var t = (c.Shape.Z - o.z) / d.z;
                if (t < 0f || t > distance) continue;
                var px = o.x + d.x * t;
                var py = o.y + d.y * t;
                if (!c.Shape.ContainsPoint(px, py)) continue;
                if (!Accepts(c, layerMask, float.NegativeInfinity, float.PositiveInfinity)) continue;
                s_hits.Add(new RaycastHit2D
                {
                    collider = c,
                    point = new Vector2(px, py),
                    normal = Vector2.zero,
                    centroid = new Vector2(px, py),
                    distance = t,
                    fraction = float.IsPositiveInfinity(distance) || distance <= 0f ? 0f : t / distance
                });
            }
            s_hits.Sort(s_byDistance);
        }

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RayIntersect(ray, distance, layerMask);
            return FirstHit();
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RayIntersect(ray, distance, layerMask);
            return s_hits.ToArray();
        }

        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers)
        {
            RayIntersect(ray, distance, layerMask);
            return CopyHits(results);
        }
    }
}
