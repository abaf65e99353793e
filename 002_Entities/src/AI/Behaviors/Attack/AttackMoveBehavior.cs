/*
 * Attack-move for a commanded unit: it walks toward a formation anchor, a Base object or a point,
 * and every half second it asks the unit's Attacker for the best target. When a target is valid,
 * it stops the move child and, on a later step, attaches the unit's own AttackTargetBehavior as
 * child. When that child ends, the state goes back to Undecided and the next update resumes the
 * walk. ResolveParameterBag must set the destination before OnStart builds the MoveCommand.
 * OnDeactivated leaves the anchor and clears every destination field so the instance can run
 * again.
 */
using Abilities;
using AI.Behaviors.Configs;
using AI.Commands;
using AI.Control;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Placeables;
using Pathfinding.Formation;
using UnityEngine;

namespace AI.Behaviors.Attack
{
    using Utils;
    using Abilities;
    using AI.Behaviors.Configs;
    using AI.Commands;
    using AI.Control;
    using AI.Move;
    using Assemblies.Common.Enums;
    using Assets.Scripts.AI.Move;
    using Entities;
    using Entities.Components;
    using Placeables;
    using Pathfinding.Formation;
    using UnityEngine;

    public class AttackMoveBehavior : ABehavior
    {
        protected Entity CurrentTarget;
        protected AttackTarget AttackTarget;
        private string _formationAnchorUid;
        private Vector2 _position;
        private Base _object;
        /// <summary>
        /// Both timers advance by fixedDeltaTime on each OnUpdate call; the first paces lookups and
        /// the second limits how often the target can change.
        /// </summary>
        private float _timeSinceLastTargetLookup = 0f;
        private float _timeSinceLastSwitchTargetLookup = 0f;
        /// <summary>
        /// Undecided makes the next update decide at once; Moving means the move command is the
        /// child, and Attacking means the attack behavior is the child.
        /// </summary>
        private AttackMoveState _state = AttackMoveState.Undecided;
        private MoveCommand _moveCommand;
        /// <summary>
        /// Kept so the walk can go on to the same place if the anchor is no longer in the pool.
        /// </summary>
        private Vector2 _anchorDestination;

        /// <summary>
        /// Ranks above the base priority of 0.
        /// </summary>
        public override int Priority => 3;

        protected AttackMoveState State
        {
            get { return _state; }
            set { _state = value; }
        }

        protected MoveCommand MoveCommand
        {
            get { return _moveCommand; }
            set { _moveCommand = value; }
        }

        // Look for better targets
        protected virtual float TargetLookupInterval => 0.5f;

        // Time interval to stick with the same target
        protected virtual float TargetSwitchInterval => 3.0f;

        public AttackMoveBehavior(Commanded commanded) : base(commanded)
        {
            Perform = AbilityPerform.All;
        }

        public AttackMoveBehavior(Commanded commanded, Vector2 position) : base(commanded)
        {
            Perform = AbilityPerform.All;
            _position = position;
        }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
        {
            if (!ValidateAction(bag))
                return false;

            cursorControl.SetState(CursorState.Attack, ActionState.Negative);
            return true;
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            // The first hit that resolves to a Loyal and is not hidden becomes the target; if none
            // does, the ground position is used.
            for (int i = 0; i < hitCount; i++)
            {
                Loyal selectable = GetHitSelectableComponent<Loyal>(hits[i]);
                if (selectable == null)
                    continue;

                HideAble hideAble = selectable.GetComponent<HideAble>();
                // Hidden units are passed over, so the click falls through to the next hit or to
                // the ground.
                if (hideAble != null && hideAble.IsHidden(0))
                    continue;

                return new ParameterBag {TargetObject = selectable.GetEntity()};
            }

            return new ParameterBag {Position = position};
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            // Only one destination is taken, in this order: anchor uid, then a target with a Base,
            // then the position. Fields set by an earlier call are not cleared here.
            if (!string.IsNullOrEmpty(parameterBag.FormationAnchorUid))
            {
                _formationAnchorUid = parameterBag.FormationAnchorUid;
            }
            else if (parameterBag.TargetObject != null && (parameterBag.TargetObject.GetComponent<Base>() != null))
                _object = parameterBag.TargetObject.GetComponent<Base>();
            else
            {
                _position = parameterBag.Position;
                // A zero position means no destination in OnStart and Hijack, so a zero here is
                // only logged.
                if (_position == Vector2.zero)
                {
                    Debug.LogWarningFormat("Invalid area move config: {0}", _position);
                }
            }
        }

