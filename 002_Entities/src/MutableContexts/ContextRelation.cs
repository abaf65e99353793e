/*
 * Context relation kinds: border, current or hybrid.
 */
namespace MutableContexts
{
    public enum ContextRelation
    {
        Border, Current, Hybrid
    }
}
