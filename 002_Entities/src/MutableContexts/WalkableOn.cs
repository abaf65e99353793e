/*
 * Walkable surfaces; unlike BuildableOn, Water is zero and None is one.
 */
namespace MutableContexts
{
    public enum WalkableOn
    {
        Water, None, Land
    }
}
