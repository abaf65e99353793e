using UnityEngine;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Provides a fixed position to requirements that need one.
    /// </summary>
    public class PositionMediator : IPositionRequirement {
        /// <summary>
        /// The position vector.
        /// </summary>
        private Vector2 _position;

        /// <summary>
        /// Constructor of the PositionMediator class.
        /// </summary>
        /// <param name="position">The position vector.</param>
        public PositionMediator(Vector2 position) {
            // The position is captured once and never changes.
            _position = position;
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <returns>The position.</returns>
        public Vector2 GetPosition() {
            return _position;
        }
    }
}
