/*
 * Makes an AI unit throw its sludge potion at the first suitable enemy. It gathers every ground
 * unit within cast range and skips those that aren't visible hostiles or are already claimed. Each
 * remaining unit's position goes to ValidateAction, and the first accepted one is returned.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
    public class SludgePotionTrigger : ABehaviorTrigger
    {
        public SludgePotionTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior)
        {
        }

        protected override TriggerResponse OnCheckTrigger()
        {
            if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
            {
                return CreateResponse(false);
            }

            var castBehavior = (ACastBehavior) GetBehavior();

            float range = castBehavior.Range;
            // OverlapCircleAll returns a new array on each check with no fixed cap on hits. The
            // sibling triggers instead use fixed-size buffers.
            Collider2D[] hits = Physics2D.OverlapCircleAll(Commanded.transform.position, range,
                MaskExtensions.GetMask(Mask.GroundUnit));
            Loyal loyal = Commanded.GetComponent<Loyal>();
            FogOfWarUnit unitFow = Commanded.GetComponent<FogOfWarUnit>();
            foreach (Collider2D hit in hits)
            {
                Loyal targetLoyal = hit.GetComponent<Loyal>();
                HideAble hideAbleTarget = hit.GetComponent<HideAble>();
                if (!IsValidHostile(loyal, unitFow, targetLoyal, hideAbleTarget))
                {
                    continue;
                }

                if (IsTargetClaimed(targetLoyal.GetEntity()))
                {
                    continue;
                }

                // Claiming here marks the entity, so later checks that test IsTargetClaimed skip
                // it.
                ClaimTarget(targetLoyal.GetEntity());

                var parameterBag = new ParameterBag {Position = hit.transform.position};
                if (GetBehavior().ValidateAction(parameterBag))
                {
                    return CreateResponse(true, parameterBag);
                }
            }

            return CreateResponse(false);
        }
    }
}
