/*
 * Holds the inputs a request works with, such as a position, resource bindings, a product and a
 * placeholder. FillBagAll fills it during Perform, and subclasses read it in OnPerform.
 */
using AI.Bot.Packets.Bindings;
using Configuration.Product;
using Supplies;
using UnityEngine;
using Entities.Components;
using Maps.Components;
namespace AI.Bot.Packets {
    public class RequestBag {
        public Vector2 Position;
        public Extractive Extractive;
        public Depository Depository;
        public WorkerResource Worker;
        public BuildingResource Building;
        public Product Product;
        public SquadResource Squad;
        public UnitResource Unit;
        public Production Production;
        public EResourceType ResourceType;
        public AMapPlaceholder Placeholder;
    }
}
