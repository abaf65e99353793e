/*
 * Move target that sends a unit away from a game object until it is farther off than a set
 * distance. Each GetPosition call records where the threat is, so ChangedPosition reports when the
 * threat has moved more than 0.4 since then and the destination should be worked out again.
 */
using Assets.Scripts.AI.Move;
using Maps;
using UnityEngine;

namespace Assets.Scripts.AI.Move
{
    public class FleeConfig : MoveConfig
    {
        private GameObject _fleeFrom;
        private float _distance;

        private Vector2 _lastPosition;

        public FleeConfig(GameObject fleeFrom, float distance = 1f)
        {
            _fleeFrom = fleeFrom;
            _distance = distance;
        }

        public override Vector2 GetRawPosition()
        {
            return _fleeFrom.transform.position;
        }

        public override Vector2 GetPosition(Placeables.Base movable)
        {
            _lastPosition = _fleeFrom.transform.position;

            // With distance 5 and the unit 2 from the threat, the step is 3.5, putting the
            // destination 5.5 away on the line from the threat. A unit already 6 away gets a step
            // of -0.5 and is moved slightly toward the threat.
            var currentDistance = Vector2.Distance(_fleeFrom.transform.position, movable.transform.position);

            var distanceDifference = _distance - currentDistance + 0.5f; // extend path by 0.5 due to inaccuracies

            // If the unit stands on the threat, this direction is zero and the unit's own position
            // comes back.
            var path = (_fleeFrom.transform.position - movable.transform.position).normalized;

            // Goes opposite the threat along the unit direction, so the step covers the
            // remaining distance.
            var rawPos = movable.transform.position - path*distanceDifference;

            if (Map.Default.Bounds.Contains(rawPos))
            {
                return rawPos;
            }
            // Outside the map the unit's own position is returned.
            return movable.transform.position;
        }

        public override Vector2 AlternatePosition(Placeables.Base movable)
        {
            return GetPosition(movable);
        }

        /// <summary>
        /// Ignores extraDistance and counts as reached only strictly beyond the flee distance;
        /// IsInRange is the same test.
        /// </summary>
        public override bool HasReached(Placeables.Base movable, float extraDistance = 0)
        {
            var actualDistance = Vector2.Distance(movable.Position, _fleeFrom.transform.position);
            return actualDistance > _distance;
        }

        public override bool IsInRange(Placeables.Base movable, float extraDistance = 0)
        {
            return HasReached(movable, extraDistance);
        }

        public override bool IsSatisfiable(Placeables.Base movable)
        {
            return true;
        }

        /// <summary>
        /// The tolerance argument is ignored, and a fixed threshold of 0.4 is used instead.
        /// </summary>
        public override bool ChangedPosition(float tolerance = 1)
        {
            if (_fleeFrom == null)
            {
                return false;
            }
            return Vector2.Distance(_lastPosition, _fleeFrom.transform.position) > 0.4f;
        }

        public override bool AttachWaypoints()
        {
            return true;
        }
    }
}
