/*
 * Converts ObjectLayer values to layer indices and bit masks, and maps each Mask value to a fixed
 * integer layer mask used in physics queries.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Utils {
    public static class ObjectLayerExtensions {
        /// <summary>
        /// The enum's integer value serves directly as the layer index.
        /// </summary>
        public static int GetGameObjectLayer(this ObjectLayer layer) { return (int)layer; }
        public static int ComposeMask(IEnumerable<ObjectLayer> layers) {
            // Sets bit 1 << value for each layer and ORs the bits together; values 9 and 10 give
            // 512 | 1024 = 1536, and an empty sequence gives 0.
            return layers.Aggregate(0, (current, t) => current | 1 << ((int) t));
        }
    }

    public static class MaskExtensions {
        public static int GetMask(this Mask mask) {
            switch (mask) {
                case Mask.Selectable: return 65536;
                case Mask.Forest: return 32768;
                case Mask.GoldMine: return 4194304;
                case Mask.GroundUnit: return 512;
                case Mask.Building: return 1024;
                // Entity and UnitOrBuilding return the same value, which is the sum of the
                // GroundUnit, Building and AirUnit masks.
                case Mask.Entity: return 512 + 1024 + 8388608;
                case Mask.GroundUnitBuilding: return 1536;
                case Mask.GroundSight: return 50364416;
                case Mask.GroundAny: return 21266944 + 1024;
                case Mask.GroundBlock: return 21266944 + 512;
                case Mask.AirBlock: return 1048576;
                case Mask.AirUnit: return 8388608;
                case Mask.GroundOrAirUnit: return 512 + 8388608;
                case Mask.Item: return 16384;
                case Mask.MinimapGround: return 16810256;
                case Mask.MinimapObjects: return 131072;
                case Mask.GroundAnyWithoutBuilding: return 21266944;
                case Mask.UnitOrBuilding: return 512 + 1024 + 8388608;
                // Any Mask value not listed throws instead of returning an empty mask.
                default: throw new System.ArgumentOutOfRangeException("mask", mask, null);
            }
        }
    }
}
