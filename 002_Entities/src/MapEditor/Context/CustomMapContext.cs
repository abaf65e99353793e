/*
 * Holds the CustomMapData for the map being edited and converts it to and from a live Map in the
 * scene and JSON text. SetupMap rebuilds a Map from the data: size, environment, tiles, trees and
 * other placeables. SaveMap reads the current scene back into the data and stores only tiles that
 * differ from the environment default. SerializeMapData and DeserializeMapData move the data to
 * and from JSON, so a save runs SaveMap then SerializeMapData and a load runs DeserializeMapData
 * then SetupMap. The instance is reached through Default, which the latest Awake sets.
 */
using System;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration.Tiles;
using Entities.Buildings;
using Entities.Units;
using Maps;
using MapEditor.Cursor;
using Objects;
using Services;
using UnityEngine;

namespace MapEditor.Context
{
    public class CustomMapContext : MonoBehaviour
    {
        private const string ObjectName = "CustomMapContext";
        
        /// <summary>
        /// Starts at the editor's working-copy path; NonSerialized keeps it out of Unity
        /// serialization.
        /// </summary>
        [NonSerialized] public string CurrentSavePath = MapEditor.WorkingCopySavePath;
        [NonSerialized] public bool IsTest = false;

        private CustomMapData _customMapData;
        private static CustomMapContext _default;
        
        public CustomMapData CustomMapData => _customMapData;

        /// <summary>
        /// Returns the cached instance, or the first one found in the scene when none is cached or
        /// the cached one was destroyed.
        /// </summary>
        public static CustomMapContext Default
        {
            get
            {
                if (_default == null)
                    _default = FindObjectOfType<CustomMapContext>();

                return _default;
            }
        }

        private void Awake()
        {
            // The newest instance replaces any earlier one as Default; AddComponent in Create runs
            // this straight away.
            _default = this;
        }

        /// <summary>
        /// Builds a new context object with starter data: the Summer environment and three player
        /// slots, of which only the third (Blue, Chaos, named "1") is active.
        /// </summary>
        public static GameObject Create()
        {
            var customMapContextObject = new GameObject(ObjectName);
            var customMapContext = customMapContextObject.AddComponent<CustomMapContext>();
            
            customMapContext._customMapData = new CustomMapData();
            customMapContext._customMapData.GroundData.Environment = "Summer";
            customMapContext._customMapData.PlayerData.Add(
                new PlayerData()
                {
                    SkirmishPlacement = new SkirmishPlacement()
                    {
                        Player = new Vector2(20, 20),
                        Peasants = new Vector2(24, 16),
                        Squad = new Vector2(16, 16)
                    },
                    Color = "Yellow",
                    Race = Race.Order,
                    Active = false,
                    PlayerName = string.Empty
                }
            );
            customMapContext._customMapData.PlayerData.Add(
                new PlayerData()
                {
                    SkirmishPlacement = new SkirmishPlacement()
                    {
                        Player = new Vector2(20, 20),
                        Peasants = new Vector2(24, 16),
                        Squad = new Vector2(16, 16)
                    },
                    Color = "None",
                    Race = Race.Order,
                    Active = false,
                    PlayerName = string.Empty
                }
            );
            customMapContext._customMapData.PlayerData.Add(
                new PlayerData()
                {
                    SkirmishPlacement = new SkirmishPlacement()
                    {
                        Player = new Vector2(20, 20),
                        Peasants = new Vector2(24, 16),
                        Squad = new Vector2(16, 16)
                    },
                    Color = "Blue",
                    Race = Race.Chaos,
                    Active = true,
                    PlayerName = "1"
                }
            );
            return customMapContextObject;
        }
        
        public static GameObject Create(CustomMapData customMapData)
        {
            // The starter data built by Create() is discarded in favour of the given data.
            var customMapContext = Create().GetComponent<CustomMapContext>();
            customMapContext._customMapData = customMapData;
            
            return customMapContext.gameObject;
        }

