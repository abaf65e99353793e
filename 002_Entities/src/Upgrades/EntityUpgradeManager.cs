/*
 * Applies the researched upgrades from the base class to the Entity on this object, at Start and
 * again in the editor from OnValidate, skipping null entries. When a production task for a generic
 * upgrade starts or is cancelled, it posts a notification so ability groups refresh for this
 * entity.
 */
using Abilities;
using Configuration.Product.Upgrades;
using Entities;
using Entities.Components;
using Services;
using UnityEngine;
using Abilities.Response;
using JetBrains.Annotations;

namespace Upgrades
{
    public class EntityUpgradeManager : UpgradeManager
    {
        public void Start()
        {
            foreach (UpgradeProduct upgrade in ResearchedUpgrades)
            {
                if (upgrade != null)
                {
                    ApplyUpgrade(upgrade);
                }
            }
        }

        /// <summary>
        /// Does nothing when this object has no Entity.
        /// </summary>
        protected override void ApplyUpgrade(UpgradeProduct upgrade)
        {
            if (GetComponent<Entity>() != null)
            {
                upgrade.Apply(GetComponent<Entity>());
            }
        }

        [UsedImplicitly]
        public void OnStartedProductionTask(ProductionTask productionTask)
        {
            // Both production handlers share NotifyProductionChanged.
            NotifyProductionChanged(productionTask);
        }

        [UsedImplicitly]
        public void OnCancelledProductionTask(ProductionTask productionTask)
        {
            NotifyProductionChanged(productionTask);
        }

        private void NotifyProductionChanged(ProductionTask productionTask)
        {
            // Only GenericUpgradeProduct tasks trigger the refresh; other products are ignored.
            if (productionTask.Product is GenericUpgradeProduct)
            {
                NotificationCenter.Default.PostNotification(
                    "AbilityGroupManager.UpdateAbilitiesNotification", null,
                    new AbilityGroupManager.UpdateAbilitiesParameters(GetComponent<Entity>()));
            }
        }

        /// <summary>
        /// Runs when inspector values change in the editor. It resets Animated to its default state
        /// before reapplying every researched upgrade.
        /// </summary>
        public void OnValidate()
        {
            Animated animated = GetComponent<Animated>();
            if (animated != null)
            {
                animated.ResetToDefaultState();
            }

            foreach (UpgradeProduct upgrade in ResearchedUpgrades)
            {
                if (upgrade != null)
                {
                    ApplyUpgrade(upgrade);
                }
            }
        }
    }
}
