/*
 * Attack target for flying movement. Its hug distance is the attack method's maximum range less
 * 0.2, so 3 becomes 2.8. Satisfiability follows the ground attack config's rules: air units always
 * qualify while the target is valid, and ground units need a hug spot at the full maximum range.
 */
using Assemblies.Common.Enums;
using Entities.Components.Attack;
using Maps;
using Placeables;
using UnityEngine;

namespace AI.Move
{
    public class FlyingAttackConfig : FlyingObjectConfig
    {
        private readonly AttackMethod _method;

        public FlyingAttackConfig(Base hugObject, AttackMethod method) : base(hugObject, Vector2.zero,
            method.RangeMax - 0.2f, Assets.Scripts.AI.Move.MoveDestruction.Dismiss)
        {
            _method = method;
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
