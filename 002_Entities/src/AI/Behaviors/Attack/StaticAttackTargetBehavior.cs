/*
 * Attacks a target only from where the unit already stands; it is started by an EnemyNearbyTrigger
 * or an order, and never issues a move. NextStep keeps issuing AttackCommand children while the
 * target is active, alive and between the method's minimum and maximum hug distances. It ends as
 * Success as soon as any of that stops holding, including the target leaving that band. A child
 * ending for any reason other than Success ends the behavior with that reason.
 */
using AI.Behaviors.Configs;
using AI.Behaviors.Triggers;
using AI.Commands;
using AI.Control;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;
using Base = Placeables.Base;

namespace AI.Behaviors.Attack
{
    public class StaticAttackTargetBehavior : ABehavior
    {
        /// <summary>
        /// Set by ResolveParameterBag and cleared on deactivation.
        /// </summary>
        private Entity _target;

        public StaticAttackTargetBehavior([NotNull] Commanded commanded) : base(commanded)
        {
            RequireComponent<Attacker>();
            SetAutoTrigger(new EnemyNearbyTrigger(commanded, this));
            Perform = Abilities.AbilityPerform.All;
        }

        /// <summary>
        /// Below AttackTargetBehavior's 13 and above AutoAttackBehavior's 0.
        /// </summary>
        public override int Priority { get { return 10; } }

        [CanBeNull]
        public Entity Target { get { return _target; } }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            for (var i = 0; i < hitCount; ++i)
            {
                var targetLoyal = GetHitSelectableComponent<Loyal>(hits[i]);
                if (targetLoyal == null)
                {
                    continue;
                }
                var targetHideable = targetLoyal.GetComponent<HideAble>();
                // Unlike AttackTargetBehavior, a hit without HideAble is accepted, and the hidden
                // check passes a fixed 0 instead of this unit's fog group.
                if ((targetHideable == null 
                    || !targetHideable.IsHidden(0)) 
                    && targetLoyal.GetComponent<Entities.Components.Bars.Healthy>() != null)
                {
                    return new ParameterBag { TargetObject = targetLoyal.GetEntity() };
                }
            }

            return null;
        }

        public override bool HasCooldown()
        {
            return false;
        }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
        {
            if (!ValidateAction(bag))
            {
                return false;
            }

            cursorControl.SetState(CursorState.Attack, ActionState.Negative);
            return true;
        }

        public override void VisualResponse([NotNull] ParameterBag parameterBag)
        {
            parameterBag.TargetObject.GetComponent<Selectable>().Blink();
        }

        public override void ResolveParameterBag([NotNull] ParameterBag parameterBag)
        {
            _target = parameterBag.TargetObject;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            if (parameterBag == null)
            {
                return new BehaviorValidation(Error.InvalidTarget, false);
            }

            var target = parameterBag.TargetObject;
            var thisLoyal = RequireComponent<Loyal>();
            // Same rejection rules as AttackTargetBehavior: a missing target, the unit itself, or
            // a non-enemy without Force.
            if (target == null || thisLoyal == target.GetComponent<Loyal>()
                || (thisLoyal.Evaluate(target.GetComponent<Loyal>()) != Relation.Enemy && !parameterBag.Force))
            {
                return new BehaviorValidation(Error.InvalidTarget, false);
            }

            // An Attacker rejection here is a plain InvalidTarget with the flag false, not
            // InvalidTargetBreak.
            return RequireComponent<Attacker>().Validate(target) ? new BehaviorValidation(Error.None, false) : new BehaviorValidation(Error.InvalidTarget, false);
        }

        protected override void OnStart()
        {
            NextStep();
        }

        private void NextStep()
        {
            if (ToBeDeactivated()) { return; }

            // target is valid?
            if (!IsTargetValid())
            {
                Deactivate(DeactivationReason.Success);
                return;
            }
            if (HasChild()) { return ; }
			
            var attackMethod = RequireComponent<Attacker>().GetMethod(_target);
            if (attackMethod == null)
            {
                Deactivate(DeactivationReason.Success);
                return;
            }
            // Attacks only inside the band: in hug position for RangeMax, and either no minimum
            // (RangeMin <= 0) or not in hug position for RangeMin. Example: RangeMin 0 skips the
            // second test; RangeMin 2 with the unit already in hug position for 2 counts as too
            // close.
            var thisBase = GetComponent<Base>();
            var targetBase = _target.GetComponent<Base>();

            // state: attacking
            if (thisBase.IsInHugPosition(targetBase, attackMethod.RangeMax)
                && (attackMethod.RangeMin <= 0 || !thisBase.IsInHugPosition(targetBase, attackMethod.RangeMin)))
            {
                SetChild(new AttackCommand(attackMethod, this, _target));
            }
            else
            {
                // Outside the band it ends as Success; this behavior never approaches or backs
                // off.
                Deactivate(DeactivationReason.Success);
                return;
            }
        }

        /// <summary>
        /// No fog check: a hidden but active, living target stays valid here.
        /// </summary>
        private bool IsTargetValid()
        {
            return _target != null 
                   && _target.Active
                   && _target.IsAlive;
        }

        /// <summary>
        /// Success loops back to NextStep, so the unit fires again while the target stays valid and
        /// inside the band.
        /// </summary>
        protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
        {
            if (reason != DeactivationReason.Success)
            {
                Deactivate(reason);
            }
            else
            {
                NextStep();
            }
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            _target = null;
        }
    }
}
