/*
 * Consumable whose Perform also summons a ghost unit next to the owner, which speaks a random line
 * from the configured list. Process and the stat effects are inherited from ItemConsumableConfig,
 * so using the item still changes hit points or energy and spends charges. The ghost is placed
 * near the owner and turned to face it.
 */
using System;
using Abilities;
using Configuration.Product;
using Entities.Components;
using Placeables;
using UnityEngine;
using AudioClip = UnityEngine.AudioClip;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace Inventory.Configs {
    [CreateAssetMenu(menuName = "Item/Consumable with Ghost")]

    public class ItemConsumableWithGhostConfig : ItemConsumableConfig {
        [SerializeField] 
        private UnitProduct _ghostProduct;

        [SerializeField]
        private List<GhostLines> _ghostLines;

        public override AI.AbilityValidation Perform(AbilityMeta meta) {
            CreateGhost(meta);
            return AI.AbilityValidation.AlwaysTrue;
        }

        public override AI.AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount) {
            CreateGhost(meta);
            return AI.AbilityValidation.AlwaysTrue;
        }

        private void CreateGhost(AbilityMeta meta) {
            var ownerPlaceable = meta.Owner.GetComponent<Placeables.Base>();
            
            // The search starts from the owner's position plus a random offset of at most one
            // unit. The best spot is judged by the ghost prefab's own Base component.
            var position = ownerPlaceable.GetBestPosition(_ghostProduct.Prefab.GetComponent<Base>(), 1, 
                ownerPlaceable.Position + UnityEngine.Random.insideUnitCircle);

            // Random.Range with int bounds excludes the maximum, so the index stays within 0 to
            // Count - 1. An empty list falls back to "..." with no audio.
            var ghostLines = _ghostLines.Count > 0 ? _ghostLines[UnityEngine.Random.Range(0, _ghostLines.Count)] : 
                new GhostLines {Text = "...", AudioClip = null};
            
            var ghost = Ghost.Create(_ghostProduct, ghostLines.Text, ghostLines.AudioClip, position);

            var animated = ghost.GetComponent<Animated>();
            // Only ghosts with an Animated component are turned toward the owner.
            if (animated != null) {
                animated.SetDirectionTowards(ownerPlaceable.transform.position);
            }
        }
    }
}
