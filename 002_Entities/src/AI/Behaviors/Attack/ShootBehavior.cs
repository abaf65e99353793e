/*
 * Orders a unit to fire at a ground position. The clicked point becomes the destination; NextStep
 * moves the unit until it is within the Attacker's AttackPositionMethod range, then issues an
 * AttackCommand at that point. Every child ending in Success re-enters NextStep, which always sets
 * a new child, so the unit keeps firing until a child ends with another reason or the behavior is
 * deactivated.
 */
using AI.Behaviors.Configs;
using AI.Commands;
using AI.Control;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities.Components.Attack;
using Entities.Components.Control;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;

namespace AI.Behaviors.Attack
{
    public class ShootBehavior : ABehavior
    {
        /// <summary>
        /// Set from the bag's 2D position, so its z is 0; reset to zero on deactivation.
        /// </summary>
        private Vector3 _destination;

        [UsedImplicitly]
        public ShootBehavior([NotNull] Commanded commanded) : base(commanded)
        {
            RequireComponent<Entities.Components.Attacker>();
            Perform = Abilities.AbilityPerform.Group;
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return new ParameterBag(position);
        }

        public override bool HasCooldown()
        {
            return false;
        }

        public override void VisualResponse([NotNull] ParameterBag parameterBag)
        {
            // The marker goes at the current mouse position, not at the bag's position.
            MainCamera.Default.ShowMarkerOnCurrentMousePosition(Color.red);
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _destination = parameterBag.Position;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            return new BehaviorValidation(Error.None, false);
        }

        protected override void OnStart()
        {
            NextStep();
        }

        private void NextStep()
        {
            if (ToBeDeactivated()) { return; }
			
            if (HasChild()) { return ; }
			
            var attackMethod = Commanded.GetComponent<Entities.Components.Attacker>().AttackPositionMethod;
			
            // Range area around the point, sized by the method's RangeMax. For example, with
            // RangeMax 8 the unit moves until IsInRange reports it inside that area, then shoots.
            var moveConfig = new AreaConfig(_destination, attackMethod.RangeMax);
            if (!moveConfig.IsInRange(GetComponent<Base>(), 0))
            {
                SetChild(new MoveCommand(this, moveConfig));
            }
            else
            {
                SetChild(new AttackCommand(attackMethod, this, _destination));
            }
        }
        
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
            _destination = Vector3.zero;
        }
    }
}
