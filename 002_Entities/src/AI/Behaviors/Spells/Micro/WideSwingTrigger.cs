/*
 * Tells an AI unit to use wide swing when enemies crowd around it. It counts visible hostile
 * ground units within the behavior's Radius around the caster. It fires as soon as the third such
 * unit is found, without a parameter bag and without calling ValidateAction.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
    [UsedImplicitlyAttribute]
    public class WideSwingTrigger : ABehaviorTrigger
    {
        private readonly Collider2D[] _inRangeHits = new Collider2D[15];

        public WideSwingTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior)
        {
        }

        protected override TriggerResponse OnCheckTrigger()
        {
            if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
            {
                return CreateResponse(false);
            }

            // The search uses Radius around the caster's own position, not Range, and the buffer
            // caps it at 15 hits.
            int count = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position,
                ((ACastBehavior) Behavior).Radius,
                _inRangeHits, Utils.MaskExtensions.GetMask(Utils.Mask.GroundUnit));
            Loyal loyal = Commanded.GetComponent<Loyal>();
            FogOfWarUnit unitFow = Commanded.GetComponent<FogOfWarUnit>();
            int hostileCounter = 0;
            for (int i = 0; i < count; i++)
            {
                Loyal targetLoyal = _inRangeHits[i].GetComponent<Loyal>();
                HideAble hideAbleTarget = _inRangeHits[i].GetComponent<HideAble>();
                if (ABehaviorTrigger.IsValidHostile(loyal, unitFow, targetLoyal, hideAbleTarget))
                {
                    hostileCounter++;
                }

                // The test is more than two, so the response fires on the third valid hostile and
                // doesn't wait for the scan to finish.
                if (hostileCounter > 2)
                {
                    return CreateResponse(true);
                }
            }

            return CreateResponse(false);
        }
    }
}
