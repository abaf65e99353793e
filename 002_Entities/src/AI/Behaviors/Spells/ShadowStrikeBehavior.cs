/*
 * Teleport strike: the caster vanishes, reappears at the chosen position and damages whatever is
 * there. Targets are plain positions taken from the parameter bag. Validation also refuses any
 * position inside fog of war. The spell plays the optional disappear effect at the caster's old
 * spot, moves the caster, then plays the cast effect and deals damage.
 */
using Assemblies.Common.Enums;
using Effects;
using Assets.Scripts.AI.Move;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells
{
    public class ShadowStrikeBehavior : ACastBehavior
    {
        public EffectConfig DisappearEffect;

        public ShadowStrikeBehavior(Commanded commanded) : base(commanded)
        {
        }

        /// <summary>
        /// Hits under the cursor are ignored, and only the position is kept.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return new ParameterBag(position);
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            Position = parameterBag.Position;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            var behaviorValidation = base.ValidateAction(parameterBag);
            if (!behaviorValidation)
            {
                return behaviorValidation;
            }

            // A null bag or a zero-vector position skips the fog test, so it is accepted once base
            // validation passes.
            if (parameterBag != null && parameterBag.Position != Vector2.zero &&
                FogOfWar.Default.IsInFog(parameterBag.Position, 100, 0))
            {
                return new BehaviorValidation(Error.InvalidLocation);
            }

            return new BehaviorValidation(Error.None);
        }

        protected override void OnDoSpell()
        {
            if (DisappearEffect != null)
            {
                // The effect is played before the move so it appears where the caster stood.
                var effect = EffectPool.Default.GetEffect(DisappearEffect, (Vector2) Commanded.transform.position, false);
                effect.Play();
            }

            // An AreaConfig built around Position resolves a spot for this placeable, and that
            // spot becomes the caster's Movable position.
            var areaConfig = new AreaConfig(Position, 0);
            GetComponent<Movable>().Position = areaConfig.GetPosition(GetComponent<Placeables.Base>());
            OnDoCastSpellEffect();
            DoDamage(GetTargetPosition(), GetAffectedEntities(GetTargetPosition(), Target));
        }
    }
}
