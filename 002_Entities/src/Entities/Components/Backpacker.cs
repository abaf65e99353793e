/*
 * Holds up to six items of an entity as backpack abilities. Each item is kept in a list and
 * mirrored by an AbilityMeta that fixes its slot and number-key shortcut, and Add and Drop update
 * both together. Starting items are added in Start without a slot, so each takes the lowest free
 * one. Update ticks every item's cooldown each frame. Dropping spawns the item's prefab carrying
 * its remaining cooldown and charges, then removes the item.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Inventory;
using Inventory.Configs;
using Maps;
using Placeables.Components;
using UnityEngine;
using Placeables;

namespace Entities.Components
{
    [RequireComponent(typeof(Modifiable))]
    public class Backpacker : AbilityComponent
    {
        /// <summary>
        /// Slots are numbered 0 to Capacity - 1 and map to keys 1 to 6.
        /// </summary>
        private const int Capacity = 6;

        [SerializeField]
        private List<ItemConfig> _startingItems = new List<ItemConfig>();
        private readonly List<Item> _items = new List<Item>();

        public List<Item> Items => _items;

        private void Start()
        {
            foreach (var itemConfig in _startingItems)
            {
                Add(itemConfig.CreateItem(), -1);
            }

            // Marks every ability meta as coming from the backpack, including any that were
            // present before Start.
            foreach (var meta in AbilityMeta)
            {
                meta.Source = AbilitySource.Backpack;
            }
        }

        private void Update()
        {
            foreach (var item in _items)
            {
                item.UpdateCooldown();
            }
        }

        /// <summary>
        /// Fullness is measured by the count of abilities, not of items.
        /// </summary>
        public bool IsFull()
        {
            return GetAbilities().Count == Capacity;
        }

        public int GetEmptySlotCount()
        {
            return Capacity - GetAbilities().Count;
        }

        public void SetStartingItems(List<ItemConfig> startingItems)
        {
            _startingItems.Clear();
            if (startingItems != null)
                _startingItems.AddRange(startingItems);
        }

        /// <summary>
        /// A position outside 0 to 5, such as the default -1, lets CreateMeta pick the lowest free
        /// slot.
        /// </summary>
        public void Add(Item item, int position = -1)
        {
            AbilityMeta meta = position >= 0 && position < Capacity
                ? CreateMeta(item.ItemConfig, position)
                : CreateMeta(item.ItemConfig);
            _items.Add(item);
            AddAbilityMeta(meta);
        }

        /// <summary>
        /// Same as Add, plus the item's pickup sound when it has one.
        /// </summary>
        public void Pickup(Item item, int position = -1)
        {
            Add(item, position);
            if (item.ItemConfig.PickupAudioClip != null)
            {
                GlobalAudio.Default.PlayBackpackAudio(item.ItemConfig.PickupAudioClip);
            }
        }

        /// <summary>
        /// Finds the item whose identifier matches the ability; an item that is missing or marked
        /// as not droppable stays in the backpack. The dropped object is placed next to the
        /// carrying entity's Base.
        /// </summary>
        public void Drop(AbilityGroup abilityGroup)
        {
            var item = _items.FirstOrDefault(i => i.ItemConfig.Identifier == abilityGroup.Ability.Identifier);
            if (item != null && item.ItemConfig.CanDrop)
                Drop(item, placeable =>
                {
                    Map.Default.Place(placeable, placeable.GetComponent<Base>().FindHugPosition(GetEntity().GetComponent<Base>()), true);
                });
        }

        /// <summary>
        /// Cooldown and charges are copied onto the Pickable so picking it up again can resume
        /// them. placeAction runs before the meta and the item are removed.
        /// </summary>
        public void Drop(Item item, System.Action<Placeable> placeAction)
        {
            AbilityMeta meta = AbilityMeta.FirstOrDefault(am => am.GetAbility().Identifier == item.ItemConfig.Identifier);
            if (item != null)
            {
                var placeable = Instantiate(item.ItemConfig.ItemPrefab).GetComponent<Placeable>();
                placeable.name = item.ItemConfig.ItemPrefab.name;
                var pickable = placeable.GetComponent<Pickable>();
                pickable.CooldownTimeRemaining = item.CooldownTimeRemaining;
                pickable.ChargesRemaining = item.Charges;
                placeAction(placeable);

                RemoveAbilityMeta(meta);
                Items.Remove(item);
            }
        }

        /// <summary>
        /// The loop runs downward and each free slot overwrites position, so the lowest free one
        /// wins: with slots 0 and 1 taken it ends at 2.
        /// </summary>
        private AbilityMeta CreateMeta(ItemConfig itemConfig)
        {
            var position = 5;
            for (var i = Capacity; i >= 0; i--)
            {
                if (GetAbilities().All(meta => meta.Position != i)) 
                    position = i;
            }
            return CreateMeta(itemConfig, position);
        }

        public AbilityMeta CreateMeta(ItemConfig itemConfig, int position)
        {
            return new AbilityMeta(itemConfig)
            {
                Shortcut = GetShortcutForPosition(position),
                Position = position,
                Source = AbilitySource.Backpack
            };
        }

        /// <summary>
        /// Positions 0 to 5 map to keys 1 to 6; any other position has no shortcut (KeyCode.None).
        /// </summary>
        public static KeyCode GetShortcutForPosition(int position)
        {
            KeyCode key = KeyCode.None;
            switch (position)
            {
                case 5:
                    key = KeyCode.Alpha6;
                    break;
                case 4:
                    key = KeyCode.Alpha5;
                    break;
                case 3:
                    key = KeyCode.Alpha4;
                    break;
                case 2:
                    key = KeyCode.Alpha3;
                    break;
                case 1:
                    key = KeyCode.Alpha2;
                    break;
                case 0:
                    key = KeyCode.Alpha1;
                    break;
            }
            return key;
        }

        public bool HasItem(ItemConfig itemConfig)
        {
            if(itemConfig == null)
                return false;
            // Counts starting items too, so an item is reported as held even before Start has
            // added it.
            return AbilityMeta.Any(am => am.GetAbility().Identifier == itemConfig.Identifier) || _startingItems.Contains(itemConfig);
        }
    }
}
