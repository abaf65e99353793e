/*
 * Wearable item that applies a list of modifiers to the owner while attached and removes them on
 * detach. CanUse reports false when the owner cannot take modifiers or already has any of them.
 * Process and Perform do nothing. The description joins the base text with each modifier's own
 * description.
 */
using System;
using System.Collections.Generic;
using Abilities;
using Entities.Components;
using Modifiers;
using UnityEngine;
using System.Linq;
using Entities;

namespace Inventory.Configs {
    [CreateAssetMenu(menuName = "Item/Modifier")]
    public class ItemModifierConfig : ItemConfig {
        [SerializeField]
        private List<ModifierConfig> _modifierConfigs = new List<ModifierConfig>();

        public override Item CreateItem() {
            return new ItemWearable(this);
        }

        public override bool CanUse(AbilityMeta meta) {
            Modifiable modifiable = meta.Owner.GetComponent<Modifiable>();
            if(modifiable == null) return false;
            // The check matches by Identifier. With two configs, if either one is already present
            // on the owner, the item cannot be used.
            return !_modifierConfigs.Any(mc => modifiable.HasModifier(mc.Identifier));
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

            Modifiable modifiable = owner.GetComponent<Modifiable>();
            // An owner without Modifiable gets no modifiers and raises no error.
            if(modifiable == null) return;

            foreach (var modifierConfig in _modifierConfigs) {
                modifiable.AddModifier(modifierConfig);
            }
        }

        public override void OnDetached(AbilityCollector owner, AbilityMeta meta) {
            Modifiable modifiable = owner.GetComponent<Modifiable>();
            if(modifiable == null) return;

            foreach (var modifierConfig in _modifierConfigs) {
                // Each configured modifier is removed once, in the same order it was added.
                modifiable.RemoveModifier(modifierConfig);
            }
        }

        public override string GetDescription(AbilityMeta meta) {
            var adj = base.GetDescription(meta);

            // The newline separates base text from the modifier lines, and it is skipped when the
            // base text is empty.
            if (!string.IsNullOrEmpty(adj))
                adj += "\n";
            foreach (var modifierConfig in _modifierConfigs) {
                adj += modifierConfig.GetDescription();
            }

            // For example, base "Ring" with modifier descriptions "A\n" and "B\n" becomes
            // "Ring\nA\nB" after trimming.
            adj = adj?.Trim('\n');
            
            return  adj;
        }
    }
}
