/*
 * Pairs an entity with a change to its hit points.
 */
namespace Entities
{
    public class HPChange
    {
        public Entity Entity;
        public int Points;
    }
}
