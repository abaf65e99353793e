using Objects;

namespace Pathfinding
{
    /// <summary>
    /// Simple structure that stores collided resource tree 
    /// and distance of the tree from pivot.
    /// </summary>
    public struct ResourceTreeCollision
    {
        /// <summary>
        /// Distance from the pivot, used for sorting the nearest tree.
        /// </summary>
        public ResourceTree Tree;
        public float Distance;
    }
}
