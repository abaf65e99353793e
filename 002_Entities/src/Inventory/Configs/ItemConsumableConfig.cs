/*
 * Potion-style item whose use changes the holder's hit points and energy. Process consumes a
 * charge through ItemConsumable.Use, which calls AffectEntity. It plays the use clip and removes
 * the item and its ability entry once no charges remain. GetDescription builds lines such as
 * "Restores 25 HP" from the same two values.
 */
using System;
using Abilities;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using UnityEngine;
using UnityEngine.Serialization;

namespace Inventory.Configs {
    [CreateAssetMenu(menuName = "Item/Potion")]
    public class ItemConsumableConfig : ItemConfig {
        [SerializeField] [FormerlySerializedAs("HpChange")]
        private int _hitPointsAbsolute;

        [SerializeField]
        private float _energyRelative;

        public override Item CreateItem() {
            return new ItemConsumable(this);
        }

        protected override void Process(AbilityMeta meta) {
            Item item = GetItem(meta);
            Backpacker ownerBackpacker = meta.Owner.GetComponent<Backpacker>();
            
            // The clip plays only when the use succeeded and a clip is assigned.
            if(item.Use(ownerBackpacker) && UseAudioClip != null)
                GlobalAudio.Default.PlayBackpackAudio(UseAudioClip);
            // ItemConsumable reports removal when Charges reaches exactly 0. Removing the ability
            // meta as well takes the item's ability away from the owner.
            if(item.ShouldRemove(ownerBackpacker)) {
                ownerBackpacker.Items.Remove(item);

                ownerBackpacker.RemoveAbilityMeta(meta);
            }
            
        }

        public void AffectEntity(Entity entity) {
            // Hit points change by a fixed amount, and the entity must have a Healthy component
            // when this value is non-zero.
            if (_hitPointsAbsolute != 0) {
                Healthy healthy = entity.GetComponent<Healthy>();
                healthy.ChangeHitpoints(_hitPointsAbsolute, false);
            }

            // Energy changes by a fraction of MaxEnergy, rounded to an int. For example, 0.25 with
            // MaxEnergy 200 adds 50, and -0.1 with 150 removes 15. Values within 0.0001 of zero
            // count as no change.
            if (Math.Abs(_energyRelative) > 0.0001) {
                Energized energized = entity.GetComponent<Energized>();
                energized.ChangeEnergy(Mathf.RoundToInt(energized.MaxEnergy * _energyRelative), false);
            }
        }

        public override AI.AbilityValidation Perform(AbilityMeta meta) {
            return AI.AbilityValidation.AlwaysTrue; 
        }

        public override AI.AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount) {
            return AI.AbilityValidation.AlwaysTrue;
        }

        public override void OnAttached(AbilityCollector owner, AbilityMeta meta) {
        }

        public override void OnDetached(AbilityCollector owner, AbilityMeta meta) {
        }

        public override string GetDescription(AbilityMeta meta) {
            var description = base.GetDescription(meta);

            if (_hitPointsAbsolute != 0) {
                description += $"{(_hitPointsAbsolute > 0 ? "Restores" : "Removes")} {_hitPointsAbsolute} HP\n";
            }
            if (Math.Abs(_energyRelative) > 0.0001) {
                // The P0 format prints the fraction as a whole percentage, so 0.25 is shown as 25
                // percent.
                description += $"{(_energyRelative > 0 ? "Restores" : "Removes")} {_energyRelative:P0} energy\n";
            }
            // Trimming drops the line break after the last effect, as well as any leading line
            // breaks.
            description = description.Trim('\r', '\n');
            return description;
        }
    }
}
