/*
 * Stop order that is always valid, has no cooldown and takes no parameters. On start it puts the
 * attacker on hold, if the unit has one, then deactivates at once with success, so it never runs
 * past starting.
 */
using AI.Control;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using UnityEngine;

namespace AI.Behaviors
{
    public class StopBehavior : ABehavior
    {
        public StopBehavior(Commanded commanded) : base(commanded)
        {
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return new ParameterBag();
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
        }

        public override bool HasCooldown()
        {
            return false;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            return new BehaviorValidation(Error.None);
        }

        protected override void OnStart()
        {
            var attacker = GetComponent<Attacker>();
            if (attacker != null)
            {
                attacker.Hold = true;
            }

            Deactivate(DeactivationReason.Success);
        }
    }
}
