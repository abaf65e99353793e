/*
 * Base for placement strategies that choose a map Node for a building product on behalf of a
 * player fixed at construction. Subclasses supply Reset and the general, wood-depository and
 * gold-depository searches.
 */
using Configuration.Product;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Maps;
using UnityEngine;

namespace AI.Bot.Utils.PlacementSearch
{
    public abstract class APlacementSearch : IPlacementSearch
    {
        public readonly Player Player;
        public abstract void Reset();
        public abstract Node Search(Vector2 around, BuildingProduct buildingProduct);

        public abstract Node SearchWoodDepository(Vector2 around, BuildingProduct buildingProduct);

        public abstract Node SearchGoldDepository(GoldMine goldmine, BuildingProduct buildingProduct);

        public APlacementSearch(Player player)
        {
            Player = player;
        }

        public Player GetPlayer()
        {
            return Player;
        }
    }
}
