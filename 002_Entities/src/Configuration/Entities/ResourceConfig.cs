/*
 * Describes a collectable resource: its type, capacity, amount collected per second, and animation
 * and state strings.
 */
using Supplies;
using UnityEngine;

namespace Configuration.Entities
{
    [CreateAssetMenu(menuName = "Resource/ResourceConfig")]
    public class ResourceConfig : ScriptableObject
    {
        public EResourceType ResourceType;
        public int Capacity = 100;
        public int CollectPerSecond = 10;
        public string Animation;
        public string State;
    }
}
