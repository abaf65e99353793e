/*
 * Morphs the unit into the named Form. On start it plays the Transform clip, begins the morph and
 * plays an optional effect attached to the entity. Each update afterwards deactivates the behavior
 * with success once Morphable reports the morph has finished. It has no cooldown, accepts any
 * parameters and prefers to finish once started.
 */
using AI.Control;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Effects;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using UnityEngine;

namespace AI.Behaviors
{
    public class TransformBehavior : ABehavior
    {
        public string Form;
        public EffectConfig Effect;

        public TransformBehavior(Commanded commanded) : base(commanded)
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

        public override bool PreferToFinish()
        {
            return true;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            return new BehaviorValidation(Error.None);
        }

        protected override void OnStart()
        {
            GetComponent<Animated>().SetClip("Transform");
            GetComponent<Morphable>().Transform(Form);
            if (Effect != null)
            {
                EffectPool.Default.GetEffect(Effect, GetComponent<Entity>().gameObject).Play();
            }
        }

        protected override void OnUpdate()
        {
            // The MarkToDeactivate check keeps a second deactivation from being requested while
            // one is already pending.
            if (!GetComponent<Morphable>().IsMorphing && !MarkToDeactivate)
            {
                Deactivate(DeactivationReason.Success);
            }
        }
    }
}
