using Host.Configs;
using Maps;
using Placeables;
using UnityEngine;

namespace Host.Scenes
{
    /// <summary>A neutral shop (Races.Shop) east of the human base, on open ground, owned by no player as the mines are.</summary>
    public static partial class SkirmishMapScene
    {
        public static readonly Vector2 ShopSite = new Vector2(24, 24);

        static partial void MakeShop(Map map)
        {
            var shop = Object.Instantiate(Races.Shop.Prefab);
            shop.name = "Shop";
            map.Place(shop.GetComponent<Placeable>(), ShopSite, false);
        }
    }
}
