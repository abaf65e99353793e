/*
 * Unity asset that creates BloodToManaBehavior and copies its inspector values onto it.
 * GetBehaviorTypes maps the behavior's type name to its type, and GetLevels exposes the per-level
 * attributes. SetupBehavior writes range, animation, mana cost and both effect setups into the
 * behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Abilities.Spells;
using UnityEngine;

namespace AI.Behaviors.Spells
{
    [CreateAssetMenu(menuName = "Behaviors/Spell/Blood to Mana")]
    public class BloodToManaBehaviorConfig : LevelableBehaviorConfig
    {
        [SerializeField] private float _range;

        [SerializeField] private int _manaCost;

        [SerializeField] private string _animation;

        [SerializeField] private Effects.EffectSetup _castEffect;

        [SerializeField] private Effects.EffectSetup _effect;
        
        [SerializeField] private List<CastAbilityAttributes> _levels;

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                {typeof(BloodToManaBehavior).ToString(), typeof(BloodToManaBehavior)}
            };
        }

        public override List<ILevelableAttributes> GetLevels()
        {
            return _levels.Cast<ILevelableAttributes>().ToList();
        }

        /// <summary>
        /// Casts without a type check, so the behavior passed in must be a BloodToManaBehavior. The
        /// cooldown is not set here; the behavior's constructor sets it.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
            ((BloodToManaBehavior) behavior).Range = _range;
            ((BloodToManaBehavior) behavior).Animation = _animation;
            ((BloodToManaBehavior) behavior).ManaCost = _manaCost;
            ((BloodToManaBehavior) behavior).EffectSetup = _effect;
            ((BloodToManaBehavior) behavior).CastEffectSetup = _castEffect;
        }
    }
}
