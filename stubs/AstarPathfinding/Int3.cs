// Stand-in for the A* Pathfinding plug-in: integer points (Int3 in fixed precision of 1000 per unit, Int2).
using System;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// A point stored as integers, 1000 steps per world unit.
    /// </summary>
    public struct Int3 : IEquatable<Int3>
    {
        public const int Precision = 1000;
        public const float FloatPrecision = 1000f;
        public const float PrecisionFactor = 0.001f;

        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Int3 zero => new Int3(0, 0, 0);

        public float magnitude => (float) Math.Sqrt((double) x * x + (double) y * y + (double) z * z);

        public long sqrMagnitudeLong => (long) x * x + (long) y * y + (long) z * z;

        /// <summary>
        /// The length in world units times the precision, rounded; the unit of path costs.
        /// </summary>
        public int costMagnitude => (int) Math.Round(magnitude);

        public static explicit operator Int3(Vector3 v)
        {
            return new Int3((int) Math.Round(v.x * FloatPrecision), (int) Math.Round(v.y * FloatPrecision),
                (int) Math.Round(v.z * FloatPrecision));
        }

        public static explicit operator Vector3(Int3 v)
        {
            return new Vector3(v.x / FloatPrecision, v.y / FloatPrecision, v.z / FloatPrecision);
        }

        public static Int3 operator +(Int3 a, Int3 b) => new Int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Int3 operator -(Int3 a, Int3 b) => new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Int3 operator -(Int3 a) => new Int3(-a.x, -a.y, -a.z);
        public static Int3 operator *(Int3 a, int i) => new Int3(a.x * i, a.y * i, a.z * i);

        public static Int3 operator *(Int3 a, float f)
        {
            return new Int3((int) Math.Round(a.x * f), (int) Math.Round(a.y * f), (int) Math.Round(a.z * f));
        }

        public static bool operator ==(Int3 a, Int3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Int3 a, Int3 b) => !(a == b);

        public bool Equals(Int3 other) => this == other;
        public override bool Equals(object obj) => obj is Int3 other && this == other;
        public override int GetHashCode() => x * 73856093 ^ y * 19349669 ^ z * 83492791;
        public override string ToString() => "( " + x + ", " + y + ", " + z + ")";
    }

    /// <summary>
    /// A pair of integers, used as a grid cell key.
    /// </summary>
    public struct Int2 : IEquatable<Int2>
    {
        public int x;
        public int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public long sqrMagnitudeLong => (long) x * x + (long) y * y;

        public static Int2 operator +(Int2 a, Int2 b) => new Int2(a.x + b.x, a.y + b.y);
        public static Int2 operator -(Int2 a, Int2 b) => new Int2(a.x - b.x, a.y - b.y);
        public static bool operator ==(Int2 a, Int2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Int2 a, Int2 b) => !(a == b);

        public bool Equals(Int2 other) => this == other;
        public override bool Equals(object obj) => obj is Int2 other && this == other;
        public override int GetHashCode() => x * 49157 + y * 98317;
        public override string ToString() => "(" + x + ", " + y + ")";
    }
}
