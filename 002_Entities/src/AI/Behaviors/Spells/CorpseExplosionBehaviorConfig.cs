/*
 * Unity asset for the corpse explosion ability. It names CorpseExplosionBehavior as the behavior
 * to create and lists per-level attributes. Applying a level copies that level's Damage and Radius
 * onto the owner's first behavior of this ability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Abilities.Spells;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace AI.Behaviors.Spells
{
    [CreateAssetMenu(menuName = "Behaviors/Spell/Corpse Explosion")]
    public class CorpseExplosionBehaviorConfig : global::Abilities.Spells.CastAbility
    {
        /// <summary>
        /// FormerlySerializedAs lets assets that stored this list under the name _levels load into
        /// it.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("_levels")]
        private List<CorpseExplosionBehaviorAttributes> _explosionLevels;

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                {typeof(CorpseExplosionBehavior).ToString(), typeof(CorpseExplosionBehavior)}
            };
        }

        public override List<ILevelableAttributes> GetLevels()
        {
            return _explosionLevels.Cast<ILevelableAttributes>().ToList();
        }
    }

    [Serializable]
    public class CorpseExplosionBehaviorAttributes : CastAbilityAttributes
    {
        [SerializeField]
        [UsedImplicitly] public float Radius;

        public override void Apply(AbilityMeta meta)
        {
            base.Apply(meta);
            // Takes the first behavior the ability created for the owner and casts it, so that
            // behavior must be a CorpseExplosionBehavior. The Radius set here is also the corpse
            // search radius.
            var behavior = ((LevelableBehaviorConfig) meta.GetAbility()).GetBehaviors(meta.Owner).First();
            ((CorpseExplosionBehavior) behavior).Damage = Damage;
            ((CorpseExplosionBehavior) behavior).Radius = Radius;
        }

        public override string GetDescription()
        {
            return string.Format("Damage: {0}, Radius:{1}", Damage, Radius);
        }
    }
}
