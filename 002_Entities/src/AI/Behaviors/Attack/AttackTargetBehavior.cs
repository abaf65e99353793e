/*
 * Drives a unit to attack one chosen entity. Raycast hits are turned into a parameter bag holding
 * the first visible, loyal, healthy entity; ValidateAction keeps only enemies the Attacker
 * accepts; ResolveParameterBag stores that entity as the target. Once started, NextStep loops with
 * the child workflows: each time a child ends in Success it re-checks the target, then sets one
 * MoveCommand (flee or approach) or one AttackCommand child. A child ending for any other reason
 * ends this behavior with that reason. Losing the target or having no attack method ends it as
 * Success.
 */
using AI.Behaviors.Configs;
using AI.Behaviors.Triggers;
using AI.Commands;
using AI.Control;
using AI.Move;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Control;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;
using Base = Placeables.Base;

namespace AI.Behaviors.Attack
{
    public class AttackTargetBehavior : ABehavior
    {
        /// <summary>
        /// Set only by ResolveParameterBag and set back to null when the behavior deactivates.
        /// </summary>
        private Entity _target;
        /// <summary>
        /// HideAble of the target, fetched once in ResolveParameterBag and reused by each NextStep
        /// visibility check.
        /// </summary>
        private HideAble _targetHideable;
        /// <summary>
        /// Own components, taken from the entity at construction: the fog unit's FogGroup decides
        /// which targets count as hidden, and the Loyal is compared with the target's Loyal.
        /// </summary>
        private readonly Fow.FogOfWarUnit _thisFowUnit;
        private readonly Loyal _thisLoyal;
        private readonly Attacker _thisAttacker;

        public AttackTargetBehavior([NotNull] Commanded commanded) : base(commanded)
        {
            RequireComponent<Attacker>();
            Perform = Abilities.AbilityPerform.All;

            _thisFowUnit = GetEntity().GetComponent<Fow.FogOfWarUnit>();
            _thisLoyal = GetEntity().GetComponent<Loyal>();
            _thisAttacker = GetEntity().GetComponent<Attacker>();
        }

        /// <summary>
        /// Higher than StaticAttackTargetBehavior (10) and AutoAttackBehavior (0).
        /// </summary>
        public override int Priority { get { return 13; } }

