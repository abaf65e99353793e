/*
 * Decides whether an AI unit should cast shadow strike, and where. Within cast range it looks at
 * visible hostile ground units that are not already claimed. For each one it counts the hostiles
 * within the spell radius around it and keeps the one with the highest count. That position is
 * offered to the behavior's ValidateAction. If the position is accepted, the target is claimed and
 * the position is returned in the response's parameter bag.
 */
using AI.Behaviors.Spells.Micro;
using AI.Behaviors.Triggers;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
    [UsedImplicitly]
    public class ShadowStrikeTrigger : ABehaviorTrigger
    {
        /// <summary>
        /// Reused query buffers. The non-alloc overlap fills at most their length, so one check
        /// sees at most 10 candidates and at most 7 neighbours per candidate.
        /// </summary>
        private readonly Collider2D[] _enemiesInRange = new Collider2D[10];
        private readonly Collider2D[] _entitiesAroundTarget = new Collider2D[7];

        public ShadowStrikeTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior)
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
            // The behavior must be an ACastBehavior or these casts throw. Range bounds the search
            // for candidates and Radius bounds the neighbour count around each one.
            float range = ((ACastBehavior) GetBehavior()).Range;
            float radius = ((ACastBehavior) GetBehavior()).Radius;
            int count = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range, _enemiesInRange,
                Utils.MaskExtensions.GetMask(Utils.Mask.GroundUnit));
            int maxNeighbours = 0;
            Entity target = null;
            for (int i = 0; i < count; i++)
            {
                Loyal targetLoyal = _enemiesInRange[i].GetComponent<Loyal>();
                HideAble hideAbleTarget = _enemiesInRange[i].GetComponent<HideAble>();
                if (!IsValidHostile(unitLoyal, unitFow, targetLoyal, hideAbleTarget))
                {
                    continue;
                }

                if (IsTargetClaimed(targetLoyal.GetEntity()))
                {
                    continue;
                }

                // The candidate is a hostile ground unit, so it falls inside its own circle. Any
                // valid hostile therefore scores at least 1 and can become the target even when it
                // stands alone.
                int neighboursCounter = 0;
                int neighboursCount = Physics2D.OverlapCircleNonAlloc(_enemiesInRange[i].transform.position, radius,
                    _entitiesAroundTarget, Utils.MaskExtensions.GetMask(Utils.Mask.GroundUnit));
                for (int k = 0; k < neighboursCount; k++)
                {
                    Loyal neighbourLoyal = _entitiesAroundTarget[k].GetComponent<Loyal>();

                    if (neighbourLoyal != null && unitLoyal.IsHostile(neighbourLoyal))
                    {
                        neighboursCounter++;
                    }
                }

                // The strict comparison keeps the earliest candidate on ties. For example, scores
                // of 3, 5 and 5 pick the second candidate.
                if (neighboursCounter > maxNeighbours)
                {
                    maxNeighbours = neighboursCounter;
                    target = targetLoyal.GetEntity();
                }
            }

            if (target != null)
            {
                var parameterBag = new ParameterBag {Position = target.transform.position};
                if (GetBehavior().ValidateAction(parameterBag))
                {
                    // The target is claimed only after validation succeeds, so a rejected position
                    // leaves it unclaimed.
                    ClaimTarget(target);
                    return CreateResponse(true, parameterBag);
                }
            }

            return CreateResponse(false);
        }
    }
}
