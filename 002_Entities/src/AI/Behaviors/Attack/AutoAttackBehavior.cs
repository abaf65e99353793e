/*
 * Makes a unit fight nearby enemies on its own and then return. An EnemyNearbyTrigger starts it,
 * OnStart records the start position as ReturnCommand, and the AttackMoveBehavior base does the
 * fighting through NextStep. If nobody is attacking the unit and it is more than 18 from that
 * point, NextStep stops the attack child and opens a three-second window in which it only moves
 * toward its destination. When a child ends, it looks for new targets once the window is over; if
 * none is found, it switches MoveCommand to ReturnCommand and finishes when back in range.
 */
using AI.Behaviors.Configs;
using AI.Behaviors.Triggers;
using AI.Commands;
using AI.Control;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities.Components;
using Entities.Components.Control;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;

namespace AI.Behaviors.Attack
{
    public class AutoAttackBehavior : AttackMoveBehavior
    {
        [UsedImplicitly]
        public AutoAttackBehavior([NotNull] Commanded commanded) : base(commanded)
        {
            RequireComponent<Attacker>();
            SetAutoTrigger(new EnemyNearbyTrigger(commanded, this));
        }

        public override int Priority { get { return 0; } }

        /// <summary>
        /// Produces no bag from hits; it only sets the inherited state to Attacking.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            State = AttackMoveState.Attacking;
            return null;
        }

        /// <summary>
        /// Always valid; an area move bag with neither a target nor a position only logs a warning.
        /// </summary>
        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            if (parameterBag != null
                && parameterBag.TargetObject == null
                && parameterBag.Position == Vector2.zero)
            {
                Debug.LogWarningFormat("Invalid area move config: {0}", parameterBag);
            }

            return new BehaviorValidation(Error.None, false);
        }

        public MoveCommand ReturnCommand;
        /// <summary>
        /// Seconds left in the return window. It starts at 0 and is pushed below zero by the first
        /// update, since each update subtracts the fixed time step.
        /// </summary>
        public float _returnAttemptTime;

        protected override void OnUpdate()
        {
            base.OnUpdate();
            _returnAttemptTime -= Time.fixedDeltaTime;
        }

        protected override void NextStep()
        {
            if (_returnAttemptTime > 0)
            {
                MoveToDestination();
                return;
            }
            // The strict < 0 test lets a timer still at exactly 0 fall through to base.NextStep.
            // Example: not under attack, 20 from the return point, timer -0.1: an attacking child
            // is force-stopped and the timer is set to 3.
            if (Commanded.GetComponent<Entities.Entity>().AttackedBy.Count == 0 && Vector2.Distance(Commanded.transform.position, ReturnCommand.MoveConfig.GetRawPosition()) > 18f
                && _returnAttemptTime < 0)
            {
                if (HasChild() && State == AttackMoveState.Attacking)
                {
                    State = AttackMoveState.Undecided;
                    GetChild().Deactivate(DeactivationReason.InternalForced);
                }
                _returnAttemptTime = 3f;
            }
            else
            {
                base.NextStep();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            ReturnCommand = new MoveCommand(this, new AreaConfig(Commanded.transform.position));
        }

        protected override void OnChildDeactivated(Workflow workflow, DeactivationReason reason)
        {
            if (ToBeDeactivated()) { return; }

            // Only a Forced stop ends the behavior directly; InternalForced, used in NextStep to
            // cut an attack short, falls through.
            if (reason == DeactivationReason.Forced)
            {
                Deactivate(reason);
                return;
            }

            // Outside the return window, a found target takes precedence over returning.
            if (_returnAttemptTime < 0f && LookoutForTargets()) return;

            // Not yet within the return area, so the stored return move becomes MoveCommand and
            // the state resets to Undecided.
            if (!ReturnCommand.MoveConfig.IsInRange(GetComponent<Base>(), 0))
            {
                MoveCommand = ReturnCommand;
                State = AttackMoveState.Undecided;
            }
            else
            {
                Deactivate(reason);
            }
        }
    }
}
