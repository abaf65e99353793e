/*
 * A Base whose footprint is a rotatable box, answering placement and approach queries by geometry.
 * FitsOnPosition runs a physics box overlap at the candidate position. Hugger positions are a ring
 * of points around the rectangle, pushed outward by the hugger's soft distance. Closest and best
 * points are where a direction from the center meets the box edge, optionally pushed further out.
 * All point math goes through _pointOnRectangle, which picks the side an angle hits and then
 * rotates the result by the base's rotation.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Placeables
{
    public class SquareBase : Base
    {
        /// <summary>
        /// The size queries below cast BaseCollider to BoxCollider2D, so a box collider must be
        /// passed here.
        /// </summary>
        public static SquareBase AddTo(GameObject placeable, BoxCollider2D collider, Mask mask,
            bool affectsPathfinding)
        {
            var data = placeable.gameObject.AddComponent<SquareBase>();
            data.BaseCollider = collider;
            data.MaskEnum = mask;
            data.AffectsPathfinding = affectsPathfinding;

            return data;
        }

        public override Vector2 GetSize()
        {
            return ((BoxCollider2D) BaseCollider).size;
        }

        public override bool FitsOnPosition(Vector2 position, int mask = -1, float distance = 0)
        {
            // Bases that ignore collisions fit anywhere.
            if (IgnoreCollisions)
            {
                return true;
            }

            // A mask of -1 means use this base's own mask.
            if (mask == -1)
            {
                mask = GetMask();
            }

            // The own collider is switched off during the overlap so the box does not report
            // itself as the obstacle. It is switched back on afterwards.
            DisableCollider();
            var collider = Physics2D.OverlapBox(position, GetSize(), transform.localEulerAngles.z, mask);
            EnableCollider();

            return collider == null;
        }

        public override bool FitsOnPositionHard(Vector2 position, int mask = -1, float distance = 0)
        {
            // There is no stricter check here; it forwards to FitsOnPosition, whose box test does
            // not use distance.
            return FitsOnPosition(position, mask, distance);
        }

        public override List<Vector2> GetSuitablePositions(Base hugger, float distance)
        {
            return GetSuitablePositions(hugger, distance, hugger.Position);
        }

        public override Vector2 GetBestPosition(Base hugger, float distance, Vector2 from)
        {
            // The edge point is pushed out by the requested distance plus the hugger's soft
            // distance.
            return _pointOnRectangleTowards(from, Position, distance + hugger.CollisionSoftDistance());
        }

        public override List<Vector2> GetSuitablePositions(Base hugger, float distance, Vector2 fromPosition)
        {
            // The signed angle from the direction toward this base to the x axis offsets where the
            // 15-degree sweep begins.
            return GetSuitablePositions(
                hugger.CollisionSoftDistance(),
                distance, 
                Vector2.SignedAngle(Position - fromPosition, new Vector2(1, 0))
            );
        }

        public override List<Vector2> GetSuitablePositions(float size, float distance, float fromAngle = 0)
        {
            var width = ((BoxCollider2D) BaseCollider).size.x;
            var height = ((BoxCollider2D) BaseCollider).size.y;

            var suitablePositions = new List<Vector2>();

            // The hugger's size plus 0.1 keeps candidates clear of the base, as CircleBase does.
            distance += size + 0.1f;
            // Angles 0 to 345 in 15-degree steps give 24 candidates.
            for (var angle = 0; angle < 360; angle += 15)
            {
                var position = _pointOnRectangle(angle + fromAngle, Position, width, height, distance);
                Debug.DrawLine(position, transform.position, Color.magenta, 0.5f);
                suitablePositions.Add(position);
            }

            return suitablePositions;
        }

        override public Vector2 GetClosestPointTowards(Base baseObject, Vector2 center)
        {
            return GetClosestPointTowards(baseObject.Position, center);
        }

        override public Vector2 GetClosestPointTowards(Base baseObject)
        {
            return GetClosestPointTowards(baseObject.Position);
        }

        override public Vector2 GetClosestPointTowards(Vector2 position)
        {
            return GetClosestPointTowards(position, Position);
        }
        
        override public Vector2 GetClosestPointTowards(Vector2 position, Vector2 center)
        {
            var sum = _pointOnRectangleTowards(position, center, 0);
            return sum;
        }

        private Vector2 _pointOnRectangleTowards(Vector2 position, Vector2 center, float extent) 
        {
            var width = ((BoxCollider2D)BaseCollider).size.x;
            var height = ((BoxCollider2D)BaseCollider).size.y;
            
            var angle = Vector2.SignedAngle(center - position, new Vector2(1, 0));

            // Adding extent/2 to the full width and height grows each half-size by extent/4. For
            // example, an extent of 2 moves each side out by 0.5.
            return _pointOnRectangle(angle, center, width + extent / 2f, height + extent / 2f);
        }

        private Vector2 _pointOnRectangle(
            float angle,
            Vector2 center,
            float width, 
            float height, 
            float distance = 0
        )
        {
            // The angle is converted from degrees to radians and wrapped into the range -π to π,
            // which the region tests below expect.
            var rads = (float) ((Mathf.PI / 180) * angle);
            while (rads < -Mathf.PI)
            {
                rads += Mathf.PI * 2f;
            }

            while (rads > Mathf.PI)
            {
                rads -= Mathf.PI *2f;
            }

            // rectAtan is the angle from the center to the top-right corner. Regions 1 and 3 are
            // the right and left sides, and regions 2 and 4 are the top and bottom. For a 2×2 box
            // it is π/4, so an angle of 0 falls in region 1.
            var rectAtan = Mathf.Atan2(height, width);
            var tanTheta = Mathf.Tan(rads);

            int region;

            if ((rads > -rectAtan) && (rads <= rectAtan)) {
                region = 1;
            } else if ((rads > rectAtan) && (rads <= (Mathf.PI - rectAtan))) {
                region = 2;
            } else if ((rads > (Mathf.PI - rectAtan)) || (rads <= -(Mathf.PI - rectAtan))) {
                region = 3;
            } else {
                region = 4;
            }

            var xFactor = 1f;
            var yFactor = 1f;

            var point = center;

            switch (region)
            {
                case 1:
                    yFactor = -1;
                    break;
                case 2:
                    yFactor = -1;
                    break;
                case 3:
                    xFactor = -1;
                    break;
                case 4:
                    xFactor = -1;
                    break;
            }

            // On the side regions x sits at half the width and y follows tanθ. On the top and
            // bottom, y sits at half the height and x follows 1/tanθ.
            if ((region == 1) || (region == 3))
            {
                point.x += xFactor * (width / 2f);
                point.y += yFactor * (width / 2f) * tanTheta;
            }
            else
            {
                point.x += xFactor * (height / (2 * tanTheta));
                point.y += yFactor * (height / 2f);
            }
            // The offset center − point mirrors the computed point through the center. For a 2×2
            // unrotated box at angle 0 with distance 0, point is center+(1,0) and the result is
            // center−(1,0). The offset is then rotated by Rotated() degrees about z and extended
            // along its direction by distance.
            var normalize = (Vector2) (Quaternion.Euler(0, 0, Rotated()) * (center - point));
            return center + normalize + normalize.normalized * distance;
        }

        protected override bool DoesRotate()
        {
            return true;
        }

        public override float CollisionHardDistance()
        {
            // Fixed values used by callers. The soft distance is the size that
            // GetSuitablePositions adds for a hugger.
            return 1.0f;
        }

        public override float CollisionSoftDistance()
        {
            return 1.15f;
        }
    }
}
