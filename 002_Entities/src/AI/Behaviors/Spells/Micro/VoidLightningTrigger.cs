/*
 * Decides whether an AI unit should start channeling void lightning. It scans ground and air units
 * within the caster's modified sight radius rather than its cast range and counts the visible
 * hostiles. Once four have been counted, it offers hit positions to ValidateAction and returns the
 * first one accepted.
 */
using AI.Behaviors.Triggers;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Fow;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
    [UsedImplicitlyAttribute]
    public class VoidLightningTrigger : ABehaviorTrigger
    {
        private readonly Collider2D[] _inRangeHits = new Collider2D[15];

        public VoidLightningTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior)
        {
        }

        protected override TriggerResponse OnCheckTrigger()
        {
            if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
            {
                return CreateResponse(false);
            }

            FogOfWarUnit unitFow = Commanded.GetComponent<FogOfWarUnit>();
            // The search radius comes from the caster's FogOfWarUnit sight, so the caster must
            // have that component.
            int count = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, unitFow.Sight.GetModifiedValue(),
                _inRangeHits, Utils.MaskExtensions.GetMask(Utils.Mask.GroundOrAirUnit));
            Loyal loyal = Commanded.GetComponent<Loyal>();
            int hostileCounter = 0;
            for (int i = 0; i < count; i++)
            {
                Loyal targetLoyal = _inRangeHits[i].GetComponent<Loyal>();

                if (ABehaviorTrigger.IsValidHostile(loyal, unitFow, targetLoyal,
                    _inRangeHits[i].GetComponent<HideAble>()))
                {
                    hostileCounter++;
                }

                // Every hit is skipped until the fourth valid hostile has been counted, and from
                // then on the current hit's position is tried. For example, if hits 2, 3, 5 and 6
                // of seven are hostile, hit 6 is the first one offered.
                if (hostileCounter < 4)
                {
                    continue;
                }

                var parameterBag = new ParameterBag {Position = targetLoyal.transform.position};
                if (GetBehavior().ValidateAction(parameterBag))
                {
                    return CreateResponse(true, parameterBag);
                }
            }

            return CreateResponse(false);
        }
    }
}
