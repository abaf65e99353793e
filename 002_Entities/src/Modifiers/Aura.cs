/*
 * Applies a modifier to everything in a circle around an emitting object. The Emitting component
 * hands itself over in Attached, which also starts an optional visual effect scaled to the radius.
 * Emit then finds all colliders in the circle and adds the modifier config to each Modifiable one
 * that the validate callback accepts. Removed clears the emitter and returns the effect.
 * ReplaceModifier swaps the config and strips the old one from nearby targets.
 */
using Effects;
using Assemblies.Common.Enums;
using Entities.Components;
using Entities;
using Entities.Components.Attack;
using UnityEngine;
using Entities.Attributes;
using Entities.Components.Audio;

namespace Modifiers
{
    public class Aura : IEmitter
    {
        public delegate bool ValidateAuraHit(Collider2D hit, Aura aura);
        private readonly float _radius;
        private ModifierConfig _modifierConfig;
        private readonly EffectConfig _emittingEffectConfig;
        private Effect _emittingEffect;
        private readonly ValidateAuraHit _validateCallback;
        private Emitting _emitter;

        public Aura(ModifierConfig modifierConfig, EffectConfig emittingEffectConfig, float radius, ValidateAuraHit validateCallback)
        {
            _radius = radius;
            _modifierConfig = modifierConfig;
            // Sets Expiration on the passed config object itself, so every holder of that object
            // sees 2. ReplaceModifier does the same for a new config.
            _modifierConfig.Expiration = 2f;
            _validateCallback = validateCallback;
            _emittingEffectConfig = emittingEffectConfig;
        }

        public float Radius
        {
            get { return _radius; }
        }

        public string Identifier
        {
            get { return _modifierConfig.Identifier; }
        }

        public Emitting Emitting
        {
            get { return _emitter; }
        }
        
        public void Attached(Emitting emitting)
        {
            _emitter = emitting;

            if (_emittingEffectConfig == null) {
                return;
            }
            
            _emittingEffect = EffectPool.Default.GetEffect(_emittingEffectConfig, emitting.gameObject);
            _emittingEffect.Scale(new Vector2(Radius, Radius));
            _emittingEffect.Play();
        }

        public void Removed()
        {
            _emitter = null;

            if (_emittingEffect == null) {
                return;
            }
            
            EffectPool.Default.ReturnEffect(_emittingEffect);
            _emittingEffect = null;
        }

        /// <summary>
        /// Reads _emitter's transform, so it may only run between Attached and Removed.
        /// </summary>
        public void Emit()
        {
            if (_modifierConfig == null) {
                return;
            }
            
            // The circle also includes the emitter's own colliders; the callback decides whether
            // those count.
            var targets = Physics2D.OverlapCircleAll(_emitter.transform.position, _radius);

            foreach (var target in targets) {
                var modifiable = target.GetComponent<Modifiable>();
                if (modifiable == null) {
                    continue;
                }
                if (_validateCallback(target, this)) {
                    modifiable.AddModifier(_modifierConfig);
                }
            }
        }

        /// <summary>
        /// A null new config stops further emitting, since Emit then returns early.
        /// </summary>
        public void ReplaceModifier(ModifierConfig newModifierConfig)
        {
            var oldModifierConfig = _modifierConfig;
            _modifierConfig = newModifierConfig;
            if (_modifierConfig != null) {
                _modifierConfig.Expiration = 2f;
            }

            // Nothing needs stripping when there was no previous config.
            if (oldModifierConfig == null) {
                return;
            }
            
            // Sweeps twice the radius, for example 6 units for a 3-unit aura. It removes the old
            // config from every Modifiable there without running the validate callback.
            var targets = Physics2D.OverlapCircleAll(_emitter.transform.position, _radius*2f);
            
            foreach (var target in targets) {
                var modifiable = target.GetComponent<Modifiable>();
                if (modifiable == null) {
                    continue;
                }
                modifiable.RemoveModifier(oldModifierConfig);
            }
        }
    }
}
