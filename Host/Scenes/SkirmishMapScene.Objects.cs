using Host.Configs;
using Inventory.Configs;
using Maps;
using Objects;
using Placeables;
using Placeables.Components;
using UnityEngine;
using Utils;

namespace Host.Scenes
{
    /// <summary>
    /// Interactive objects of the skirmish map, between the human's base and the middle: a locked door that a key in the
    /// interactor's backpack opens (opening lights the torch beside it, closing quenches it, as a map wires the door's
    /// Opened/Closed events), and a chest that drops the creeps' trophy when opened; the door's key and a potion lie on
    /// the ground on the way there.
    /// </summary>
    public static partial class SkirmishMapScene
    {
        public static readonly Vector2 Door = new Vector2(24, 28);
        public static readonly Vector2 Torch = new Vector2(24, 30);
        public static readonly Vector2 Chest = new Vector2(28, 28);
        public static readonly Vector2 KeySite = new Vector2(18, 24);
        public static readonly Vector2 PotionSite = new Vector2(20, 26);

        private static ItemKeyConfig _doorKey;

        /// <summary>The key that opens the door: an item held in a hero's backpack, used up on opening.</summary>
        public static ItemKeyConfig DoorKey
        {
            get
            {
                if (_doorKey == null)
                {
                    _doorKey = ConfigUtil.Asset<ItemKeyConfig>("DoorKey");
                    _doorKey.Set("_label", "Door Key").Set("_iconConfig", Races.Icon("DoorKeyIcon"))
                        .Set("_description", "Opens the locked door.");
                    _doorKey.ItemPrefab = Races.ItemPrefab(_doorKey);
                }

                return _doorKey;
            }
        }

        static partial void MakeObjects(Map map)
        {
            // The torch only shows its state; it is not on the map's grid.
            var torch = new GameObject("Torch").AddComponent<Objects.Torch>().Set("_burning", false);
            torch.transform.position = Torch;

            var door = BlockingObject("Door").AddComponent<Openable>().Set("_openesWithKey", true).Set("_affectsBase", true);
            door.CanInteract = false;
            door.Repeatable = true;
            ((UnityEngine.Events.UnityEvent)ConfigUtil.Get(door, "_openedEvent")).AddListener(torch.Light);
            ((UnityEngine.Events.UnityEvent)ConfigUtil.Get(door, "_closedEvent")).AddListener(torch.Quench);
            map.Place(door.GetComponent<Placeable>(), Door, false);

            var chest = BlockingObject("Chest");
            chest.AddComponent<Interactive>();
            CreepProduct();
            chest.AddComponent<ItemContainer>().Content.Add(_creepLoot.ItemPrefab);
            map.Place(chest.GetComponent<Placeable>(), Chest, false);

            foreach (var (item, site) in new[] { ((ItemConfig)DoorKey, KeySite), (Races.Potion, PotionSite) })
            {
                var lying = Object.Instantiate(item.ItemPrefab).GetComponent<Placeable>();
                lying.name = item.ItemPrefab.name;
                map.Place(lying, site, false);
            }
        }

        /// <summary>A one-cell object that blocks the ground, with a sprite (its shape is the click area).</summary>
        private static GameObject BlockingObject(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<SpriteRenderer>().sprite = Blank.Sprite;
            go.AddComponent<Placeable>();
            var collider = go.AddComponent<BoxCollider2D>();
            collider.size = Vector2.one;
            SquareBase.AddTo(go, collider, Mask.GroundBlock, true);
            return go;
        }
    }
}
