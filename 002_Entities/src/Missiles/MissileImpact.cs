/*
 * Carries what a missile reports on impact: where it hit and which entity, if any.
 */
using Entities;
using UnityEngine;

namespace Missiles
{
    public class MissileImpact
    {
        public Vector2 Position;
        public Entity Target;
    }
}
