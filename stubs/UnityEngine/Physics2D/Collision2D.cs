// Stand-in for the Unity engine: UnityEngine.Collision2D, passed to OnCollisionEnter2D/Stay2D/Exit2D.
namespace UnityEngine
{
    /// <summary>A contact seen from one side: collider is the other one, otherCollider this side's.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public bool enabled { get; internal set; } = true;

        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Transform transform => collider != null ? collider.transform : null;
    }
}
