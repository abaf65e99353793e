/*
 * Marks an entity as a creep: its XP value is doubled once in Start, and on death it drops one
 * randomly chosen item placed next to it on the map.
 */
using System.Collections.Generic;
using System.Linq;
using Inventory;
using JetBrains.Annotations;
using Placeables;
using Services;
using UnityEngine;

namespace Entities.Components
{
    public class Creep : EntityComponent
    {
        public List<Inventory.Configs.ItemConfig> Items = new List<Inventory.Configs.ItemConfig>();

        public void Start()
        {
            if (GetComponent<Entity>() != null)
            {
                GetComponent<Entity>().XpValue *= 2;
            }
        }

        [UsedImplicitly]
        public void Died()
        {
            DropItems();
        }

        [UsedImplicitly]
        public void DropItems()
        {
            if (Items.Count == 0)
                return;
            // The integer Random.Range excludes its upper bound, so with 3 items the index is 0, 1
            // or 2.
            var item = Items[Random.Range(0, Items.Count)];
            if (item.ItemPrefab == null)
                return;
            var placeable = Instantiate(item.ItemPrefab).GetComponent<Placeable>();
            placeable.name = item.ItemPrefab.name;
            // The item prefab must carry both a Placeable and a Base component.
            var placement = placeable.GetComponent<Base>()
                .FindHugPosition(GetComponent<Base>());
            Maps.Map.Default.Place(placeable, placement, true);
        }
    }
}
