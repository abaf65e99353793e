/*
 * Base for components that record each researched upgrade once and leave applying it to a
 * subclass.
 */
using Configuration.Product.Upgrades;
using UnityEngine;
using System.Collections.Generic;

namespace Upgrades {
    public abstract class UpgradeManager : MonoBehaviour {
        public List<UpgradeProduct> ResearchedUpgrades = new List<UpgradeProduct>();

        public void ResearchUpgrade(UpgradeProduct upgrade) {
            // A repeated call neither re-adds nor reapplies the upgrade. Because the list is
            // public, code that edits it directly skips ApplyUpgrade.
            if (ResearchedUpgrades.Contains(upgrade)) return;
            ResearchedUpgrades.Add(upgrade);

            ApplyUpgrade(upgrade);
        }

        public bool IsResearched(UpgradeProduct upgrade) {
            return ResearchedUpgrades.Contains(upgrade);
        }

        protected abstract void ApplyUpgrade(UpgradeProduct upgrade);
    }
}
