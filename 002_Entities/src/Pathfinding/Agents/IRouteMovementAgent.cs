using AI.Commands;

namespace Pathfinding.Agents
{
    /// <summary>
    /// Agent that can move based on provided route queue.
    /// </summary>
    public interface IRouteMovementAgent
    {
        /// <summary>
        /// Set up with the route to follow.
        /// </summary>
        void Init(Route route);
    }
}