        protected override bool RequestingControl()
        {
            return true;
        }

        public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
        {
            if (MarkToDeactivate)
                return false;
            
            if (parameterBag == null)
                return false;

            // The same Base target as the running one means the new command is already covered.
            if (_object != null && parameterBag.TargetObject != null && _object == parameterBag.TargetObject.GetComponent<Base>())
                return true;

            // A point within 1 unit of the current one counts as the same order: (10,5) against
            // (10.6,5) is 0.6 apart, so this behavior keeps running.
            if (_position != Vector2.zero)
                if (Vector2.Distance(_position, parameterBag.Position) < 1)
                    return true;

            return false;
        }

        protected override bool AllowSuspension()
        {
            // Only an attack in progress can be suspended; a walk cannot.
            return _state == AttackMoveState.Attacking;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            // Ordering a unit to attack itself is rejected. This override does not check the
            // cooldown, unlike the base.
            if (parameterBag.TargetObject != null && parameterBag.TargetObject == GetComponent<Entity>())
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            return new BehaviorValidation(Error.None);
        }

        protected override void OnStart()
        {
            // With no anchor, no point and no living object there is nothing to do, so the
            // behavior ends as a success.
            if (string.IsNullOrEmpty(_formationAnchorUid) && _position == Vector2.zero)
                if (_object == null || !_object.GetComponent<Entity>().IsAlive)
                {
                    Deactivate(DeactivationReason.Success);
                    return;
                }

            if (!string.IsNullOrEmpty(_formationAnchorUid))
            {
                // If the anchor is no longer in the pool, this falls through to the object or
                // point move below.
                FormationAnchor anchor = FormationAnchorPool.Default.FindAnchorWithIdentifier(_formationAnchorUid);
                if (anchor != null)
                {
                    MoveCommand = new MoveCommand(this, anchor);
                    _anchorDestination = anchor.Destination;
                    return;
                }
            }

            // Objects with a Selectable are followed as targets; anything else becomes a move to
            // _position.
            if (_object != null && _object.GetComponent<Selectable>())
                MoveCommand =
                        new MoveCommand(this, new ObjectConfig(_object, 0, MoveDestruction.Continue, Direction.Up));
            else
                MoveCommand = new MoveCommand(this, new AreaConfig(_position, 0));
        }

        protected override void OnUpdate()
        {
            if (ToBeDeactivated())
                return;

            // Because the timers add fixedDeltaTime, a 0.02 step needs about 26 calls (0.52 > 0.5)
            // before the next lookup.
            _timeSinceLastTargetLookup += Time.fixedDeltaTime;
            _timeSinceLastSwitchTargetLookup += Time.fixedDeltaTime;
            // Undecided skips the wait so the unit never sits idle after a child ends.
            if (_timeSinceLastTargetLookup > TargetLookupInterval || _state == AttackMoveState.Undecided)
            {
                NextStep();
                _timeSinceLastTargetLookup = 0f;
            }
        }

        public override bool HasCooldown()
        {
            return false;
        }

        public override void VisualResponse(ParameterBag parameterBag)
        {
            MainCamera.Default.ShowMarkerOnCurrentMousePosition(Color.red);
        }

        protected virtual void NextStep()
        {
            if (ToBeDeactivated())
                return;
            LookoutForTargets();
            // Moves only if the lookout left the state Undecided; Moving or Attacking means a
            // child is already being handled.
            if (_state == AttackMoveState.Undecided)
                MoveToDestination();
        }

        protected void MoveToDestination()
        {
            // A running child is never replaced here.
            if (HasChild())
                return;
            // After a fight longer than the anchor's lifetime, the anchor is back in its pool: the
            // walk goes on alone to its destination.
            if (!string.IsNullOrEmpty(_formationAnchorUid) && FormationAnchorPool.Default.FindAnchorWithIdentifier(_formationAnchorUid) == null)
                MoveCommand = new MoveCommand(this, new AreaConfig(_anchorDestination, 0));
            State = AttackMoveState.Moving;
            SetChild(MoveCommand);
        }

