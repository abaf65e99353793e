// Stand-in for the Unity engine: UnityEngine.Collider2D, the base of the 2D collider shapes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 2D collider. It registers itself with Physics2D when created; its world shape is taken from
    /// the transform (position, lossy scale, z rotation) each time the physics world syncs.
    /// </summary>
    public class Collider2D : Behaviour
    {
        private static int s_nextSerial;

        // The physics world's own state for this collider: not copied by Instantiate (each clone has its own shape).
        [NonSerialized] internal readonly int Serial;
        [NonSerialized] internal readonly Shape2D Shape = new Shape2D();
        [NonSerialized] internal bool ShapeBuilt;
        [NonSerialized] internal int QueryStamp;
        [NonSerialized] internal bool InHash;
        [NonSerialized] internal bool InBigList;
        [NonSerialized] internal int CellX0;
        [NonSerialized] internal int CellY0;
        [NonSerialized] internal int CellX1;
        [NonSerialized] internal int CellY1;
        [NonSerialized] internal Rigidbody2D Body;

        private Vector2 _offset;
        private bool _isTrigger;

        public Collider2D()
        {
            Serial = ++s_nextSerial;
            Physics2D.Register(this);
        }

        public Vector2 offset
        {
            get => _offset;
            set
            {
                _offset = value;
                Physics2D.MarkDirty(this);
            }
        }

        public bool isTrigger
        {
            get => _isTrigger;
            set => _isTrigger = value;
        }

        public float density { get; set; } = 1f;
        public bool usedByEffector { get; set; }
        public bool usedByComposite { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                var body = GetComponentInParent<Rigidbody2D>();
                return body != null ? body : null;
            }
        }

        /// <summary>World-space bounds of the shape, taken from the transform now.</summary>
        public Bounds bounds
        {
            get
            {
                Physics2D.RefreshShape(this);
                var s = Shape;
                return new Bounds(new Vector3((s.MinX + s.MaxX) * 0.5f, (s.MinY + s.MaxY) * 0.5f, s.Z),
                    new Vector3(s.MaxX - s.MinX, s.MaxY - s.MinY, 0f));
            }
        }

        /// <summary>Fills Shape from the transform; each collider type writes its own outline.</summary>
        internal virtual void BuildShape()
        {
            var t = transform;
            var p = t.position;
            Shape.SetCircle(p.x, p.y, 0f, p.z);
        }

        /// <summary>The transform's 2D placement: position, lossy scale and z rotation (cos, sin).</summary>
        internal void GetPlacement(out Vector3 position, out float scaleX, out float scaleY, out float cos, out float sin)
        {
            var t = transform;
            position = t.position;
            var scale = t.lossyScale;
            scaleX = scale.x;
            scaleY = scale.y;
            var angle = t.eulerAngles.z * (float)(Math.PI / 180.0);
            cos = (float)Math.Cos(angle);
            sin = (float)Math.Sin(angle);
        }

        internal static Vector2 ToWorld(Vector3 position, float scaleX, float scaleY, float cos, float sin, float lx, float ly)
        {
            lx *= scaleX;
            ly *= scaleY;
            return new Vector2(position.x + lx * cos - ly * sin, position.y + lx * sin + ly * cos);
        }

        /// <summary>True when the collider takes part in physics: alive, enabled, on an active GameObject in a scene (not a prefab).</summary>
        internal bool IsLive()
        {
            if (this == null || !enabled) return false;
            var go = gameObject;
            return go != null && !go.IsAsset && go.activeInHierarchy;
        }
    }
}
