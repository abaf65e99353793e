/*
 * Key item copy that is removed whenever it is checked. Use only confirms the config type and then
 * spends a charge through the base class.
 */
using Entities;
using Entities.Components;
using Inventory.Configs;
using UnityEngine;

namespace Inventory
{
    public class ItemKey : Item {
        public ItemKey(ItemKeyConfig itemConfig) : base(itemConfig) {
        }
        
        public override bool Use(Backpacker backpacker) {
            var config = ItemConfig as ItemKeyConfig;
            if (config == null) {
                return false;
            }
            return  base.Use(backpacker);
        }

        public override bool ShouldRemove(Backpacker backpacker) {
            return true;
        }
    }
}
