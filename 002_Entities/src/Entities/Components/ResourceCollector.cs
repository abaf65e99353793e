/*
 * Counts the resources a unit carries per type, checks them against capacities from the
 * ResourceConfig entries added to it, and switches its animation state as loads are picked up or
 * dropped. A config for a type must be added before HasReachedCapacity or AddResourceCarrying is
 * used for that type, since both read fields of the config found for it.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Entities;
using Economy;
using Entities.Buildings;
using Entities.Components.Control;
using Entities.Components.Rally;
using Supplies;
using Entities.Units;
using UnityEngine;

namespace Entities.Components
{
    public class ResourceCollector : EntityComponent, Entities.Units.IResourceCollector
    {
        [SerializeField]
        List<ResourceConfig> _resourceConfigs = new List<ResourceConfig>();
        [SerializeField]
        InGameResources _resourceCarrying = new InGameResources();

        public static ResourceCollector AddTo(Entity entity)
        {
            ResourceCollector component = entity.gameObject.AddComponent<ResourceCollector>();
            return component;
        }

        public void AddResourceConfig(ResourceConfig config)
        {
            _resourceConfigs.Add(config);
        }

        public ResourceConfig GetResourceConfig(EResourceType type)
        {
            return _resourceConfigs.FirstOrDefault(x => x.ResourceType == type); 
        }

        public bool HasReachedCapacity(EResourceType resourceType)
        {
            // Example: capacity 10 with 10 carried gives true; carrying more than capacity also
            // counts as reached.
            return GetResourceConfig(resourceType).Capacity <= _resourceCarrying[resourceType];
        }

        public int GetResourceCarrying(EResourceType resourceType)
        {
            return _resourceCarrying[resourceType];
        }

        public bool IsCarryingResources()
        {
            // Only wood and gold are checked.
            return _resourceCarrying.Wood > 0 || _resourceCarrying.Gold > 0;
        }

        public void AddResourceCarrying(EResourceType resourceType, int amount)
        {
            _resourceCarrying[resourceType] += amount;
            // The animation switches to the config's carrying state only when the new total is
            // positive.
            if (_resourceCarrying[resourceType] > 0)
            {
                GetEntity().GetComponent<Animated>().SetState(GetResourceConfig(resourceType).State, "Idle");
            }
        }

        public void ResetResourceCarrying(EResourceType resourceType)
        {
            // Resets the animation even if another resource type is still carried.
            GetEntity().GetComponent<Animated>().ResetToDefaultState();
            _resourceCarrying[resourceType] = 0;
        }

        public void Deposit(IDepository depository)
        {
            depository.Deposit(this);
        }
    }
}  
