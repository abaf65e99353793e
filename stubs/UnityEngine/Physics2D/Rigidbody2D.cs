// Stand-in for the Unity engine: UnityEngine.Rigidbody2D. Bodies are moved by Physics2D.Simulate.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep = 0,
        StartAwake = 1,
        StartAsleep = 2
    }

    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
        Continuous = 1
    }

    /// <summary>
    /// A 2D body. Its colliders are those on its GameObject and its children. position and rotation
    /// read and write the transform; MovePosition takes effect at the next physics step.
    /// </summary>
    public class Rigidbody2D : Component
    {
        private RigidbodyType2D _bodyType = RigidbodyType2D.Dynamic;
        private bool _hasMovePosition;
        private Vector2 _movePosition;

        public Rigidbody2D()
        {
            Physics2D.RegisterBody(this);
        }

        public RigidbodyType2D bodyType
        {
            get => _bodyType;
            set => _bodyType = value;
        }

        public bool isKinematic
        {
            get => _bodyType == RigidbodyType2D.Kinematic;
            set => _bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get
            {
                var p = transform.position;
                return new Vector2(p.x, p.y);
            }
            set
            {
                var t = transform;
                var p = t.position;
                t.position = new Vector3(value.x, value.y, p.z);
            }
        }

        public float rotation
        {
            // Reads the transform's Euler z angle, so the value stays within 0 to 360, unlike
            // Unity, whose Rigidbody2D.rotation keeps the body's own angle without wrapping it.
            get => transform.eulerAngles.z;
            set
            {
                var t = transform;
                var e = t.eulerAngles;
                t.eulerAngles = new Vector3(e.x, e.y, value);
            }
        }

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        /// <summary>
        /// In this stub useAutoMass changes nothing, and mass, centerOfMass and inertia only hold
        /// what is set, unlike Unity, which derives them from the attached colliders.
        /// </summary>
        public bool useAutoMass { get; set; }
        public float mass { get; set; } = 1f;
        public Vector2 centerOfMass { get; set; }
        public float inertia { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool useFullKinematicContacts { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public bool simulated { get; set; } = true;
        /// <summary>
        /// interpolation, sleepMode and collisionDetectionMode are only stored and Step never reads
        /// them, unlike Unity, where they smooth the transform, let the body sleep and guard fast
        /// bodies against tunnelling.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value
                ? constraints | RigidbodyConstraints2D.FreezeRotation
                : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        /// <summary>Moves the body to the position at the next physics step.</summary>
        public void MovePosition(Vector2 position)
        {
            _movePosition = position;
            _hasMovePosition = true;
        }

        internal bool IsLive()
        {
            if (this == null || !simulated) return false;
            var go = gameObject;
            return go != null && go.activeInHierarchy;
        }

        /// <summary>One physics step: applies a pending MovePosition, else velocity (and gravity when dynamic).</summary>
        internal void Step(float dt, Vector2 gravity)
        {
            if (_bodyType == RigidbodyType2D.Static)
            {
                _hasMovePosition = false;
                return;
            }
            var frozenX = (constraints & RigidbodyConstraints2D.FreezePositionX) != 0;
            var frozenY = (constraints & RigidbodyConstraints2D.FreezePositionY) != 0;
            var frozenRotation = (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            var v = velocity;
            var w = angularVelocity;
            if (_bodyType == RigidbodyType2D.Dynamic)
            {
                v += gravity * (gravityScale * dt);
                v *= 1f / (1f + dt * drag);
                w *= 1f / (1f + dt * angularDrag);
            }
            if (frozenX) v.x = 0f;
            if (frozenY) v.y = 0f;
            if (frozenRotation) w = 0f;
            velocity = v;
            angularVelocity = w;

            var t = transform;
            var p = t.position;
            float x, y;
            if (_hasMovePosition)
            {
                x = _movePosition.x;
                y = _movePosition.y;
                _hasMovePosition = false;
            }
            else
            {
                x = p.x + v.x * dt;
                y = p.y + v.y * dt;
            }
            if (frozenX && _bodyType == RigidbodyType2D.Dynamic) x = p.x;
            if (frozenY && _bodyType == RigidbodyType2D.Dynamic) y = p.y;
            if (x != p.x || y != p.y)
            {
                t.position = new Vector3(x, y, p.z);
            }
            if (w != 0f)
            {
                var e = t.eulerAngles;
                t.eulerAngles = new Vector3(e.x, e.y, e.z + w * dt);
            }
        }
    }
}
