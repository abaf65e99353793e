/*
 * Turns a list of tileset indices for one map tile into layered TileData, one layer per distinct
 * index, ordered by tileset weight. GetData builds a bitmask of the indices present and walks the
 * weight-sorted tilesets. For each present index it picks a sprite combination from the positions
 * in the list that hold that index. StoreTemp, Remap and EraseTemp are used in that order to
 * translate old indices after the tileset list has been reordered or edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using MutableContexts;
using MutableContexts.Tiles;
using UnityEngine;
using Environment = Assemblies.Common.Enums.Environment;
using TileData = MutableContexts.Tiles.TileData;

namespace Configuration.Tiles
{
    [System.Serializable]
    public class Combination
    {
        public List<Sprite> Sprites;
    }

    [CreateAssetMenu(menuName = "Tiles/EnvironmentConfig")]
    public class EnvironmentConfig : ScriptableObject
    {
        public GameObject Prefab;
        public int Default;
        public Environment Environment;
        public bool RequiresFullBase;
        
        public List<EnvironmentTileset> Tilesets = new List<EnvironmentTileset>();
        public List<EnvironmentTileset> TempTilesets = new List<EnvironmentTileset>();
        public List<Sprite> TreeSprites = new List<Sprite>();

        /// <summary>
        /// Sort caches filled on first use by the getters below; once non-empty they are reused, so
        /// later edits to Tilesets do not show up in them.
        /// </summary>
        private List<EnvironmentTileset> _weightSortedTilesets = new List<EnvironmentTileset>();
        private List<EnvironmentTileset> _indexSortedTilesets = new List<EnvironmentTileset>();

        public List<EnvironmentTileset> GetSortedByWeight()
        {
            if (!_weightSortedTilesets.Any())
            {
                _weightSortedTilesets = Tilesets.OrderBy(tileset => tileset.Weight).ToList();
            }

            return _weightSortedTilesets;
        }
        
        public List<EnvironmentTileset> GetSortedByIndex()
        {
            if (!_indexSortedTilesets.Any())
            {
                _indexSortedTilesets = Tilesets.OrderBy(tileset => tileset.Index).ToList();
            }

            return _indexSortedTilesets;
        }
        
        /// <summary>
        /// Example: values [2,0,2,2] give mask 0b101, so only tilesets with Index 0 or 2 produce
        /// layers, in ascending weight order. Indices must stay within 0..31, because C# uses only
        /// the low five bits of an int shift count.
        /// </summary>
        public List<TileData> GetData(List<int> values, bool decoration = false)
        {
            int mask = 0;
            foreach (var val in values)
            {
                mask |= 1 << val;
            }

            var data = new List<TileData>();
            foreach (var tileset in GetSortedByWeight())
            {
                if((mask & (1 << tileset.Index)) == 0) continue;

                // data.Count == 0 flags the lowest-weight present tileset as the base layer for
                // the RequiresFullBase rule.
                data.Add(_getTileData(tileset.Index, values, decoration, data.Count == 0));
            }
            return data;
        }

        /// <summary>
        /// Sets bit i when position i of values equals index, then subtracts one to get a
        /// combination slot: values [2,0,2,2] with index 2 set bits 1+4+8 = 13, giving slot 12.
        /// With four values and the index present, slots run from 0 to 14.
        /// </summary>
        private int _getTileMask(int index, List<int> values)
        {
            int mask = 0;
            int i = 0;
            foreach (var val in values)
            {
                mask |= ((val == index) ? 1 : 0) << i;
                i += 1;
            }
            return mask - 1;
        } 
        
        private TileData _getTileData(int index, List<int> values, bool decoration, bool first = false)
        {
            var tileset = TilesetByIndex(index);
            if (tileset == null)
            {
                return default;
            }

            var config = tileset.TilesetConfig;
            var tileIndex = _getTileMask(index, values);
            
            var sprites = config.Combinations[tileIndex].Sprites;
            // The base layer ignores its coverage pattern and takes the last combination when the
            // environment requires a full base.
            if (first && RequiresFullBase)
            {
                sprites = config.Combinations.Last().Sprites;
            }

            // Unity's integer Random.Range excludes the upper bound, so any sprite in the
            // combination can be picked; an empty combination leaves Sprite null.
            var data = new TileData
            {
                Material = config.Material,
                Sprite = sprites.Count > 0 ? sprites[UnityEngine.Random.Range(0, sprites.Count)] : null,
                BuildableOn = config.BuildableOn,
                WalkableOn = config.WalkableOn,
                Weight = tileset.Weight,
                Mask = config.Mask,
            };

            // Decorations go only on slot 14, where all four positions hold this index, and only
            // when the caller asks for them.
            if (tileIndex == 14 && decoration)
            {
                data.Decoration = config.GetRandomDecoration();
                data.DecorationRandomizeOffset = config.ShouldRandomizeLocation();
            }
            return data;
        }

        private EnvironmentTileset TilesetByIndex(int index)
        {
            var tileset = Tilesets.FirstOrDefault(tileset => tileset.Index == index);
            return tileset == null ? null : tileset;
        }

        /// <summary>
        /// Copies the index, config and weight of each tileset into new entries so Remap can
        /// translate indices later; Color is not copied.
        /// </summary>
        public void StoreTemp()
        {
            TempTilesets.Clear();
            foreach (var tileset in Tilesets)
            {
                TempTilesets.Add(new EnvironmentTileset{Index = tileset.Index, TilesetConfig = tileset.TilesetConfig, Weight = tileset.Weight});
            }
        }

        public void EraseTemp()
        {
            TempTilesets.Clear();
        }

        /// <summary>
        /// Maps a snapshot index to the current index of the tileset whose config asset has the
        /// same name, so a config moved from index 1 to 3 gives Remap(1) = 3. With no snapshot, or
        /// no snapshot entry for the index, the index comes back unchanged. A config that is no
        /// longer in Tilesets maps to Default.
        /// </summary>
        public int Remap(int index)
        {
            if (TempTilesets.Count == 0)
            {
                return index;
            }
            
            var tmpTileset = TempTilesets.FirstOrDefault(tileset => tileset.Index == index);
            if (tmpTileset == null)
            {
                return index;
            }

            var tileset = Tilesets.Find(tileset => tileset.TilesetConfig.name == tmpTileset.TilesetConfig.name);
            return tileset == null ? Default : tileset.Index;
        }
    }

    [System.Serializable]
    public class EnvironmentTileset
    {
        public Color32 Color;
        public int Weight;
        public int Index;
        public TilesetConfig TilesetConfig;
    }
    
    [CreateAssetMenu(menuName = "Tiles/TileSet")]
    public class TilesetConfig : ScriptableObject
    {
        public Material Material;
        public WalkableOn WalkableOn = WalkableOn.None;
        public BuildableOn BuildableOn;
        public TilesetDecorations Decorations;
        public List<Combination> Combinations = new List<Combination>(15);
        public Texture2D Mask;
        public string MapEditorName;

        public Sprite GetRandomDecoration()
        {
            return Decorations == null ? null : Decorations.GetRandomDecoration();
        }

        public bool ShouldRandomizeLocation()
        {
            return Decorations != null && Decorations.RandomizeLocation;
        }
    }

    [CreateAssetMenu(menuName = "Tiles/TilesetDecorations")]
    public class TilesetDecorations : ScriptableObject
    {
        public bool RandomizeLocation = true;
        public List<Sprite> Decorations = new List<Sprite>();

        public Sprite GetRandomDecoration()
        {
            return Decorations.Count == 0 ? null : Decorations[RandomExtension.NormalizedRandom(Decorations.Count - 1)];
        }
    }
}
