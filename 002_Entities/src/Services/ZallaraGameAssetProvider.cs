/*
 * Gives scene code one lookup point for the game's configured assets. A serialized asset container
 * is assigned in the inspector, and most methods forward to it by name or identifier. The static
 * Default is set in Awake and otherwise found in the scene. A few methods search on their own:
 * picking a building product by component type and race, finding the building prefab whose ability
 * produces a product, trying product kinds in a fixed order, and gathering components across this
 * object's scene.
 */
using System.Linq;
using Configuration;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Configuration.Tiles;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Control;
using Inventory.Configs;
using Modifiers;
using Objects;
using UnityEngine;

namespace Services
{
    public class ZallaraGameAssetProvider : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before any lookup, because each forwarding method dereferences it
        /// directly.
        /// </summary>
        [SerializeField] private ZallaraGameAssets _assets;

        private static ZallaraGameAssetProvider _default;
        /// <summary>
        /// Cached instance. Unity's overloaded null test also treats a destroyed provider as
        /// missing, which triggers a fresh scene search.
        /// </summary>
        public static ZallaraGameAssetProvider Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<ZallaraGameAssetProvider>();
                }
                return _default;
            }
        }

        public void Awake()
        {
            _default = this;
        }

        // MATERIALS

        public Material GetColorShiftMaterial()
        {
            return _assets.ColorShiftMaterial;
        }

        public IconConfig GetIconConfigNamed(string iconConfigName)
        {
            return _assets.GetIconConfigNamed(iconConfigName);
        }

        public UnitProduct GetUnitProductWithIdentifier(string productIdentifier)
        {
            return _assets.GetUnitProductWithIdentifier(productIdentifier);
        }

        public HeroProduct GetHeroProductWithIdentifier(string productIdentifier)
        {
            return _assets.GetHeroProductWithIdentifier(productIdentifier);
        }

        public BuildingProduct GetBuildingProductWithIdentifier(string productIdentifier)
        {
            return _assets.GetBuildingProductWithIdentifier(productIdentifier);
        }

        /// <summary>
        /// Only building products whose prefab carries a T component are considered. With no race,
        /// the first such product in list order is returned; otherwise it is the first whose T has
        /// that race, or null.
        /// </summary>
        public BuildingProduct GetBuildingProductOfType<T>(Assemblies.Common.Enums.Race? race = null) where T : Building
        {
            foreach (BuildingProduct buildingProduct in _assets.BuildingProducts.Where(bp => bp.Prefab.GetComponent<T>() != null))
            {
                if (race == null)
                {
                    return buildingProduct;
                }

                T data = buildingProduct.Prefab.GetComponent<T>();
                if (data.Race == race.Value)
                {
                    return buildingProduct;
                }
            }
            return null;
        }

        public UpgradeProduct GetUpgradeProductWithIdentifier(string productIdentifier)
        {
            return _assets.GetUpgradeProductWithIdentifier(productIdentifier);
        }

        public ModifierConfig GetModifierConfigWithIdentifier(string identifier)
        {
            return _assets.GetModifierConfigWithIdentifier(identifier);
        }

        public ItemConfig GetItemConfigNamed(string itemConfigName)
        {
            return _assets.GetItemConfigNamed(itemConfigName);
        }

        public ItemProduct GetItemProductWithIdentifier(string identifier)
        {
            return _assets.GetItemProductWithIdentifier(identifier);
        }

        public DeadUnit GetDeadUnitsWithIdentifier(string identifier)
        {
            return _assets.GetDeadUnitsWithIdentifier(identifier);
        }

        /// <summary>
        /// Scans every building prefab's Commanded abilities for a serializable ability whose Data1
        /// equals the product, and returns that prefab's Production component. Each building prefab
        /// must carry Commanded, since GetComponent gives null otherwise and the loop dereferences
        /// it.
        /// </summary>
        public Production GetProductionForProduct(Product product)
        {
            foreach (BuildingProduct buildingProduct in _assets.BuildingProducts)
            {
                Commanded commanded = buildingProduct.Prefab.GetComponent<Commanded>();
                foreach (Abilities.AbilityMeta meta in commanded.GetAbilities())
                {
                    Abilities.SerializableAbility serializableAbility = meta.GetAbility() as Abilities.SerializableAbility;
                    if (serializableAbility != null)
                    {
                        // The type test stops the cast from throwing when Data1 holds something
                        // other than a Product.
                        if (serializableAbility.Data1 is Product && (Product) serializableAbility.Data1 == product)
                        {
                            return buildingProduct.Prefab.GetComponent<Production>();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries units, buildings, heroes and upgrades in that order, so an identifier shared by
        /// two kinds resolves to the earlier kind.
        /// </summary>
        public Product GetProductWithIdentifier(string identifier)
        {
            UnitProduct unitProduct = GetUnitProductWithIdentifier(identifier);
            if (unitProduct != null)
            {
                return unitProduct;
            }

            BuildingProduct buildingProduct = GetBuildingProductWithIdentifier(identifier);
            if (buildingProduct != null)
            {
                return buildingProduct;
            }

            HeroProduct heroProduct = GetHeroProductWithIdentifier(identifier);
            if (heroProduct != null)
            {
                return heroProduct;
            }

            UpgradeProduct upgradeProduct = GetUpgradeProductWithIdentifier(identifier);
            if (upgradeProduct != null)
            {
                return upgradeProduct;
            }
            return null;
        }

        public Placeable GetPlaceablePrefabNamed(string placeablePrefabName)
        {
            return _assets.GetPlaceablePrefabNamed(placeablePrefabName);
        }

        public EnvironmentConfig GetEnvironmentConfigNamed(string environmentConfigName)
        {
            return _assets.GetEnvironmentConfigNamed(environmentConfigName);
        }

        public EnvironmentConfig GetDefaultEnvironmentConfig()
        {
            // First throws InvalidOperationException when the container lists no environment
            // configs.
            return _assets.EnvironmentConfigs.First();
        }

        /// <summary>
        /// Searches the scene this provider's GameObject belongs to, which need not be the active
        /// scene. The true argument makes it include inactive objects.
        /// </summary>
        public System.Collections.Generic.List<T> FindAllInActiveScene<T>() where T : Component
        {
            GameObject[] rootGameObjects = gameObject.scene.GetRootGameObjects();

            System.Collections.Generic.List<T> results = new System.Collections.Generic.List<T>();
            foreach (GameObject rootObject in rootGameObjects)
            {
                results.AddRange(rootObject.transform.GetComponentsInChildren<T>(true));
            }

            return results;
        }
    }
}
