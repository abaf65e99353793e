/*
 * Neutral entity, not a Unit, that ignores collisions and does nothing extra on death.
 */
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Placeables;


namespace Entities.Units.Neutral
{
    public class Critter : Entity
    {
        /// <summary>
        /// Does not call base.Start, so the TypeMask flags set in Entity.Start stay unset.
        /// </summary>
        protected override void Start()
        {
            var placeable = GetComponent<Base>();

            if (placeable != null)
            {
                placeable.SetIgnoreCollisions(true);
            }
        }

        protected override void OnDie()
        {
        }
    }
}
