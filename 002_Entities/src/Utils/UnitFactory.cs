/*
 * Creates a unit from a product found by identifier in the default asset provider. The unit is
 * owned by the optional player and placed at the given position.
 */
using System;
using Configuration.Product;
using Entities.Units;
using UnityEngine;

namespace Utils
{
	public static class UnitFactory 
    {
        public static Unit InstantinateUnit(string unitName, Vector2 position, Player player = null) {
            UnitProduct unitProduct = Services.ZallaraGameAssetProvider.Default.GetUnitProductWithIdentifier(unitName); 

			if (unitProduct == null)
				throw new Exception($"UnitFactory failed to locate a UnitConfig for building named: {unitName}");
			
			Unit unit = unitProduct.Create(player);
			unit.transform.position = position;
			return unit;
		}

        public static Unit InstantinateUnit(Type unitType) {
            // Uses the type's short name, places the unit at the origin and passes no player.
            return InstantinateUnit(unitType.Name, Vector2.zero);
        }

    }
}
