// Stand-in for the A* Pathfinding plug-in: Pathfinding.Util.Guid, a 128-bit random identifier.
using System;

namespace Pathfinding.Util
{
    /// <summary>
    /// A 128-bit identifier held as two 64-bit halves, compared by both halves and written as 32
    /// lowercase hex digits that Parse reads back.
    /// </summary>
    public struct Guid : IEquatable<Guid>
    {
        private readonly ulong _a;
        private readonly ulong _b;

        public static readonly Guid zero = new Guid(0, 0);

        public Guid(ulong a, ulong b)
        {
            _a = a;
            _b = b;
        }

        public static Guid NewGuid()
        {
            var bytes = System.Guid.NewGuid().ToByteArray();
            return new Guid(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
        }

        /// <summary>
        /// Reads the 32 hex digits written by ToString.
        /// </summary>
        public static Guid Parse(string input)
        {
            if (input == null || input.Length != 32) throw new FormatException("Guid must be 32 hex digits");
            return new Guid(Convert.ToUInt64(input.Substring(0, 16), 16), Convert.ToUInt64(input.Substring(16), 16));
        }

        public static bool operator ==(Guid lhs, Guid rhs) => lhs._a == rhs._a && lhs._b == rhs._b;
        public static bool operator !=(Guid lhs, Guid rhs) => !(lhs == rhs);

        public bool Equals(Guid other) => this == other;
        public override bool Equals(object obj) => obj is Guid other && this == other;
        public override int GetHashCode() => (_a ^ _b).GetHashCode();
        public override string ToString() => _a.ToString("x16") + _b.ToString("x16");
    }
}
