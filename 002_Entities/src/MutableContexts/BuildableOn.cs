/*
 * Where building is allowed: none, land or water, with None as zero.
 */
namespace MutableContexts
{
    public enum BuildableOn
    {
        None, Land, Water
    }
}
