/*
 * Unity asset that creates DarkRitualBehavior and fills it from inspector values. These are range,
 * animation, mana cost, cooldown, drain effect, per-dispel hit points and energy, and the target
 * validator. SetupBehavior also always sets the behavior to turn toward its target and to require
 * one.
 */
using System;
using System.Collections.Generic;
using Abilities;
using Entities;
using Entities.Components.Attack;
using UnityEngine;

namespace AI.Behaviors.Spells
{
    [CreateAssetMenu(menuName = "Behaviors/Spell/Dark Ritual")]
    public class DarkRitualBehaviorConfig : LevelableBehaviorConfig
    {
        [SerializeField] private float _range;

        [SerializeField] private int _manaCost;
        [SerializeField] private int _cooldown;

        [SerializeField] private int _hitPointsPerDispell;
        
        [SerializeField] private int _energyPointsPerDispell;
        
        [SerializeField] private string _animation;

        [SerializeField] private Effects.EffectSetup _drainEffect;
        
        /// <summary>
        /// Public and serialized; passed unchanged to the behavior in SetupBehavior.
        /// </summary>
        [SerializeField] public TargetValidator TargetValidator;


        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                {typeof(DarkRitualBehavior).ToString(), typeof(DarkRitualBehavior)}
            };
        }

        /// <summary>
        /// Casts without a type check, so the behavior passed in must be a DarkRitualBehavior.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
            ((DarkRitualBehavior) behavior).Range = _range;
            ((DarkRitualBehavior) behavior).Animation = _animation;
            ((DarkRitualBehavior) behavior).ManaCost = _manaCost;
            ((DarkRitualBehavior) behavior).EffectSetup = _drainEffect;
            ((DarkRitualBehavior) behavior).CooldownTime = _cooldown;
            ((DarkRitualBehavior) behavior).HitPointsPerDispell = _hitPointsPerDispell;
            ((DarkRitualBehavior) behavior).EnergyPointsPerDispell = _energyPointsPerDispell;
            ((DarkRitualBehavior) behavior).TargetValidator = TargetValidator;
            ((DarkRitualBehavior) behavior).TurnTowards = true;
            ((DarkRitualBehavior) behavior).RequiresTarget = true;
        }

        /// <summary>
        /// Returns an empty level list, so every value comes from the fields above rather than from
        /// per-level attributes.
        /// </summary>
        public override List<ILevelableAttributes> GetLevels()
        {
            return new List<ILevelableAttributes>();
        }
    }
}
