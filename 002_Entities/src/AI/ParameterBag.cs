/*
 * Serializable set of arguments for AI tasks. Every field is optional, and callers fill only the
 * ones a task needs. The typed getters cast the stored product or target entity and return null
 * when it is absent or of another type.
 */
using Configuration;
using Configuration.Product;
using Entities;
using Pathfinding;
using Placeables;
using Services;
using Supplies;
using UnityEngine;

namespace AI
{
    [System.Serializable]
    public class ParameterBag
    {
        public string BuildingShadowId;
        public Product Product;
        public Assemblies.Common.Enums.Direction Direction;
        public Base BaseObject;
        public Entity TargetObject;
        public Corpse Corpse;
        public Extractive Extractive;
        public Placeables.Components.Interactive InteractiveObject;
        public Placeables.Components.Pickable PickableObject;
        public bool Force;
        public string FormationAnchorUid;
        public Vector2 Position;

        public ParameterBag(Vector2 position)
        {
            Position = position;
        }

        public ParameterBag()
        {
        }

        public T GetProduct<T>() where T : Configuration.Product.Product
        {
            return Product as T;
        }

        public T GetTargetObject<T>() where T : Entity
        {
            return TargetObject as T;
        }
    }
}
