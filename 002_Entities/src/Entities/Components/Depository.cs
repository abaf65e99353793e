/*
 * Turns resources carried by a collector into income for the player that owns this entity through
 * its Loyal component. For each depositable type the carried amount is credited, the player's
 * upkeep cut is subtracted, the collector's load is reset and a notification carries the net
 * amount; a summary text is then flashed above the building.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Buildings;
using Entities.Units;
using JetBrains.Annotations;
using Services;
using Supplies;
using UI;
using UnityEngine;

namespace Entities.Components
{
    public class Depository : EntityComponent, IDepository
    {
        public const string ResourceDepositedNotification = "Depository.ResourceDepositedNotification";
        
        [SerializeField]
        private List<EResourceType> _depositableResourceTypes = new List<EResourceType>();

        public static Depository AddTo(Entity entity)
        {
            var depository = entity.gameObject.AddComponent<Depository>();
            
            return depository;
        }

        /// <summary>
        /// Keeps the list free of duplicates.
        /// </summary>
        public void AddDepositableResource(EResourceType type)
        {
            if (!_depositableResourceTypes.Contains(type))
            {
                _depositableResourceTypes.Add(type);
            }
        }

        /// <summary>
        /// Returns the live list, so changes by callers affect later deposits.
        /// </summary>
        public List<EResourceType> GetDepositableResources()
        {
            return _depositableResourceTypes;
        }

        public void Deposit(IResourceCollector collector) 
        {
            // Without Loyal nothing is credited and the collector keeps its load.
            var loyal = GetEntity().GetComponent<Loyal>();
            if (loyal == null)
            {
                return;
            }
            var resourceText = string.Empty;
            var textColor = Player.NoUpkeepColor;
            // A notification is posted for every depositable type, even when none of it was
            // carried.
            foreach (var resourceType in GetDepositableResources())
            {
                var amount = collector.GetResourceCarrying(resourceType);
                UpkeepLevel upkeepLevel;
                var upkeepFrag = loyal.Player.AddResource(resourceType, amount, out upkeepLevel);
                collector.ResetResourceCarrying(resourceType);
                
                if (amount > 0)
                {
                    if (resourceText.Length > 0)
                    {
                        resourceText += ", ";
                    }
                    // Example: carrying 10 with an upkeep cut of 2 appends the type name followed
                    // by " +8 Upkeep -2".
                    resourceText += resourceType + " +" + (amount - upkeepFrag);
                    if (upkeepFrag > 0)
                    {
                        // The color of the last type that paid upkeep is used for the whole text.
                        textColor = upkeepLevel == UpkeepLevel.High ? Player.HighUpkeepColor : Player.LowUpkeepColor;
                        resourceText += " Upkeep -" + upkeepFrag;
                    }
                }
                NotificationCenter.Default.PostNotification(ResourceDepositedNotification, this, new ResourcesDepositedParameters(loyal.Player, resourceType, (amount - upkeepFrag)));
            }
            // A Depository with no Loyal has already returned before the loop.
            if(loyal == null || !loyal.Player.Active)
            {
                return;
            }
            // Nothing is shown when no type had a positive amount; the text floats at the Base's
            // soft collision distance above the entity's position.
            if (resourceText.Length > 0)
            {
                var height  = loyal.GetComponent<Placeables.Base>().CollisionSoftDistance();
                UIOverlay.Default.FlashWorldText(resourceText, loyal.transform.position + new Vector3(0, height, 0), textColor);
            }
        }
    }
    
    public class ResourcesDepositedParameters
    {
        public readonly Player Player;
        public readonly EResourceType ResourceType;
        public readonly int Amount;

        public ResourcesDepositedParameters(Player player, EResourceType resourceType, int amount)
        {
            Player = player;
            ResourceType = resourceType;
            Amount = amount;
        }
    }
}
