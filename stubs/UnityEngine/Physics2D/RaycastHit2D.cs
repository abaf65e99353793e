// Stand-in for the Unity engine: UnityEngine.RaycastHit2D, the result of a 2D ray or shape cast.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private Collider2D _collider;

        public Collider2D collider
        {
            get => _collider != null ? _collider : null;
            internal set => _collider = value;
        }

        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        /// <summary>Centre of the cast circle at the hit (the hit point for a ray).</summary>
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }

        public Transform transform
        {
            get
            {
                var c = collider;
                return c != null ? c.transform : null;
            }
        }

        public Rigidbody2D rigidbody
        {
            get
            {
                var c = collider;
                return c != null ? c.attachedRigidbody : null;
            }
        }

        /// <summary>True when something was hit.</summary>
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
}
