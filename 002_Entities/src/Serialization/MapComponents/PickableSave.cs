/*
 * Saves a pickable item's config name, position, remaining cooldown and charges. On load it spawns
 * a new instance from the item config's prefab, restores the cooldown and charges, and places the
 * instance on the map. An unknown config name is logged, and nothing is spawned.
 */
using Inventory.Configs;
using Maps;
using Placeables;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class PickableSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string ItemIdentifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public Vector2 Position;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public float CooldownTimeRemaining;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public int Charges;

        public PickableSave() { }

        public PickableSave(Placeables.Components.Pickable pickable)
        {
            // The Ability object's name is the key that GetItemConfigNamed looks up on load.
            ItemIdentifier = pickable.Ability.name;
            Position = pickable.transform.position;
            CooldownTimeRemaining = pickable.CooldownTimeRemaining;
            Charges = pickable.ChargesRemaining;
        }

        public void OnAwakePlacePickable(Map map)
        {
            ItemConfig config = Services.ZallaraGameAssetProvider.Default.GetItemConfigNamed(ItemIdentifier);
            if (config == null)
            {
                Debug.LogErrorFormat("PickableSave - item config with name '{0}' not found, will not restore this pickable.", ItemIdentifier);
                return;
            }

            Placeable pickable = Object.Instantiate(config.ItemPrefab).GetComponent<Placeable>();
            // Renaming drops the "(Clone)" suffix that Unity adds, so the object carries the
            // prefab's name.
            pickable.gameObject.name = config.ItemPrefab.name;
            Placeables.Components.Pickable pickableComponent = pickable.GetComponent<Placeables.Components.Pickable>();
            // The cooldown and charges are written before map.Place, so the item already holds the
            // saved values when it is placed.
            pickableComponent.CooldownTimeRemaining = CooldownTimeRemaining;
            pickableComponent.ChargesRemaining = Charges;
            
            map.Place(pickable, Position, true);
        }
    }
}
