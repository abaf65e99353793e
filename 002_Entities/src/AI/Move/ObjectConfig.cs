/*
 * Move targets that follow a placed object. The unit is sent to a free spot hugging the object at
 * a set distance, optionally approached from a preferred side, and the config checks reach, range
 * and whether any such spot exists. The hug evaluator accepts a candidate only where the first
 * pathfinding graph has a walkable node roomy enough for the unit. The last target position is
 * stored, so a dead, inactive or destroyed target still yields a destination and position changes
 * can be measured.
 */
using Assemblies.Common.Enums;
using Entities;
using Placeables;
using UnityEngine;
using Map = Maps.Map;

namespace AI.Move
{
    public class ObjectHugEvaluator : HugEvaluator
    {
        private Base _baseObject;

        public ObjectHugEvaluator(Base baseObject)
        {
            _baseObject = baseObject;
        }

        /// <summary>
        /// Takes the nearest node in graph zero of the active A* data. A missing node, an
        /// unwalkable node or a node whose radius is below the unit's soft collision distance
        /// rejects the position.
        /// </summary>
        public bool Evaluate(Vector2 position)
        {
            var gg = AstarPath.active.data.graphs[0];
            var nearest = gg.GetNearest(position);
            return nearest.node != null && nearest.node.Walkable &&
                   nearest.node.Radius >= _baseObject.CollisionSoftDistance();
        }
    }

    public class ObjectConfig : Assets.Scripts.AI.Move.MoveConfig
    {
        /// <summary>
        /// Set once in the constructor. When it is false, EntityIsValid always passes, so plain
        /// objects are never treated as dead.
        /// </summary>
        protected readonly bool HasEntity;
        protected readonly Base HugObject;
        protected Assets.Scripts.AI.Move.MoveDestruction OnDestruction;

        protected Vector2 Offset;
        protected readonly Entity Entity;
        /// <summary>
        /// Stays zero until GetPosition first runs with a usable target; after that it holds the
        /// target position plus the offset.
        /// </summary>
        protected Vector2 LastPosition;
        protected readonly Direction PreferedApproachDirection;
        protected float Distance;

        public ObjectConfig(Base hugObject, Vector2 offset, float distance = 0,
            Assets.Scripts.AI.Move.MoveDestruction onDestruction = Assets.Scripts.AI.Move.MoveDestruction.Continue,
            Direction preferedApproachDirection = Direction.None)
        {
            HugObject = hugObject;
            // The hug object must be non-null here because its Entity is read at once. A null
            // Entity makes the config treat the object as always valid.
            Entity = HugObject.GetComponent<Entity>();

            Offset = offset;
            if (Entity != null)
            {
                HasEntity = true;
            }
            PreferedApproachDirection = preferedApproachDirection;
            Distance = distance;
            OnDestruction = onDestruction;
        }

        public ObjectConfig(Base hugObject, float distance = 0,
            Assets.Scripts.AI.Move.MoveDestruction onDestruction = Assets.Scripts.AI.Move.MoveDestruction.Continue,
            Direction preferedApproachDirection = Direction.None) : this(hugObject, Vector2.zero,
            distance, onDestruction, preferedApproachDirection)
        {
        }

        public Base BaseObject
        {
            get { return HugObject; }
        }

        public override bool AttachWaypoints()
        {
            return true;
        }

        public override Vector2 GetRawPosition()
        {
            return HugObject.Position;
        }

        public override Vector2 GetPosition(Base movable)
        {
            if (HugObject == null || !EntityIsValid())
            {
                return LastPosition;
            }

            // With no preferred direction, any hug spot is searched for. Otherwise the search
            // starts from the object's position moved by the vector for that direction.
            LastPosition = HugObject.Position + Offset;
            var evaluator = new ObjectHugEvaluator(movable.GetComponent<Base>());
            var point =
                PreferedApproachDirection == Direction.None
                    ? movable.GetComponent<Base>().FindHugPosition(HugObject, Distance, true, evaluator)
                    : movable.GetComponent<Base>().FindHugPosition(
                        HugObject, HugObject.transform.position + (Vector3)DirectionsVectors.Instance.GetVectorFromDirection(PreferedApproachDirection), Distance, evaluator);

            // A zero result means no spot was found. Air units then go to the stored object
            // position, and ground units get the offset alone.
            if (point == Vector2.zero && movable.GetComponent<Entity>().Layer == Maps.Layer.Air)
            {
                return LastPosition; 
            }
            return point + Offset;
        }

        public override Vector2 AlternatePosition(Base movable)
        {
            return GetPosition(movable);
        }

        /// <summary>
        /// With the object destroyed, the result depends on OnDestruction: Dismiss counts as
        /// reached, Continue counts only after a non-zero last position was stored, and any other
        /// value never counts.
        /// </summary>
        public override bool HasReached(Base movable, float extraDistance = 0)
        {
            if (HugObject != null)
            {
                return movable.GetComponent<Base>().IsInHugPosition(
                    HugObject, movable.Position + Offset,
                    Distance + extraDistance);

            }
            if (OnDestruction == Assets.Scripts.AI.Move.MoveDestruction.Dismiss)
            {
                return true;
            }
            return OnDestruction == Assets.Scripts.AI.Move.MoveDestruction.Continue && LastPosition != Vector2.zero;
        }

        /// <summary>
        /// Range allows 0.2 more than reach, so Distance 1 is in range up to 1.2.
        /// </summary>
        public override bool IsInRange(Base movable, float extraDistance = 0)
        {
            return HasReached(movable, extraDistance + 0.20f);
        }

        /// <summary>
        /// Air units are satisfiable whenever the target is valid. Ground units need a hug spot at
        /// Distance, searched for without the walkability evaluator.
        /// </summary>
        public override bool IsSatisfiable(Base movable)
        {
            if (HugObject == null)
            {
                return false;
            }
            if (!EntityIsValid())
            {
                return false;
            }
            if (movable.GetComponent<Entity>().Layer == Maps.Layer.Air)
            {
                return true;
            }
            return movable.GetComponent<Base>().FindHugPosition(HugObject, Distance, true) != Vector2.zero;
        }

        /// <summary>
        /// With tolerance 1, a target that has moved 1.0 or more from the stored position counts as
        /// changed.
        /// </summary>
        public override bool ChangedPosition(float tolerance = 1)
        {
            if (HugObject == null)
            {
                return false;
            }
            return Vector2.Distance(LastPosition, HugObject.Position) >= tolerance;
        }

        /// <summary>
        /// Alive and active are checked only for objects that had an Entity at construction; if
        /// that Entity has since been destroyed, the null check fails.
        /// </summary>
        protected bool EntityIsValid()
        {
            if (!HasEntity)
            {
                return true;
            }
            return Entity != null && Entity.IsAlive && Entity.Active;
        }

        /// <summary>
        /// Two object configs are equal when they hug the same object, whatever their distance or
        /// offset.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ObjectConfig;
            if (other == null)
            {
                return false;
            }
            return BaseObject.Equals(other.BaseObject);
        }
    }
}
