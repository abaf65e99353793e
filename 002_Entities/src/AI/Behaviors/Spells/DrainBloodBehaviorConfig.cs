/*
 * Unity asset that creates DrainBloodBehavior and copies its inspector values onto it: range,
 * animation, modifier config, mana cost, cast effect setup and corpse effect.
 */
using System;
using System.Collections.Generic;
using Abilities;
using AI.Behaviors.Configs;
using Modifiers;
using UnityEngine;

namespace AI.Behaviors.Spells
{
    [CreateAssetMenu(menuName = "Behaviors/Spell/Drain Blood")]
    public class DrainBloodBehaviorConfig : LabeledBehaviorConfig
    {
        [SerializeField] private float _range;

        [SerializeField] private ModifierConfig _modifierConfig;

        [SerializeField] private int _manaCost;
        [SerializeField] private string _animation;

        [SerializeField] private Effects.EffectSetup _effectSetup;
        
        [SerializeField] private Effects.EffectConfig _corpseEffect;

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                {typeof(DrainBloodBehavior).ToString(), typeof(DrainBloodBehavior)}
            };
        }

        /// <summary>
        /// Casts without a type check, so the behavior passed in must be a DrainBloodBehavior. The
        /// cooldown is fixed at 20 here, so no asset field changes it.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
            ((DrainBloodBehavior) behavior).Range = _range;
            ((DrainBloodBehavior) behavior).Animation = _animation;
            ((DrainBloodBehavior) behavior).ModifierConfig = _modifierConfig;
            ((DrainBloodBehavior) behavior).ManaCost = _manaCost;
            ((DrainBloodBehavior) behavior).EffectSetup = _effectSetup;
            ((DrainBloodBehavior) behavior).CorpseEffectConfig = _corpseEffect;
            ((DrainBloodBehavior) behavior).CooldownTime = 20;
        } 
    }
}