        public void SetupMap(Map map, GameObject treePrefab)
        {
            // Everything on the map is removed first, so SetupMap replaces the map's contents
            // rather than merging into them.
            map.RemoveAllTiles();
            map.RemoveAllTrees();
            map.RemoveAllUnits();
            map.RemoveAllBuildings();
            map.RemoveAllPickables();
            
            map.Columns = _customMapData.GroundData.Columns;
            map.Rows = _customMapData.GroundData.Rows;
            // Runs after the new size is set and before tiles are written; the tile loop
            // bounds-checks against Nodes.Count as it stands after this call.
            map.Reconstruct();

            map.GroundMutableMap.EnvironmentConfig = ZallaraGameAssetProvider.Default.GetEnvironmentConfigNamed(_customMapData.GroundData.Environment);

            // When no config has the saved name (null), the default environment is used.
            if (map.GroundMutableMap.EnvironmentConfig == null)
            {
                map.GroundMutableMap.EnvironmentConfig = ZallaraGameAssetProvider.Default.GetDefaultEnvironmentConfig();
            }
            
            foreach (var mutableMap in map.GetComponents<MutableMap>())
            {
                mutableMap.DeleteMetadata();
            }
            
            foreach (var tileData in _customMapData.GroundData.Tiles)
            {
                // Tiles are stored sparsely by flat index; indices past the node count, such as
                // from a larger saved map, are skipped. Nodes absent from the list keep their
                // current value.
                if (tileData.Index >= map.GroundMutableMap.Nodes.Count)
                    continue;
                
                map.GroundMutableMap.Nodes[tileData.Index] = (int)tileData.Type;
                // Decoration is saved as a bool and written back as 1 or 0.
                map.GroundMutableMap.Decorations[tileData.Index] = tileData.Decoration ? 1 : 0;
            }

            foreach (var mutableMap in map.GetComponents<MutableMap>())
            {
                // Every MutableMap on the object rebuilds its nodes, with CreateTileDelegate
                // creating the tile objects.
                mutableMap.UpdateAllNodes(CreateTileDelegate);
            }
            
            map.Reconstruct();

            foreach (var treeData in _customMapData.GroundData.Trees)
            {
                var tree = Instantiate(treePrefab).GetComponent<ResourceTree>();
                // The tree type is an index into the environment's TreeSprites, the same index
                // GetSpriteIndex produces in SaveMap.
                tree.SetSprite(map.GroundMutableMap.EnvironmentConfig.TreeSprites[(int)treeData.Type]);
                map.Place(tree, treeData.Position);
            }
            
            foreach (var placeableData in _customMapData.PlaceableData)
            {
                // Each placeable's stored identifier is resolved to a prefab from the asset
                // provider.
                MapEditorUtils.PlacePlaceableData(placeableData, map, data => ZallaraGameAssetProvider.Default.GetPlaceablePrefabNamed(data.Identifier).gameObject);
            }
        }

        private static GameObject CreateTileDelegate(Vector2 position, EnvironmentConfig environmentConfig)
        {
            // Factory passed to UpdateAllNodes. It ignores the position, and each tile is an
            // instance of the environment prefab scaled to 1.01.
            var tile = Instantiate(environmentConfig.Prefab);
            tile.name = "Tile";
            tile.transform.localScale = Vector3.one * 1.01f;
            return tile;
        }

        public void SaveMap(Map map)
        {
            _customMapData.GroundData.Columns = map.Columns;
            _customMapData.GroundData.Rows = map.Rows;

            // The environment is saved by asset name, which SetupMap looks up again.
            _customMapData.GroundData.Environment = map.GroundMutableMap.EnvironmentConfig.name;

            _customMapData.GroundData.Tiles.Clear();
            for (int i = 0; i < map.GroundMutableMap.Nodes.Count; i++)
            {
                // Only non-default tiles are saved: a 10×10 map with three painted tiles yields
                // three TileData entries.
                if (map.GroundMutableMap.Nodes[i] != map.GroundMutableMap.EnvironmentConfig.Default)
                {
                    _customMapData.GroundData.Tiles.Add(new TileData()
                    {
                        Type = (short)map.GroundMutableMap.Nodes[i],
                        Index = i,
                        Decoration = map.GroundMutableMap.Decorations[i] > 0
                    });
                }
            }

            _customMapData.GroundData.Trees.Clear();
            // Only direct children of TreeParentTransform that carry a ResourceTree are saved.
            for (int index = 0, childCount = map.TreeParentTransform.childCount; index < childCount; index++)
            {
                var tree = map.TreeParentTransform.GetChild(index).GetComponent<ResourceTree>();

                if (tree == null)
                    continue;

                _customMapData.GroundData.Trees.Add(new TreeData()
                {
                    Type = tree.GetSpriteIndex(map.GroundMutableMap.EnvironmentConfig),
                    Position = tree.transform.position
                });
            }

            _customMapData.PlaceableData.Clear();
            for (int index = 0, childCount = map.transform.childCount; index < childCount; index++)
            {
                var placeable = map.transform.GetChild(index).GetComponent<Placeable>();
                
                // Only direct children of the map are scanned, and units and buildings are left
                // out of PlaceableData.
                if(placeable == null || placeable.GetComponent<Unit>() != null || placeable.GetComponent<Building>() != null)
                    continue;
                
                // The identifier is found by looking up a prefab by the scene object's name; null
                // is passed on when no prefab has that name.
                var placeableData = MapEditorUtils.GetPlaceableData(placeable, placeableIn =>
                {
                    var prefab = ZallaraGameAssetProvider.Default.GetPlaceablePrefabNamed(placeableIn.name);
                    return prefab != null ? prefab.name : null;
                });
                _customMapData.PlaceableData.Add(placeableData);
            }
        }

        public string SerializeMapData()
        {
            // Uses Unity's JsonUtility, so only the serializable fields of CustomMapData reach the
            // text.
            return JsonUtility.ToJson(_customMapData);
        }

        public void DeserializeMapData(string serializedData)
        {
            // Replaces the current data wholesale; SetupMap must run afterwards to apply it to a
            // map.
            _customMapData = JsonUtility.FromJson<CustomMapData>(serializedData);
        }
    }
}
