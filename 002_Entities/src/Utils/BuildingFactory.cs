/*
 * Creates Building instances from a product found by identifier in the default asset provider, or
 * from a product passed in directly.
 */
using System;
using Configuration.Product;
using Entities.Buildings;
using UnityEngine;

namespace Utils
{
	public static class BuildingFactory 
    {
        public static Building InstantinateBuilding(string buildingName)
		{
            BuildingProduct buildingProduct = Services.ZallaraGameAssetProvider.Default.GetBuildingProductWithIdentifier(buildingName);

			// An unknown identifier throws instead of returning null.
			if (buildingProduct == null)
				throw new Exception($"BuildingFactory failed to locate a BuildingProduct for building named: {buildingName}");
			
			return InstantinateBuilding(buildingProduct);
		}
		/// <summary>
		/// Calls Create with a null argument and casts with as, so a product that does not produce
		/// a Building yields null.
		/// </summary>
		public static Building InstantinateBuilding(BuildingProduct buildingProduct) { return  buildingProduct.Create(null) as Building; }
        /// <summary>
        /// Uses the type's short name, without its namespace, as the identifier.
        /// </summary>
        public static Building InstantinateBuilding(Type buildingType) { return InstantinateBuilding(buildingType.Name); }

    }
}
