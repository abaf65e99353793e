using Abilities;
using AI.Commands;
using AI.Control;
using AI.Move;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Pathfinding.Formation;
using Placeables;
using UnityEngine;

namespace AI.Behaviors.Move
{
    /// <summary>
    /// Plain move order: walks to a formation slot, next to an object, or to a point, and ends
    /// with the outcome of the walk. It is the fallback of the default right-click order, so it
    /// has the lowest priority.
    /// </summary>
    public class MoveBehavior : ABehavior
    {
        private string _formationAnchorUid;
        private Vector2 _position;
        private Base _object;

        public MoveBehavior(Commanded commanded) : base(commanded)
        {
            Perform = AbilityPerform.All;
        }

        public override int Priority => 1;

        public override bool HasCooldown()
        {
            return false;
        }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
        {
            if (!ValidateAction(bag))
                return false;

            cursorControl.SetState(CursorState.Default, ActionState.Positive);
            return true;
        }

        /// <summary>
        /// The first hit on a visible entity other than this one becomes the object to walk to;
        /// otherwise the bag holds the clicked position.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            for (int i = 0; i < hitCount; i++)
            {
                Loyal selectable = GetHitSelectableComponent<Loyal>(hits[i]);
                if (selectable == null || selectable.GetEntity() == GetEntity())
                    continue;

                HideAble hideAble = selectable.GetComponent<HideAble>();
                if (hideAble != null && hideAble.IsHidden(0))
                    continue;

                return new ParameterBag {TargetObject = selectable.GetEntity(), Position = position};
            }

            return new ParameterBag {Position = position};
        }

        /// <summary>
        /// Precedence is formation anchor, then an object with a Base, then the position.
        /// </summary>
        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _formationAnchorUid = null;
            _object = null;
            _position = parameterBag.Position;

            if (!string.IsNullOrEmpty(parameterBag.FormationAnchorUid))
                _formationAnchorUid = parameterBag.FormationAnchorUid;
            else if (parameterBag.TargetObject != null && parameterBag.TargetObject.GetComponent<Base>() != null)
                _object = parameterBag.TargetObject.GetComponent<Base>();
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            if (parameterBag == null || GetComponent<Movable>() == null)
                return new BehaviorValidation(Error.InvalidTarget);

            if (parameterBag.TargetObject != null && parameterBag.TargetObject == GetEntity())
                return new BehaviorValidation(Error.InvalidTarget);

            // Vector2.zero stands for "no position", as elsewhere in the move code.
            if (parameterBag.TargetObject == null && string.IsNullOrEmpty(parameterBag.FormationAnchorUid) &&
                parameterBag.Position == Vector2.zero)
                return new BehaviorValidation(Error.InvalidLocation);

            return new BehaviorValidation(Error.None);
        }

        protected override bool RequestingControl()
        {
            return true;
        }

        /// <summary>
        /// A repeated order to the same object, or to a point within 1 unit, is absorbed by the
        /// running move; formation orders always replace it.
        /// </summary>
        public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
        {
            if (MarkToDeactivate || parameterBag == null || !string.IsNullOrEmpty(parameterBag.FormationAnchorUid))
                return false;

            if (_object != null)
                return parameterBag.TargetObject != null && _object == parameterBag.TargetObject.GetComponent<Base>();

            return string.IsNullOrEmpty(_formationAnchorUid) && parameterBag.TargetObject == null &&
                   _position != Vector2.zero && Vector2.Distance(_position, parameterBag.Position) < 1;
        }

        protected override void OnStart()
        {
            if (!string.IsNullOrEmpty(_formationAnchorUid))
            {
                FormationAnchor anchor = FormationAnchorPool.Default.FindAnchorWithIdentifier(_formationAnchorUid);
                // When the anchor is gone, the unit walks to the order's position on its own.
                if (anchor != null)
                {
                    SetChild(new MoveCommand(this, anchor));
                    return;
                }
            }

            if (_object != null)
            {
                SetChild(new MoveCommand(this, new ObjectConfig(_object, 0, MoveDestruction.Continue)));
                return;
            }

            if (_position == Vector2.zero)
            {
                Deactivate(DeactivationReason.Success);
                return;
            }

            SetChild(new MoveCommand(this, new AreaConfig(_position)));
        }

        /// <summary>
        /// The move ends with its walk, successful or not.
        /// </summary>
        protected override void OnChildDeactivated(Workflow workflow, DeactivationReason reason)
        {
            if (!ToBeDeactivated())
                Deactivate(reason == DeactivationReason.InternalForced ? DeactivationReason.Forced : reason);
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            ReleaseAnchor(_formationAnchorUid);
            _formationAnchorUid = null;
            _object = null;
            _position = Vector2.zero;
        }

        /// <summary>
        /// An order dropped before it started frees its formation slot as well.
        /// </summary>
        protected override void OnDismiss(ParameterBag parameterBag)
        {
            ReleaseAnchor(parameterBag.FormationAnchorUid);
        }

        private void ReleaseAnchor(string anchorUid)
        {
            if (string.IsNullOrEmpty(anchorUid))
                return;

            FormationAnchor anchor = FormationAnchorPool.Default.FindAnchorWithIdentifier(anchorUid);
            if (anchor != null)
                anchor.RemoveAgent(GetComponent<Movable>());
        }
    }
}
