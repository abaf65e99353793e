/*
 * Holds the game's shared enums and the helpers built on them. DirectionsVectors fills a table of
 * 16 unit vectors, 22.5 degrees apart and running clockwise from Up. It maps an arbitrary vector
 * back to a table entry, and the static Instance shares one table with all callers. The extension
 * methods step through Direction in declaration order, give each direction a rotation angle and an
 * X-flip flag, cycle player relations, and turn Error codes into display text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assemblies.Common
{
    namespace Enums
    {
        public class DirectionsVectors
        {
            /// <summary>
            /// Built once at type initialization. Directions is a public mutable dictionary, so any
            /// change made through Instance is seen by every user of it.
            /// </summary>
            public static DirectionsVectors Instance = new DirectionsVectors();

            public Dictionary<Direction, Vector2> Directions = new Dictionary<Direction, Vector2>();

            public DirectionsVectors()
            {
                // Enum.GetValues returns members sorted by value, so the angles follow declaration
                // order: Up 0, RightUpUp 22.5, Right 90, Down 180, Left 270, UpUpLeft 337.5.
                var angle = 0f;
                foreach (Direction direction in Enum.GetValues(typeof(Direction)).Cast<Direction>())
                {
                    if (direction == Direction.None) continue;

                    // Sin gives x and Cos gives y, so the angle is measured clockwise from +Y. At
                    // 90 degrees this yields (1, 0), which is Right; at 180 it yields (0, -1),
                    // which is Down.
                    Directions.Add(direction, new Vector2(Mathf.Sin(Mathf.Deg2Rad * angle), Mathf.Cos(Mathf.Deg2Rad * angle)));
                    angle += 22.5f;
                }
            }

            /// <summary>
            /// None has no entry, so passing it throws KeyNotFoundException.
            /// </summary>
            public Vector2 GetVectorFromDirection(Direction direction)
            {
                return Directions[direction];
            }

            public IEnumerable<Vector2> GetVectors()
            {
                return Directions.Values;
            }

            /// <summary>
            /// Returns the first table vector within 12.5 degrees of the input. Neighbouring
            /// directions are 22.5 degrees apart, so their windows overlap by 2.5 degrees and
            /// dictionary order decides ties. A zero vector is at angle 0 to every entry, so it
            /// returns the first (Up); Vector2.zero is returned only if nothing matches.
            /// </summary>
            public Vector2 SnapDirection(Vector2 directionVector)
            {
                foreach (var value in Directions)
                {
                    if (Vector2.Angle(directionVector.normalized, value.Value) <= 12.5f)
                    {
                        return value.Value;
                    }
                }

                return Vector2.zero;
            }

            /// <summary>
            /// The angle is floored to a multiple of 10 before the test, so any angle below 20
            /// degrees passes: 19.9 floors to 10 and matches, while 20 fails. Entries are checked
            /// in the order they were added, Up first. A vector 15 degrees clockwise from Up
            /// therefore returns Up, even though RightUpUp is only 7.5 degrees away.
            /// </summary>
            public Direction GetDirectionFromVector(Vector2 directionVector)
            {
                foreach (var value in Directions)
                {
                    var angle = Vector2.Angle(directionVector.normalized, value.Value);
                    var flooredAngle = (Mathf.Floor(angle / 10f) * 10f);

                    if (flooredAngle <= 12.5f)
                    {
                        return value.Key;
                    }
                }

                return Direction.None;
            }
        }

        public enum Action
        {
            Select,
            Action,
            None
        }

        /// <summary>
        /// Members are numbered 0 to 16 in this order. The DirectionsVectors constructor and
        /// Next/Previous rely on that numbering, so reordering or inserting members shifts every
        /// table angle.
        /// </summary>
        public enum Direction
        {
            None,
            Up,
            RightUpUp,
            RightUp,
            RightRightUp,
            Right,
            DownRightRight,
            DownRight,
            DownDownRight,
            Down,
            LeftDownDown,
            LeftDown,
            LeftLeftDown,
            Left,
            UpLeftLeft,
            UpLeft,
            UpUpLeft
        }

        public enum Environment
        {
            None,
            Chaos,
            Summer,
            Winter,
            Badlands
        }

        public enum Error
        {
            None,
            InvalidTarget,
            InvalidTargetBreak,
            InvalidLocation,
            InsufficientResources,
            BackpackIsFull,
            ProductionQueueIsFull,
            InsufficientEnergy,
            Cooldown,
            InsufficientPopulation,
            ImmuneTarget
        }

        public enum GameState
        {
            Victory,
            Defeat,
            None
        }

        public enum Race
        {
            Neutral,
            Order,
            Chaos
        }

        public enum Relation
        {
            None,
            Neutral,
            Owned,
            Ally,
            Enemy
        }

        public enum UnitNatureType
        {
            Organic,
            Mechanical,
            Demon
        }
    }

    public static class DirectionExtensions
    {
        /// <summary>
        /// True exactly for the seven left-half directions, whose Rotation is negative; Up and Down
        /// return false.
        /// </summary>
        public static bool FlipX(this Enums.Direction value)
        {
            switch (value)
            {
                case Enums.Direction.LeftDownDown:
                case Enums.Direction.LeftDown:
                case Enums.Direction.LeftLeftDown:
                case Enums.Direction.Left:
                case Enums.Direction.UpLeftLeft:
                case Enums.Direction.UpLeft:
                case Enums.Direction.UpUpLeft:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps after the last member. With 17 members, UpUpLeft (16) + 1 is not below 17, so the
        /// result is None (0). With skipNone set, one more step gives Up.
        /// </summary>
        public static Enums.Direction Next(this Enums.Direction value, bool skipNone = false)
        {
            var enumCount = Enum.GetValues(value.GetType()).Length;
            var direction = (Enums.Direction)((int)value + 1 < enumCount ? (int)value + 1 : 0);

            if (skipNone && direction == Enums.Direction.None)
            {
                direction = direction.Next();
            }

            return direction;
        }

        /// <summary>
        /// Up (1) steps to None (0). With skipNone set, the extra step wraps from -1 to enumCount -
        /// 1, which is UpUpLeft.
        /// </summary>
        public static Enums.Direction Previous(this Enums.Direction value, bool skipNone = false)
        {
            var enumCount = Enum.GetValues(value.GetType()).Length;
            var direction = (Enums.Direction)((int)value - 1 >= 0 ? (int)value - 1 : enumCount - 1);

            if (skipNone && direction == Enums.Direction.None)
            {
                direction = direction.Previous();
            }

            return direction;
        }

        /// <summary>
        /// Equals 180 minus the DirectionsVectors table angle: Down 0, Right 90, Up 180, and
        /// left-half directions go negative, e.g. UpUpLeft at 337.5 gives -157.5. None and
        /// undefined values fall through to 0, the same as Down.
        /// </summary>
        public static float Rotation(this Enums.Direction value)
        {
            switch (value)
            {
                case Enums.Direction.Up:
                    return +180f;
                case Enums.Direction.RightUpUp:
                    return +157.5f;
                case Enums.Direction.RightUp:
                    return +135f;
                case Enums.Direction.RightRightUp:
                    return +112.5f;
                case Enums.Direction.Right:
                    return +90f;
                case Enums.Direction.DownRightRight:
                    return +67.5f;
                case Enums.Direction.DownRight:
                    return +45f;
                case Enums.Direction.DownDownRight:
                    return +22.5f;
                case Enums.Direction.Down:
                    return +0f;
                case Enums.Direction.LeftDownDown:
                    return -22.5f;
                case Enums.Direction.LeftDown:
                    return -45f;
                case Enums.Direction.LeftLeftDown:
                    return -67.5f;
                case Enums.Direction.Left:
                    return -90f;
                case Enums.Direction.UpLeftLeft:
                    return -112.5f;
                case Enums.Direction.UpLeft:
                    return -135f;
                case Enums.Direction.UpUpLeft:
                    return -157.5f;
            }

            return 0f;
        }
    }

    public static class RelationExtensions
    {
        /// <summary>
        /// Cycles Neutral, Ally, Enemy and back to Neutral. None enters the cycle at Neutral and
        /// Owned leaves it to Ally, so neither is ever returned; values outside the enum throw.
        /// </summary>
        public static Enums.Relation NextPlayerRelation(this Enums.Relation value)
        {
            switch (value)
            {
                case Enums.Relation.None:
                    return Enums.Relation.Neutral;
                case Enums.Relation.Neutral:
                    return Enums.Relation.Ally;
                case Enums.Relation.Owned:
                    return Enums.Relation.Ally;
                case Enums.Relation.Ally:
                    return Enums.Relation.Enemy;
                case Enums.Relation.Enemy:
                    return Enums.Relation.Neutral;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    public static class ErrorExtensions
    {
        /// <summary>
        /// None maps to an empty string, and both InvalidTarget codes share one message. Values
        /// outside the enum throw rather than getting a default text.
        /// </summary>
        public static string GetMessage(this Enums.Error value)
        {
            switch (value)
            {
                case Enums.Error.None:
                    return string.Empty;
                case Enums.Error.InvalidTarget:
                case Enums.Error.InvalidTargetBreak:
                    return "Invalid target";
                case Enums.Error.InvalidLocation:
                    return "Invalid location";
                case Enums.Error.InsufficientResources:
                    return "Insufficient resources";
                case Enums.Error.BackpackIsFull:
                    return "Backpack is full";
                case Enums.Error.ProductionQueueIsFull:
                    return "Queue is full";
                case Enums.Error.InsufficientEnergy:
                    return "Not enough energy";
                case Enums.Error.Cooldown:
                    return "Not cooled down yet";
                case Enums.Error.InsufficientPopulation:
                    return "Not enough food";
                case Enums.Error.ImmuneTarget:
                    return "Target is immune";
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
