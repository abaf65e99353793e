/*
 * Acts as a central catalog asset. It holds serialized lists of icons, unit, hero, building,
 * upgrade and item products, modifiers, items, dead bodies, placeable prefabs and environment
 * configs, plus lookup methods over them. Each getter does a linear search and returns the first
 * match or null, so when two entries share a key the one earlier in the list wins.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Configuration.Tiles;
using Economy;
using Entities;
using JetBrains.Annotations;
using Inventory;
using Inventory.Configs;
using Modifiers;
using Objects;
using UnityEngine;

namespace Configuration
{
    public class ZallaraGameAssets : ScriptableObject
    {
        #region Colors
       
        [SerializeField] 
        public Material ColorShiftMaterial;

        #endregion

        #region General
        [SerializeField] 
        public List<IconConfig> IconConfigs;

        #endregion

        #region Entities

        /// <summary>
        /// Hero products are looked up only in HeroProducts, not in this list.
        /// </summary>
        [SerializeField] 
        public List<UnitProduct> UnitProducts;
        [SerializeField] 
        public List<HeroProduct> HeroProducts;
        [SerializeField] 
        public List<BuildingProduct> BuildingProducts;
        
        [SerializeField]
        public List<UpgradeProduct> UpgradeProducts; 
        

        #endregion

        #region Effects

        [SerializeField]
        public List<ModifierConfig> ModifierConfigs;

        #endregion


        #region Items

        [SerializeField] 
        public List<ItemConfig> ItemConfigs;
        
        [SerializeField]
        public List<ItemProduct> ItemProducts; 

        #endregion
        #region Dead Bodies

        [SerializeField]
        public List<DeadUnit> DeadUnits;

        #endregion
        
        #region Maps

        [SerializeField]
        public List<Placeable> PlaceablePrefabs;

        [SerializeField] 
        public List<EnvironmentConfig> EnvironmentConfigs;

        #endregion
        
        #region Getters
        /// <summary>
        /// Matches the Unity asset name, not a product ID, and the string comparison is exact and
        /// case-sensitive.
        /// </summary>
        public IconConfig GetIconConfigNamed(string iconConfigName)
        {
            return IconConfigs.FirstOrDefault(ic => ic.name == iconConfigName);
        }

        public UnitProduct GetUnitProductWithIdentifier(
            string productIdentifier)
        {
            // Matches Product.ID, the serialized identifier, rather than the asset name.
            return UnitProducts.FirstOrDefault(ic => ic.ID == productIdentifier);
        }

        public HeroProduct GetHeroProductWithIdentifier(string productIdentifier)
        {
            return HeroProducts.FirstOrDefault(ic => ic.ID == productIdentifier);
        }

        public BuildingProduct GetBuildingProductWithIdentifier(string productIdentifier)
        {
            // For buildings the ID equals the asset name after OnValidate, so the asset name also
            // works as the key.
            return BuildingProducts.FirstOrDefault(ic => ic.ID == productIdentifier);
        }

        public UpgradeProduct GetUpgradeProductWithIdentifier(string productIdentifier)
        {
           return UpgradeProducts.FirstOrDefault(ic => ic.ID == productIdentifier);
        }

        public ModifierConfig GetModifierConfigWithIdentifier(string identifier)
        {
            // Modifier configs and dead units are keyed by their own Identifier field.
            return ModifierConfigs.FirstOrDefault(ic => ic.Identifier == identifier);
        }

        public ItemConfig GetItemConfigNamed(string itemConfigName)
        {
            return ItemConfigs.FirstOrDefault(ic => ic.name == itemConfigName);
        }
        public ItemProduct GetItemProductWithIdentifier(string identifier)
        {
            return ItemProducts.FirstOrDefault(ic => ic.ID == identifier);
        }
        public DeadUnit GetDeadUnitsWithIdentifier(string identifier)
        {
            return DeadUnits.FirstOrDefault(ic => ic.Identifier == identifier);
        }

        public Placeable GetPlaceablePrefabNamed(string placeablePrefabName)
        {
            // Placeables and environment configs are matched by object name, like icons and items.
            return PlaceablePrefabs.FirstOrDefault(pp => pp.name == placeablePrefabName);
        }

        public EnvironmentConfig GetEnvironmentConfigNamed(string environmentConfigName)
        {
            return EnvironmentConfigs.FirstOrDefault(pp => pp.name == environmentConfigName);
        }
        #endregion
    }
}
