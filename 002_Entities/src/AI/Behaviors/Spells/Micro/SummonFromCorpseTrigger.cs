/*
 * Decides when an AI summoner should raise a summon from a corpse. It refuses unless the unit has
 * a Summoner with fewer summons than the behavior's maximum. It then picks, among corpses within
 * cast range plus two units, the one with the smallest InitTime. The cast fires only if a hostile
 * ground or air unit stands within cast range of that corpse and ValidateAction accepts the
 * corpse.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Fow;
using JetBrains.Annotations;
using Services;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
    [UsedImplicitly]
    public class SummonFromCorpseTrigger : ABehaviorTrigger
    {
        /// <summary>
        /// Corpses are searched slightly beyond cast range. For example, with Range 6 the scan
        /// radius is 8.
        /// </summary>
        private const int ExtraDistanceToCorpse = 2;
        private readonly Collider2D[] _inRangeHits = new Collider2D[15];

        public SummonFromCorpseTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior)
        {
        }

        protected override TriggerResponse OnCheckTrigger()
        {
            if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
            {
                return CreateResponse(false);
            }

            var summoner = Commanded.GetComponent<Summoner>();

            // Both a missing Summoner and a full set of summons refuse the cast. For example, with
            // MaximumSummons 3 and three summons present, nothing is cast.
            if (summoner == null || summoner.Summons.Count >= ((ACastSummonBehavior) GetBehavior()).MaximumSummons)
            {
                return CreateResponse(false);
            }

            float range = ((ACastBehavior) GetBehavior()).Range;

            // The mask is built by shifting 1 to the corpse layer's index, so only colliders on
            // that layer are returned.
            int count = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range + ExtraDistanceToCorpse,
                _inRangeHits, 1 << LayerMaskUtils.CorpseLayer());

            Corpse nearestCorpse = null;
            for (int i = 0; i < count; i++)
            {
                Corpse corpse = _inRangeHits[i].GetComponent<Corpse>();
                if (corpse == null)
                {
                    continue;
                }

                // The smaller InitTime wins, so between corpses at times 4 and 2 the one at 2 is
                // picked. On ties the first corpse seen is kept.
                if (nearestCorpse == null || nearestCorpse.InitTime > corpse.InitTime)
                {
                    nearestCorpse = corpse;
                }
            }

            if (nearestCorpse != null)
            {
                // The same buffer is reused here. nearestCorpse already holds its own reference,
                // so overwriting the corpse hits does not change it.
                int hostileCount = Physics2D.OverlapCircleNonAlloc(nearestCorpse.transform.position, range,
                    _inRangeHits, Utils.MaskExtensions.GetMask(Utils.Mask.GroundOrAirUnit));
                Loyal loyal = Commanded.GetComponent<Loyal>();
                for (int i = 0; i < hostileCount; i++)
                {
                    Loyal targetLoyal = _inRangeHits[i].GetComponent<Loyal>();
                    // Only hostility is tested here, with no fog or visibility check. The first
                    // hostile found whose bag validates makes the trigger return.
                    if (targetLoyal != null && loyal.IsHostile(targetLoyal))
                    {
                        var corpseParameterBag = new ParameterBag {Corpse = nearestCorpse};
                        if (GetBehavior().ValidateAction(corpseParameterBag))
                        {
                            return CreateResponse(true, corpseParameterBag);
                        }
                    }
                }
            }

            return CreateResponse(false);
        }
    }
}
