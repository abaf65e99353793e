using Entities.Components;
using UnityEngine;

namespace Pathfinding.Agents
{
    /// <summary>
    /// Movement agent specialized class for movement and pathfinding.
    /// </summary>
    public interface IMovementAgent
    {
        /// <summary>
        /// Activate starts movement; Reset clears the agent's state.
        /// </summary>
        void Activate();
        void Reset();
        
        Vector2 Position { get; }
        /// <summary>
        /// Settable goal position.
        /// </summary>
        Vector2 Destination { get; set; }
        Movable Movable { get; }
        float Speed { get; }

        /// <summary>
        /// Requests to get current waypoint.
        /// </summary>
        /// <returns></returns>
        Vector2 CurrentWaypoint();

        /// <summary>
        /// Requests to get next waypoint.
        /// </summary>
        /// <returns></returns>
        Vector2 NextWaypoint();

        /// <summary>
        /// Requests to resolve soft collision.
        /// </summary>
        /// <param name="obstacle"></param>
        /// <returns></returns>
        bool ResolveCollisionSoft(Movable obstacle);

        /// <summary>
        /// Requests to resolve hard collision.
        /// </summary>
        /// <param name="obstacle"></param>
        /// <returns></returns>
        bool ResolveCollisionHard(Movable obstacle);
    }
}
