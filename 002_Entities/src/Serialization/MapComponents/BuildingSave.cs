/*
 * Snapshots one building and rebuilds it on a map. Construction sites keep only their progress and
 * direction, while finished buildings also keep their production tasks, rally points, upgrades and
 * extractive capacity. PlaceNewBuilding recreates the building from its product, restores that
 * state, reattaches contained entities found by Uid in otherEntities, restores the Uid and places
 * the building. SetupProductionRallyPoint is a separate step: BuildingsSave finds the building by
 * Uid in otherEntities before calling it, so it must run after the placed buildings are in that
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Maps;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class BuildingSave : IStorable
    {
        /// <summary>
        /// Written back onto the new building just before placement, and used later to find that
        /// building again for rally point setup.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string UniqueIdentifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public bool Enabled;

        /// <summary>
        /// Used on load to look up the BuildingProduct; if the ID is unknown, the building is not
        /// restored.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string ProductIdentifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public Vector2 Position;

        /// <summary>
        /// Direction enum stored as an int. For construction sites it comes from the construction;
        /// for other buildings it comes from the Animated component.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public int Direction;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public bool IsConstruction;

        /// <summary>
        /// Only meaningful when IsConstruction is true, where it is passed to SetProgress together
        /// with CurrentHitpoints.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public int ConstructionHpAdded;

        /// <summary>
        /// Stays 0 when the building has no Healthy component.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public int CurrentHitpoints;

        /// <summary>
        /// Holds the task being processed first, followed by the queued tasks, which is the order
        /// they are re-queued in on load.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<Serialization.TaskComponents.ProductionTaskSave> ProductionTasks = new List<Serialization.TaskComponents.ProductionTaskSave>();

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<RallyPointSave> ProductionRallyPoints = new List<RallyPointSave>();

        /// <summary>
        /// Capacity of the Extractive component; stays 0 when the building has none.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public int ExctrativeAmount;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<string> Upgrades = new List<string>();

        /// <summary>
        /// Uids of the entities inside the building, resolved against otherEntities on load.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<string> ContainedEntities = new List<string>();

        public BuildingSave() { }

        public BuildingSave(Building building)
        {
            UniqueIdentifier = building.Uid;
            Enabled = building.gameObject.activeInHierarchy;
            ProductIdentifier = building.ID;
            Position = building.transform.position;
            Healthy healthy = building.GetComponent<Healthy>();
            if (healthy != null)
            {
                CurrentHitpoints = healthy.CurrentHitpoints;
            }

            ContainedEntities.Clear();
            foreach (Entity containedEntity in building.ContainedEntities)
            {
                ContainedEntities.Add(containedEntity.Uid);
            }

            // Construction sites take their own path, so their tasks, upgrades and extractive
            // amount are never recorded.
            IsConstruction = building is BuildingConstruction;
            if (IsConstruction)
            {
                ConstructionHpAdded = ((BuildingConstruction)building).ConstructionHpAdded;
                Direction = (int)((BuildingConstruction)building).Direction;
            }
            else
            {
                // The result of GetComponent is used directly here, so every non-construction
                // building needs an Animated component.
                Direction = (int)building.GetComponent<Animated>().GetDirection();
                Production production = building.GetComponent<Production>();
                if (production != null)
                {
                    // Tasks are saved only while IsProcessingTask reports true; otherwise
                    // ProductionTasks stays empty even if tasks are queued.
                    if (production.IsProcessingTask())
                    {
                        Abilities.Response.ProductionTask processingTask = production.GetProcessingTask();
                        if (processingTask != null)
                        {
                            ProductionTasks.Add(new TaskComponents.ProductionTaskSave(processingTask));
                        }

                        foreach (Abilities.Response.ProductionTask task in production.GetTasks())
                        {
                            if (task != null)
                            {
                                ProductionTasks.Add(new TaskComponents.ProductionTaskSave(task));
                            }
                        }
                    }
                    
                    // One RallyPointSave is stored for each rally point, taken from that rally
                    // point's active point.
                    foreach (Entities.Components.Rally.RallyPoint activeRallyPoint in production.RallyPoints.Select(rp => rp.GetActiveRallyPoint()))
                    {
                        ProductionRallyPoints.Add(new RallyPointSave(activeRallyPoint));
                    }
                }

                Upgrades.Clear();
                global::Upgrades.EntityUpgradeManager upgradeManager = building.GetComponent<global::Upgrades.EntityUpgradeManager>();
                if (upgradeManager != null)
                {
                    // Only upgrade IDs are kept; the upgrade products are looked up again by ID on
                    // load.
                    Upgrades.AddRange(upgradeManager.ResearchedUpgrades.Select(ru => ru.ID));
                }

                Supplies.Extractive extractive = building.GetComponent<Supplies.Extractive>();
                if (extractive != null)
                {
                    ExctrativeAmount = extractive.Capacity;
                }
            }
        }

        public void SetupProductionRallyPoint(Building building, List<Entity> otherEntities)
        {
            Production production = building.GetComponent<Production>();
            if (production == null)
            {
                return;
            }

            foreach (RallyPointSave productionRallyPoint in ProductionRallyPoints)
            {
                productionRallyPoint.OnAwakeSetupRallyPoint(production, otherEntities);
            }
        }

        /// <summary>
        /// Returns null without touching the map when the product lookup fails; otherwise it
        /// returns the building after placing it.
        /// </summary>
        public Building PlaceNewBuilding(Map map, Player player, List<Entity> otherEntities)
        {
            BuildingProduct buildingProduct = Services.ZallaraGameAssetProvider.Default.GetBuildingProductWithIdentifier(ProductIdentifier);
            if (buildingProduct == null)
            {
                Debug.LogErrorFormat("BuildingSave - building product with ID '{0}' not found, will not restore this building.", ProductIdentifier);
                return null;
            }

            Building building;
            if (IsConstruction)
            {
                // On the construction path, hitpoints are applied through SetProgress; Enabled,
                // upgrades, tasks and extractive amount are not applied here.
                BuildingConstruction construction = BuildingConstruction.Create(buildingProduct, player, (Assemblies.Common.Enums.Direction)Direction);
                construction.SetProgress(CurrentHitpoints, ConstructionHpAdded);
                building = construction;
            }
            else
            {
                building = (Building)buildingProduct.Create(null);
                if (player != null)
                {
                    // When no player matched the saved name, player is null and this step is
                    // skipped.
                    building.GetComponent<Loyal>().SetPlayerBeforeStart(player);
                }
                
                building.gameObject.SetActive(Enabled);
                building.GetComponent<Animated>().SetDirection((Assemblies.Common.Enums.Direction)Direction);
                Healthy healthy = building.GetComponent<Healthy>();
                if (healthy != null)
                {
                    // Hitpoints are set to the saved value; if the building has no Healthy
                    // component, this is skipped.
                    healthy.ChangeHitpoints(CurrentHitpoints, true);
                }
                
                global::Upgrades.EntityUpgradeManager upgradeManager = building.GetComponent<global::Upgrades.EntityUpgradeManager>();
                // The upgrade manager is used without a null check whenever an upgrade ID resolves
                // to a product, so saved upgrades need the component; IDs that don't resolve are
                // skipped silently.
                foreach (string upgrade in Upgrades)
                {
                    UpgradeProduct upgradeProduct = Services.ZallaraGameAssetProvider.Default.GetUpgradeProductWithIdentifier(upgrade);
                    if (upgradeProduct != null)
                    {
                        upgradeManager.ResearchUpgrade(upgradeProduct);
                    }
                }

                if (ProductionTasks.Count > 0)
                {
                    Production production = building.GetComponent<Production>();
                    // Tasks are re-queued in their saved order, which puts the task that was
                    // processing first.
                    foreach (Serialization.TaskComponents.ProductionTaskSave productionTask in ProductionTasks)
                    {
                        productionTask.OnAwakeQueueTask(production);
                    }
                }

                Supplies.Extractive extractive = building.GetComponent<Supplies.Extractive>();
                if (extractive != null)
                {
                    extractive.SetCapacity(ExctrativeAmount);
                }
            }

            // Runs on both paths. Each entity that is found is placed inside the building and
            // deactivated; a missing Uid is logged and skipped.
            foreach (string containedEntityUid in ContainedEntities)
            {
                Entity containedEntity = otherEntities.FirstOrDefault(oe => oe.Uid == containedEntityUid);
                if (containedEntity == null)
                {
                    Debug.LogErrorFormat("BuildingSave - entity with UID '{0}' not found, will not restore contained entity.", containedEntityUid);
                    continue;
                }

                building.ContainEntity(containedEntity);
                containedEntity.SetActive(false);
            }

            // The saved Uid replaces the new one before placement, so other saves that refer to
            // this Uid can find the building.
            building.Uid = UniqueIdentifier;
            map.Place(building, Position, false);
            return building;
        }

        public void OnDeserialized() { }
    }
}
