/*
 * Describes a building as a product. Create instantiates the Prefab for production, while
 * CreatePrefabPrototype composes a building from BuildingConfig and stamps it with this product's
 * label, ID, icon, sound and cost. Production checks look at the player's finished buildings that
 * carry the same ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Entities;
using Entities;
using Entities.Buildings;

using UnityEngine;

namespace Configuration.Product
{
    [CreateAssetMenu(menuName = "Product/Building")]
    public class BuildingProduct : Product
    {
        [SerializeField]
        public BuildingConfig BuildingConfig;

        [SerializeField]
        public BuildingConfig DefaultBuildingConfig;
        
        [SerializeField]
        public GameObject Prefab;
        
        [SerializeField]
        public AudioClip ConstructionClip;
        
        [SerializeField]
        [Utils.PropertyAttributes.BaseMapConfig]
        public List<BaseMapConfig> BaseMaps = new List<BaseMapConfig>();
        
        
        public override object Create(global::Entities.Components.Production production)
        {
            // The clone is named after the product label, and the returned Building is whatever
            // component the prefab carries.
            var gameObject = UnityEngine.Object.Instantiate(Prefab);
            gameObject.name = Label;
            var building = gameObject.GetComponent<Building>();
            
            return building;
        }

        public Building CreatePrefabPrototype(AssetData assetData)
        {
            // DefaultBuildingConfig is passed to the config's Create as its default configuration,
            // and the product cost is reused below as the repair cost.
            var building = BuildingConfig.Create(DefaultBuildingConfig, assetData).GetComponent<Building>();
            building.Name = Label;
            building.ID = ID;
            building.Icon = IconConfig;
            building.ConstructionClip = ConstructionClip;
            building.RepairCost = Cost;
            
            return building;
        }

        public override ProductType GetProductType()
        {
            return ProductType.Building;
        }

        public override Type GetTypeOfCreatedObjects()
        {
            return Prefab.GetComponent<Building>().GetType();
        }
        
        public override bool IsProduced(Player player)
        {
            // A building still in construction does not count, so the product counts as produced
            // only once a finished building with this ID exists.
            return player.GetLoyals<Building>().Any(building => !building.InConstruction && building.ID == ID);
        }
        
        public override bool IsProduced(Entity entity)
        {
            return entity != null && IsProduced(entity.GetComponent<global::Entities.Components.Loyal>().Player);
        }

        public override bool CanProduce(Player player, Entity entity)
        {
            return true;
        }

        public override bool CanProduceMore()
        {
            return true;
        }

        public void OnValidate()
        {
            // Keeps the ID equal to the asset name whenever the asset is validated, so renaming
            // the asset changes the ID used by lookups and IsProduced.
            ID = name;
        }
    }
}
