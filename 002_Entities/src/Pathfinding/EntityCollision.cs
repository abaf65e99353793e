using Entities;

namespace Pathfinding
{
    /// <summary>
    /// Simple structure that stores collided entity and
    /// distance of the entity from pivot.
    /// </summary>
    public struct EntityCollision
    {
        /// <summary>
        /// Distance is measured from the pivot, so collisions can be sorted.
        /// </summary>
        public Entity Entity;
        public float Distance;
    }
}
