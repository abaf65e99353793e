/*
 * Move target for a fixed map point plus an offset, kept inside the default map's bounds. Reach
 * compares the unit's distance from the clamped point with the allowed distance, allowing 0.1 of
 * slack, and range uses the same test. The point never moves and attaches no waypoints.
 */
using Assets.Scripts.AI.Move;
using UnityEngine;

namespace Assets.Scripts.AI.Move
{
    public class AreaConfig : MoveConfig
    {
        private float _distance;
        private Vector2 _offset;
        private Vector2 _position;

        public AreaConfig(Vector2 position, Vector2 offset, float distance = 0)
        {
            // A zero position only triggers a warning and is still accepted.
            if (position == Vector2.zero)
            {
                Debug.LogWarningFormat("Invalid area move config: {0}", position);
            }

            _position = position;
            _distance = distance;
            _offset = offset;
        }
        
        public AreaConfig(Vector2 position, float distance = 0) : this(position, Vector2.zero, distance)
        {
        }

        public Vector2 Position
        {
            get { return _position; }
        }

        public override Vector2 GetRawPosition()
        {
            return _position + _offset;
        }

        public override Vector2 GetPosition(Placeables.Base movable)
        {
            // Points outside the bounds are pulled to the closest point on them; AlternatePosition
            // skips this clamp.
            if (global::Maps.Map.Default.Bounds.Contains(GetRawPosition()))
            {
                return GetRawPosition();
            }
            return global::Maps.Map.Default.Bounds.ClosestPoint(GetRawPosition());
        }

        public override Vector2 AlternatePosition(Placeables.Base movable)
        {
            return GetRawPosition();
        }

        public override bool HasReached(Placeables.Base movable, float extraDistance = 0)
        {
            // With distance 0 and no extra, the unit counts as reached when it is less than 0.1
            // from the point.
            return Vector2.Distance(movable.Position, GetPosition(movable)) - 0.1f < _distance + extraDistance;
        }

        public override bool IsInRange(Placeables.Base movable, float extraDistance = 0)
        {
            return HasReached(movable, extraDistance);
        }

        public override bool IsSatisfiable(Placeables.Base movable)
        {
            return true;
        }

        public override bool ChangedPosition(float tolerance = 1)
        {
            return false;
        }

        public override bool AttachWaypoints()
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var other = obj as AreaConfig;
            if (other == null)
            {
                return false;
            }
            // Equality looks only at the base position, ignoring offset and distance, and points
            // less than 0.2 apart are equal.
            return Vector2.Distance(Position, other.Position) < 0.2f;
        }
    }
}
