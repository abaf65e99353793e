/*
 * Serializable holder of a list of TileData.
 */
using System.Collections.Generic;
using MutableContexts.Tiles;
using UnityEngine;

namespace Maps
{
    [System.Serializable]
    public struct BakedSprite
    {
        public List<TileData> TileData;
    }
}
