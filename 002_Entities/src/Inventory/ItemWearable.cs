/*
 * Worn item copy that is never removed. Use succeeds without spending charges or touching the
 * cooldown.
 */
using Inventory.Configs;

namespace Inventory {
    public class ItemWearable : Item {

        public ItemWearable(ItemConfig itemConfig) : base(itemConfig) {
        }

        public override bool Use(Entities.Components.Backpacker backpacker) {
            return AI.AbilityValidation.AlwaysTrue;
        }

        public override bool ShouldRemove(Entities.Components.Backpacker backpacker) {
            return false;
        }
    }
}
