/*
 * Patrols a unit around a loop of points, attack-moving to each in turn. ResolveParameterBag
 * starts the loop from the unit's current position plus the ordered point, and AddGuardPosition
 * appends more points. Each time the AttackMoveBehavior child ends for a reason other than Forced
 * or InternalForced, the next point is started, wrapping back to the first.
 */
using System.Collections.Generic;
using AI.Behaviors.Configs;
using AI.Behaviors.Triggers;
using AI.Commands;
using AI.Control;
using Assemblies.Common.Enums;
using Entities.Components.Control;
using JetBrains.Annotations;
using UnityEngine;

namespace AI.Behaviors.Attack
{
    public class GuardBehavior : ABehavior
    {
        /// <summary>
        /// Index of the next point to visit; it is wrapped to 0 inside AttackMoveToNextNode, not
        /// when points are added.
        /// </summary>
        private int _index;
        private readonly List<Vector2> _guardPositions = new List<Vector2>();
        
        [UsedImplicitly]
        public GuardBehavior(Commanded commanded) : base(commanded)
        {
        }

        public List<Vector2> GuardPositions => _guardPositions;

        public void AddGuardPosition(Vector2 position)
        {
            _guardPositions.Add(position);
            // Sends TaskVisualizerUpdate to the commanded object; with DontRequireReceiver, no
            // error is raised if nothing handles it.
            GetCommanded().SendMessage("TaskVisualizerUpdate", SendMessageOptions.DontRequireReceiver);
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _guardPositions.Clear();
            _guardPositions.Add(GetEntity().gameObject.transform.position);
            _guardPositions.Add(parameterBag.Position);
            // Starting at 1 sends the first leg to the ordered point, not back to where the unit
            // stands.
            _index = 1;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            return new BehaviorValidation(Error.None, false);
        }

        public override bool HasCooldown()
        {
            return false;
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return new ParameterBag
            {
                Position = position
            };
        }

        protected override void OnStart()
        {
            if (ToBeDeactivated()) { return; }
            
            AttackMoveToNextNode();
        }

        private void AttackMoveToNextNode()
        {
            // Example with points [start, A]: index 1 visits A and becomes 2; the next call wraps
            // to 0, visits start and becomes 1, and so on.
            if (_index >= _guardPositions.Count)
            {
                _index = 0;
            }
            var position = _guardPositions[_index];
            _index++;
            SetChild(new AttackMoveBehavior(GetCommanded(), position));
        }

        protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
        {
            if (ToBeDeactivated()) { return; }

            // Only forced stops end the guard; a child ending as Success or with any other reason
            // just moves on to the next point.
            if (reason == DeactivationReason.Forced || reason == DeactivationReason.InternalForced)
            {
                Deactivate(reason);
            }
            else
            {
                AttackMoveToNextNode();
            }
        }
    }
}
