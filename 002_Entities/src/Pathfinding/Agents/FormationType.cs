/*
 * Formation roles: tank, ranged and fragile.
 */
namespace Pathfinding.Agents
{
    public enum FormationType
    {
        Tank, Ranged, Fragile
    }
}
