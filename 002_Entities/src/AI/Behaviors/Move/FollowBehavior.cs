using Abilities;
using AI.Commands;
using AI.Control;
using AI.Move;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Placeables;
using UnityEngine;

namespace AI.Behaviors.Move
{
    /// <summary>
    /// Keeps a unit close to another entity: it walks up to the target, waits while it stays
    /// within reach, and sets off again once the target has moved away. It ends with Success when
    /// the target dies or is no longer active.
    /// </summary>
    public class FollowBehavior : ABehavior
    {
        /// <summary>
        /// Distance kept from the followed entity's edge.
        /// </summary>
        private const float FollowDistance = 1f;

        /// <summary>
        /// Extra distance the target may put between them before the follower moves again.
        /// </summary>
        private const float Slack = 1.5f;

        /// <summary>
        /// Seconds to wait after a walk that failed before trying again.
        /// </summary>
        private const float RetryDelay = 1f;

        private Entity _target;
        private ObjectConfig _moveConfig;
        private float _retryTime;

        public FollowBehavior(Commanded commanded) : base(commanded)
        {
            Perform = AbilityPerform.All;
        }

        public Entity Target => _target;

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
        /// The first hit on a visible entity other than this one is the one to follow; with none,
        /// the bag has no target and the order is invalid.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            for (int i = 0; i < hitCount; i++)
            {
                Loyal loyal = GetHitSelectableComponent<Loyal>(hits[i]);
                if (loyal == null || loyal.GetEntity() == GetEntity())
                    continue;

                HideAble hideAble = loyal.GetComponent<HideAble>();
                if (hideAble != null && hideAble.IsHidden(0))
                    continue;

                return new ParameterBag {TargetObject = loyal.GetEntity()};
            }

            return new ParameterBag {Position = position};
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _target = parameterBag.TargetObject;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            if (parameterBag == null || GetComponent<Movable>() == null)
                return new BehaviorValidation(Error.InvalidTarget);

            var target = parameterBag.TargetObject;
            if (target == null || target == GetEntity() || !target.IsAlive || target.GetComponent<Base>() == null)
                return new BehaviorValidation(Error.InvalidTarget);

            return new BehaviorValidation(Error.None);
        }

        protected override bool RequestingControl()
        {
            return true;
        }

        /// <summary>
        /// An order to follow the same entity is absorbed by the running one.
        /// </summary>
        public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
        {
            return !MarkToDeactivate && parameterBag != null && _target != null && parameterBag.TargetObject == _target;
        }

        protected override void OnStart()
        {
            if (!IsTargetValid())
            {
                Deactivate(DeactivationReason.Success);
                return;
            }

            _moveConfig = new ObjectConfig(_target.GetComponent<Base>(), FollowDistance, MoveDestruction.Dismiss);
            _retryTime = 0f;
            FollowIfAway();
        }

        protected override void OnUpdate()
        {
            if (ToBeDeactivated())
                return;

            if (!IsTargetValid())
            {
                Deactivate(DeactivationReason.Success);
                return;
            }

            FollowIfAway();
        }

        private void FollowIfAway()
        {
            if (HasChild() || Time.time < _retryTime || _moveConfig.IsInRange(GetComponent<Base>(), Slack))
                return;

            SetChild(new MoveCommand(this, _moveConfig));
        }

        private bool IsTargetValid()
        {
            return _target != null && _target.IsAlive && _target.Active && _target.GetComponent<Base>() != null;
        }

        /// <summary>
        /// A finished walk waits for the next update to look again, a failed one waits a moment
        /// longer; a forced stop ends the order.
        /// </summary>
        protected override void OnChildDeactivated(Workflow workflow, DeactivationReason reason)
        {
            if (reason == DeactivationReason.Fail)
                _retryTime = Time.time + RetryDelay;

            if (reason == DeactivationReason.Forced && !ToBeDeactivated())
                Deactivate(reason);
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            _target = null;
            _moveConfig = null;
        }
    }
}
