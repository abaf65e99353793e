/*
 * Sells an item instead of producing one. Buy creates the item from its ItemConfig and puts it
 * into the buying entity's backpack, while Create is not supported.
 */
using System;
using Economy;
using Entities;
using Entities.Components;
using Inventory;
using Inventory.Configs;
using UnityEngine;

namespace Configuration.Product
{
    [CreateAssetMenu(menuName = "Product/Item")]
    public class ItemProduct : Product, IBuyable, IProducable
    {
        public ItemConfig Item;

        public override object Create(global::Entities.Components.Production production)
        {
            throw new System.NotSupportedException();
        }

        public object Buy(Entity entity)
        {
            // The item goes straight into the entity's Backpacker, so no created object is
            // returned.
            entity.GetComponent<Backpacker>().Pickup(Item.CreateItem(), -1);
            return null;
        }

        public override ProductType GetProductType()
        {
            return ProductType.Item;
        }

        public override Type GetTypeOfCreatedObjects()
        {
            return typeof(Item);
        }

        /// <summary>
        /// Items never count as produced, either for a player or for an entity.
        /// </summary>
        public override bool IsProduced(Player player)
        {
            return false;
        }

        public override bool IsProduced(Entity entity)
        {
            return false;
        }

        public override bool CanProduce(Player player, Entity entity)
        {
            return true;
        }
    }
}