        protected bool LookoutForTargets()
        {
            // Keeps a living, active target until TargetSwitchInterval (3 s) has passed, then
            // looks for a better one.
            if (State == AttackMoveState.Attacking
                && CurrentTarget != null
                && CurrentTarget.IsAlive
                && CurrentTarget.Active
                && _timeSinceLastSwitchTargetLookup < TargetSwitchInterval)
            {
                return true;
            }
            _timeSinceLastSwitchTargetLookup = 0f;

            // The unit's own AttackTargetBehavior instance is used as the child; a unit without
            // one never attacks from here.
            var attackBehavior = Commanded.GetBehavior<AttackTargetBehavior>() as AttackTargetBehavior;
            var attacker = RequireComponent<Attacker>();
            AttackTarget = attacker.FindBestTarget();
            if (AttackTarget == null || AttackTarget.Target == null || attackBehavior == null ||
                !attackBehavior.IsTargetValid(AttackTarget.Target))
            {
                // With no valid target the attack child is stopped. OnChildDeactivated then resets
                // the state to Undecided, so the walk resumes.
                if (State == AttackMoveState.Attacking && HasChild())
                {
                    GetChild().Deactivate(DeactivationReason.InternalForced);
                }
                CurrentTarget = null;
                return false;
            }

            // Already attacking this same target with the attack behavior, so nothing changes.
            if (CurrentTarget == AttackTarget.Target && State == AttackMoveState.Attacking && HasChild() &&
                GetChild().GetType() == typeof(AttackTargetBehavior))
                return true;

            // Another child is running, such as the move or an attack on a different target.
            // Setting Moving before the forced stop makes OnChildDeactivated return to Undecided
            // without ending this behavior, so the next step can attach the attack.
            if (HasChild())
            {
                State = AttackMoveState.Moving;
                GetChild().Deactivate(DeactivationReason.InternalForced);
                return true;
            }

            State = AttackMoveState.Attacking;
            // The assignment inside the initializer records the new target as CurrentTarget.
            ParameterBag parameterBag = new ParameterBag {TargetObject = (CurrentTarget = AttackTarget.Target)};

            attackBehavior.SetParameters(parameterBag);

            SetChild(attackBehavior);
            return true;
        }

        protected override void OnChildDeactivated(Workflow workflow, DeactivationReason reason)
        {
            // A move child that ends by itself ends the attack-move with the same reason. A forced
            // stop or an ending attack child only goes back to Undecided.
            if (State == AttackMoveState.Moving && reason != DeactivationReason.InternalForced)
            {
                Deactivate(reason);
            }

            AttackTarget = null;
            State = AttackMoveState.Undecided;
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            // Removes the unit from its formation anchor before the destination fields are
            // cleared.
            if (!string.IsNullOrEmpty(_formationAnchorUid))
            {
                FormationAnchor anchor = FormationAnchorPool.Default.FindAnchorWithIdentifier(_formationAnchorUid);
                if (anchor != null)
                {
                    anchor.RemoveAgent(GetComponent<Movable>());
                }
            }
            base.OnDeactivated(reason);
            // Reset after the base call so the instance starts fresh the next time it is reused.
            State = AttackMoveState.Undecided;
            _formationAnchorUid = null;
            _object = null;
            _position = Vector2.zero;
            AttackTarget = null;
            CurrentTarget = null;
        }

        protected override void OnDismiss(ParameterBag parameterBag)
        {
            // Uses the anchor named in the dismissed bag, not _formationAnchorUid, so a command
            // that never started still leaves its formation.
            if (!string.IsNullOrEmpty(parameterBag.FormationAnchorUid))
            {
                FormationAnchor anchor = FormationAnchorPool.Default.FindAnchorWithIdentifier(parameterBag.FormationAnchorUid);
                if (anchor != null)
                {
                    anchor.RemoveAgent(GetComponent<Movable>());
                }
            }
        }
    }
}
