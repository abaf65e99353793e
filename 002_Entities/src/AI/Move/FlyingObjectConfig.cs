/*
 * Object move target that only replaces the reach check, using the same rule as its base: reached
 * when the unit's position, shifted by the offset, is within Distance plus any extra of the hug
 * object. With the object gone, Dismiss counts as reached, and Continue counts only once
 * GetPosition has stored a non-zero last position.
 */
using Assemblies.Common.Enums;
using Placeables;
using UnityEngine;

namespace AI.Move
{
    public class FlyingObjectConfig : ObjectConfig
    {
        public FlyingObjectConfig(Base hugObject, Vector2 offset, float distance = 0,
            Assets.Scripts.AI.Move.MoveDestruction onDestruction = Assets.Scripts.AI.Move.MoveDestruction.Continue,
            Direction preferedApproachDirection = Direction.None) : base(hugObject, offset, distance, onDestruction,
            preferedApproachDirection)
        {
        }

        public FlyingObjectConfig(Base hugObject, float distance = 0,
            Assets.Scripts.AI.Move.MoveDestruction onDestruction = Assets.Scripts.AI.Move.MoveDestruction.Continue,
            Direction preferedApproachDirection = Direction.None) : base(hugObject, distance, onDestruction,
            preferedApproachDirection)
        {
        }

        /// <summary>
        /// The hugged entity's alive and active state is not consulted here, so a target that still
        /// exists is judged by position alone.
        /// </summary>
        public override bool HasReached(Base movable, float extraDistance = 0)
        {
            if (HugObject != null)
            {
                return movable.GetComponent<Base>().IsInHugPosition(HugObject, movable.Position + Offset,
                    Distance + extraDistance
                    );
            }
            if (OnDestruction == Assets.Scripts.AI.Move.MoveDestruction.Dismiss)
            {
                return true;
            }
            return OnDestruction == Assets.Scripts.AI.Move.MoveDestruction.Continue && LastPosition != Vector2.zero;
        }
    }
}
