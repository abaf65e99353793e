using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    // One of these is placed in the scene for each boid dynamics configuration
    public class BoidCore : MonoBehaviour
    {
        private int _boidCount;

        // Cached for performance
        public List<Collision> collisions = new List<Collision>();

        // Calculate target position
        public Vector2 Centroid
        {
            get
            {
                var pos = Vector2.zero;

                foreach (var collision in collisions)
                {
                    pos += (collision.Actor.Position + collision.Obstacle.Position) / 2f;
                }

                // With no collisions this divides by zero and gives NaN components.
                return pos / collisions.Count;
            }
        }
    }
}
