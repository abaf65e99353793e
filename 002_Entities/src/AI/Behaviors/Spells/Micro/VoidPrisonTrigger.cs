/*
 * Picks a target for the AI's void prison spell. It collects visible, unclaimed hostiles within
 * cast range whose health ratio is above 0.3 and orders them by their entity's Threat, highest
 * first. It then walks that list with a coin flip per entry, so higher-threat targets are favoured
 * but not certain. The first entry that passes ValidateAction is claimed and returned as the
 * parameter bag's TargetObject.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Triggers;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
    [UsedImplicitlyAttribute]
    public class VoidPrisonTrigger : ABehaviorTrigger
    {
        /// <summary>
        /// The buffer caps the scan at 10 units in range per check.
        /// </summary>
        private readonly Collider2D[] _inRangeHits = new Collider2D[10];

        public VoidPrisonTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior)
        {
        }

        protected override TriggerResponse OnCheckTrigger()
        {
            if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
            {
                return CreateResponse(false);
            }

            var castBehavior = (ACastBehavior) Behavior;
            float range = castBehavior.Range;

            int count = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range, _inRangeHits,
                Utils.MaskExtensions.GetMask(Utils.Mask.GroundOrAirUnit));
            Loyal loyal = Commanded.GetComponent<Loyal>();

            FogOfWarUnit unitFow = Commanded.GetComponent<FogOfWarUnit>();
            Dictionary<Healthy, float> targetList = new Dictionary<Healthy, float>();
            for (int i = 0; i < count; i++)
            {
                Collider2D target = _inRangeHits[i];
                Loyal targetLoyal = target.GetComponent<Loyal>();
                HideAble hideAbleTarget = target.GetComponent<HideAble>();
                if (!ABehaviorTrigger.IsValidHostile(loyal, unitFow, targetLoyal, hideAbleTarget))
                {
                    continue;
                }

                if (IsTargetClaimed(targetLoyal.GetEntity()))
                {
                    continue;
                }

                Healthy healthy = target.GetComponent<Healthy>();
                // Only targets above 30% health are kept, so a ratio of exactly 0.3 is excluded.
                if (healthy != null && healthy.HealthAttribute.Ratio > 0.3f)
                {
                    targetList.Add(healthy, healthy.GetEntity().Threat);
                }
            }

            // OrderByDescending is a stable sort, so targets with equal threat keep their scan
            // order.
            List<KeyValuePair<Healthy, float>> validTargetsOrderByThreat =
                targetList.OrderByDescending(x => x.Value).ToList();

            foreach (KeyValuePair<Healthy, float> keyValue in validTargetsOrderByThreat)
            {
                // Every entry except the last is skipped when the roll is above 0.5, about half
                // the time, and the last entry is always tried. For example, with three candidates
                // the lowest-threat one is reached only when both earlier rolls skip, about one
                // time in four, or when the earlier candidates fail validation.
                if (keyValue.Key != validTargetsOrderByThreat.Last().Key && Random.Range(0f, 1f) > 0.5f)
                {
                    continue;
                }

                var parameterBag = new ParameterBag {TargetObject = keyValue.Key.GetEntity()};
                if (GetBehavior().ValidateAction(parameterBag))
                {
                    // The target is claimed only once validation succeeds, so rejected candidates
                    // stay unclaimed.
                    ClaimTarget(parameterBag.TargetObject);
                    return CreateResponse(true, parameterBag);
                }
            }

            return CreateResponse(false);
        }
    }
}
