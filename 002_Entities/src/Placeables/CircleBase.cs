/*
 * Implements a circular footprint backed by a CircleCollider2D. The soft radius is the collider
 * radius, plus 0.2 when the object is a unit. Points on circles use degrees measured clockwise
 * from straight up, so hug positions, candidate rings and closest points all share one angle
 * convention. Fit tests query Physics2D with this object's own collider briefly disabled so the
 * query does not find itself.
 */
using System.Collections.Generic;
using Entities.Units;
using Maps;
using UnityEngine;
using Utils;

namespace Placeables
{
    public class CircleBase : Base
    {
        /// <summary>
        /// The list is reused: every call to GetSuitablePositions clears and refills the same
        /// instance it returned before.
        /// </summary>
        private List<Vector2> _suitablePositions = new List<Vector2>();

        [SerializeField]
        private bool _isUnit;

        protected override bool DoesRotate()
        {
            return false;
        }

        public void Awake()
        {
            // Awake only ever sets the flag, so a value ticked in the inspector is kept even
            // without a Unit.
            if (GetComponent<Unit>() != null)
            {
                _isUnit = true;
            }
        }

        public override float CollisionHardDistance()
        {
            // BaseCollider must be a CircleCollider2D; any other collider makes this cast throw.
            return ((CircleCollider2D) BaseCollider).radius;
        }

        public override float CollisionSoftDistance()
        {
            if (!_isUnit)
            {
                return CollisionHardDistance();
            }
            return ((CircleCollider2D) BaseCollider).radius + 0.2f;
        }

        public override Vector2 GetSize()
        {
            return new Vector2(CollisionSoftDistance(), CollisionSoftDistance());
        }

        public override bool IsOverlapping(Base hugged, Vector3 position, float distance = 0f)
        {
            // Uses the centre distance against the sum of both soft radii. Example: radii 0.5 and
            // 0.7 with distance 0 overlap below 1.2 units.
            return Vector2.Distance(position, hugged.ProjectedPosition) < CollisionSoftDistance() + hugged.CollisionSoftDistance() + distance;
        }

        public static CircleBase AddTo(GameObject placeable, CircleCollider2D collider, Mask mask, bool affectsPathfinding)
        {
            var placeableBase = placeable.gameObject.AddComponent<CircleBase>();
            placeableBase.BaseCollider = collider;
            placeableBase.MaskEnum = mask;
            placeableBase.AffectsPathfinding = affectsPathfinding;

            return placeableBase;
        }

        public override bool IsInHugPosition(Base hugged, Vector3 position, float distance = 0.0f)
        {
            var currentDistance = ((Vector2) position - hugged.Position).magnitude;
            // Adds a 0.135 tolerance, so circles slightly apart still count as hugging.
            var expectedDistance = hugged.CollisionSoftDistance() + CollisionSoftDistance() + distance + 0.135f;

            return currentDistance < expectedDistance;
        }

        public override bool FitsOnPosition(Vector2 position, int mask = -1, float distance = 0.0f)
        {
            if (IgnoreCollisions) return true;
            if (mask == -1) mask = GetMask();
            // The own collider is switched off around the query so it cannot report this object;
            // the IgnoreCollisions case has already returned, so it is always switched back on.
            InternalDisableCollider();
            var overlap = Physics2D.OverlapCircle(position, CollisionSoftDistance() + distance, mask);
            InternalEnableCollider();

            return overlap == null;
        }

        public override bool FitsOnPositionHard(Vector2 position, int mask = -1, float distance = 0.0f)
        {
            if (IgnoreCollisions) return true;
            if (mask == -1) mask = GetMask();

            InternalDisableCollider();
            var overlap = Physics2D.OverlapCircle(position, CollisionHardDistance() + distance, mask);
            InternalEnableCollider();

            return overlap == null;
        }

        public override List<Vector2> GetSuitablePositions(Base hugger, float distance)
        {
            return GetSuitablePositions(hugger, distance, hugger.Position);
        }
        
        public override Vector2 GetBestPosition(Base hugger, float distance, Vector2 from)
        {
            // The gap is at least 0.05. The negated signed angle turns the direction from this
            // centre toward from into a clockwise angle from up. Example: from directly to the
            // right gives 90, and sin 90 places the point radius units to the right.
            var radius = CollisionSoftDistance() + hugger.CollisionSoftDistance() + Mathf.Max(0.05f, distance);
            var angle = Vector2.SignedAngle(Vector2.up, from - Position) * -1;

            return _getPositionOnCircle(Position, radius, angle);
        }

        public override List<Vector2> GetSuitablePositions(Base hugger, float distance, Vector2 from)
        {
            return GetSuitablePositions(
                hugger.CollisionSoftDistance(), 
                distance, 
                Vector2.SignedAngle(Vector2.up, from - Position) * -1
            );
        }
        
        public override List<Vector2> GetSuitablePositions(float size, float distance, float fromAngle = 0.0f)
        {
            _suitablePositions.Clear();

            var i = 0;
            var signum = 1;

            var radius = CollisionSoftDistance() + size + Mathf.Max(0.05f, distance);
            // Converts the chord angle sin(size/radius) to degrees. Example: size 0.5, radius 1.5
            // gives about 18.7 degrees, so 20 candidates are made. Their offsets alternate sides
            // with growing steps (-1, +2, -3, +4 ... times the step), and fromAngle itself is not
            // a candidate.
            var angleStep = 57.29578f * Mathf.Sin(size / radius);

            while (i < 360f / angleStep)
            {
                signum *= -1;
                i++;
                var position = _getPositionOnCircle(
                    Position,
                    radius,
                    fromAngle + i * angleStep * signum
                );

                // Candidates outside the default map's bounds are dropped, so the list can be
                // shorter or empty.
                if (!Map.Default.Bounds.Contains(position))
                {
                    continue;
                }
                
                _suitablePositions.Add(position);
            }

            return _suitablePositions;
        }

        public override Vector2 GetClosestPointTowards(Base baseObject)
        {
            return GetClosestPointTowards(baseObject, Position);
        }

        public override Vector2 GetClosestPointTowards(Base baseObject, Vector2 center)
        {
            return GetClosestPointTowards(baseObject.Position, center);
        }

        public override Vector2 GetClosestPointTowards(Vector2 position)
        {
            return GetClosestPointTowards(position, Position);
        }
        
        /// <summary>
        /// Returns the point on the soft-radius circle around center that faces position;
        /// SignedAngle(v, up) equals the negated SignedAngle(up, v) used above, so it follows the
        /// same clockwise-from-up convention.
        /// </summary>
        public override Vector2 GetClosestPointTowards(Vector2 position, Vector2 center)
        {
            return _getPositionOnCircle(
                center, 
                CollisionSoftDistance(), 
                Vector2.SignedAngle(position - center, Vector2.up)
            );
        }

        /// <summary>
        /// 0 degrees is straight up and 90 is to the right, since x uses sine and y uses cosine.
        /// </summary>
        private static Vector2 _getPositionOnCircle(Vector2 center, float radius, float degrees)
        {
            Vector2 tangentPoint;
            tangentPoint.x = center.x + radius * Mathf.Sin(degrees * Mathf.Deg2Rad);
            tangentPoint.y = center.y + radius * Mathf.Cos(degrees * Mathf.Deg2Rad);

            return tangentPoint;
        }
    }
}
