using UnityEngine;

namespace AI.Bot.Requirements
{
    /// <summary>
    /// Used as a communication interface to request from unit 
    /// to go to position and from building to send the position.
    /// </summary>
    public interface IPositionRequirement
    {
        /// <summary>
        /// Gets position.
        /// </summary>
        /// <returns> Position as a vector 2. </returns>
        Vector2 GetPosition();
    }
}
