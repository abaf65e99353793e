using Configuration.Product;
using Maps;
using UnityEngine;

namespace AI.Bot.Utils.PlacementSearch
{
    /// <summary>
    /// An interface used to communicate with the object responsible
    /// for providing a tile for building placement.
    /// </summary>
    public interface IPlacementSearch
    {
        /// <summary>
        /// Resets the internal state.
        /// </summary>
        void Reset();
        
        /// <summary>
        /// Finds valid tile for placement.
        /// </summary>
        /// <param name="around"> A position in world to build around. </param>
        /// <param name="buildingProduct">
        /// A product pointing to desired building which should be 
        /// built on found position.
        /// </param>
        /// <returns> Found valid node or null in case of failure. </returns>
        Node Search(Vector2 around, BuildingProduct buildingProduct);
        
        /// <summary>
        /// Finds valid tile for placement of wood depository.
        /// </summary>
        /// <param name="around"> A position in world to build around. </param>
        /// <param name="buildingProduct">
        /// A product pointing to desired building which should be 
        /// built on found position.
        /// </param>
        /// <returns> Found valid node or null in case of failure. </returns>
        Node SearchWoodDepository(Vector2 around, BuildingProduct buildingProduct);
        
        /// <summary>
        /// Finds valid tile for placement of gold depository.
        /// </summary>
        /// <param name="around"> A position in world to build around. </param>
        /// <param name="buildingProduct">
        /// A product pointing to desired building which should be 
        /// built on found position.
        /// </param>
        /// <returns> Found valid node or null in case of failure. </returns>
        Node SearchGoldDepository(Entities.Buildings.Neutral.GoldMine goldmine, BuildingProduct buildingProduct);
        
        /// <summary>
        /// Gets the owner of this interface instance.
        /// </summary>
        /// <returns> The owner of this interface instance. </returns>
        Player GetPlayer();
    }
}
