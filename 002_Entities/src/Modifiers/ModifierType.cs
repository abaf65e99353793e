/*
 * Modifier kinds: default or enchantment.
 */
namespace Modifiers
{
    public enum ModifierType
    {
        Default, Enchantment
    }
}
