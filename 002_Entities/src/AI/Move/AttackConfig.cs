/*
 * Move target for attacking an object. It aims for a hug spot just inside the attack method's
 * maximum range and shifts that spot by the method's attack offset. When the target is gone, or
 * its entity is dead or inactive, position falls back to the last stored value, reach counts as
 * met and the target is not satisfiable.
 */
using Assemblies.Common.Enums;
using Entities.Components.Attack;
using Maps;
using Placeables;
using UnityEngine;

namespace AI.Move
{
    public class AttackConfig : ObjectConfig
    {
        private readonly AttackMethod _method;

        /// <summary>
        /// The hug distance is RangeMax less 0.25, so the unit stops slightly inside range; for
        /// example, RangeMax 3 gives 2.75. IsInRange accepts up to RangeMax plus 0.25.
        /// </summary>
        public AttackConfig(Base hugObject, AttackMethod method) : base(hugObject, Vector2.zero,
            method.RangeMax - 0.25f, Assets.Scripts.AI.Move.MoveDestruction.Dismiss)
        {
            _method = method;
        }

        public override Vector2 GetPosition(Base movable)
        {
            if (HugObject == null || !EntityIsValid())
            {
                return LastPosition;
            }

            LastPosition = HugObject.Position;

            var evaluator = new ObjectHugEvaluator(movable.GetComponent<Base>());
            var point = movable.GetComponent<Base>().FindHugPosition(HugObject, Distance, true, evaluator);

            // A hug spot that is not found comes back as zero. An air unit then heads for the
            // target's position, while a ground unit gets zero plus the offset.
            if (point == Vector2.zero && movable.GetComponent<Entities.Entity>().Layer == Layer.Air)
            {
                return LastPosition;
            }
            return point + _method.AttackOffset;
        }

        public override bool HasReached(Base movable, float extraDistance = 0)
        {
            if (HugObject == null || !EntityIsValid())
            {
                return true;
            }
            // The offset added in GetPosition is taken off the unit's position here, so a unit
            // standing on the returned point is tested at the hug spot itself.
            if (HugObject != null && HugObject.isActiveAndEnabled)
            {
                return movable.GetComponent<Base>().IsInHugPosition(
                    HugObject, movable.Position - _method.AttackOffset,
                    _method.RangeMax + extraDistance);
            }
            return true;
        }

        public override bool IsInRange(Base movable, float extraDistance = 0)
        {
            return HasReached(movable, extraDistance + 0.25f);
        }

        public override bool IsSatisfiable(Base movable)
        {
            if (HugObject == null || !EntityIsValid())
            {
                return false;
            }
            if (movable.GetComponent<Entities.Entity>().Layer == Layer.Air)
            {
                return true;
            }
            return movable.GetComponent<Base>().FindHugPosition(HugObject, _method.RangeMax, true) != Vector2.zero;
        }
    }
}
