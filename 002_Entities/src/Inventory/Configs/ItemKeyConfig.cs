/*
 * Key item that cannot be clicked to use. Process never calls Use, so no charge or cooldown is
 * spent. Because ItemKey.ShouldRemove always returns true, any activation that passes validation
 * removes the key and its ability entry, playing the use clip first if one is set.
 */
using Abilities;
using Entities.Components;
using UnityEngine;

namespace Inventory.Configs {
    [CreateAssetMenu(menuName = "Item/Key")]
    public class ItemKeyConfig : ItemConfig {
        public override bool IsClickable => false;

        public override Item CreateItem() {
            return new ItemKey(this);
        }
        
        protected override void Process(AbilityMeta meta) {
            Item item = GetItem(meta);
            Backpacker ownerBackpacker = meta.Owner.GetComponent<Backpacker>();
            
            if(item.ShouldRemove(ownerBackpacker)) {
                if(UseAudioClip != null)
                    GlobalAudio.Default.PlayBackpackAudio(UseAudioClip);
                ownerBackpacker.Items.Remove(item);
                ownerBackpacker.RemoveAbilityMeta(meta);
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
    }
}
