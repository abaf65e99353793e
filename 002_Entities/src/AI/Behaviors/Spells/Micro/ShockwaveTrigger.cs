/*
 * Decides whether an AI unit should cast shockwave. It scans entities within cast range for
 * visible hostiles, and a hostile building ends the scan and becomes the target at once. Otherwise
 * each hostile is scored by the hostile ground units found in a fixed 3.5 circle at a point placed
 * toward it. The best hostile with a score above three wins. Unlike the shadow strike and sludge
 * triggers, this one neither checks nor sets target claims.
 */
using AI.Behaviors.Triggers;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
    [UsedImplicitlyAttribute]
    public class ShockwaveTrigger : ABehaviorTrigger
    {
        /// <summary>
        /// The non-alloc buffers cap one check at 10 entities in range and at 7 neighbours counted
        /// per candidate.
        /// </summary>
        private readonly Collider2D[] _enemiesInRange = new Collider2D[10];
        private readonly Collider2D[] _entitiesAroundTarget = new Collider2D[7];

        public ShockwaveTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior)
        {
        }

        protected override TriggerResponse OnCheckTrigger()
        {
            if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
            {
                return CreateResponse(false);
            }

            Loyal unitLoyal = Commanded.GetComponent<Loyal>();
            FogOfWarUnit unitFow = Commanded.GetComponent<FogOfWarUnit>();

            float range = ((ACastBehavior) GetBehavior()).Range;

            // This query uses the Entity mask rather than the ground unit mask, so buildings are
            // candidates too.
            int count = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range, _enemiesInRange,
                Utils.MaskExtensions.GetMask(Utils.Mask.Entity));
            int maxNeightbors = 0;
            Entity target = null;
            for (int i = 0; i < count; i++)
            {
                Loyal targetLoyal = _enemiesInRange[i].GetComponent<Loyal>();
                if (!ABehaviorTrigger.IsValidHostile(unitLoyal, unitFow, targetLoyal,
                    _enemiesInRange[i].GetComponent<HideAble>()))
                {
                    continue;
                }

                // A building overrides any unit picked so far, because the break skips all
                // remaining hits.
                if (targetLoyal.GetComponent<Building>() != null)
                {
                    target = targetLoyal.GetEntity();
                    break;
                }

                float distance = Vector2.Distance(targetLoyal.transform.position, unitLoyal.transform.position);
                Vector3 position = Vector3.Lerp(unitLoyal.transform.position, targetLoyal.transform.position,
                    distance / 2);
                int neightbors = 0;
                int neightborsCount = Physics2D.OverlapCircleNonAlloc(position, 3.5f, _entitiesAroundTarget,
                    Utils.MaskExtensions.GetMask(Utils.Mask.GroundUnit));
                for (int j = 0; j < neightborsCount; j++)
                {
                    Loyal neighboarLoyal = _entitiesAroundTarget[j].GetComponent<Loyal>();
                    if (neighboarLoyal != null && unitLoyal.IsHostile(neighboarLoyal))
                    {
                        neightbors++;
                    }
                }

                // More than three hostiles are needed, so four is the smallest group that
                // qualifies. Ties don't replace the current pick: scores of 4, 6 and 6 choose the
                // first 6.
                if (neightbors > 3 && neightbors > maxNeightbors)
                {
                    maxNeightbors = neightbors;
                    target = targetLoyal.GetEntity();
                }
            }

            if (target != null)
            {
                var parameterBag = new ParameterBag {Position = target.transform.position};
                // The offered position is the target's own position. If validation rejects it, no
                // other candidate is tried and the trigger answers false.
                if (GetBehavior().ValidateAction(parameterBag))
                {
                    return CreateResponse(true, parameterBag);
                }
            }

            return CreateResponse(false);
        }
    }
}
