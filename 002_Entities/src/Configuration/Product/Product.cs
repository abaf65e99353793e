/*
 * Holds the shared data and rules for everything a player can produce. Product stores the
 * serialized ID, label, description, icon, build time and cost. For ability-driven calls it defers
 * production checks to the owning player's tech tree, and it charges or refunds the cost through
 * the producer's player. Subclasses supply creation and the remaining production checks, and a
 * small extension flips a DependencyType between Local and Global.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Dependencies;
using Economy;
using Entities;
using Entities.Components;
using UnityEngine;
using UnityEngine.Serialization;
using Loyal = Entities.Components.Loyal;

namespace Configuration.Product
{
    public static class DependencyTypeExtensions
    {
        /// <summary>
        /// Toggles between the two values; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static DependencyType NextType(this DependencyType value)
        {
            switch (value)
            {
				case DependencyType.Local:
					return DependencyType.Global;
				case DependencyType.Global:
					return DependencyType.Local;
				default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }
    }
    public abstract class Product : ScriptableObject, IProducable
    {
        [SerializeField]
        private string _id;

        [SerializeField]
        private string _name;
        /// <summary>
        /// Keeps data saved under the old field name Description when older assets are loaded.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("Description")]
        private string _description;
        [SerializeField]
        private IconConfig _iconConfig;
        [SerializeField]
        private float _buildTime;
        
        
        [SerializeField]
        private InGameResources _cost;
      
        
        
        /// <summary>
        /// Only subclasses can set the ID, as BuildingProduct does from the asset name.
        /// </summary>
        public string ID
        {
            get { return _id; }
            protected set { _id = value; }
        }

        public string Label
        {
            get { return _name; }
        }

        public virtual string Description
        {
            get { return _description; }
        }

        public IconConfig IconConfig
        {
            get { return _iconConfig; }
        }

        public float BuildTime
        {
            get { return _buildTime; }
            set { _buildTime = value; }
        }

        public InGameResources Cost
        {
            get { return _cost; }
            protected set { _cost = value; }
        }

        /// <summary>
        /// The player is found through the meta owner's Loyal component. Without a tech tree every
        /// product is allowed, and a warning is logged on each call.
        /// </summary>
        public virtual bool CanProduce(AbilityMeta meta)
        {
            var player = meta.Owner.GetComponent<Loyal>().Player;
            if (player.TechTree == null)
            {
                Debug.LogWarning("Player has no tech tree set, allowing everthing");
                return true;
            }
            var entity = meta.Owner.GetComponent<Entity>();

            return player.TechTree.EvaluateNode(this, player, entity);
        }

        public virtual bool IsAvailable(AbilityMeta meta)
        {
            var player = meta.Owner.GetComponent<Loyal>().Player;
            if (player.TechTree == null)
            {
                Debug.LogWarning("Player has no tech tree set, allowing everthing");
                return true;
            }
            var entity = meta.Owner.GetComponent<Entity>();

            return player.TechTree.IsAvailable(this, player, entity);
        }

        /// <summary>
        /// Returns the labels of the tech-tree nodes that the player has not yet met for this
        /// product, or an empty list when there is no tech tree.
        /// </summary>
        public List<string> GetReqirements(AbilityMeta meta)
        {
            var player = meta.Owner.GetComponent<Loyal>().Player;
            if (player.TechTree == null)
            {
                Debug.LogWarning("Player has no tech tree set, allowing everthing");
                return new List<string>(); 
            }
            
            return player.TechTree.GetRequiredUnmetNodes(player, this).Select(un => un.Product.Label).ToList();
        }

        /// <summary>
        /// Defaults to false; BuildingProduct overrides it to return true.
        /// </summary>
        public virtual bool CanProduceMore()
        {
            return false;
        }


        /// <summary>
        /// Pay and Refund both reach the player through the Loyal component on the production
        /// object's GameObject, so they move the same Cost.
        /// </summary>
        public void Pay(global::Entities.Components.Production production)
        {
            production.GetComponent<Loyal>().Player.Pay(Cost);
        }

        public void Refund(global::Entities.Components.Production production)
        {
            production.GetComponent<Loyal>().Player.Refund(Cost);
        }

        public abstract object Create(global::Entities.Components.Production production);
        public abstract ProductType GetProductType();
        public abstract Type GetTypeOfCreatedObjects();
        public abstract bool IsProduced(Player player);

        public abstract bool IsProduced(Entity entity);
        public abstract bool CanProduce(Player player, Entity entity);
    }
}
