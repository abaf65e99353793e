/*
 * Formation phases: idle, forming and moving.
 */
namespace Pathfinding.Agents
{
    public enum FormationState
    {
        Idle, Forming, Moving
    }
}
