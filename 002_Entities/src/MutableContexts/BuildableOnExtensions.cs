/*
 * Cycles a BuildableOn value from None to Land to Water and back to None; any other value throws
 * ArgumentOutOfRangeException.
 */
namespace MutableContexts
{
    public static class BuildableOnExtensions
    {
        public static BuildableOn Next(this BuildableOn current)
        {
            switch (current)
            {
                case BuildableOn.None: return BuildableOn.Land;
                case BuildableOn.Land: return BuildableOn.Water;
                case BuildableOn.Water: return BuildableOn.None;
                default: throw new System.ArgumentOutOfRangeException(nameof(current), current, null);
            }
        }
    }
}
