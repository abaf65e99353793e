/*
 * Keeps the player's upgrade list in step with its loyals. Upgrades researched by the player are
 * applied to the Player component on the same object. When a loyal joins, every player upgrade
 * with global research is applied to that loyal's entity, and the loyal's own globally applied
 * upgrades are merged into the player's list. When a loyal leaves, those merged upgrades are
 * dropped unless another loyal still has them researched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Product.Upgrades;
using Dependencies;
using Entities;
using Entities.Buildings;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace Upgrades {

    public class PlayerUpgradeManager : UpgradeManager {
        [SerializeField] 
        public TechTreeConfig SecondTechTreeConfig;
        protected override void ApplyUpgrade(UpgradeProduct upgrade) {
            // Without a Player component the base class still records the upgrade, but nothing is
            // applied.
            if (GetComponent<Player>() != null) {
                upgrade.Apply(GetComponent<Player>());
            }
        }

        [UsedImplicitly]
        public void LoyalAdd(Loyal loyal) {
            foreach (var upgrade in ResearchedUpgrades) {
                if (upgrade == null) continue;
                if (upgrade.Research == UpgradeResearch.Global) {
                    upgrade.Apply(loyal.GetComponent<Entity>());
                }
            }

            var em = loyal.GetComponent<EntityUpgradeManager>();
            if (em == null) return;
            foreach (var upgrade in em.ResearchedUpgrades) {
                if (upgrade == null) continue;
                if (upgrade.Application != UpgradeApplication.Global) continue;
                // Added straight to the list rather than through ResearchUpgrade, so ApplyUpgrade
                // does not run for merged upgrades.
                if (!ResearchedUpgrades.Contains(upgrade)) {
                    ResearchedUpgrades.Add(upgrade);
                }
            }
        }

        [UsedImplicitly]
        public void LoyalRemove(Loyal loyal) {
            var em = loyal.GetComponent<EntityUpgradeManager>();
            if (em == null) return;
            foreach (var upgrade in em.ResearchedUpgrades) {
                if (upgrade == null) continue;
                if (upgrade.Application != UpgradeApplication.Global) continue;
                if (ResearchedUpgrades.Contains(upgrade)) {
                    // The upgrade is kept while any loyal returned by GetLoyals still reports it
                    // researched.
                    if (GetComponent<Player>().GetLoyals<EntityUpgradeManager>()
                        .Any(m => m.IsResearched(upgrade))) continue;
                    ResearchedUpgrades.Remove(upgrade);
                }
            }
        }
    }

}
