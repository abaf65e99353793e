/*
 * Item that grants its holder an aura while it is carried. It creates an ItemWearable, which is
 * never removed and does not use charges. CanUse reports false, and Perform and Process do
 * nothing, so the effect comes only from attaching and detaching.
 */
using Abilities;
using Entities;
using Entities.Components;
using Modifiers;
using UnityEngine;

namespace Inventory.Configs {
    [CreateAssetMenu(menuName = "Item/Aura")]
    public class ItemAuraConfig : ItemConfig {
        [SerializeField]
        private AuraConfig _auraConfig;
        
        public override Item CreateItem() {
            return new ItemWearable(this);
        }

        public override bool CanUse(AbilityMeta meta) {
            return false;
        }

        protected override void Process(AbilityMeta meta) {
            return;
        }

        public override AI.AbilityValidation Perform(AbilityMeta meta) {
            return AI.AbilityValidation.AlwaysTrue;
        }

        public override AI.AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount) {
            return AI.AbilityValidation.AlwaysTrue;
        }

        public override void OnAttached(AbilityCollector owner, AbilityMeta meta) {
            // When the owner has no Emitting component, one is added here, so the aura always has
            // somewhere to live.
            Emitting emitting = owner.GetComponent<Emitting>();
            
            if (emitting == null) {
                emitting = owner.gameObject.AddComponent<Emitting>();
            }
            
            emitting.AddAura(_auraConfig);
        }

        public override void OnDetached(AbilityCollector owner, AbilityMeta meta) {
            // The Emitting component is left on the owner even after its last aura is removed. If
            // it is missing, nothing happens.
            Emitting emitting = owner.GetComponent<Emitting>();
            
            if (emitting != null) {
                emitting.RemoveAura(_auraConfig);
            }
        }
        
        public override string GetDescription(AbilityMeta meta) {
            var description = base.GetDescription(meta);

            // When no aura is assigned, the description is only the base text.
            if (_auraConfig != null) {
                description += "Emits an aura that causes:\n";
                description += _auraConfig.GetDescription();
            }
            return description;
        }
    }
}
