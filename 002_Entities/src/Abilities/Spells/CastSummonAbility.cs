/*
 * A cast ability that summons units. It builds an ACastSummonBehavior and draws its levels from
 * CastSummonAttributes instead of CastAbility's damage and modifier levels. On Apply, each level
 * writes the products to summon, the summon cap, the lifetime and the corpse rule onto the owner's
 * first behavior for the ability. Its GetDescription supplies the level text that
 * CastAbility.GetDescription appends to the base description.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors;
using AI.Behaviors.Spells;
using Configuration.Product;
using UnityEngine;
using System;
using JetBrains.Annotations;
using Configuration;
using Entities.Components.Attack.Configs;


namespace Abilities.Spells
{
    [CreateAssetMenu(menuName = "Ability/CastSummon")]
    public class CastSummonAbility : CastAbility
    {
        /// <summary>
        /// Entry 0 is level 1; starts as an empty list on a new asset.
        /// </summary>
        [SerializeField]
        private List<CastSummonAttributes> _summonLevels = new List<CastSummonAttributes>();

        public override List<ILevelableAttributes> GetLevels()
        {
            return _summonLevels.Cast<ILevelableAttributes>().ToList();
        }

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            Dictionary<string, Type> result = new Dictionary<string, Type>();
            result.Add(name, typeof(ACastSummonBehavior));
            return result;
        }
    }

    [Serializable]
    public class CastSummonAttributes : ILevelableAttributes
    {
        [SerializeField]
        [UsedImplicitly]
        [Tooltip("The product to summon")]
        protected List<Product> SummonProducts;

        [SerializeField]
        [UsedImplicitly]
        [Tooltip("How many summons can one unit maintain")]
        protected int MaximumSummons;

        [SerializeField]
        [UsedImplicitly]
        [Tooltip("How long the summons lives in seconds 0 = indefinetly")]
        protected int SummonExpirationTime;

        [SerializeField]
        [UsedImplicitly]
        [Tooltip("If a near by corpse is required to be consumed to create the summon")]
        protected bool RequiresCorpse;

        /// <summary>
        /// Each call sets all four fields to this level's values, replacing those of any earlier
        /// level.
        /// </summary>
        public void Apply(AbilityMeta meta)
        {
            LevelableBehaviorConfig ability = (LevelableBehaviorConfig) meta.GetAbility();
            ABehavior behavior = ability.GetBehaviors(meta.Owner).First();
            ((ACastSummonBehavior)behavior).SummonProducts = SummonProducts;
            ((ACastSummonBehavior)behavior).RequiresCorpse = RequiresCorpse;
            ((ACastSummonBehavior)behavior).MaximumSummons = MaximumSummons;
            ((ACastSummonBehavior)behavior).SummonExpirationTime = SummonExpirationTime;
        }

        public string GetDescription()
        {
            string description = string.Empty;
            // Each UnitProduct after index 0 gets an "or" line before it; products of other kinds
            // add no text.
            for (int i = 0; i < SummonProducts.Count; i++)
            {
                UnitProduct unitProduct = SummonProducts[i] as UnitProduct;
                if (unitProduct != null)
                {
                    if (i > 0)
                    {
                        description += "or\n";
                    }
                    // Damage is read from the unit's first attack method; for example, a unit
                    // labelled Skeleton with 120 max health and 15 max damage adds "Skeleton 120
                    // HP, 15 DMG".
                    AttackMethodConfig attackMethodConfig = unitProduct.UnitConfig.AttackMethods.First();
                    description += string.Format("{0} {1} HP, {2} DMG\n", unitProduct.Label, unitProduct.UnitConfig.Health.GetModifiedMax(),
                        attackMethodConfig.DamageMax);
                }
            }
            if (RequiresCorpse)
            {
                description += "Requires corpse to summon\n";
            }
            if (MaximumSummons > 0)
            {
                description += string.Format("Maximum summons {0}\n", MaximumSummons);
            }
            // A time of 0 or less means no expiry. For example, 30 gives "Expires after 30
            // seconds\n", while the unlimited case ends without a newline.
            description += SummonExpirationTime > 0 ? string.Format("Expires after {0} seconds\n", SummonExpirationTime) : "Lives until killed";
            return description;
        }
    }
}
