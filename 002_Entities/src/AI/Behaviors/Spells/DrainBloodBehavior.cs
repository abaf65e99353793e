/*
 * Uses an unclaimed corpse near a click to cast a spell whose effect lands on the caster alone. It
 * follows the same corpse flow as the other corpse spells: find within 1.5 units, validate, store,
 * and claim when the spell fires. Micro and auto triggers each get their own DrainBloodTrigger.
 * After the target effect, an extra corpse effect plays at the corpse and the corpse returns to
 * its pool.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Spells.Micro;
using Entities;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells
{
    public class DrainBloodBehavior : ACastBehavior
    {
        private const float MissClickRadius = 1.5f;
        /// <summary>
        /// Effect played at the corpse's position once drained; set by the config.
        /// </summary>
        public Effects.EffectConfig CorpseEffectConfig;
        private Services.Corpse _corpse;

        public DrainBloodBehavior(Entities.Components.Control.Commanded commanded) : base(commanded)
        {
            SetMicroTrigger(new DrainBloodTrigger(commanded, this));
            SetAutoTrigger(new DrainBloodTrigger(commanded, this));
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits,
            int hitCount)
        {
            var corpse = GetClosestCorpse(position);
            return corpse == null ? null : new ParameterBag { Corpse = corpse };
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _corpse = parameterBag.Corpse;
        }
        
        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            var valid = base.ValidateAction(parameterBag);
            if (!valid)
            {
                return valid;
            }

            var corpse = parameterBag?.Corpse;
            return corpse == null || !corpse.isActiveAndEnabled || !corpse.IsNotClaimed
                ? new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget)
                : new BehaviorValidation(Assemblies.Common.Enums.Error.None);
        }

        private Services.Corpse GetClosestCorpse(Vector2 position)
        {
            var hits = Physics2D.OverlapCircleAll(position, MissClickRadius, 1 << LayerMaskUtils.CorpseLayer());
            // The nearest unclaimed corpse wins; closer colliders that are claimed or have no
            // Corpse are skipped.
            var closestHit = hits.OrderBy(x => Vector2.Distance(x.transform.position, position)).FirstOrDefault(o => o.GetComponent<Services.Corpse>() != null && o.GetComponent<Services.Corpse>().IsNotClaimed);
            return closestHit != null
                ? closestHit.GetComponent<Services.Corpse>()
                : null;
        }

        protected override Vector2 GetTargetPosition()
        {
            return _corpse.transform.position;
        }

        protected override void OnDoSpell()
        {
            if (_corpse != null)
            {
                // Claiming before the base cast runs makes later validation against this corpse
                // fail.
                _corpse.Claim();
            }
            base.OnDoSpell();
        }

        protected override List<Entity> GetAffectedEntities(Vector2 impactPosition, Entity target = null)
        {
            return new List<Entity> {Commanded.GetEntity()};
        }
        
        protected override void OnDoTargetSpellEffect(Vector2 position)
        {
            base.OnDoTargetSpellEffect(position);
            // Without a corpse effect config, the corpse is not returned to its pool here.
            if (CorpseEffectConfig != null)
            {
                Effects.EffectPool.Default.GetEffect(CorpseEffectConfig, position, false).Play();
                _corpse.ReturnToPool();
            }
        }
    }
}
