using UnityEngine;

namespace AI.Commands
{
    /// <summary>
    /// Interface to safely and inner-code agnostically iterate 
    /// around Route queue.
    /// </summary>
    public interface IRouteIterator {
        /// <summary>
        /// Number of visited waypoints.
        /// </summary>
        int Waypoint { get; set; }

        /// <summary>
        /// Get the queue of waypoints.
        /// </summary>
        /// <returns>List of all waypoints</returns>
        Route GetRoute();

        /// <summary>
        /// Is the last waypoint the current one?
        /// </summary>
        /// <returns>Success to know.</returns>
        bool IsAtLastWaypoint();

        /// <summary>
        /// Get the presently targeted waypoint
        /// </summary>
        /// <returns>The waypoint.</returns>
        Vector2 CurrentWaypoint();

        /// <summary>
        /// Get the next waypoint.
        /// </summary>
        /// <returns>The next waypoint.</returns>
        Vector2 NextWaypoint();
    }
}
