/*
 * Looks up Unity layer indices by name, mostly from ObjectLayer member names.
 * LayerMask.NameToLayer returns -1 when no layer has that name.
 */
using UnityEngine;

namespace Utils {
	public static class LayerMaskUtils
	{
        public static int BuildingLayer()
        {
            return LayerMask.NameToLayer(ObjectLayer.Building.ToString());
        }

        public static int SightBlockLayer() {
            return LayerMask.NameToLayer("GroundSightBlock");
        }

        public static int GroundUnitLayer()
        {
            return LayerMask.NameToLayer(ObjectLayer.GroundUnit.ToString());
        }

        public static int AirUnitLayer()
        {
            return LayerMask.NameToLayer(ObjectLayer.AirUnit.ToString());
        }

		public static int CorpseLayer()
		{
			return LayerMask.NameToLayer(ObjectLayer.Corpse.ToString());
		}
    }

	
}
