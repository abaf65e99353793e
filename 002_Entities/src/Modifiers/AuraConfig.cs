/*
 * Asset that builds an Aura from its modifier, effect, radius and relation setting, passing its
 * own Validate as the hit filter. Validate accepts a hit when its Loyal's relationship to the
 * emitter's player equals Affects. Ally auras also accept units that player owns.
 */
using Effects;
using Assemblies.Common.Enums;
using UnityEngine;
using UnityEngine.Serialization;

namespace Modifiers
{
    [CreateAssetMenu(menuName="Aura/Aura")]
    public class AuraConfig : ScriptableObject
    {
        [FormerlySerializedAs("_modifierConfig")] 
        [SerializeField]
        protected UnitModifierConfig ModifierConfig;

        [FormerlySerializedAs("_auraEffectConfig")] 
        [SerializeField]
        protected EffectConfig AuraEffectConfig;

        [FormerlySerializedAs("_affects")] 
        [SerializeField]
        protected Relation Affects;

        [FormerlySerializedAs("_radius")] 
        [SerializeField]
        protected float Radius;

        public string Identifier
        {
            get { return ModifierConfig.Identifier; }
        }

        public Aura Create()
        {
            return new Aura(ModifierConfig, AuraEffectConfig, Radius, Validate);
        }

        protected virtual bool Validate(Collider2D hit, Aura aura)
        {
            var targetLoyal = hit.GetComponent<Entities.Components.Loyal>();
            // Colliders without a Loyal component are never affected.
            if (targetLoyal == null) {
                return false;
            }
            // Assumes the emitting object has a Loyal component.
            var originLoyal = aura.Emitting.GetComponent<Entities.Components.Loyal>();
            var isValid = originLoyal.Player.EvaluateRelationship(targetLoyal) == Affects;
            if (Affects == Relation.Ally) {
                // Units owned by the emitter's player count as allies even if EvaluateRelationship
                // reports otherwise.
                isValid = isValid || originLoyal.Player.IsOwned(targetLoyal);
            }

            return isValid;
        }

        public string GetDescription()
        {
            return ModifierConfig != null ? ModifierConfig.GetDescription() : string.Empty;
        }
    }
}