        [CanBeNull]
        public Entity Target { get { return _target; } }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            // Returns a bag for the first hit that has a Loyal with an entity, a HideAble not
            // hidden from this unit's fog group, and a Healthy component. Hits without a HideAble
            // are skipped, and null means nothing attackable was hit.
            for (var i = 0; i < hitCount; ++i)
            {
                var targetLoyal = GetHitSelectableComponent<Loyal>(hits[i]);
                if (targetLoyal == null || targetLoyal.GetEntity() == null)
                {
                    continue;
                }
                var targetHideable = targetLoyal.GetComponent<HideAble>();
                if (targetHideable != null
                    && !targetHideable.IsHidden(_thisFowUnit.FogGroup)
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
				
        /// <summary>
        /// Matches only when the incoming bag names the entity already being attacked; the other
        /// behavior passed in plays no part.
        /// </summary>
        public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
        {
            if (_target == parameterBag.TargetObject)
            {
                return true;
            }
            return false;
        }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
        {
            // Shows the attack cursor only for bags that pass ValidateAction; otherwise it returns
            // false and leaves the cursor alone.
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

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _target = parameterBag.TargetObject;
            _targetHideable = _target.GetComponent<HideAble>();
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            if (parameterBag == null)
            {
                return new BehaviorValidation(Error.InvalidTarget, false);
            }

            var target = parameterBag.TargetObject;
            var targetLoyal = target != null ? target.GetComponent<Loyal>() : null;
            // Rejects a missing target, one without Loyal, the unit itself (same Loyal), and any
            // non-enemy unless the bag's Force flag is set.
            if (target == null || targetLoyal == null || _thisLoyal == targetLoyal
                || (_thisLoyal.Evaluate(targetLoyal) != Relation.Enemy && !parameterBag.Force))
            {
                return new BehaviorValidation(Error.InvalidTarget, false);
            }

            return ValidateTarget(target);
        }

        private BehaviorValidation ValidateTarget(Entity target)
        {
            // Unlike the checks above, an Attacker rejection returns InvalidTargetBreak with the
            // flag set to true.
            return _thisAttacker.Validate(target) ? new BehaviorValidation(Error.None, false) : new BehaviorValidation(Error.InvalidTargetBreak, true);
        }

        protected override void OnStart()
        {
            NextStep();
        }

        /// <summary>
        /// Order matters: a pending deactivation stops everything, then the target is checked, then
        /// an already running child is left to finish before any new child is chosen.
        /// </summary>
        private void NextStep()
        {
            if (ToBeDeactivated()) { return; }

            // target is valid?
            if (!IsTargetValid(_target, _targetHideable, _thisFowUnit))
            {
                // A dead, inactive or now hidden target ends the behavior as Success rather than
                // as a failure.
                Deactivate(DeactivationReason.Success);
                return;
            }

            if (HasChild()) { return ; }
			
            var attackMethod = GetAttackMethod();
            if (attackMethod == null)
            {
                Deactivate(DeactivationReason.Success);
                return;
            }

            // Too close for the method's minimum range and not holding position, so the unit flees
            // from the target out to RangeMin first.
            if (GetComponent<Attacker>().IsTooClose(_target) && !GetComponent<Attacker>().Hold)
            {
                var fleeConfig = new FleeConfig(_target.gameObject, attackMethod.RangeMin);
                SetChild(new MoveCommand(this, fleeConfig));
                return;
            }

            // Flying units get the flying variant of the attack move config; either variant judges
            // range against this unit's Base.
            MoveConfig moveConfig = new AttackConfig(_target.GetComponent<Base>(), attackMethod);
            if (GetEntity().GetComponent<Movable>().Flies)
            {
                moveConfig = new FlyingAttackConfig(_target.GetComponent<Base>(), attackMethod);
            }
            // Zero tolerance for the attack check; the Hold branch below uses 0.2.
            if (moveConfig.IsInRange(GetComponent<Base>(), 0))
            {
                SetChild(new AttackCommand(attackMethod, this, _target));
                OnAttack();
            }
            else
            {
                // A holding unit only takes a step when the method's RangeMax is at most 1 and the
                // target is in range at 0.2 tolerance. For example, RangeMax 3, or RangeMax 1 with
                // the target beyond that tolerance, ends the behavior as Success instead of
                // moving.
                if (GetComponent<Attacker>().Hold)
                {
                    if (attackMethod.RangeMax > 1 || !moveConfig.IsInRange(GetComponent<Base>(), 0.2f))
                    {
                        Deactivate(DeactivationReason.Success);
                        return;
                    }
                }
                SetChild(new MoveCommand(this, moveConfig));
            }

        }

        private void OnAttack()
        {
        }

        [CanBeNull]
        private AttackMethod GetAttackMethod()
        {
            var attacker = RequireComponent<Attacker>();
            return attacker.GetMethod(_target);
        }

        /// <summary>
        /// Public check for any entity; it looks up the entity's HideAble fresh instead of using
        /// the cached one.
        /// </summary>
        public bool IsTargetValid(Entity target)
        {
            return target != null && IsTargetValid(target, target.GetComponent<HideAble>(), _thisFowUnit);
        }

        /// <summary>
        /// Fails when either the HideAble or this unit's fog unit is missing, so an entity without
        /// HideAble is never valid here.
        /// </summary>
        private static bool IsTargetValid(Entity target, [CanBeNull] HideAble hideAble, [CanBeNull] Fow.FogOfWarUnit fowUnit)
        {
            return target != null
                   && target.Active
                   && target.IsAlive
                   && hideAble != null
                   && fowUnit != null
                && !hideAble.IsHidden(fowUnit.FogGroup);
        }

        /// <summary>
        /// A child ending in Success re-enters NextStep, which is how flee, approach and attack
        /// chain into each other; any other reason is passed upward.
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

        /// <summary>
        /// Only the target is cleared; _targetHideable keeps its value until the next
        /// ResolveParameterBag.
        /// </summary>
        protected override void OnDeactivated(DeactivationReason reason)
        {
            _target = null;
        }
    }
}
