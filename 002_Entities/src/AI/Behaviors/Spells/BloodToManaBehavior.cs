/*
 * Casts a spell on an unclaimed corpse near a click, with the effect landing on the caster alone.
 * PopulateParameterBag finds the corpse, ValidateAction checks it is still usable,
 * ResolveParameterBag stores it, and the ACastBehavior flow then aims at the corpse's position.
 * When the spell fires the corpse is claimed, and after the target effect it goes back to its
 * pool.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Spells.Micro;
using AI.Move;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Control;
using Placeables;
using Services;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells
{
    public class BloodToManaBehavior : ACastBehavior
    {
        /// <summary>
        /// Click tolerance: only corpses within 1.5 units of the click are considered.
        /// </summary>
        private const float MissClickRadius = 1.5f;
        private Corpse _corpse;

        public BloodToManaBehavior(Commanded commanded) : base(commanded)
        {
            
            // Fixed cooldown of 15, set here rather than taken from the config.
            CooldownTime = 15;
            SetMicroTrigger(new BloodToManaTrigger(commanded, this));
        }

        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits,
            int hitCount)
        {
            var corpse = GetClosestCorpse(position);
            // No corpse near the click gives a null bag instead of an empty one.
            return corpse == null ? null : new ParameterBag {Corpse = corpse};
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
            // Base checks come first; then the corpse must exist, be active and enabled, and not
            // be claimed.
            return corpse == null || !corpse.isActiveAndEnabled || !corpse.IsNotClaimed
                ? new BehaviorValidation(Error.InvalidTarget)
                : new BehaviorValidation(Error.None);
        }

        private Corpse GetClosestCorpse(Vector2 position)
        {
            var hits = Physics2D.OverlapCircleAll(position, MissClickRadius, 1 << LayerMaskUtils.CorpseLayer());
            // Sorts every corpse-layer collider by distance and takes the first with an unclaimed
            // Corpse. A claimed corpse at 0.3 is skipped in favour of an unclaimed one at 1.2.
            var closestHit = hits.OrderBy(x => Vector2.Distance(x.transform.position, position)).FirstOrDefault(o => o.GetComponent<Corpse>() != null && o.GetComponent<Corpse>().IsNotClaimed);
            return closestHit != null
                ? closestHit.GetComponent<Corpse>()
                : null;
        }

        protected override Vector2 GetTargetPosition()
        {
            return _corpse.transform.position;
        }

        protected override List<Entity> GetAffectedEntities(Vector2 impactPosition, Entity target = null)
        {
            return new List<Entity> {Commanded.GetEntity()};
        }

        protected override void OnDoSpell()
        {
            if (_corpse != null)
            {
                // Claiming before the base cast makes IsNotClaimed false, so any later validation
                // against this corpse fails.
                _corpse.Claim();
            }

            base.OnDoSpell();
        }

        protected override void OnDoTargetSpellEffect(Vector2 position)
        {
            base.OnDoTargetSpellEffect(position);
            if (CastEffectSetup != null && CastEffectSetup.Config != null)
            {
                CastEffect = GetEffect(CastEffectSetup, position);
            }

            // The corpse is returned to its pool whether or not a cast effect exists.
            if (CastEffect == null)
            {
                _corpse.ReturnToPool();
                return;
            }
            
            CastEffect.Play();
            _corpse.ReturnToPool();
        }
    }
}
