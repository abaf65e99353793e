/*
 * Lists the products a shop offers, each paired with a cooldown time, as ShopItem entries on an
 * asset created from the menu.
 */
using System;
using System.Collections.Generic;
using Configuration.Product;
using UnityEngine;

namespace Configuration.Entities
{
    [Serializable]
    public class ShopItem
    {
        public Product.Product Product;
        public float CooldownTime;
    }
    
    [CreateAssetMenu(menuName = "Misc/Shop")]
    public class ShopConfig : ScriptableObject
    {
        public List<ShopItem> Items;
    }
}
