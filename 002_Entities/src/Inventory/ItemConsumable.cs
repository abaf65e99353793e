/*
 * Consumable item copy. Each use applies the config's effects to the holder and then spends a
 * charge, and the item is removed once no charges remain.
 */
using Entities;
using Entities.Components;
using Inventory.Configs;
using UnityEngine;

namespace Inventory
{
    public class ItemConsumable : Item {

        public ItemConsumable(ItemConsumableConfig itemConfig) : base(itemConfig) {
        }

        public override bool Use(Backpacker backpacker) {
            var config = ItemConfig as ItemConsumableConfig;
            // If the config is of another type, the use fails without spending a charge.
            if (config == null) {
                return false;
            }
            config.AffectEntity(backpacker.GetEntity());
            return base.Use(backpacker);
        }

        public override bool ShouldRemove(Backpacker backpacker) {
            // Only exactly zero triggers removal.
            if (Charges == 0) {
                return true;
            }

            return false;
        }
    }
}
