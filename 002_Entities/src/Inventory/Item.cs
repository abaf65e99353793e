/*
 * Runtime copy of an item held in a backpack. It copies charges and cooldown time from its config
 * when created and then tracks them on its own. Use spends a charge and restarts the cooldown.
 * UpdateCooldown counts the remaining time down by the frame time, and validation blocks
 * activation until the cooldown is nearly over. Subclasses decide whether a use does more and when
 * the item should be removed.
 */
using Abilities;
using Entities.Components;
using Inventory.Configs;
using UnityEngine;

namespace Inventory
{
    public abstract class Item : ICooldown {
        public readonly ItemConfig ItemConfig;
        private readonly float _cooldownTime;
        public float CooldownTimeRemaining { get; private set; }
        public int Charges { get; private set; }

        protected Item(ItemConfig itemConfig) {
            ItemConfig = itemConfig;
            _cooldownTime = itemConfig.CooldownTime;
            Charges = itemConfig.Charges;
        }

        /// <summary>
        /// Sets charges and remaining cooldown directly, for example to restore saved state.
        /// </summary>
        public void SetCharges(int charges, float cooldownTimeRemaining) {
            Charges = charges;
            CooldownTimeRemaining = cooldownTimeRemaining;
        }
        
        public virtual bool Use(Backpacker backpacker) {
            Charges--;
            ResetCooldown();
            return true;
        }

        public virtual Assemblies.Common.Enums.Error ValidateActivation() {
            if (!IsCooledDown()) {
                return Assemblies.Common.Enums.Error.Cooldown;
            }
            return Assemblies.Common.Enums.Error.None;
        }

        public abstract bool ShouldRemove(Backpacker backpacker);

        public bool HasCooldown() {
            return _cooldownTime > 0;
        }
        
        public bool IsCooledDown() {
            // A small leftover counts as finished: 0.05 seconds remaining is cooled down, while
            // 0.2 is not.
            return !(CooldownTimeRemaining - 0.1f > 0);
        }
        
        public void UpdateCooldown() {
            // The count stops once it reaches zero or below, so it can end slightly below zero.
            if (CooldownTimeRemaining > 0) {
                CooldownTimeRemaining -= Time.deltaTime;
            }
        }
        
        public void ResetCooldown() {
            CooldownTimeRemaining = _cooldownTime;
        }

        public float GetCooldownPercentage() {
            // Fraction of the cooldown still left. For example, 2 seconds remaining of 8 gives
            // 0.25.
            return CooldownTimeRemaining / _cooldownTime;
        }
        
        public void SetCooldownPercentage(float precentage) {
            CooldownTimeRemaining = _cooldownTime * precentage;
        }

        public float GetCooldownTime() {
            return _cooldownTime;
        }
    }
}
