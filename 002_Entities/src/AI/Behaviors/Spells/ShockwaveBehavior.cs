/*
 * Shockwave cast whose hit area is a capsule reaching out from the caster toward the target. The
 * entities it hits are filtered through the optional TargetValidator.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Components.Control;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells
{
    public class ShockwaveBehavior : ACastBehavior
    {
        [UsedImplicitly]
        public ShockwaveBehavior(Commanded commanded) : base(commanded)
        {
            Perform = Abilities.AbilityPerform.Single;
        }

        protected override List<Entity> GetAffectedEntities(Vector2 impactPosition, Entity target = null)
        {
            Vector3 direction = (Vector3)Position - GetCommanded().transform.position;
            impactPosition = Position;
            // A target position closer than Range is pushed out to Range along the same direction.
            // For example, a caster at (0,0) with Range 5 and Position (0,2) gets an impact at
            // (0,5), while Position (0,8) stays unchanged. The impactPosition passed in is always
            // replaced.
            if (direction.magnitude < Range)
            {
                impactPosition = GetCommanded().transform.position + direction.normalized * Range;
            }


            var entities = new List<Entity>();
            // The capsule is 2.5 wide and 7 long, rotated by the signed angle from up to the
            // target direction, so its long axis points at the target.
            float angle = Vector2.SignedAngle(Vector2.up, GetTargetPosition() - (Vector2) GetCommanded().transform.position);
            entities.AddRange(Physics2D
                .OverlapCapsuleAll(impactPosition, new Vector2(2.5f, 7), CapsuleDirection2D.Vertical, angle,
                    Utils.MaskExtensions.GetMask(Utils.Mask.Selectable))
                .Select(GetHitSelectableComponent<Entity>).Where(e => e != null).ToList());

            return TargetValidator != null
                ? TargetValidator.ValidateTargets(GetComponent<Entities.Components.Loyal>().Player, entities,
                    AttackType)
                : entities;
        }
    }
}
