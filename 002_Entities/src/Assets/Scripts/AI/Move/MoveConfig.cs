using Placeables;
using UnityEngine;

namespace Assets.Scripts.AI.Move
{
    /// <summary>
    /// Contract for a move goal: where to go, when it counts as reached, and when to repath.
    /// </summary>
    public abstract class MoveConfig
    {
        // Don't use this for path calculations as it might be inside 
        public abstract Vector2 GetRawPosition();
        // Computes the right position in regards to the object in motion
        public abstract Vector2 GetPosition(Base movable);
        // Sometimes GetPosition i unavailable, then use this in between
        public abstract Vector2 AlternatePosition(Base movable);
        public abstract bool HasReached(Base movable, float extraDistance = 0);

        /// <summary>
        /// Looser than HasReached: implementations add a small margin.
        /// </summary>
        public abstract bool IsInRange(Base movable, float extraDistance = 0);
        public abstract bool IsSatisfiable(Base movable);

        /// <summary>
        /// True when the target has moved at least tolerance since the last GetPosition.
        /// </summary>
        public abstract bool ChangedPosition(float tolerance = 1);

        public abstract bool AttachWaypoints();
    }
}
