/*
 * Serializable tile settings: a material, walkable and buildable surfaces, a sprite, a decoration
 * with an offset flag, an integer weight and a mask. WalkableOn and BuildableOn order their values
 * differently, so their integer values do not match.
 */
using Configuration;
using UnityEngine;

namespace MutableContexts.Tiles
{
    /// <summary>
    /// Serializable data class for tiles in context.
    /// </summary>
    [System.Serializable]
    public struct TileData
    {
        public Material Material;
        public WalkableOn WalkableOn;
        public BuildableOn BuildableOn;
        public Sprite Sprite;
        public Sprite Decoration;
        public bool DecorationRandomizeOffset;
        public int Weight;
        public Texture2D Mask;
    }
}
