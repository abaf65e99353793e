/*
 * Records which placeable prefabs an item container holds, by name, and refills the matching
 * container on load. The container's distance from the world origin serves as its key, and loading
 * picks a container whose distance matches within 0.0001.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Objects;
using Services;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class ItemContainerSave : IStorable
    {
        [Store]
        [UsedImplicitly]
        public float ObjectIdentifier;

        [Store]
        [UsedImplicitly]
        public List<string> Prefabs;

        public ItemContainerSave()
        {
        }

        public ItemContainerSave(ItemContainer itemContainer)
        {
            ObjectIdentifier = itemContainer.transform.position.magnitude;
            Prefabs = itemContainer.Content.Where(go => go != null).Select(go => go.name).ToList();
        }

        public void OnAwakeSetupItemContainer(IEnumerable<ItemContainer> itemContainers)
        {
            // The first container in enumeration order that matches wins, so containers equally
            // far from the origin resolve to the same save.
            var itemContainer = itemContainers.FirstOrDefault(i => Mathf.Abs(i.transform.position.magnitude - ObjectIdentifier) < 0.0001f);

            if (itemContainer != null && Prefabs != null)
            {
                var prefabs = from p in Prefabs
                              select ZallaraGameAssetProvider.Default.GetPlaceablePrefabNamed(p);

                // Names the asset provider cannot resolve are dropped, not treated as an error.
                itemContainer.SetContent((from pp in prefabs
                                          where pp != null
                                          select pp.gameObject));
            }
        }
    }
}
