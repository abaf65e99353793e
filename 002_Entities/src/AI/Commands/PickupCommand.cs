/*
 * Moves a Pickable from the world into the commanded entity's Backpacker: when an item can be
 * created, the pickable's GameObject is destroyed and the item handed to the backpacker, all
 * within OnStart.
 */
using Assemblies.Common.Enums;
using Entities.Buildings;
using Entities.Components;
using Inventory;
using UnityEngine;
using AI.Control;
using AI.Behaviors;
using Placeables.Components;

namespace AI.Commands
{
    /// <summary>
    /// Just a small wrapper to add items to backpack by calling Placeable->CreateItem->Backpacker
    /// </summary>
    public class PickupCommand : ACommand
    {
        private readonly Backpacker _backpacker;
        private readonly Pickable _pickable;

        public PickupCommand(ABehavior behavior, Pickable pickable) : base(behavior)
        {
            _backpacker = RequireComponent<Backpacker>();
            _pickable = pickable;
        }

        protected override void OnStart()
        {
            // Fails without touching anything when the pickable or backpacker is missing or the
            // backpack is full.
            if (_pickable != null && _backpacker != null && !_backpacker.IsFull())
            {
                var item = _pickable.CreateItem();
                if (item == null)
                {
                    Debug.LogWarning("Pickable could not create an the Item");
                }
                else
                {
                    Object.Destroy(_pickable.gameObject);
                    _backpacker.Pickup(item);
                }

                // Success is reported even when no item was created and the pickable stays in
                // place.
                Deactivate(DeactivationReason.Success);
            }
            else
            {
                Deactivate(DeactivationReason.Fail);
            }
        }
    }
}
