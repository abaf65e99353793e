using AI.Commands;
using AI.Control;
using AI.Move;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities.Components;
using Entities.Components.Control;
using Placeables.Components;
using UnityEngine;

namespace AI.Behaviors
{
    /// <summary>
    /// Walks the unit to an interactive object (door, lid, chest, torch...) from the side the
    /// object prefers, then interacts with it once: move if out of range, interact, finish.
    /// </summary>
    public class InteractBehavior : ABehavior
    {
        private Interactive _interactive;
        private InteractiveState _step;

        public InteractBehavior(Commanded commanded) : base(commanded)
        {
            _step = InteractiveState.Undecided;
            Perform = Abilities.AbilityPerform.Single;
        }

        public override int Priority
        {
            get { return 8; }
        }

        public override bool HasCooldown()
        {
            return false;
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _interactive = parameterBag.InteractiveObject;
        }

        /// <summary>
        /// Locked objects are still valid: the unit walks there and the object itself decides
        /// (a key in the backpack may open it). Objects already used and not repeatable are not.
        /// </summary>
        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            if (parameterBag == null || parameterBag.InteractiveObject == null)
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            var interactive = parameterBag.InteractiveObject;
            if (interactive.Interacted && !interactive.Repeatable)
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            return new BehaviorValidation(Error.None);
        }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
        {
            if (!ValidateAction(bag))
            {
                return false;
            }

            bag.InteractiveObject.ShowOutline();
            cursorControl.SetState(CursorState.Info, ActionState.Positive);
            return true;
        }

        /// <summary>
        /// The clickable collider is a child of the object, so the parent chain is searched; the
        /// first hit with an Interactive wins.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            for (var i = 0; i < hitCount; i++)
            {
                if (hits[i].collider == null)
                {
                    continue;
                }

                var interactive = hits[i].collider.GetComponentInParent<Interactive>();
                if (interactive == null)
                {
                    continue;
                }

                return new ParameterBag {InteractiveObject = interactive};
            }

            return null;
        }

        public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
        {
            // Only a new order for the same object takes over this running behaviour.
            return _interactive != null && parameterBag != null && _interactive == parameterBag.InteractiveObject;
        }

        protected override void OnStart()
        {
            _step = InteractiveState.Undecided;
            NextStep();
        }

        /// <summary>
        /// Any child that does not succeed ends the whole interaction with the same reason.
        /// </summary>
        protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
        {
            if (reason == DeactivationReason.Success)
            {
                NextStep();
            }
            else
            {
                Deactivate(reason);
            }
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            _interactive = null;
            _step = InteractiveState.Undecided;
        }

        private void MoveToInteractive()
        {
            _step = InteractiveState.MovingToInteractive;
            var moveConfig = new ObjectConfig(_interactive.GetComponent<Placeables.Base>(), Vector2.zero, 0.5f,
                MoveDestruction.Continue, _interactive.PreferedApproachDirection);
            if (!moveConfig.IsInRange(GetComponent<Placeables.Base>()))
            {
                SetChild(new MoveCommand(this, moveConfig));
            }
            else
            {
                NextStep();
            }
        }

        private void Interact()
        {
            _step = InteractiveState.Interacting;
            SetChild(new InteractCommand(this, _interactive));
        }

        private void NextStep()
        {
            if (ToBeDeactivated())
            {
                return;
            }

            // The object may have been destroyed while the unit walked.
            if (_interactive == null)
            {
                Deactivate(DeactivationReason.Fail);
                return;
            }

            switch (_step)
            {
                case InteractiveState.Undecided:
                    MoveToInteractive();
                    break;
                case InteractiveState.MovingToInteractive:
                    Interact();
                    break;
                case InteractiveState.Interacting:
                    Deactivate(DeactivationReason.Success);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
