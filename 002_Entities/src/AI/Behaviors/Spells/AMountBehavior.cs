/*
 * Drives a unit to walk up to a friendly ground unit and mount it. The target comes from a clicked
 * hit, or from the nearest valid unit within 20 units when the bag's position is Vector2.zero.
 * ValidateAction and ResolveParameterBag make that same choice. Once started, NextStep re-checks
 * the target, runs a MoveCommand child until the unit is in range, and then MountTarget hands the
 * target to the Mount component and ends with success. Target and SelectedMount carry state across
 * these steps and are cleared on deactivation.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using AI.Commands;
using AI.Control;
using AI.Move;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units.Order;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells
{
    public class AMountBehavior : AMountedBehavior
    {
        /// <summary>
        /// Unit chosen to be mounted. It is re-validated at each step because it can die,
        /// deactivate or become invalid while the unit walks toward it.
        /// </summary>
        protected Entity Target;

        /// <summary>
        /// When set and the move toward Target fails, OnChildDeactivated clears the target's Mount
        /// flag. Reset to false on every deactivation.
        /// </summary>
        public bool SelectedMount;

        public float Range = 1f;

        [UsedImplicitly]
        public AMountBehavior(Commanded commanded) : base(commanded)
        {
            Perform = AbilityPerform.Group;
        }

        public override int Priority => 12;

        public override bool CanUse()
        {
            return !Mount.IsMounted;
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits,
            int hitCount)
        {
            if (hitCount > 0)
            {
                // Bounded by both hitCount and the array length, so a count larger than the buffer
                // stops at its end. The first hit, in buffer order, whose Entity passes
                // ValidateTarget wins.
                for (var i = 0; i < hitCount && i < hits.Length; i++)
                {
                    var hit2D = hits[i];
                    if (hit2D.collider == null) continue;

                    var target = hit2D.collider.GetComponent<Entity>();
                    if (target == null) continue;

                    var targetValidation = ValidateTarget(target);
                    if (!targetValidation) continue;

                    return new ParameterBag() {Position = position, TargetObject = target};
                }
            }

            return new ParameterBag() {Position = position};
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            // Vector2.zero means no point was given, so the nearest valid unit is picked instead
            // of the bag's target.
            if (parameterBag.Position == Vector2.zero)
            {
                Target = FindTargetToMount();
            }
            else
            {
                Target = parameterBag.TargetObject;
            }
        }
        
        public override bool HasCooldown()
        {
            // Reports a cooldown only above 0.1, so a zero or tiny CooldownTime counts as none.
            return CooldownTime > 0.1f;
        }

        public override bool HasRequisites()
        {
            return true;
        }

        public override void VisualResponse(ParameterBag parameterBag)
        {
            if (parameterBag != null)
            {
                if (parameterBag.TargetObject != null)
                {
                    parameterBag.TargetObject.GetComponent<Selectable>().Blink();
                }
            }
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            // Checks run in order: cooldown, then an already mounted unit, then the target,
            // resolved the same way as in ResolveParameterBag.
            if (!IsCooledDown())
            {
                return new BehaviorValidation(Error.Cooldown);
            }

            if (Mount.IsMounted)
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            Entity target = parameterBag.TargetObject;
            if (parameterBag.Position == Vector2.zero)
            {
                target = FindTargetToMount();
            }

            return ValidateTarget(target, parameterBag);
        }

        private Entity FindTargetToMount()
        {
            // Searches a fixed 20-unit circle around the unit on the ground-unit mask. Every
            // collider carrying an Entity that passes ValidateTarget is a candidate.
            var colliders = Physics2D.OverlapCircleAll(Commanded.transform.position, 20f, Mask.GroundUnit.GetMask());
            var entities = new List<Entity>();
            foreach (var collider in colliders)
            {
                var entity = collider.GetComponent<Entity>();
                if (entity != null && ValidateTarget(entity))
                {
                    entities.Add(entity);
                }
            }

            // Picks the nearest candidate by straight-line distance: units 4 and 9 away give the
            // one at 4. Returns null when none pass.
            return entities.Count == 0
                ? null
                : entities.OrderBy(e => Vector2.Distance(Commanded.transform.position, e.transform.position))
                    .FirstOrDefault();
        }

        protected virtual BehaviorValidation ValidateTarget(Entity target, ParameterBag parameterBag = null)
        {
            // A target must be alive and active, not already flagged as a mount, carry a Ranger
            // component and be owned by this unit's Loyal. Any failure gives InvalidTarget.
            if (target == null || !target.IsAlive || !target.Active)
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            if (target.Mount)
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            if (target.GetComponent<Ranger>() == null)
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            if (!GetComponent<Loyal>().IsOwned(target.GetComponent<Loyal>()))
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            return new BehaviorValidation(Error.None);
        }

        protected virtual float GetCastRange()
        {
            return Range;
        }

        protected override void OnStart()
        {
            NextStep();
        }

        private void NextStep()
        {
            // Returns early if a deactivation is already pending, so no new move or mount starts.
            if (ToBeDeactivated())
            {
                return;
            }

            // A lost or invalid target is replaced by the nearest valid one. With none left, the
            // behavior ends as a success, not a failure.
            if (!ValidateTarget(Target))
            {
                Target = FindTargetToMount();
                if (Target == null)
                {
                    Deactivate(DeactivationReason.Success);
                    return;
                }
            }

            // A running move child finishes first; OnChildDeactivated calls back here when it
            // succeeds.
            if (HasChild()) return;

            var config = GetMoveConfig();
            // Out of range starts a MoveCommand child toward the target; in range mounts at once.
            if (!config.IsInRange(GetComponent<Base>()))
            {
                SetChild(new MoveCommand(this, config));
            }
            else
            {
                MountTarget();
            }
        }

        private void MountTarget()
        {
            // Validated again right before mounting, and the cooldown restarts only when a mount
            // actually happens.
            if (ValidateTarget(Target))
            {
                ResetCooldown();
                GetComponent<Mount>().MountEntity(Target);
                Deactivate(DeactivationReason.Success);
            }
            else
            {
                // An invalid target is dropped so NextStep can choose another one or finish.
                Target = null;
                NextStep();
            }
        }

        protected virtual MoveConfig GetMoveConfig()
        {
            return new ObjectConfig(Target.GetComponent<Base>(), GetCastRange());
        }

        protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
        {
            // A failed or cancelled move ends the whole behavior with the same reason. A
            // successful move goes back to NextStep, which re-checks range before mounting.
            if (reason != DeactivationReason.Success)
            {
                if (SelectedMount && Target != null)
                {
                    Target.Mount = false;
                }

                Deactivate(reason);
            }
            else
            {
                NextStep();
            }
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            // Clearing both fields makes the next activation choose its target afresh.
            SelectedMount = false;
            Target = null;
        }
    }
}
